/*
 * Base for response blocks that may keep the raw request bytes. Its parameterized constructor
 * fills the header and parameter fields first, then calls the possibly overridden
 * GetBytesValiableData with the type and process code it has just stored.
 */
using OBSCURAS.ExternalComm.Data.Request;

namespace OBSCURAS.ExternalComm.Data.Response
{
    internal class MdlResponseBaseData : MdlBaseData
    {
        public byte[] RequestData { get; protected set; }

        public MdlResponseBaseData()
        {
        }

        public MdlResponseBaseData(byte[] deviceCode, string functionCode, byte type, byte position,
            byte processCode, ushort dataSize)
        {
            DeviceCode = deviceCode; // デバイスコード
            FunctionCode = functionCode; // 機能コード
            Param.type = type; // パラメーター.タイプ
            Param.position = position; // パラメーター.進捗
            Param.process = processCode; // パラメーター.処理
            Param.dataSize = dataSize; // パラメーター.データサイズ
            Param.variableData = GetBytesValiableData(type, processCode); // パラメーター.可変データのバイト配列
        }

    }
}
