using System;
using System.Linq;
using OBSCURAS.Calibration;
using OBSCURAS.Mark;
using OpenCvSharp;
using PhotographicResult;
using Xunit;

namespace OBSCURAS.Tests
{
    public class KeyMarkTests
    {
        // pid 7 (InUpLeft): notch bottom-right, M3 top-left; pid 5 (InLowLeft): notch top-right, M3 bottom-left.
        [Theory]
        [InlineData(7, 0, -1, -1)]
        [InlineData(7, 5, -1, -1)]
        [InlineData(7, -5, -1, -1)]
        [InlineData(5, 0, -1, 1)]
        [InlineData(5, 5, -1, 1)]
        public void KeyOriginAndAngle(int pid, double deg, int qx, int qy)
        {
            PixelData.GetInstance().OnePixelSize_um = 40;
            // A 200 px L (8 mm square, one 100 px quadrant cut away, opposite the M3 quadrant at
            // (qx, qy)), centred at (430, 280) and turned deg CCW.
            double t = deg * Math.PI / 180, cx = 430, cy = 280;
            Func<double, double, Point2d> turn = (x, y) => new Point2d(cx + x * Math.Cos(t) + y * Math.Sin(t), cy - x * Math.Sin(t) + y * Math.Cos(t));
            var l = new[] { (-1, -1), (1, -1), (1, 0), (0, 0), (0, 1), (-1, 1) }
                .Select(p => turn(-p.Item1 * qx * 100, -p.Item2 * qy * 100)).Select(p => new Point(p.X, p.Y)).ToArray();
            using var img = new Mat(600, 800, MatType.CV_8UC3, Scalar.White);
            Cv2.FillPoly(img, new[] { l }, Scalar.Black, LineTypes.AntiAlias);

            var mark = new DetectKeyMark((ushort)pid);
            mark.SelectTemplate();
            var r = mark.BaseMarkTemplateMatching(img, mark.Template, TemplateMatchModes.CCoeffNormed, 0.6, 25000, 60000, true);

            // The origin is the centre of the M3 quadrant, in µm from the image centre, Y up.
            var o = turn(qx * 50, qy * 50);
            Assert.Equal(ResultCode.NoProblem, r.ResultCode);
            Assert.InRange(r.X - (o.X - 400) * 40, -100, 100);
            Assert.InRange(r.Y + (o.Y - 300) * 40, -100, 100);
            Assert.InRange((r.Angle - deg * 10 + 5400) % 3600 - 1800, -10, 10);
        }
    }
}
