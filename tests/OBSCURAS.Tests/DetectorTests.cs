/*
 * Runs the mark, edge, ID bar and calibration detectors on images drawn in code and checks each
 * result code, position and angle against values worked out from the drawing. On the default
 * 800x600 canvas at 40 µm/px, a mark centred at (500, 250) lies 100 px right of and 50 px above
 * (400, 300), so it is expected at (4000, 2000). The tests set shared singletons (PixelData,
 * CutDeviceJson, ModelJson) and write a settings file before calling the detectors. The jobs
 * region checks marks that should be found; the rules region checks refusals and the helpers for
 * corner picks, padding, quartic roots and pattern bytes.
 */
using OBSCURAS.Calibration;
using OBSCURAS.ExternalComm.Commons;
using OBSCURAS.ExternalComm.Data;
using OBSCURAS.ExternalComm.Data.Pattern;
using OBSCURAS.ImageProcessing;
using OBSCURAS.Json;
using OBSCURAS.Mark;
using OBSCURAS.Properties;
using OpenCvSharp;
using PhotographicResult;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using static OBSCURAS.Mark.DetectEdge;

namespace OBSCURAS.Tests
{
    /// <summary>
    /// The detection jobs on synthetic 800x600 images at 40 µm/px, called as MdlFunctionLogic calls them.
    /// Results are µm from the image centre (Y up) and 0.1°.
    /// </summary>
    public class DetectorTests
    {
        /// <summary>
        /// Every matching call uses normalized correlation coefficient scores, where 1 is a perfect
        /// match; the thresholds passed with it come from Settings.
        /// </summary>
        private const TemplateMatchModes CCoeff = TemplateMatchModes.CCoeffNormed;
        private static Settings S => Settings.Default;

        /// <summary>
        /// xUnit builds a new instance for each test, so the pixel size is set to 40 µm before
        /// every test; PixelData is reached through GetInstance, so the value also stays set after
        /// the test.
        /// </summary>
        public DetectorTests() => PixelData.GetInstance().OnePixelSize_um = 40;

        private static Mat Canvas(Scalar background, int w = 800, int h = 600) => new Mat(h, w, MatType.CV_8UC3, background);

        /// <summary>Filled box of size w x h centred at (cx, cy), turned deg counter-clockwise.</summary>
        private static Mat Box(Mat m, double cx, double cy, double w, double h, double deg = 0, Scalar? color = null)
        {
            // With image Y pointing down, a positive RotatedRect angle turns the box clockwise on
            // screen, so the angle is negated to turn it counter-clockwise; the corners are
            // rounded to whole pixels for FillConvexPoly, and the colour defaults to black.
            var pts = new RotatedRect(new Point2f((float)cx, (float)cy), new Size2f(w, h), (float)-deg).Points();
            Cv2.FillConvexPoly(m, pts.Select(p => new Point(Math.Round(p.X), Math.Round(p.Y))), color ?? Scalar.Black, LineTypes.AntiAlias);
            return m;
        }

        /// <summary>
        /// Any result code but NoProblem fails first; then X and Y must lie within tol µm of the
        /// expected point (1 px at 40 µm/px by default), and the angle within 5 tenths, ±0.5°, of
        /// the expected value.
        /// </summary>
        private static void AssertAt(DetectResultDto r, int x, int y, double angle = 0, int tol = 40)
        {
            Assert.Equal(ResultCode.NoProblem, r.ResultCode);
            Assert.InRange(r.X, x - tol, x + tol);
            Assert.InRange(r.Y, y - tol, y + tol);
            Assert.InRange(r.Angle, angle - 5, angle + 5);
        }

        #region jobs

        [Fact]
        public void SquareBase_FindsTurnedSquareAndItsAngle()
        {
            using var img = Box(Canvas(Scalar.White), 500, 250, 200, 200, 10);
            var mark = new DetectSquareMark { AngleFlag = true };
            var r = mark.BaseMarkTemplateMatching(img, mark.Template, CCoeff, S.SquareTemplateMatchingThreshold, S.SquareAreaMin, S.SquareAreaMax, true);
            // Centre (500, 250) is 100 px right of and 50 px above (400, 300), so (4000, 2000) µm,
            // and the 10° turn is expected as 100.
            AssertAt(r, 4000, 2000, 100);
        }

