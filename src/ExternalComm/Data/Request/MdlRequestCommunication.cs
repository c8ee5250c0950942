namespace OBSCURAS.ExternalComm.Data.Request
{
    /// <summary>
    /// Holds a parsed request header; any variable data is not kept here.
    /// </summary>
    internal class MdlRequestCommunication : MdlRequestBase
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="deviceCode">デバイスコード</param>
        /// <param name="function">機能コード</param>
        /// <param name="type">type</param>
        /// <param name="position">進捗</param>
        /// <param name="process">処理</param>
        /// <param name="dataSize">データ長（可変データのバイト数）</param>
        /// <param name="checkSum">チェックサム</param>
        public MdlRequestCommunication(byte[] deviceCode, string function, byte type, byte position, byte process, ushort dataSize, byte checkSum)
        {
            DeviceCode = deviceCode; // デバイスコード
            FunctionCode = function; // 機能コード
            MdlParam param = new MdlParam();
            param.type = type;   // パラメーター.タイプ
            param.position = position;   // パラメーター.進捗
            param.process = process;  // パラメーター.処理
            param.dataSize = dataSize; // パラメーター.データサイズ
            // Always empty even when dataSize is non-zero, so dataSize may not match the array
            // length.
            param.variableData = new byte[0]; // パラメーター.可変データのバイト配列
            Param = param; // パラメーター
            CheckSum = checkSum; // チェックサム
        }
    }
}
