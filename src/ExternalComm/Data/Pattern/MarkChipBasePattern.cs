/*
 * Validates four values as X, Y, rotate angle and match rate for MarkChipBase and serialises them
 * back in that order. Null data returns after only the ID and size are set, so GetRData then
 * writes whatever PatternBase gave the fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using OBSCURAS.ExternalComm.Commons;

namespace OBSCURAS.ExternalComm.Data.Pattern
{
    public class MarkChipBasePattern : PatternBase
    {
        public MarkChipBasePattern(List<int> data)
        {
            PatternID = (ushort)CommonValue.PatternID.MarkChipBase;
            DataSize = 12;

            if (data == null)
            {
                return;
            }
            // A list of any length but four throws before any field is touched.
            if (data.Count != 4)
            {
                throw new Exception("rData Invalid");
            }

            XCoodinate = data[0];
            YCoodinate = data[1];
            // Angle range is 0..3599. If this check fails, X and Y were already assigned, but the
            // throw means the instance is never returned.
            if (0 <= data[2] && data[2] <= 3599)
            {
                RotateAngle = (ushort)(data[2] & 0xFFFF);
            }
            else
            {
                throw new Exception("rData Invalid");
            }

            if (1 <= data[3] && data[3] <= 100)
            {
                PatternMatchRate = (ushort)(data[3] & 0xFFFF);
            }
            else
            {
                throw new Exception("rData Invalid");
            }
        }

        public override byte[] GetRData()
        {
            var XCoodinateData = BitConverter.GetBytes(XCoodinate);
            var YCoodinateData = BitConverter.GetBytes(YCoodinate);
            var RotateAngleData = BitConverter.GetBytes(RotateAngle);
            var PatternMatchRateData = BitConverter.GetBytes(PatternMatchRate);

            // Join data
            return XCoodinateData
                .Concat(YCoodinateData)
                .Concat(RotateAngleData)
                .Concat(PatternMatchRateData)
                .ToArray();
        }
    }
}
