using OBSCURAS.Calibration;
using OBSCURAS.Mark;
using OpenCvSharp;
using PhotographicResult;
using Xunit;

namespace OBSCURAS.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void SquareBase()
        {
            PixelData.GetInstance().OnePixelSize_um = 40;
            using var img = new Mat(600, 800, MatType.CV_8UC3, Scalar.White);
            Cv2.Rectangle(img, new Rect(400, 150, 200, 200), Scalar.Black, -1);
            var mark = new DetectSquareMark { AngleFlag = true };
            var r = mark.BaseMarkTemplateMatching(img, mark.Template, TemplateMatchModes.CCoeffNormed, 0.6, 25000, 60000, true);
            Assert.Equal(ResultCode.NoProblem, r.ResultCode);
            Assert.Equal(4000, r.X);
            Assert.Equal(2000, r.Y);
            Assert.Equal(0, r.Angle);
        }
    }
}