        [Fact]
        public void SquareProcess_FindsSquare()
        {
            using var img = Box(Canvas(Scalar.White), 500, 250, 200, 200);
            var mark = new DetectSquareMark { AngleFlag = false };
            var r = mark.MarkTemplateMatching(img, mark.Template, CCoeff, S.SquareTemplateMatchingThreshold, S.SquareAreaMin, S.SquareAreaMax, false, false);
            AssertAt(r, 4000, 2000);
        }

        [Fact]
        public void MarkChipBase_FindsChipTurnedClockwise()
        {
            using var img = Box(Canvas(Scalar.White), 300, 350, 200, 150, -10);
            var mark = new DetectMarkChip { AngleFlag = true };
            var r = mark.BaseMarkTemplateMatching(img, mark.Template, CCoeff, S.SquareTemplateMatchingThreshold, S.SquareAreaMin, S.SquareAreaMax, true);
            // At (300, 350) the chip is 100 px left of and 50 px below the centre, so (-4000,
            // -2000); the 10° clockwise turn is expected as 350°, 3500, not as a negative angle.
            AssertAt(r, -4000, -2000, 3500);
        }

        [Fact]
        public void MarkChipProcess_FindsChip()
        {
            using var img = Box(Canvas(Scalar.White), 300, 350, 200, 150);
            var mark = new DetectMarkChip { AngleFlag = false };
            var r = mark.MarkTemplateMatching(img, mark.Template, CCoeff, S.SquareTemplateMatchingThreshold, S.SquareAreaMin, S.SquareAreaMax, false, false);
            AssertAt(r, -4000, -2000);
        }

        /// <summary>
        /// Disc Ø200 at the centre with a light 50 px square 50 px from its centre, in the given direction (CCW
        /// from up); the cutting device's model is mounted at mount degrees, added to the angle.
        /// </summary>
        [Theory]
        [InlineData(0, 0, 0)]
        [InlineData(90, 0, 900)]
        [InlineData(180, 0, 1800)]
        [InlineData(270, 90, 0)]
        [InlineData(30, 0, 300)]
        public void CircleBase_FindsCircleAndSquareDirection(double deg, double mount, double expected)
        {
            // Registers one cutting device of model M whose MountAngle is mount; both singletons
            // keep these roots after the test.
            CutDeviceJson.GetInstance().CutDeviceRootItem = new CutDeviceRoot { CutDevice = { new CutDevice { Model = "M" } } };
            ModelJson.GetInstance().ModelRootItem = new ModelRoot { Model = { new Model { ModelName = "M", MountAngle = mount } } };
            using var img = Canvas(Scalar.White);
            Cv2.Circle(img, 400, 300, 100, Scalar.Black, -1);
            double rad = deg * Math.PI / 180;
            // The light square sits 50 px from the disc centre, deg counter-clockwise from up: for
            // 90° it is at (350, 300), left of the centre, and 900 is expected; for 270° with
            // mount 90 the sum, 360°, is expected as 0.
            Box(img, 400 - 50 * Math.Sin(rad), 300 - 50 * Math.Cos(rad), 50, 50, deg, Scalar.White);
            var mark = new DetectCircleAngleMark { AngleFlag = true };
            // The match threshold is a fixed 0.5 here, not a setting, and the disc centre (400,
            // 300) gives (0, 0).
            AssertAt(mark.TemplateMatching(img, CCoeff, 0.5), 0, 0, expected);
        }

        [Fact]
        public void CircleProcess_FindsCircle()
        {
            using var img = Canvas(Scalar.White);
            Cv2.Circle(img, 500, 250, 100, Scalar.Black, -1);
            var mark = new DetectCircleMark { AngleFlag = false };
            // A Ø200 disc covers about 31416 px², which is above the CircleAreaMin that
            // CircleProcess_MarkUnderAreaLimitIsNotFound tests against.
            var r = mark.MarkTemplateMatching(img, mark.Template, CCoeff, S.CircleTemplateMatchingThreshold, S.CircleAreaMin, S.CircleAreaMax, true, false);
            AssertAt(r, 4000, 2000);
        }

