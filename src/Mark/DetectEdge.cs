/*
 * Finds a corner or a straight edge of a marker in a camera image and reports its position in
 * micrometres, measured from the image centre. Each public Detect*RGB/HSV method reads the
 * adjustment condition to choose between the Otsu-named automatic binarisation and fixed-range
 * binarisation. It then preprocesses the image and hands the binary Mat to DetectCornerEdge or
 * DetectLineEdge. Those methods fill contour holes, paint small background pockets white and run
 * Hough line detection on a Canny edge image. Corner detection picks the crossing of two
 * orthogonal lines whose chosen quadrant is bright enough; line detection averages where the lines
 * cross a scan line through the image centre. The binary Mat is changed in place, and the result
 * carries the largest remaining contour and the threshold value.
 */
using OBSCURAS.ExternalComm.Commons;
using OBSCURAS.ImageProcessing;
using OBSCURAS.Json;
using OBSCURAS.Log;
using OpenCvSharp;
using PhotographicResult;
using System;
using System.Collections.Generic;
using System.Linq;

namespace OBSCURAS.Mark
{
    /// <summary>
    /// コーナーエッジ／ライン検出。
    /// </summary>
    class DetectEdge : DetectMarkBase
    {
        /// <summary>
        /// Pairs a contour's index in the array with its area, so the list can be sorted by area
        /// and still point back to the contour it came from.
        /// </summary>
        private class AreaData
        {
            public int Position { get; set; }
            public double Area { get; set; }
        }

        /// <summary>
        /// Gamma value applied at the end of RGB preprocessing; the HSV path uses a local gain of
        /// the same size.
        /// </summary>
        private const int CONST_GAMMMA = 3; //ガンマ値の初期値
        private const int K_SIZE = 41;      //メディアンブラーの初期値

        /// <summary>
        /// RGB 用前処理：グレースケール→メディアンブラー→ガンマ補正
        /// </summary>
        private Mat PreprocessingForRGB(Mat source)
        {
            // Grayscale, then a median blur with the kernel size from settings, then gamma. The
            // using blocks dispose both intermediates after Gamma returns, and the returned Mat
            // belongs to the caller, which disposes it with using.
            using (var grayScaleMat = BasicProcessing.ConvertToGray(source))
            using (var medianBluredMat = BasicProcessing.MedianBlur(grayScaleMat, Properties.Settings.Default.EdgeDetectBlurKSize))
            {
                return BasicProcessing.Gamma(medianBluredMat, CONST_GAMMMA);
            }
        }

        /// <summary>
        /// HSV 用前処理：メディアンブラー→HSV→チャンネル分割→先頭チャンネルにブラー→ガンマ補正
        /// </summary>
        private Mat PreprocessingForHSV(Mat source)
        {
            // The colour image is median-blurred before the HSV conversion, so the first blur runs
            // on all source channels. Only plane 0 of the split is kept, and it is blurred a
            // second time with a fixed kernel of 7.
            using (var medianBluredMat = BasicProcessing.MedianBlur(source, Properties.Settings.Default.EdgeDetectBlurKSize))
            using (var hsvImgMat = BasicProcessing.ConvertToHSV(medianBluredMat))
            {
                // Placeholder array only; Split replaces it through its out parameter.
                Mat[] hsvPlanes = new Mat[4];

                try
                {
                    Cv2.Split(hsvImgMat, out hsvPlanes);
                }
                catch (Exception ex)
                {
                    // A failing split is logged here rather than thrown to the caller.
                    Loggg.ExceptionError(ex.Message, ex);
                }

                using (var medianBluredHueMat = BasicProcessing.MedianBlur(hsvPlanes[0], 7))
                {
                    // Each split plane is disposed once the blurred copy of plane 0 exists; null
                    // entries are skipped by the null-conditional call.
                    foreach (var hsvPlane in hsvPlanes)
                        hsvPlane?.Dispose();
                    double gainHSV = 3;
                    return BasicProcessing.Gamma(medianBluredHueMat, gainHSV);
                }
            }
        }

