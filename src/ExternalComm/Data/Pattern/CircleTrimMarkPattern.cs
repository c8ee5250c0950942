/*
 * Parses a three-value list into X, Y and match rate and serialises them without an angle. The
 * pattern ID comes from the optional argument, so the same layout can be issued under an ID other
 * than CircleTrimMark. Null data returns with only the ID and size set; a list not of length
 * three, or a rate outside 1..100, throws.
 */
using OBSCURAS.ExternalComm.Commons;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace OBSCURAS.ExternalComm.Data.Pattern
{
    public class CircleTrimMarkPattern : PatternBase
    {
        public CircleTrimMarkPattern(List<int> data, CommonValue.PatternID patternID = CommonValue.PatternID.CircleTrimMark)
        {
            PatternID = (ushort)patternID;
            // 10 bytes: X 4 + Y 4 + rate 2, as for the other process-by-process marks.
            DataSize = 10;

            if (data == null)
            {
                return;
            }
            if (data.Count != 3)
            {
                throw new Exception("rData Invalid");
            }

            XCoodinate = data[0];
            YCoodinate = data[1];
            // Example: [10, 20, 100] stores rate 100, while [10, 20, 0] throws and no instance is
            // returned.
            if (1 <= data[2] && data[2] <= 100)
            {
                PatternMatchRate = (ushort)(data[2] & 0xFFFF);
            }
            else
            {
                throw new Exception("rData Invalid");
            }
        }

        public override byte[] GetRData()
        {
            // Written as X, Y, rate, with no angle.
            var XCoodinateData = BitConverter.GetBytes(XCoodinate);
            var YCoodinateData = BitConverter.GetBytes(YCoodinate);
            var PatternMatchRateData = BitConverter.GetBytes(PatternMatchRate);

            // Join data
            return XCoodinateData
                .Concat(YCoodinateData)
                .Concat(PatternMatchRateData)
                .ToArray();
        }
    }
}
