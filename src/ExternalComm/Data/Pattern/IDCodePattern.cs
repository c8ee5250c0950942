/*
 * Packs 32-bit values into the ID-code pattern's result bytes, four per value, and returns them as
 * its R data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBSCURAS.ExternalComm.Commons;

namespace OBSCURAS.ExternalComm.Data.Pattern
{
    /// <summary>
    /// パターン情報のIDコード情報: the analysis status and the ID bits, 4 bytes each.
    /// </summary>
    public class IDCodePattern : PatternBase
    {
        public IDCodePattern(List<int> data)
        {
            this.PatternID = (ushort)CommonValue.PatternID.IDCode;
            // Null input gives size 0 and leaves DecodeResult unset, so GetRData then returns an
            // empty array.
            this.DataSize = data == null ? 0 : data.Count * 4;
            if (data == null)
            {
                return;
            }
            // On a little-endian machine, [1, 2] gives 01 00 00 00 02 00 00 00.
            this.DecodeResult = data.SelectMany(x => BitConverter.GetBytes(x)).ToArray();
        }

        public override byte[] GetRData()
        {
            return this.DecodeResult ?? new byte[0];
        }
    }
}
