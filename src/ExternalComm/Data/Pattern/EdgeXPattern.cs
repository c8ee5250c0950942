/*
 * Reads X and a judged-by-user value from a two-item list, then serialises a four-byte zero, then
 * X, then the judge bytes unless the value is 9.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using OBSCURAS.ExternalComm.Commons;

namespace OBSCURAS.ExternalComm.Data.Pattern
{
    class EdgeXPattern : PatternBase
    {
        public EdgeXPattern(List<int> data)
        {
            PatternID = (ushort)CommonValue.PatternID.XEdge;
            DataSize = 10;

            if (data == null)
            {
                return;
            }
            if (data.Count != 2)
            {
                throw new Exception("rData Invalid");
            }

            XCoodinate = data[0];
            // Masked to 16 bits, with no range check.
            JudgedByUser = (ushort)(data[1] & 0xFFFF);
        }

        public override byte[] GetRData()
        {
            // X is written into the second slot, after a first slot that is always zero; for
            // example, X=150 yields 0, 150, judge.
            var XCoodinateData = BitConverter.GetBytes(0);
            var YCoodinateData = BitConverter.GetBytes(XCoodinate);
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
