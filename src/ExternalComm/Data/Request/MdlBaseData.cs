using System;
using System.Collections.Generic;
using System.Text;

namespace OBSCURAS.ExternalComm.Data.Request
{
    /// <summary>
    /// MDLフレーム: device code (3 bytes), function code (3 ASCII characters), type, position,
    /// process, data size (little-endian ushort), the variable data, then one checksum byte over
    /// all bytes before it.
    /// </summary>
    public class MdlBaseData
    {
        /// <summary>
        /// パラメーター
        /// </summary>
        public class MdlParam
        {
            public byte type;
            public byte position;
            public byte process;
            public ushort dataSize;
            public byte[] variableData;
        }

        /// <summary>デバイスコード</summary>
        public byte[] DeviceCode { get; set; } = new byte[3];

        /// <summary>機能コード</summary>
        public string FunctionCode { get; set; }

        /// <summary>パラメーター</summary>
        public MdlParam Param { get; set; } = new MdlParam();

        /// <summary>チェックサム</summary>
        public byte CheckSum { get; set; }

        /// <summary>
        /// チェックサム: the sum of the bytes, modulo 256.
        /// </summary>
        public static byte CalcChekSum(byte[] bytes)
        {
            byte sum = 0;
            foreach (byte b in bytes)
            {
                sum += b;
            }
            return sum;
        }

        /// <summary>
        /// 送信用のフレームを作成する。The data size written is Param.dataSize; a null variable data is sent as none.
        /// </summary>
        public byte[] MakeMdlMessage()
        {
            var message = new List<byte>();
            message.AddRange(DeviceCode);
            message.AddRange(Encoding.ASCII.GetBytes(FunctionCode));
            message.Add(Param.type);
            message.Add(Param.position);
            message.Add(Param.process);
            message.AddRange(BitConverter.GetBytes(Param.dataSize));
            if (Param.variableData != null)
            {
                message.AddRange(Param.variableData);
            }
            CheckSum = CalcChekSum(message.ToArray());
            message.Add(CheckSum);
            return message.ToArray();
        }

        /// <summary>
        /// 可変データのバイト配列の取得: Param.dataSize zero bytes unless a response overrides it.
        /// </summary>
        protected virtual byte[] GetBytesValiableData(byte type, byte process)
        {
            return new byte[Param.dataSize];
        }

        /// <summary>
        /// ushort を2バイトの配列（リトルエンディアン）に変換する。
        /// </summary>
        protected static byte[] convertUShortToByteArray2(ushort value)
        {
            return BitConverter.GetBytes(value);
        }
    }
}
