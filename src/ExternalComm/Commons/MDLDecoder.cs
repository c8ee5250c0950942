/*
 * Copies a fixed-length run of bytes, starting at a given offset in a buffer, into a new array.
 */
namespace OBSCURAS.ExternalComm.Commons
{
    public static class MDLDecoder
    {
        /// <summary>
        /// 指定位置から指定長のバイト列を取得
        /// </summary>
        private static byte[] GetByteValue(byte[] value, int startPostion, int length)
        {
            byte[] result = new byte[length];
            for (int i = 0; i < length; i++)
            {
                // If startPostion plus length runs past the end of value, this read throws
                // IndexOutOfRangeException.
                result[i] = value[i + startPostion];
            }
            return result;
        }
    }
}