        [Fact]
        public void CircleOtherSize_Finds5mmCircle()
        {
            using var img = Canvas(Scalar.White);
            Cv2.Circle(img, 300, 400, 50, Scalar.Black, -1);
            var mark = new DetectCircleMarkMultiSize(CommonValue.PatternID.CircleTrimMark_Size5mm) { AngleFlag = false };
            // This mark passes its own area limits rather than the Settings' ones; the Ø100 disc,
            // about 7854 px², sits at (300, 400), 100 px left of and 100 px below the centre, so
            // (-4000, -4000).
            var r = mark.MarkTemplateMatching(img, mark.Template, CCoeff, S.CircleTemplateMatchingThreshold, mark.CircleAreaMin, mark.CircleAreaMax, true, false);
            AssertAt(r, -4000, -4000);
        }

        /// <summary>Black image, white object whose lower-left corner is at (300,400), turned 10° CCW about it.</summary>
        private static Mat CornerLowLeft()
        {
            // c and s are the x and y steps of a 2000 px side turned 10° (π/18); stepping right by
            // c and up by s tilts the bottom side counter-clockwise. The other three corners lie
            // far outside the 800x600 image, so only the lower-left one shows.
            double c = Math.Cos(Math.PI / 18) * 2000, s = Math.Sin(Math.PI / 18) * 2000;
            var img = Canvas(Scalar.Black);
            Cv2.FillConvexPoly(img, new[] { new Point(300, 400), new Point(300 + c, 400 - s), new Point(300 + c - s, 400 - s - c), new Point(300 - s, 400 - c) }, Scalar.White);
            return img;
        }

        [Fact]
        public void CornerEdge_FindsCornerAndAngle()
        {
            using var img = CornerLowLeft();
            var r = new DetectEdge { AngleFlag = true }.DetectCornerEdgeRGB(img, CommonValue.PatternID.EdgeLowLeft);
            // (300, 400) is 100 px left of and below the centre, so (-4000, -4000), and 10° is
            // expected as 100; the tolerance is 80 µm, 2 px.
            AssertAt(r, -4000, -4000, 100, 80);
        }

        [Theory]
        [InlineData(true, 0, 350, 800, 250, 0, -2000)]
        [InlineData(false, 500, 0, 300, 600, 4000, 0)]
        public void LineEdge_FindsEdgeOnCentreLine(bool xAxis, int x, int y, int w, int h, int ex, int ey)
        {
            using var img = Canvas(Scalar.Black);
            // Each image has one black-to-white boundary: in the first case the white band starts
            // at row 350, 50 px below the centre, so Y -2000 with X 0; in the second it starts at
            // column 500, so X 4000.
            img[new Rect(x, y, w, h)].SetTo(Scalar.White);
            var r = new DetectEdge { AngleFlag = true }.DetectLineEdgeRGB(img, xAxis ? EdgeAxis.X : EdgeAxis.Y);
            AssertAt(r, ex, ey, 0, 80);
        }

        /// <summary>The calibration mark (ring Ø240, 12 px stroke, with a cross), centred at (cx, cy).</summary>
        private static Mat CalibrationMark(int cx, int cy, int w = 800)
        {
            var img = Canvas(Scalar.White, w);
            // Radius 114 with a 12 px stroke inks from 108 to 120 px out, giving the Ø240 outside;
            // the cross lines end at the ring's middle radius.
            Cv2.Circle(img, cx, cy, 114, Scalar.Black, 12);
            Cv2.Line(img, cx - 114, cy, cx + 114, cy, Scalar.Black, 12);
            Cv2.Line(img, cx, cy - 114, cx, cy + 114, Scalar.Black, 12);
            return img;
        }

