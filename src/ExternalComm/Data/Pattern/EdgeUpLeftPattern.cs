/*
 * Validates and stores X, Y, rotate angle and a judged-by-user value for the EdgeUpLeft pattern,
 * then serialises X, Y and angle followed by the judge bytes. The judge field is skipped in the
 * output when it equals 9, which makes the result shorter than for any other judge value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using OBSCURAS.ExternalComm.Commons;

namespace OBSCURAS.ExternalComm.Data.Pattern
{
    public class EdgeUpLeftPattern : PatternBase
    {
        public EdgeUpLeftPattern(List<int> data)
        {
            PatternID = (ushort)CommonValue.PatternID.EdgeUpLeft;
            DataSize = 12;

            if (data == null)
            {
                return;
            }
            // Count is tested before indexing, so a three-item list throws this message rather
            // than an index error.
            if (data.Count != 4)
            {
                throw new Exception("rData Invalid");
            }

            XCoodinate = data[0];
            YCoodinate = data[1];
            // Example: 3599 passes, 3600 throws.
            if (0 <= data[2] && data[2] <= 3599)
            {
                RotateAngle = (ushort)(data[2] & 0xFFFF);
            }
            else
            {
                throw new Exception("rData Invalid");
            }
            JudgedByUser = (ushort)(data[3] & 0xFFFF);
        }

        public override byte[] GetRData()
        {
            var XCoodinateData = BitConverter.GetBytes(XCoodinate);
            var YCoodinateData = BitConverter.GetBytes(YCoodinate);
            var RotateAngleData = BitConverter.GetBytes(RotateAngle);
            var JudgementUserData = JudgedByUser != 9 ?
                BitConverter.GetBytes(JudgedByUser) : new byte[0];

            // Join data
            return XCoodinateData
                .Concat(YCoodinateData)
                .Concat(RotateAngleData)
                .Concat(JudgementUserData)
                .ToArray();
        }
    }
}
