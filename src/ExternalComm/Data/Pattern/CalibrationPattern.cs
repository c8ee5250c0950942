using OBSCURAS.Log;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using OBSCURAS.ExternalComm.Commons;

namespace OBSCURAS.ExternalComm.Data.Pattern
{
    /// <summary>
    /// Calibration point. It defaults to (0,0) before any input is read, so a null or short list
    /// still yields a point.
    /// </summary>
    public class CalibrationPattern : PatternBase
    {
        public CalibrationPattern(List<int> data)
        {
            PatternID = (ushort)CommonValue.PatternID.CalibrationPattern;
            DataSize = 8;
            XCoodinate = 0;
            YCoodinate = 0;

            // A null list keeps the (0,0) default and skips the coordinate log line.
            if (data == null)
            {
                //no data in set, so just do the default
                Loggg.Debug("data is null");
                return;
            }

            // Any count other than one or two keeps (0,0). Extra values are ignored rather than
            // rejected.
            if (data.Count == 2)
            {
                //if data contains 2 values, then first is X and 2nd is Y coordibates
                XCoodinate = data[0];
                YCoodinate = data[1];
            }
            else if (data.Count == 1)
            {
                //if data contains 1 value, then first is X and Y is set to 0
                XCoodinate = data[0];
                YCoodinate = 0;
            }

            Loggg.Debug($"CalibrationPattern:[{XCoodinate},{YCoodinate}]");
        }

        public override byte[] GetRData()
        {
            // Only X and Y are sent, in host byte order.
            var XCoodinateData = BitConverter.GetBytes(XCoodinate);
            var YCoodinateData = BitConverter.GetBytes(YCoodinate);

            // Join data
            var retdata = XCoodinateData
                .Concat(YCoodinateData)
                .ToArray();

            Loggg.Debug($"XCoodinate={XCoodinate}, YCoodinate={YCoodinate}");

            return retdata;
        }
    }
}
