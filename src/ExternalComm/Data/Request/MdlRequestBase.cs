/*
 * Holds one received MDL frame split into its fields, either parsed from raw bytes or copied from
 * another instance so that a derived request can validate and read the same frame. Derived classes
 * override ValidateData and SetRecvData, and the base versions of both do nothing.
 */
using System;
using System.Linq;
using System.Text;

namespace OBSCURAS.ExternalComm.Data.Request
{
    /// <summary>
    /// 受信したリクエストデータ格納クラス。
    /// </summary>
    public class MdlRequestBase : MdlBaseData
    {
        /// <summary>
        /// 3 device-code bytes, 3 function-code characters, type, position, process and a 2-byte
        /// size make 11, so the variable data starts at this offset.
        /// </summary>
        private const int HEADER_LENGTH = 11;

        /// <summary>受信したバイト配列</summary>
        public byte[] RecvLineByteArray { get; protected set; } = new byte[0];

        /// <summary>データ異常</summary>
        public bool IsDataError { get; protected set; }

        /// <summary>
        /// Leaves every field at its default: an empty received array and three zero device-code
        /// bytes.
        /// </summary>
        public MdlRequestBase()
        {
        }

        /// <summary>
        /// 受信したバイト配列を解析する。A data size past the received bytes keeps only the bytes
        /// received.
        /// </summary>
        public MdlRequestBase(byte[] recvLineByteArray)
        {
            RecvLineByteArray = recvLineByteArray;
            byte[] bytes = RecvLineByteArray;
            DeviceCode = bytes.Take(3).ToArray();
            FunctionCode = Encoding.ASCII.GetString(bytes, 3, 3);
            Param.type = bytes[6];
            Param.position = bytes[7];
            Param.process = bytes[8];
            // Bytes 9-10 are read in BitConverter's order; a frame shorter than 11 bytes throws in
            // this constructor, here or in the reads above.
            Param.dataSize = BitConverter.ToUInt16(bytes, 9);
            Param.variableData = bytes.Skip(HEADER_LENGTH).Take(Param.dataSize).ToArray();
            int checkSumIndex = HEADER_LENGTH + Param.dataSize;
            // Example: a data size of 6 puts the checksum at index 17, so a 17-byte frame has none
            // and 0 is stored.
            CheckSum = checkSumIndex < bytes.Length ? bytes[checkSumIndex] : (byte)0;
        }

        /// <summary>
        /// Param is rebuilt, but the byte arrays (raw frame, device code and variable data) are
        /// shared with the source, not copied.
        /// </summary>
        public MdlRequestBase(MdlRequestBase reqBase)
        {
            RecvLineByteArray = reqBase.RecvLineByteArray;
            DeviceCode = reqBase.DeviceCode;
            FunctionCode = reqBase.FunctionCode;
            Param = new MdlParam
            {
                type = reqBase.Param.type,
                position = reqBase.Param.position,
                process = reqBase.Param.process,
                dataSize = reqBase.Param.dataSize,
                variableData = reqBase.Param.variableData,
            };
            CheckSum = reqBase.CheckSum;
            IsDataError = reqBase.IsDataError;
        }

        /// <summary>
        /// 取り込んだデータの内容を解析する。
        /// </summary>
        protected virtual void SetRecvData()
        {
        }

        /// <summary>
        /// 引数の値が正常かチェックする。The frame's own fields are checked by the switcher;
        /// each request checks its data.
        /// </summary>
        protected virtual void ValidateData()
        {
        }
    }
}
