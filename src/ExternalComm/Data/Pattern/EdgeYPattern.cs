/*
 * Reads Y and a judged-by-user value from a two-item list, then serialises Y, then a four-byte
 * zero, then the judge bytes unless the value is 9.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using OBSCURAS.ExternalComm.Commons;

namespace OBSCURAS.ExternalComm.Data.Pattern
{
    class EdgeYPattern : PatternBase
    {
        public EdgeYPattern(List<int> data)
        {
            PatternID = (ushort)CommonValue.PatternID.YEdge;
            DataSize = 10;

            if (data == null)
            {
                return;
            }
            // Any count but two throws.
            if (data.Count != 2)
            {
                throw new Exception("rData Invalid");
            }

            YCoodinate = data[0];
            JudgedByUser = (ushort)(data[1] & 0xFFFF);
        }

        public override byte[] GetRData()
        {
            // Y goes in the first slot, named XCoodinateData, and the second slot is always zero;
            // for example, Y=80 yields 80, 0, judge.
            var XCoodinateData = BitConverter.GetBytes(YCoodinate);
            var YCoodinateData = BitConverter.GetBytes(0);
            var JudgementUserData = JudgedByUser != 9 ?
                BitConverter.GetBytes(JudgedByUser) : new byte[0];

            // Join data
            return XCoodinateData
                .Concat(YCoodinateData)
                .Concat(JudgementUserData)
                .ToArray();
        }
    }
}