        /// <summary>
        /// RGB用：コーナーエッジ判定
        /// </summary>
        public DetectResultDto DetectCornerEdgeRGB(Mat source, CommonValue.PatternID patternID)
        {
            // Defaults used when no adjustment condition is loaded: automatic threshold and a
            // range of 0.
            bool useOtsu = true;
            int detectionRange = 0;

            var cfg = SimpleAdjustmentConditionJson._SimpleAdjustmentCondition;
            if (cfg != null)
            {
                useOtsu = cfg.AutoAdjustmentDetectionArea;
                detectionRange = cfg.DetectionRange;
            }

            // Stays 128 on the fixed-range branch, because only the Otsu-named call writes it
            // through its out parameter. The value is passed into the result on either branch,
            // including failures.
            double autoThreshold = 128;

            using (var preResultMat = PreprocessingForRGB(source))
            {
                Mat binaryMat;
                // AutoAdjustmentDetectionArea true selects the automatic threshold; false
                // binarises with DetectionRange instead.
                if (useOtsu)
                    binaryMat = BasicProcessing.ConvertToBinaryByOtsu(preResultMat, out autoThreshold);
                else
                    binaryMat = BasicProcessing.ConvertToBinary(preResultMat, detectionRange);

                var edgePattern = ConvertPatternIDToEdgePatternEnum(patternID);
                // DetectCornerEdge changes binaryMat in place (fills and garbage removal); it is
                // disposed here once the result has been built.
                using (binaryMat)
                    return DetectCornerEdge(binaryMat, edgePattern, autoThreshold);
            }
        }

        /// <summary>
        /// HSV用：コーナーエッジ判定
        /// </summary>
        public DetectResultDto DetectCornerEdgeHSV(Mat source, CommonValue.PatternID patternID)
        {
            bool useOtsu = true;
            int detectionRange = 0;

            var cfg = SimpleAdjustmentConditionJson._SimpleAdjustmentCondition;
            if (cfg != null)
            {
                useOtsu = cfg.AutoAdjustmentDetectionArea;
                detectionRange = cfg.DetectionRange;
            }

            double autoThreshold = 128;

            // Same flow as DetectCornerEdgeRGB, except for the HSV preprocessing and the Inv
            // variants of the binarisation calls.
            using (var preResultMat = PreprocessingForHSV(source))
            {
                Mat binaryMat;
                if (useOtsu)
                    binaryMat = BasicProcessing.ConvertToBinaryInvByOtsu(preResultMat, out autoThreshold);
                else
                    binaryMat = BasicProcessing.ConvertToBinaryinv(preResultMat, detectionRange);

                var edgePattern = ConvertPatternIDToEdgePatternEnum(patternID);
                using (binaryMat)
                    return DetectCornerEdge(binaryMat, edgePattern, autoThreshold);
            }
        }

        /// <summary>
        /// コーナーエッジ判定
        /// </summary>
        private DetectResultDto DetectCornerEdge(Mat source, CornerEdgePattern pattern, double autoThreshold)
        {
            // 輪郭検出
            Point[][] preProcessingContours;
            HierarchyIndex[] _;
            // External retrieval returns only outer boundaries, so the filled draw that follows
            // (thickness -1) turns every hole inside a blob white before the contours are taken
            // again.
            Cv2.FindContours(source, out preProcessingContours, out _, RetrievalModes.External, ContourApproximationModes.ApproxSimple);

            // 白枠塗りつぶし
            Cv2.DrawContours(source, preProcessingContours, -1, Scalar.White, -1, LineTypes.Link8);

            // 再抽出
            Cv2.FindContours(source, out preProcessingContours, out _, RetrievalModes.External, ContourApproximationModes.ApproxSimple);

            // 二値画像の前処理
            Preprocessing2(source, preProcessingContours);

            // 再々抽出
            Cv2.FindContours(source, out preProcessingContours, out _, RetrievalModes.External, ContourApproximationModes.ApproxSimple);

            // 検出
            var resultDetectionEdge = GetResultDetectionCornerEdge(source, pattern);
            // Failure codes are passed through with zero position and angle and no contours, but
            // the threshold is still reported.
            if (resultDetectionEdge.ResultCode != PhotographicResult.ResultCode.NoProblem)
            {
                Loggg.Error("Edge Detect Error");
                return CreateResult(resultDetectionEdge.ResultCode, 0, 0, 0, 0, null, autoThreshold);
            }

            // マーカーエリア輪郭を選択
            preProcessingContours = selectedTargetAreaContours(preProcessingContours);

            Loggg.Info($"rData:(x = {resultDetectionEdge.Intersection.X}, y = {resultDetectionEdge.Intersection.Y}), Angle = {resultDetectionEdge.Angle}");

            // The int casts truncate any fractional part of the position.
            return CreateResult(
                resultDetectionEdge.ResultCode,
                (int)resultDetectionEdge.Intersection.X,
                (int)resultDetectionEdge.Intersection.Y,
                resultDetectionEdge.Angle,
                0,
                preProcessingContours,
                autoThreshold);
        }

