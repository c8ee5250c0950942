using System;
using System.Collections.Generic;
using OBSCURAS.ExternalComm.Data.Pattern;
using OBSCURAS.ExternalComm.Commons;
using OpenCvSharp;

namespace OBSCURAS.ExternalComm.Data
{
    /// <summary>
    /// シャッティングIDごとの保持データ: the result of one shot, kept until the cutting device fetches it.
    /// </summary>
    public class InternalHoldingData
    {
        /// <summary>One barcode shot for the image synthesis.</summary>
        public class BarcodeShootingData
        {
            public Mat Image { get; set; }
            /// <summary>X of the image centre (×100 = µm).</summary>
            public int CenterXCoordinate { get; set; }
            /// <summary>Y of the image centre (×100 = µm).</summary>
            public int CenterYCoordinate { get; set; }
            /// <summary>Angle in 0.1°.</summary>
            public ushort Angle { get; set; }
        }

        private readonly Dictionary<int, BarcodeShootingData> _imageListForSynthesis = new Dictionary<int, BarcodeShootingData>();

        /// <summary>Result code sent to the cutting device (CommonValue.ShootingResultCode).</summary>
        public ushort ShootingResultCode { get; set; } = (ushort)CommonValue.ShootingResultCode.BeingCalculated;

        /// <summary>Result pattern data.</summary>
        public PatternBase PatternData { get; set; }

        /// <summary>Longest time up to the end of the analysis (10 ms).</summary>
        public ushort TimeUpToParsingEnd { get; set; }

        /// <summary>Whether the angle is detected (true) or the last angle is reused.</summary>
        public bool AngleFlag { get; set; } = true;

        /// <summary>Toggle cut: the image is turned by 180°.</summary>
        public bool ToggleFlag { get; set; }

        /// <summary>Times at which a result was set.</summary>
        private readonly List<DateTime> _detectionPatternTimeList = new List<DateTime>();

        public void AddDetectionPatternTimeList()
        {
            _detectionPatternTimeList.Add(DateTime.Now);
        }

        /// <summary>Stores a barcode shot under its image number; a second shot with the same number replaces the first.</summary>
        public void AddImageForSynthesis(ushort imageNum, BarcodeShootingData data)
        {
            _imageListForSynthesis[imageNum] = data;
        }

        public Dictionary<int, BarcodeShootingData> GetImageListForSynthesis()
        {
            return _imageListForSynthesis;
        }
    }
}
