/*
 * Returns the array reversed when the requested byte order differs from this machine's; otherwise
 * it returns the same array unchanged.
 */
using System;
using System.Linq;

namespace OBSCURAS.ExternalComm.Commons
{
    public class ByteUtility
    {
        public static byte[] Reverse(byte[] bytes, CommonValue.Endian endian)
        {
            bool reverse = BitConverter.IsLittleEndian ^ (endian == CommonValue.Endian.Little);
            return reverse ? bytes.Reverse().ToArray() : bytes;
        }
    }
}