        /// <summary>
        /// 二値画像前処理（ゴミ除去）
        /// </summary>
        private static void Preprocessing2(Mat source, Point[][] targetContours)
        {
            // The mask is white everywhere except the filled target contours, so its external
            // contours are the separate background regions of source. Each region with area at
            // most SquareAreaMax whose bounding extent plus a 10-pixel margin stays below the
            // image size in both directions is painted white in source. This absorbs small
            // background pockets into the foreground.
            var sizeSrc = source.Size();

            // ゴミ除去用の画像を生成
            using var trashCanMat = new Mat(sizeSrc.Height, sizeSrc.Width, source.Type(), Scalar.White);

            // ゴミマスク作成
            Cv2.DrawContours(trashCanMat, targetContours, -1, Scalar.Black, -1, LineTypes.Link8);

            // 輪郭再取得
            Point[][] contours;
            HierarchyIndex[] dummy;
            Cv2.FindContours(trashCanMat, out contours, out dummy, RetrievalModes.External, ContourApproximationModes.ApproxSimple);

            // 面積が上限以下で画像より小さい輪郭を白で塗りつぶす
            int contourCount = 0;
            foreach (var contour in contours)
            {
                if (Cv2.ContourArea(contour, false) <= Properties.Settings.Default.SquareAreaMax)
                {
                    int minX = contour.Select(x => x.X).Min();
                    int maxX = contour.Select(x => x.X).Max();
                    int minY = contour.Select(x => x.Y).Min();
                    int maxY = contour.Select(x => x.Y).Max();
                    // Example: in a 640-pixel-wide image, a region spanning x 5 to 635 gives width
                    // 640, which is not below 640, so it stays as background.
                    int width = maxX - minX + 10;
                    int height = maxY - minY + 10;

                    if (width < sizeSrc.Width && height < sizeSrc.Height)
                    {
                        // ゴミ除去
                        Cv2.DrawContours(source, contours, contourCount, Scalar.White, -1, LineTypes.Link8);
                    }
                }

                // contourCount tracks the index into contours, which DrawContours needs in order
                // to paint only that one region.
                contourCount++;
            }
        }

        /// <summary>
        /// マーカーエリア輪郭選択（最大面積を残す）
        /// </summary>
        private Point[][] selectedTargetAreaContours(Point[][] contours)
        {
            // Returns a one-element array holding the contour with the largest area, or the empty
            // input unchanged. OrderByDescending is stable, so on equal areas the earlier index
            // wins: areas [5, 20, 20] select index 1.
            List<AreaData> areaDataList = new List<AreaData>();

            if (contours.Length == 0)
                return contours;

            for (int i = 0; i < contours.Length; i++)
            {
                double area = Cv2.ContourArea(contours[i], false);
                var areaData = new AreaData
                {
                    Position = i,
                    Area = area
                };
                areaDataList.Add(areaData);
            }

            var sortedAreaDataList = areaDataList.OrderByDescending(x => x.Area).ToList();
            return new Point[][] { contours[sortedAreaDataList[0].Position] };
        }

        /// <summary>
        /// RGB用：ラインエッジ判定
        /// </summary>
        public DetectResultDto DetectLineEdgeRGB(Mat source, EdgeAxis axis)
        {
            // Same configuration reading and binarisation as DetectCornerEdgeRGB, but the binary
            // image goes to line detection along the given axis.
            bool useOtsu = true;
            int detectionRange = 0;

            var cfg = SimpleAdjustmentConditionJson._SimpleAdjustmentCondition;
            if (cfg != null)
            {
                useOtsu = cfg.AutoAdjustmentDetectionArea;
                detectionRange = cfg.DetectionRange;
            }

            double autoThreshold = 128;

            using (var preResultMat = PreprocessingForRGB(source))
            {
                Mat binaryMat;
                if (useOtsu)
                    binaryMat = BasicProcessing.ConvertToBinaryByOtsu(preResultMat, out autoThreshold);
                else
                    binaryMat = BasicProcessing.ConvertToBinary(preResultMat, detectionRange);

                using (binaryMat)
                    return DetectLineEdge(binaryMat, axis, autoThreshold);
            }
        }

        /// <summary>
        /// HSV用：ラインエッジ判定
        /// </summary>
        public DetectResultDto DetectLineEdgeHSV(Mat source, EdgeAxis axis)
        {
            bool useOtsu = true;
            int detectionRange = 0;

            var cfg = SimpleAdjustmentConditionJson._SimpleAdjustmentCondition;
            if (cfg != null)
            {
                useOtsu = cfg.AutoAdjustmentDetectionArea;
                detectionRange = cfg.DetectionRange;
            }

            double autoThreshold = 128;

            // Mirrors DetectLineEdgeRGB with HSV preprocessing and the Inv binarisation variants.
            using (var preResultMat = PreprocessingForHSV(source))
            {
                Mat binaryMat;
                if (useOtsu)
                    binaryMat = BasicProcessing.ConvertToBinaryInvByOtsu(preResultMat, out autoThreshold);
                else
                    binaryMat = BasicProcessing.ConvertToBinaryinv(preResultMat, detectionRange);

                using (binaryMat)
                    return DetectLineEdge(binaryMat, axis, autoThreshold);
            }
        }

