/*
 * Parses a three-item list into X, Y and match rate for the InMiddle pattern, with no angle, and
 * serialises those three fields. Null data returns early; a count other than three, or a rate
 * outside 1..100, throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using OBSCURAS.ExternalComm.Commons;

namespace OBSCURAS.ExternalComm.Data.Pattern
{
    public class InMiddlePattern : PatternBase
    {
        public InMiddlePattern(List<int> data)
        {
            PatternID = (ushort)CommonValue.PatternID.InMiddle;
            DataSize = 10;

            if (data == null)
            {
                return;
            }
            // The count is checked first so that data[2] is never read from a shorter list.
            if (data.Count != 3)
            {
                throw new Exception("rData Invalid");
            }

            XCoodinate = data[0];
            YCoodinate = data[1];
            // Example: [5, -5, 1] is accepted, since only the rate is range-checked; [5, -5, 0]
            // throws.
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
            // Only X, Y and rate are joined below.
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