        /// <summary>
        /// Two shots 200 µm apart along X, the second against the travel (left). The start line lies 125 px
        /// from the base point, the ID lines follow it every 57.5 px; shot 0 lies 5 px further on in the
        /// mosaic and covers the other. The last line lies 12 px short of its place, so the search finds
        /// most of it behind the probe.
        /// </summary>
        [Fact]
        public void IDBar_ReadsBitsOverTwoShots()
        {
            // The analyzer reads IsSaved from the data folder's AppSetting.json.
            Directory.CreateDirectory(CommonValue.ALLUSER_PROFILE_FOLDER);
            File.WriteAllText(Path.Combine(CommonValue.ALLUSER_PROFILE_FOLDER, CommonValue.SETTINGFILE_NAME), "{\"AppSetting\":{\"IsSaved\":false}}");
            // The expected ID is the sum of 1 << n over these bits: 1 + 2 + 8 + 16 + 128 + 4096 +
            // 33554432 = 33558683.
            int[] bits = { 0, 1, 3, 4, 7, 12, 25 };
            var shots = new Dictionary<int, InternalHoldingData.BarcodeShootingData>();
            for (int i = 0; i < 2; i++)
            {
                var img = Canvas(Scalar.White, 3200, 640);
                foreach (int n in bits)
                {
                    // Each bit is a black 16 px column starting at 1622 plus 57.5·n cut to an
                    // integer, so bit 1 starts at 1679 and bit 4 at 1852 in shot 1; shot 0 moves
                    // each 5 px left, and bit 25 starts 12 px short, at 3047 in shot 1 and 3042 in
                    // shot 0.
                    img[new Rect(1622 + (int)(57.5 * n) - 5 * (1 - i) - (n == 25 ? 12 : 0), 0, 16, 640)].SetTo(Scalar.Black);
                }
                // Shot 0's centre X is -10 and shot 1's -12; Y is 0 for both, so the shots differ
                // only along X.
                shots[i] = new InternalHoldingData.BarcodeShootingData { Image = img, CenterXCoordinate = -10 - 2 * i, CenterYCoordinate = 0 };
            }
            var r = new BarcodeAnalyzer().Analyze(shots);
            Assert.Equal(ResultCode.Success, r.ResultCode);
            Assert.Equal(AnalysisStatus.Success, r.Status);
            Assert.Equal(bits.Sum(n => 1 << n), r.IDData);
        }

        #endregion

        #region rules

        [Fact]
        public void CornerEdge_WrongCornerPatternIsNotDetected()
        {
            using var img = CornerLowLeft();
            // This is the image that CornerEdge_FindsCornerAndAngle reads, but the request is for
            // the upper-right corner, which lies outside the view, and the detector gives
            // CannotDetectPattern rather than another corner.
            var r = new DetectEdge { AngleFlag = true }.DetectCornerEdgeRGB(img, CommonValue.PatternID.EdgeUpRight);
            Assert.Equal(ResultCode.CannotDetectPattern, r.ResultCode);
        }

        [Fact]
        public void CornerEdge_CornersOutsideImageAreNotDetected()
        {
            // A black square turned 45° over the whole view: corners at (-50,300), (400,-150), (850,300), (400,750).
            using var img = Box(Canvas(Scalar.White), 400, 300, 636, 636, 45);
            // Half the diagonal is 636/√2, about 450 px, which puts each corner past an image
            // edge.
            var r = new DetectEdge { AngleFlag = true }.DetectCornerEdgeRGB(img, CommonValue.PatternID.EdgeLowLeft);
            Assert.Equal(ResultCode.CannotDetectPattern, r.ResultCode);
        }

        [Fact]
        public void CircleProcess_MarkUnderAreaLimitIsNotFound()
        {
            // Ø150: 17671 px², under CircleAreaMin (20000), though the template still matches.
            using var img = Canvas(Scalar.White);
            Cv2.Circle(img, 500, 250, 75, Scalar.Black, -1);
            var mark = new DetectCircleMark { AngleFlag = false };
            var r = mark.MarkTemplateMatching(img, mark.Template, CCoeff, S.CircleTemplateMatchingThreshold, S.CircleAreaMin, S.CircleAreaMax, true, false);
            Assert.Equal(ResultCode.CannotDetectPattern, r.ResultCode);
        }

        [Fact]
        public void CircleProcess_DoesNotTakeCircleBaseMark()
        {
            using var img = Canvas(Scalar.White);
            Cv2.Circle(img, 500, 250, 100, Scalar.Black, -1);
            // A white 50 px square in the upper half of the disc makes the circle base mark, which
            // the process mark turns down with NoMarkCircleOrCenter rather than
            // CannotDetectPattern.
            Box(img, 500, 200, 50, 50, 0, Scalar.White);
            var mark = new DetectCircleMark { AngleFlag = false };
            var r = mark.MarkTemplateMatching(img, mark.Template, CCoeff, S.CircleTemplateMatchingThreshold, S.CircleAreaMin, S.CircleAreaMax, true, false);
            Assert.Equal(ResultCode.NoMarkCircleOrCenter, r.ResultCode);
        }

        [Fact]
        public void CalibrationXY_MarkBeyondAdjustmentRange()
        {
            // 520 px right of the centre of a 1400 px wide image; the limit is OutOfRangeThreshold (500 px).
            using var img = CalibrationMark(1220, 300, 1400);
            var r = new CalibrationXY().CalibrateXY(img);
            Assert.Equal(ResultCode.OutOfAdjustmentRange, r.ResultCode);
        }

