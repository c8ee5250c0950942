/*
 * Gathers the result vocabulary shared by detection, ID reading, edge detection and teaching:
 * status enums whose numbers go on the wire, and plain data holders passed from the detectors to
 * the senders. Only DetectResultDto has behaviour, a copy method.
 */
using OBSCURAS.ExternalComm.Commons;
using OpenCvSharp;

namespace PhotographicResult
{
    /// <summary>
    /// Result codes of a detection. NoProblem, Success and Ok are the same value: the detectors
    /// return NoProblem, the senders test Ok, other code tests Success. The numbers match
    /// CommonValue.ShootingResultCode.
    /// </summary>
    public enum ResultCode
    {
        NoProblem = 0,
        /// <summary>
        /// Since Success and Ok are aliases of NoProblem, a switch may name only one of the three,
        /// and converting the value to text can show any of their names.
        /// </summary>
        Success = NoProblem,
        Ok = NoProblem,
        BeingCalculated = 1,
        CameraError = 2,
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

    public static class DetectResultCode
    {
        /// <summary>
        /// A constant, so a test against DetectSuccess is the same test as one against NoProblem,
        /// Success or Ok.
        /// </summary>
        public const ResultCode DetectSuccess = ResultCode.NoProblem;
    }

    public enum AnalysisStatus
    {
        Success = 0,
        During = 1,
        Insufficient = 2,
        Failed = 3,
    }

    public enum TeachingResultCode
    {
        /// <summary>
        /// These numbers are not those of ResultCode: CameraError is 3 here and 2 there, so the two
        /// enums must not be cast into each other.
        /// </summary>
        NoProblem = 0,
        Stop = 1,
        UserCancel = 2,
        CameraError = 3,
        CameraMove = 4,
        NoOperation = 5,
    }

    /// <summary>
    /// Result of a mark or edge detection: X, Y in µm from the image centre, Angle in 0.1°,
    /// MatchingRate in %.
    /// </summary>
    public class DetectResultDto
    {
        public ResultCode ResultCode { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public double Angle { get; set; }
        public double MatchingRate { get; set; }
        public Point[][] Contours { get; set; }
        public double BinaryInvThreshold { get; set; }
        public ushort JudgedByUser { get; set; }

        public DetectResultDto Clone()
        {
            // The copy is shallow: it shares the Contours array with the original, so editing
            // points through one shows in the other, while assigning a new array to one does not.
            return (DetectResultDto)MemberwiseClone();
        }
    }

    public class DetectIDResult
    {
        public ResultCode ResultCode { get; set; }
        public AnalysisStatus Status { get; set; }
        public int IDData { get; set; }
    }

    public class DetectEdgeResultSource
    {
        public CommonValue.PatternID patternID { get; set; }
        public ushort shootingId { get; set; }
        public Mat source { get; set; }
        public DetectResultDto resultDto { get; set; }
        public double angle { get; set; }
    }

    public class TeachingData
    {
        public ushort ShootingID { get; set; }
        public ushort DetectionTotalNum { get; set; }
        public ushort DetectionNum { get; set; }
        public ushort TotalNum { get; set; }
        public ushort DataNum { get; set; }
    }

    public class TeachingResultData
    {
        public TeachingResultCode ResultCode { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public int Angle { get; set; }
    }
}
