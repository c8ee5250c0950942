/*
 * Holds the fixed paths and file names of the program and the enums whose numbers are exchanged
 * with the cutting device, plus a lookup from a pattern ID to the diameter of its circle trim
 * mark. The folder strings are computed once, when the class is first used.
 */
using System;
using System.IO;

namespace OBSCURAS.ExternalComm.Commons
{
    /// <summary>
    /// Values shared by the MDL communication and the detectors.
    /// </summary>
    public static class CommonValue
    {
        /// <summary>Data folder for all users (C:\ProgramData\GALTENEX_OBSCURAS on Windows).</summary>
        public static readonly string ALLUSER_PROFILE_FOLDER =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "GALTENEX_OBSCURAS");

        /// <summary>Folder of the saved images, under ALLUSER_PROFILE_FOLDER.</summary>
        public const string IMAGE_SAVE_FOLDER = "Images";

        /// <summary>Folder of the program.</summary>
        public static readonly string PROGRAM_FILE_FOLDER = Path.GetDirectoryName(typeof(CommonValue).Assembly.Location);

        /// <summary>Application setting file name.</summary>
        public const string SETTINGFILE_NAME = "AppSetting.json";

        /// <summary>Pattern IDs as they are sent on the wire.</summary>
        public enum PatternID : ushort
        {
            /// <summary>
            /// Backed by ushort, so each ID fits the two bytes the status reply writes; Still (0)
            /// is what that reply sends while no pattern data exists. IDs 1 to 8 carry the same
            /// numbers as KeyPattern, so a cast between the two enums keeps the corner.
            /// </summary>
            Still = 0,
            OutLowLeft = 1,
            OutLowRight = 2,
            OutUpLeft = 3,
            OutUpRight = 4,
            InLowLeft = 5,
            InLowRight = 6,
            InUpLeft = 7,
            InUpRight = 8,
            OutMiddle = 9,
            InMiddle = 10,
            CircleTrimMarkBase = 11,
            CircleTrimMark = 12,
            SquareTrimMarkBase = 13,
            SquareTrimMark = 14,
            MarkChipBase = 15,
            MarkChip = 16,
            EdgeLowLeft = 20,
            EdgeLowRight = 21,
            EdgeUpLeft = 22,
            EdgeUpRight = 23,
            XEdge = 24,
            YEdge = 25,
            IDCode = 30,
            QRCode = 31,
            /// <summary>
            /// There is no 10 mm member here: the 10 mm circle uses CircleTrimMark and gets its
            /// size from the default branch of GetCircleTrimMarkSize.
            /// </summary>
            CircleTrimMark_Size3mm = 40,
            CircleTrimMark_Size4mm = 41,
            CircleTrimMark_Size5mm = 42,
            CircleTrimMark_Size6mm = 43,
            CircleTrimMark_Size7mm = 44,
            CircleTrimMark_Size8mm = 45,
            CircleTrimMark_Size9mm = 46,
            CircleTrimMark_Size11mm = 47,
            CircleTrimMark_Size12mm = 48,
            CB = 50,
            FIBC = 51,
            CalibrationPattern = 100,
        }

        /// <summary>Result codes sent to the cutting device; the same numbers as PhotographicResult.ResultCode.</summary>
        public enum ShootingResultCode : ushort
        {
            NoProblem = 0,
            BeingCalculated = 1,
            CameraError = 2,
            /// <summary>
            /// InvalidData (3) has no member in PhotographicResult.ResultCode; every other number
            /// names the same result in both enums.
            /// </summary>
            InvalidData = 3,
            NoData = 4,
            CannotDetectPattern = 5,
            DetectDuplicatePatterns = 6,
            NoMarkCircleOrCenter = 7,
            OutOfAdjustmentRange = 8,
            OutOfPosition = 9,
            OutOfForcus = 10,
            BrightnessIsNotAppropriate = 11,
            ConnectionError = 12,
            UserNG = 13,
        }

        public enum Endian
        {
            Little,
            Big,
        }

        /// <summary>
        /// Diameter in mm of the circle trim mark of a pattern (10 for the standard circle).
        /// </summary>
        public static double GetCircleTrimMarkSize(PatternID patternID)
        {
            // For example CircleTrimMark_Size11mm (47) gives 11, while CircleTrimMark (12), Still
            // or any corner pattern gives 10 through the default branch.
            switch (patternID)
            {
                case PatternID.CircleTrimMark_Size3mm: return 3;
                case PatternID.CircleTrimMark_Size4mm: return 4;
                case PatternID.CircleTrimMark_Size5mm: return 5;
                case PatternID.CircleTrimMark_Size6mm: return 6;
                case PatternID.CircleTrimMark_Size7mm: return 7;
                case PatternID.CircleTrimMark_Size8mm: return 8;
                case PatternID.CircleTrimMark_Size9mm: return 9;
                case PatternID.CircleTrimMark_Size11mm: return 11;
                case PatternID.CircleTrimMark_Size12mm: return 12;
                // CB falls through to the FIBC case, so both give 20.
                case PatternID.CB:
                case PatternID.FIBC: return 20;
                default: return 10;
            }
        }
    }
}
