/*
 * Reads X, Y, rotate angle and match rate from a four-item list for OutLowRight and writes them
 * back out as bytes in the same order. Invalid input throws a plain Exception with the message
 * rData Invalid; null input is accepted and leaves the fields at PatternBase's starting values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using OBSCURAS.ExternalComm.Commons;

namespace OBSCURAS.ExternalComm.Data.Pattern
{
    public class OutLowRightPattern : PatternBase
    {
        public OutLowRightPattern(List<int> data)
        {
            PatternID = (ushort)CommonValue.PatternID.OutLowRight;
            DataSize = 12;

            if (data == null)
            {
                return;
            }
            if (data.Count != 4)
            {
                throw new Exception("rData Invalid");
            }

            XCoodinate = data[0];
            YCoodinate = data[1];
            // Example: angle 1800 is kept as 1800; 3600 throws.
            if (0 <= data[2] && data[2] <= 3599)
            {
                RotateAngle = (ushort)(data[2] & 0xFFFF);
            }
            else
            {
                throw new Exception("rData Invalid");
            }

            // Rate bounds are inclusive: 1 and 100 both pass.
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
            // GetBytes uses BitConverter's host byte order.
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
