using System;
using OBSCURAS.ExternalComm.Data.Request;
using OBSCURAS.ExternalComm.Data.Response;

namespace OBSCURAS.ExternalComm.Data.Logic
{
    /// <summary>
    /// 受信したコマンドのロジック基底クラス: a rejected request gets its result code in the
    /// reply's type byte with no variable data.
    /// </summary>
    class MdlBaseLogic
    {
        protected MdlRequestBase data;
        protected byte resType;
        protected byte[] deviceCode;
        protected byte position;
        protected byte process;

        public MdlBaseLogic(MdlRequestBase data, byte resType)
        {
            this.data = data;
            this.resType = resType;
            this.deviceCode = data.DeviceCode;
            this.position = data.Param.position;
            this.process = data.Param.process;
        }

        /// <summary>
        /// ロジック実行
        /// </summary>
        public virtual void Execute()
        {
        }

        /// <summary>
        /// 応答データを作成する
        /// </summary>
        public virtual MdlResponseBaseData CreateResponse()
        {
            return new MdlResponseBaseData(deviceCode, data.FunctionCode, resType, position, process, 0);
        }

        /// <summary>
        /// 可変データからシャッティングIDを取得する（リトルエンディアン）
        /// </summary>
        /// <param name="lowIndex">下位バイトの位置</param>
        /// <param name="highIndex">上位バイトの位置</param>
        public ushort GetShootingID(int lowIndex, int highIndex)
        {
            return BitConverter.ToUInt16(new byte[] { data.Param.variableData[lowIndex], data.Param.variableData[highIndex] }, 0);
        }
    }
}
