using OBSCURAS.Calibration;
using OpenCvSharp;
using PhotographicResult;
using Xunit;

namespace OBSCURAS.Tests
{
    public class CalibrationZTests
    {
        // The calibration target (ring and crosshair) on an 800x600 white image, shifted dx right
        // and dy up, blurred with sigma blur.
        static Mat Target(int dx, int dy, int blur)
        {
            var img = new Mat(600, 800, MatType.CV_8UC3, Scalar.White);
            using var t = OpenCvSharp.Extensions.BitmapConverter.ToMat(Properties.Resources.CalibrationTemplate);
            using var t3 = t.Channels() == 4 ? t.CvtColor(ColorConversionCodes.BGRA2BGR) : t.Clone();
            t3.CopyTo(new Mat(img, new Rect(250 + dx, 150 - dy, 300, 300)));
            if (blur > 0) Cv2.GaussianBlur(img, img, new Size(0, 0), blur);
            return img;
        }

        [Fact]
        public void InFocusAndBlurredDiffer()
        {
            PixelData.GetInstance().OnePixelSize_um = 40;
            CalibrationZ.Reset();
            using var sharp = Target(0, 0, 0);
            using var blurred = Target(0, 0, 2);
            var ok = new CalibrationZ().CalibrateZ(sharp);
            var ng = new CalibrationZ().CalibrateZ(blurred);
            Assert.Equal(ResultCode.Ok, ok.ResultCode);
            Assert.True(ok.Before4Byte.Real > 0);
            // Out of focus sends the change of the focus value since the previous shot.
            Assert.Equal(ResultCode.OutOfForcus, ng.ResultCode);
            Assert.True(ng.Before4Byte.Real < -ok.Before4Byte.Real);
        }
    }
}