        [Fact]
        public void Contour_CornerPointPicksUseLeftHalfAndTwoPixelTolerance()
        {
            // Left half of the rect, smallest Y, then smallest X.
            var left = new List<Point> { new Point(80, 10), new Point(20, 30), new Point(10, 30), new Point(10, 90) };
            // (80, 10) lies in the right half and is left out; of the rest the smallest Y, 30, is
            // held by (20, 30) and (10, 30), and the smaller X gives (10, 30).
            Assert.Equal(new Point(10, 30), Contour.MinXMinYInLeftMidPoint(left, new Rect(0, 0, 100, 100)));
            // Points within 2 px of the smallest X form one column; its smallest Y is taken.
            var column = new List<Point> { new Point(10, 50), new Point(11, 5), new Point(30, 0) };
            // X 10 and 11 are within 2 px of the smallest X, so they form the column, and (11, 5)
            // wins though (30, 0) has a smaller Y.
            Assert.Equal(new Point(11, 5), Contour.MinYInMinXCoordinates(column));
        }

        [Fact]
        public void AddSpace_KeepsRegionAtImageEdgeWithMargin()
        {
            // The bottom-right region, cut out with a 5 px margin and padded back in black, gives the image again.
            using var img = Canvas(Scalar.Black, 100, 100);
            img[new Rect(80, 80, 20, 20)].SetTo(Scalar.White);
            using var padded = BasicProcessing.AddSpace(img, new Rect(80, 80, 20, 20), Scalar.Black, 5);
            // A norm of 0 means every pixel of the padded image equals the original's, so its size
            // and placement match the 100x100 source.
            Assert.Equal(0, Cv2.Norm(img, padded));
        }

        [Fact]
        public void QuarticEquation_GivesRealPartsOfRoots()
        {
            // Default coefficients (E = 50): x⁴ + x³ + x² + x + 50 = 54 has the roots 1, -1.6506 and -0.1747 ± 1.5469i.
            var roots = new Equation.QuarticEquation(54).SolveQuarticEquation().OrderBy(x => x).ToArray();
            // The complex pair gives its real part twice, so four values come back; x = 1 checks:
            // 1 + 1 + 1 + 1 + 50 = 54.
            Assert.Equal(new[] { -1.6506, -0.1747, -0.1747, 1.0 }, roots.Select(x => Math.Round(x, 4)));
        }

        [Fact]
        public void Pattern_ByteLayoutAndUnknownId()
        {
            var square = PatternBase.GetPattern(CommonValue.PatternID.SquareTrimMarkBase, new List<int> { 4000, -2000, 100, 99 });
            Assert.Equal(13, square.PatternID);
            // The data is X and Y as 4-byte integers, as BitConverter gives them, then 100 and 99
            // as 2-byte little-endian values; the PatternID is 13.
            Assert.Equal(BitConverter.GetBytes(4000).Concat(BitConverter.GetBytes(-2000)).Concat(new byte[] { 100, 0, 99, 0 }), square.GetRData());
            var circle = PatternBase.GetPattern(CommonValue.PatternID.CircleTrimMark_Size5mm, new List<int> { 1, 2, 50 });
            Assert.Equal((ushort)CommonValue.PatternID.CircleTrimMark_Size5mm, circle.PatternID);
            // For the 5 mm circle and the QR code, DataSize must equal the byte count GetRData
            // returns.
            Assert.All(new[] { circle, PatternBase.GetPattern(CommonValue.PatternID.QRCode, new List<int> { 1, 2 }) }, p => Assert.Equal(p.GetRData().Length, p.DataSize));
            // An angle of 3600, a full turn in tenths of a degree, makes GetPattern throw;
            // Assert.Throws requires exactly Exception, not a subclass.
            Assert.Throws<Exception>(() => PatternBase.GetPattern(CommonValue.PatternID.SquareTrimMarkBase, new List<int> { 0, 0, 3600, 99 }));
            var unknown = PatternBase.GetPattern((CommonValue.PatternID)99, new List<int> { 1 });
            // An undefined ID, 99, gives a StillPattern with no data instead of an exception.
            Assert.IsType<StillPattern>(unknown);
            Assert.Empty(unknown.GetRData());
        }

        #endregion
    }
}