        /// <summary>
        /// ラインエッジ判定
        /// </summary>
        private DetectResultDto DetectLineEdge(Mat source, EdgeAxis axis, double autoThreshold)
        {
            // 輪郭検出
            Point[][] preProcessingContours;
            HierarchyIndex[] _;
            // Unlike the corner path, contours are extracted a last time only after detection
            // succeeds, so the returned largest contour reflects the cleaned image.
            Cv2.FindContours(source, out preProcessingContours, out _, RetrievalModes.External, ContourApproximationModes.ApproxSimple);

            // 白枠塗りつぶし
            Cv2.DrawContours(source, preProcessingContours, -1, Scalar.White, -1, LineTypes.Link8);

            // 再抽出
            Cv2.FindContours(source, out preProcessingContours, out _, RetrievalModes.External, ContourApproximationModes.ApproxSimple);

            // 二値画像の前処理
            Preprocessing2(source, preProcessingContours);

            // 検出
            var resultDetectionEdge = GetResultDetectionLineEdge(source, axis);

            // Failure returns zero position and angle with no contours, keeping the threshold.
            if (resultDetectionEdge.ResultCode != PhotographicResult.ResultCode.NoProblem)
            {
                Loggg.Error("Edge Detect Error");
                return CreateResult(resultDetectionEdge.ResultCode, 0, 0, 0, 0, null, autoThreshold);
            }

            // 再抽出
            Cv2.FindContours(source, out preProcessingContours, out _, RetrievalModes.External, ContourApproximationModes.ApproxSimple);

            // マーカーエリア輪郭を選択
            preProcessingContours = selectedTargetAreaContours(preProcessingContours);

            Loggg.Info($"rData:(x = {resultDetectionEdge.Intersection.X}, y = {resultDetectionEdge.Intersection.Y}), Angle = {resultDetectionEdge.Angle}");

            return CreateResult(
                resultDetectionEdge.ResultCode,
                (int)resultDetectionEdge.Intersection.X,
                (int)resultDetectionEdge.Intersection.Y,
                resultDetectionEdge.Angle,
                0,
                preProcessingContours,
                autoThreshold);
        }

