// Compile-only placeholder for issue 3's OBSCURAS.Calibration.CalibrationZ (dropped at merge).
using OpenCvSharp;

namespace OBSCURAS.Calibration
{
    internal class CalibrationZ
    {
        public class CalibrationZDto
        {
            public PhotographicResult.ResultCode ResultCode { get; set; }
            public System.Numerics.Complex Before4Byte { get; set; }
        }
        public ImageProcessing.TemplateMatching.TemplateMathingDto DetectResult { get; }
        public static void Reset() { }
        public CalibrationZDto CalibrateZ(Mat source) { return new CalibrationZDto { ResultCode = PhotographicResult.ResultCode.CannotDetectPattern }; }
    }
}