        /// <summary>
        /// コーナーエッジ検出結果
        /// </summary>
        private ResultDetectionEdge GetResultDetectionCornerEdge(Mat targetSource, CornerEdgePattern edgePattern)
        {
            // 直線分割用 LineInfo配列を用意
            var lineInfoList = GetLinePointSetByHoughLine(targetSource);

            // No Hough line above the threshold means no pattern can be formed.
            if (lineInfoList.Count == 0)
            {
                Loggg.Error("Cannot Detected Line");
                return new ResultDetectionEdge(PhotographicResult.ResultCode.CannotDetectPattern, null, 0);
            }

            bool detectionResult = false;
            List<double> cosList = new List<double>();
            List<double> thetaList = new List<double>();
            List<Vector2D> intersectList = new List<Vector2D>();

            for (int i = 0; i < lineInfoList.Count; i++)
            {
                var a = lineInfoList[i].PivotPoint;
                var b = lineInfoList[i].TerminusPoint;

                // Each unordered pair of lines is visited once, because j starts at i + 1.
                for (int j = i + 1; j < lineInfoList.Count; j++)
                {
                    var comparingA = lineInfoList[j].PivotPoint;
                    var comparingB = lineInfoList[j].TerminusPoint;

                    if (Vector2D.HasIntersection(a, b, comparingA, comparingB))
                    {
                        var maxSize = new Vector2D(targetSource.Width, targetSource.Height);
                        var intersect = Vector2D.Intersection(a, b, comparingA, comparingB);

                        double cos;
                        // The pair counts as a corner only if the lines are orthogonal and the
                        // crossing lies within the image.
                        if (Vector2D.IsOrthogonal(intersect, b, intersect, comparingB, out cos)
                            && maxSize.X >= intersect.X && maxSize.Y >= intersect.Y && intersect.X >= 0 && intersect.Y >= 0)
                        {
                            // エッジ部抽出と判定
                            var result = ExtractPointComparing(targetSource, lineInfoList[i], lineInfoList[j], intersect, edgePattern);
                            // A single accepted pair that fails the brightness test ends the whole
                            // search with CannotDetectPattern; later pairs are not tried.
                            if (!result.resultCode)
                            {
                                Loggg.Error("Cannot Detected Target Edge");
                                return new ResultDetectionEdge(PhotographicResult.ResultCode.CannotDetectPattern, null, 0);
                            }

                            var ct = result.extractLineEndPoint - intersect;
                            // Y is negated because image rows grow downward, so the angle runs
                            // counter-clockwise from +X. Magnitudes of at least 0.1 degrees become
                            // tenths of a degree in 0..3600. ct (100, -100) gives 45 degrees and
                            // 450; ct (100, 100) gives -45 and (360 - 45) * 10 = 3150. Smaller
                            // magnitudes stay in plain degrees.
                            double theta = Math.Atan2(-ct.Y, ct.X) * (180 / Math.PI);
                            double sizeTheta = Math.Abs(theta);

                            if (sizeTheta >= 0.1)
                            {
                                if (theta >= 0)
                                {
                                    theta = sizeTheta * 10;
                                }
                                else
                                {
                                    theta = (360 - sizeTheta) * 10;
                                }
                            }

                            // The three lists stay index-aligned, so the index of the chosen
                            // cosine also selects its angle and its crossing.
                            cosList.Add(Math.Abs(cos));
                            thetaList.Add(theta);
                            intersectList.Add(intersect);
                            detectionResult = true;
                        }
                    }
                }
            }

            if (!detectionResult)
            {
                return new ResultDetectionEdge(PhotographicResult.ResultCode.CannotDetectPattern, null, 0);
            }

            // 垂直に近いものを抽出する
            var minCos = cosList.OrderByDescending((cos) => cos).LastOrDefault();
            var outputIndex = cosList.FindIndex((x) => x == minCos);

            // AngleFlag comes from the base class; when it is false the reported angle is 0.
            double angle = AngleFlag ? thetaList[outputIndex] : 0;
            var intersection = intersectList[outputIndex];

            Loggg.Info($"intersection:(x = {intersection.X}, y = {intersection.Y})");

            var coodinate = GetCoodinateMicroMeterByCentral(targetSource.Width, targetSource.Height, intersection);

            return new ResultDetectionEdge(PhotographicResult.ResultCode.NoProblem, coodinate, angle);
        }

        /// <summary>
        /// ライン（X or Y）利用時の検出結果
        /// </summary>
        private ResultDetectionEdge GetResultDetectionLineEdge(Mat targetSource, EdgeAxis axis)
        {
            // 直線分割用 LineInfo配列を用意
            var lineInfoList = GetLinePointSetByHoughLineForEdge(targetSource, axis);

            if (lineInfoList.Count == 0)
            {
                Loggg.Error("Cannot Detected Line");
                return new ResultDetectionEdge(PhotographicResult.ResultCode.CannotDetectPattern, null, 0);
            }

            bool detectionResult = false;

            // c1 to c2 is a scan line through the image centre. For X it is a vertical line at
            // Width / 2 from top to bottom; for Y it is a horizontal line at Height / 2 from left
            // to right. Integer division applies: a 640x480 image with X gives (320, 0) to (320,
            // 480).
            Vector2D c1 = new Vector2D(axis == EdgeAxis.X ? targetSource.Width / 2 : 0, axis == EdgeAxis.X ? 0 : targetSource.Height / 2);
            Vector2D c2 = new Vector2D(axis == EdgeAxis.X ? targetSource.Width / 2 : targetSource.Width, axis == EdgeAxis.X ? targetSource.Height : targetSource.Height / 2);
            List<Vector2D> intersectList = new List<Vector2D>();

            for (int i = 0; i < lineInfoList.Count; i++)
            {
                var a = lineInfoList[i].PivotPoint;
                var b = lineInfoList[i].TerminusPoint;

                if (Vector2D.HasIntersection(a, b, c1, c2))
                {
                    var maxSize = new Vector2D(targetSource.Width, targetSource.Height);
                    var intersect = Vector2D.Intersection(a, b, c1, c2);

                    // Only crossings beyond the right or bottom bound are dropped by this check.
                    if (maxSize.X >= intersect.X && maxSize.Y >= intersect.Y)
                    {
                        detectionResult = true;
                        intersectList.Add(intersect);
                    }
                }
            }

            // 交点の平均を代表値とする
            var average = Vector2D.Average(intersectList);

            if (!detectionResult)
            {
                return new ResultDetectionEdge(PhotographicResult.ResultCode.CannotDetectPattern, null, 0);
            }

            Loggg.Info($"intersection:(x = {average.X}, y = {average.Y})");

            var coodinate = GetCoodinateMicroMeterByCentral(targetSource.Width, targetSource.Height, average);

            // Each accepted line contributes one crossing, and their mean is the reported
            // position. Line edges always report an angle of 0.
            return new ResultDetectionEdge(PhotographicResult.ResultCode.NoProblem, coodinate, 0);
        }

        /// <summary>
        /// 座標変換
        /// </summary>
        private Vector2D GetCoodinateMicroMeterByCentral(double width, double height, Vector2D intersect)
        {
            // Moves the origin to the image centre and flips Y so that up is positive. A 640x480
            // image with crossing (400, 100) gives (80, -140), then (80, 140). OpenCvSharp Point
            // holds ints, so fractions are dropped before the micrometre conversion.
            var center = new Vector2D(width / 2, height / 2);
            var tranceVector = intersect - center;
            tranceVector.Y *= -1;

            return new Vector2D(Coordinate.ConvertCoordinateToMicroMeter(new Point(tranceVector.X, tranceVector.Y)));
        }

        /// <summary>
        /// ハフ変換による線の候補（コーナー用）
        /// </summary>
        private List<LineInfo> GetLinePointSetByHoughLine(Mat source, bool isLineXY = false)
        {
            // Canny edges feed HoughLines with 1-pixel distance and 1-degree angle resolution. The
            // accumulator threshold comes from settings, or with isLineXY from 20 percent of the
            // shorter side (480 gives 96). The only call here leaves isLineXY false.
            using (var resultCannyMat = BasicProcessing.ConvertToCanny(source))
            {
                var houghThreshold = Properties.Settings.Default.HoughLinesThreshold;
                if (isLineXY)
                {
                    houghThreshold = (int)(Math.Min(source.Width, source.Height) * 0.2);
                }

                LineSegmentPolar[] lines = Cv2.HoughLines(resultCannyMat, 1, Math.PI / 180, houghThreshold, 0, 0);

                using Mat dst = new Mat();
                resultCannyMat.CopyTo(dst);
                Cv2.ApplyColorMap(resultCannyMat, dst, ColormapTypes.Summer);

                List<LineInfo> lineInfoList = new List<LineInfo>();

                foreach (LineSegmentPolar line in lines)
                {
                    // A polar line (rho, theta) has its foot point at rho times (cos, sin), the
                    // point nearest the origin; GetLineBothEndPoint builds a long segment around
                    // it.
                    double theta = line.Theta;
                    double a = Math.Cos(theta), b = Math.Sin(theta);
                    double x0 = a * line.Rho, y0 = b * line.Rho;

                    var ends = GetLineBothEndPoint(new Vector2D(x0, y0), line.Theta);
                    var pivot = ends.pivot;
                    var terminus = ends.terminus;
                    var lineInfo = new LineInfo(line.Rho, line.Theta, pivot, terminus);

                    Cv2.Line(dst, new Point(pivot.X, pivot.Y), new Point(terminus.X, terminus.Y), new Scalar(0, 0, 255), 2, LineTypes.Link8, 0);
                    lineInfoList.Add(lineInfo);
                }

                return lineInfoList;
            }
        }

        /// <summary>
        /// ハフ変換による線の候補（ライン用）
        /// </summary>
        private List<LineInfo> GetLinePointSetByHoughLineForEdge(Mat source, EdgeAxis axis)
        {
            using (var resultCannyMat = BasicProcessing.ConvertToCanny(source))
            {
                // Same line extraction as the corner version, but with its own threshold setting.
                var houghThreshold = Properties.Settings.Default.HoughLinesThresholdForEgdeLine;

                LineSegmentPolar[] lines = Cv2.HoughLines(resultCannyMat, 1, Math.PI / 180, houghThreshold, 0, 0);

                using Mat dst = new Mat();
                resultCannyMat.CopyTo(dst);
                Cv2.ApplyColorMap(resultCannyMat, dst, ColormapTypes.Summer);

                List<LineInfo> lineInfoList = new List<LineInfo>();

                foreach (LineSegmentPolar line in lines)
                {
                    double theta = line.Theta;
                    double a = Math.Cos(theta), b = Math.Sin(theta);
                    double x0 = a * line.Rho, y0 = b * line.Rho;

                    var ends = GetLineBothEndPoint(new Vector2D(x0, y0), line.Theta);
                    var pivot = ends.pivot;
                    var terminus = ends.terminus;
                    var lineInfo = new LineInfo(line.Rho, line.Theta, pivot, terminus);

                    Cv2.Line(dst, new Point(pivot.X, pivot.Y), new Point(terminus.X, terminus.Y), new Scalar(0, 0, 255), 2, LineTypes.Link8, 0);
                    lineInfoList.Add(lineInfo);
                }

                // 直交する交点があればラインの候補としない
                if (IsCrossLine(source, lineInfoList))
                {
                    // An orthogonal crossing inside the image makes the view count as a corner, so
                    // the list is emptied and GetResultDetectionLineEdge reports
                    // CannotDetectPattern.
                    lineInfoList.Clear();
                }

                return lineInfoList;
            }
        }

        /// <summary>
        /// 交差が存在するか検査
        /// </summary>
        private bool IsCrossLine(Mat targetSource, List<LineInfo> lineInfoList)
        {
            // Uses the same pair test as GetResultDetectionCornerEdge but skips the brightness
            // check and stops at the first accepted pair. Both breaks are needed to leave the
            // nested loops.
            bool detectionResult = false;

            for (int i = 0; i < lineInfoList.Count; i++)
            {
                var a = lineInfoList[i].PivotPoint;
                var b = lineInfoList[i].TerminusPoint;

                for (int j = i + 1; j < lineInfoList.Count; j++)
                {
                    var comparingA = lineInfoList[j].PivotPoint;
                    var comparingB = lineInfoList[j].TerminusPoint;

                    if (Vector2D.HasIntersection(a, b, comparingA, comparingB))
                    {
                        var maxSize = new Vector2D(targetSource.Width, targetSource.Height);
                        var intersect = Vector2D.Intersection(a, b, comparingA, comparingB);

                        double cos;
                        if (Vector2D.IsOrthogonal(intersect, b, intersect, comparingB, out cos)
                            && maxSize.X >= intersect.X && maxSize.Y >= intersect.Y && intersect.X >= 0 && intersect.Y >= 0)
                        {
                            detectionResult = true;
                            break;
                        }
                    }
                }

                if (detectionResult)
                    break;
            }

            return detectionResult;
        }

        /// <summary>
        /// theta から両端点（±5000）を返す
        /// </summary>
        private (Vector2D pivot, Vector2D terminus) GetLineBothEndPoint(Vector2D referencePoint, double theta)
        {
            // (-sin, cos) is the direction along a Hough line in normal form, so the two points
            // lie 5000 pixels either side of the reference point on that line, truncated to whole
            // pixels.
            double a = Math.Cos(theta), b = Math.Sin(theta);
            double t_x1 = (int)(referencePoint.X + 5000 * (-b));
            double t_y1 = (int)(referencePoint.Y + 5000 * (a));
            double t_x2 = (int)(referencePoint.X - 5000 * (-b));
            double t_y2 = (int)(referencePoint.Y - 5000 * (a));

            var pivot = new Vector2D(t_x1, t_y1);
            var terminus = new Vector2D(t_x2, t_y2);

            return (pivot, terminus);
        }

        /// <summary>
        /// 交点で区切った領域の明るさ判定
        /// </summary>
        private (bool resultCode, Vector2D extractLineEndPoint) ExtractPointComparing(Mat source, LineInfo comparingA, LineInfo comparingB, Vector2D intersect, CornerEdgePattern pattern)
        {
            bool resultCode = false;

            // Both lines are rebuilt through the crossing itself, so each endpoint lies 5000
            // pixels from it along one of the two lines.
            var aEnds = GetLineBothEndPoint(intersect, comparingA.HoughLineTheta);
            Vector2D extractLineEndPoint;
            var aPivot = aEnds.pivot;
            var aTerminus = aEnds.terminus;

            var bEnds = GetLineBothEndPoint(intersect, comparingB.HoughLineTheta);
            var bPivot = bEnds.pivot;
            var bTerminus = bEnds.terminus;

            List<Vector2D> pointList = new List<Vector2D>
            {
                aPivot, bPivot, aTerminus, bTerminus
            };

            Mat extract = new Mat();
            Vector2D originVector = new Vector2D();
            Vector2D maxVector = new Vector2D(source.Width, source.Height);
            // The endpoint with the largest X sets the direction used for the angle, whichever
            // line it belongs to.
            extractLineEndPoint = pointList.OrderByDescending((x) => x.X).FirstOrDefault();

            // Each pattern keeps one quadrant of the image beside the crossing: LL the upper
            // right, LR the upper left, UL the lower right, UR the lower left. Any other value
            // leaves an empty Mat and a (0, 0) endpoint.
            switch (pattern)
            {
                case CornerEdgePattern.LL:
                    extract = new Mat(source, new Rect((int)intersect.X, (int)originVector.Y, (int)(maxVector.X - intersect.X), (int)intersect.Y));
                    break;
                case CornerEdgePattern.LR:
                    extract = new Mat(source, new Rect((int)originVector.X, (int)originVector.Y, (int)intersect.X, (int)intersect.Y));
                    break;
                case CornerEdgePattern.UL:
                    extract = new Mat(source, new Rect((int)intersect.X, (int)intersect.Y, (int)(maxVector.X - intersect.X), (int)(maxVector.Y - intersect.Y)));
                    break;
                case CornerEdgePattern.UR:
                    extract = new Mat(source, new Rect((int)originVector.X, (int)intersect.Y, (int)intersect.X, (int)(maxVector.Y - intersect.Y)));
                    break;
                default:
                    extractLineEndPoint = new Vector2D(0, 0);
                    break;
            }

            // On a 0/255 binary image the mean is 255 times the share of white pixels, so the
            // quadrant must be white enough to reach MeanOfEdge.
            if (GetMean(extract) >= Properties.Settings.Default.MeanOfEdge) // 閾値と比較
            {
                resultCode = true;
            }

            return (resultCode, extractLineEndPoint);
        }

        /// <summary>
        /// 交点座標の V 値を取得
        /// </summary>
        private double GetV(Mat src, Vector2D targetCood)
        {
            // The single-channel input is expanded to three channels so that it can be converted
            // to HSV; plane 2 is the V plane, read one position before the given coordinate in
            // each index.
            Mat dst = new Mat();
            Cv2.CvtColor(src, dst, ColorConversionCodes.GRAY2BGR);

            Mat tmpMat = new Mat();
            Cv2.CvtColor(dst, tmpMat, ColorConversionCodes.RGB2HSV_FULL);

            Mat[] hsvPlanes = Cv2.Split(tmpMat);

            return hsvPlanes[2].At<double>((int)targetCood.X - 1, (int)targetCood.Y - 1);
        }

        /// <summary>
        /// 平均値取得
        /// </summary>
        private double GetMean(Mat source)
        {
            // Mean of the first channel only; a 0/255 image that is half white gives 127.5.
            return source.Mean().Val0;
        }

        /// <summary>
        /// 矩形を矩形内にペースト
        /// </summary>
        private Mat PictureInPicture(Mat srcImg, Mat foreImg, Vector2D p0, Vector2D p1)
        {
            // Three corners of foreImg (top-left, top-right, bottom-right) map to p0, (p1.X, p0.Y)
            // and p1, so the affine transform scales and moves foreImg into that rectangle on a
            // copy of srcImg. The transparent border mode leaves the pixels outside it as they
            // were copied.
            Mat dst = new Mat();
            srcImg.CopyTo(dst);

            List<Point2f> beforeList = new List<Point2f>();
            List<Point2f> afterList = new List<Point2f>();

            beforeList.Add(new Point2f(0, 0));
            beforeList.Add(new Point2f(foreImg.Cols, 0));
            beforeList.Add(new Point2f(foreImg.Cols, foreImg.Rows));

            var point1 = Vector2D.ToPoint2f(p0);
            var point2 = Vector2D.ToPoint2f(p1);
            afterList.Add(point1);
            afterList.Add(new Point2f(point2.X, point1.Y));
            afterList.Add(point2);

            Mat coord = Cv2.GetAffineTransform(beforeList, afterList);

            Cv2.WarpAffine(foreImg, dst, coord, dst.Size(), InterpolationFlags.Linear, BorderTypes.Transparent);

            return dst;
        }

        private CornerEdgePattern ConvertPatternIDToEdgePatternEnum(CommonValue.PatternID patternID)
        {
            // Pattern IDs other than the four edge corners fall back to LL.
            var edgePattern = CornerEdgePattern.LL;

            switch (patternID)
            {
                case CommonValue.PatternID.EdgeLowLeft:
                    edgePattern = CornerEdgePattern.LL;
                    break;

                case CommonValue.PatternID.EdgeLowRight:
                    edgePattern = CornerEdgePattern.LR;
                    break;

                case CommonValue.PatternID.EdgeUpLeft:
                    edgePattern = CornerEdgePattern.UL;
                    break;

                case CommonValue.PatternID.EdgeUpRight:
                    edgePattern = CornerEdgePattern.UR;
                    break;
            }

            return edgePattern;
        }

        /// <summary>
        /// エッジ種類／方向
        /// </summary>
        public enum CornerEdgePattern
        {
            /// <summary>
            /// Selects which quadrant around the crossing ExtractPointComparing must find bright.
            /// </summary>
            LL, LR, UL, UR
        }

        public enum EdgeAxis
        {
            /// <summary>
            /// X scans a vertical line at mid-width, so it locates an edge's X position; Y scans a
            /// horizontal line at mid-height.
            /// </summary>
            X, Y
        }
    }
}
