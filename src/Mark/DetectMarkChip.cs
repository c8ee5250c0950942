/*
 * Finds a chip mark by matching a template rotated to several angles, then measures the outline of
 * the found mark to report its offset from the image centre in micrometres, its rotation and its
 * matching rate. The two public methods differ only in how they prepare the source image before
 * matching. State carries over between calls: each successful detection stores its angle in
 * BeforeAngle, and when AngleFlag is false the next search skips the angle sweep and reuses that
 * angle.
 */
using OBSCURAS.Calibration;
using OBSCURAS.ImageProcessing;
using OBSCURAS.Log;
using OpenCvSharp;
using OpenCvSharp.Extensions;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using static OBSCURAS.Utilities.DoubleUtility;

namespace OBSCURAS.Mark
{
    internal class DetectMarkChip : DetectMark
    {
        /// <summary>
        /// Chip mark template.
        /// </summary>
        public Mat Template { get; } = BitmapConverter.ToMat(Properties.Resources.MarkChip_10mm_300);

        /// <summary>
        /// Construct Calibration area for template.
        /// </summary>
        public DetectMarkChip()
        {
            // Replaces the template loaded from resources with a copy resized by ResizeTemplate
            // from Diameter10_um. The value is read once, here, so a calibration change after
            // construction does not reach this instance.
            Template = ResizeTemplate(Template, PixelData.GetInstance().Diameter10_um);
        }

        public override PhotographicResult.DetectResultDto BaseMarkTemplateMatching(Mat source, Mat template, TemplateMatchModes templateMatchModes, double templateMatchingThreshold, int areaMinThreshold, int areaMaxThreshold, bool fromCommand = true)
        {
            // Stays 128 when the fixed detection range path is taken, because only the automatic
            // conversion writes it. It is returned in every result, failed ones included.
            double autoThreshold = 128;
            bool isAutoAdjustmentDetectionArea = true;
            int detectionRange = 0;
            var simpleAdjustmentCondition = Json.SimpleAdjustmentConditionJson._SimpleAdjustmentCondition;
            // With no simple adjustment condition loaded, the automatic conversion is used and
            // detectionRange stays 0.
            if (simpleAdjustmentCondition != null)
            {
                isAutoAdjustmentDetectionArea = simpleAdjustmentCondition.AutoAdjustmentDetectionArea;
                detectionRange = simpleAdjustmentCondition.DetectionRange;
            }
            //Convert image type for pattern matching.
            Mat targetSource;

            if (isAutoAdjustmentDetectionArea)
            {
                targetSource = TemplateMatching.ConvertImageForTemplateMatching(source, out autoThreshold);
            }
            else
            {
                targetSource = TemplateMatching.ConvertImageForTemplateMatching(source, detectionRange);
            }
            //Pattern matching and get rectangle and stated result code.
            var templateMatchingResult = RepeatTemplateMatching(targetSource, template, templateMatchModes, templateMatchingThreshold, out var angle, fromCommand);

            // The angle from the sweep is not used here, because the reported angle comes from the
            // contour. On a failed match the converted image is released and the failure code is
            // returned with zero position, angle and rate and no contours.
            if (templateMatchingResult.ResultCode != PhotographicResult.ResultCode.Success)
            {
                Loggg.Error($"r1 = {(int)templateMatchingResult.ResultCode}({templateMatchingResult.ResultCode}), before 4bite = {0}, after 4bite ={0}");
                targetSource.Dispose();
                return CreateResult(templateMatchingResult.ResultCode, 0, 0, 0, 0, null, autoThreshold);
            }

            Scalar frameColor = new Scalar(0, 0, 0);
            // Contours are searched in the converted image inside the matched rectangle, so
            // targetSource can only be disposed after this call. The caller receives the contour
            // step's result code, not the matching code.
            var contourScenario = OBSCURAS.ImageProcessing.Contour.ContourScenario(targetSource, templateMatchingResult.Rect, Properties.Settings.Default.BinaryThreshold, areaMinThreshold, areaMaxThreshold, source, frameColor);
            targetSource.Dispose();
            Point[] contourPoints = OBSCURAS.ImageProcessing.Contour.GetMacContourPoints(contourScenario.points);
            var boundingArea = OBSCURAS.ImageProcessing.Contour.BoundingRectangle(contourScenario.points, areaMinThreshold, areaMaxThreshold, false);
            //Calculate detected bounding rect central coordinate
            Point2d relativeCoordinate = Coordinate.MeasureCentralCoordinate(boundingArea.Item2);
            // Example: a 1000x800 source with a bounding rect at (600, 300) of size 100x100 has
            // its centre at (650, 350). CalculateCoordinate turns that into (150, 50), with Y
            // negated so that points above the centre are positive, and the result is then scaled
            // by the size of one pixel in micrometres.
            Point absoluteCoordinate = Coordinate.ConvertCoordinateToMicroMeter(Coordinate.CalculateCoordinate(source, relativeCoordinate));
            //Calculate angle
            var rotationAngle = KeyAngle.CalculateAngleMinAreaRect(contourPoints);
            //Percentage
            double matchingRate = 100 * System.Math.Round(templateMatchingResult.TemplateMathingRate, 2);

            // The rate is rounded to two decimals before it is multiplied by 100, so 0.8765 is
            // reported as about 88.
            Loggg.Info($"rData:(x = {absoluteCoordinate.X}, y = {absoluteCoordinate.Y}), Angle = {rotationAngle} Pattern Matching Rate = {matchingRate}%");

            // Stored so that a later call made with AngleFlag false matches only at this angle.
            BeforeAngle = rotationAngle;
            return CreateResult(contourScenario.resultCode, absoluteCoordinate.X, absoluteCoordinate.Y, rotationAngle, matchingRate, contourScenario.points, autoThreshold);
        }

        /// <summary>
        /// Follows the same flow as BaseMarkTemplateMatching, except that the source is prepared
        /// with the HSV conversion methods.
        /// </summary>
        public override PhotographicResult.DetectResultDto BaseColorTemplateMatching(Mat source, Mat template, TemplateMatchModes templateMatchModes, double templateMatchingThreshold, int areaMinThreshold, int areaMaxThreshold, bool fromCommand = true)
        {
            double autoThreshold = 128;
            bool isAutoAdjustmentDetectionArea = true;
            int detectionRange = 0;
            var simpleAdjustmentCondition = Json.SimpleAdjustmentConditionJson._SimpleAdjustmentCondition;
            if (simpleAdjustmentCondition != null)
            {
                isAutoAdjustmentDetectionArea = simpleAdjustmentCondition.AutoAdjustmentDetectionArea;
                detectionRange = simpleAdjustmentCondition.DetectionRange;
            }
            //Convert image type for pattern matching.
            Mat targetSource;

            if (isAutoAdjustmentDetectionArea)
            {
                targetSource = TemplateMatching.ConvertImageForTemplateMatchingForHsv(source, out autoThreshold);
            }
            else
            {
                targetSource = TemplateMatching.ConvertImageForTemplateMatchingForHsv(source, detectionRange);
            }
            //Pattern matching and get rectangle and stated result code.
            var templateMatchingResult = RepeatTemplateMatching(targetSource, template, templateMatchModes, templateMatchingThreshold, out var angle, fromCommand);

            if (templateMatchingResult.ResultCode != PhotographicResult.ResultCode.Success)
            {
                Loggg.Error($"r1 = {(int)templateMatchingResult.ResultCode}({templateMatchingResult.ResultCode}), before 4bite = {0}, after 4bite ={0}");
                targetSource.Dispose();
                return CreateResult(templateMatchingResult.ResultCode, 0, 0, 0, 0, null, autoThreshold);
            }

            Scalar frameColor = new Scalar(0, 0, 0);
            var contourScenario = OBSCURAS.ImageProcessing.Contour.ContourScenario(targetSource, templateMatchingResult.Rect, Properties.Settings.Default.BinaryThreshold, areaMinThreshold, areaMaxThreshold, source, frameColor);
            targetSource.Dispose();
            Point[] contourPoints = OBSCURAS.ImageProcessing.Contour.GetMacContourPoints(contourScenario.points);
            var boundingArea = OBSCURAS.ImageProcessing.Contour.BoundingRectangle(contourScenario.points, areaMinThreshold, areaMaxThreshold, false);
            //Calculate detected bounding rect central coordinate
            Point2d relativeCoordinate = Coordinate.MeasureCentralCoordinate(boundingArea.Item2);
            Point absoluteCoordinate = Coordinate.ConvertCoordinateToMicroMeter(Coordinate.CalculateCoordinate(source, relativeCoordinate));
            //Calculate angle
            var rotationAngle = KeyAngle.CalculateAngleMinAreaRect(contourPoints);
            //Percentage
            double matchingRate = 100 * System.Math.Round(templateMatchingResult.TemplateMathingRate, 2);

            Loggg.Info($"rData:(x = {absoluteCoordinate.X}, y = {absoluteCoordinate.Y}), Angle = {rotationAngle} Pattern Matching Rate = {matchingRate}%");

            BeforeAngle = rotationAngle;
            return CreateResult(contourScenario.resultCode, absoluteCoordinate.X, absoluteCoordinate.Y, rotationAngle, matchingRate, contourScenario.points, autoThreshold);
        }

        /// <summary>
        /// Returns the best result and, through angle, the rotation that produced it. In sweep mode
        /// the result is chosen by rate alone, so it can carry a failure code when no angle
        /// succeeded.
        /// </summary>
        private TemplateMatching.TemplateMathingDto RepeatTemplateMatching(Mat source, Mat template, TemplateMatchModes templateMatchModes, double threshold, out double angle, bool fromCommand)
        {
            //Initialize return class.
            TemplateMatching.TemplateMathingDto result = new TemplateMatching.TemplateMathingDto();
            ConcurrentBag<TemplateMatching.TemplateMathingDto> results = new ConcurrentBag<TemplateMatching.TemplateMathingDto>();
            ConcurrentDictionary<int, TemplateMatching.TemplateMathingDto> angleDictionary = new ConcurrentDictionary<int, TemplateMatching.TemplateMathingDto>();
            // Command calls sweep 16 steps; other callers use the configured count.
            int repeatCount = fromCommand ? 16 : Properties.Settings.Default.SimpleAdjustmentTemplateMatchCount;
          
            if (AngleFlag)
            {
                int detectCount = 0;
                ParallelOptions options = new ParallelOptions();
                // At most two steps run at once. Each step owns its rotated template and result,
                // so only the two concurrent collections and detectCount are shared.
                options.MaxDegreeOfParallelism = 2;
                Parallel.For(0, repeatCount, options, (i) =>
                {
                    // Steps that start after two successful matches are skipped, which ends the
                    // sweep early. Steps already running still finish, so more than two successes
                    // may be recorded.
                    if(detectCount < 2)
                    {
                        // Example: with a step of 5 degrees, i = 3 tries +15 and then -15, and 16
                        // steps cover -75 to +75.
                        int detectAngle = i * Properties.Settings.Default.KeyRotateAngle;
                        // Each iteration keeps its own template and result, as two run at once.
                        Mat rotatedTemplate = RotateTemplate(template, detectAngle);
                        var result = TemplateMatching.TemplateMatchingScenario(source, rotatedTemplate, templateMatchModes, threshold, false);
                        rotatedTemplate.Dispose();

                        results.Add(result);
                        // Keyed by signed angle so the angle with the best rate can be read back
                        // after the loop.
                        angleDictionary[detectAngle] = result;
                        if(result.ResultCode == PhotographicResult.ResultCode.Success)
                        {
                            System.Threading.Interlocked.Increment(ref detectCount);
                        }

                        // Skipping 0 avoids matching the unrotated template twice.
                        if (detectAngle != 0)
                        {
                            rotatedTemplate = RotateTemplate(template, -detectAngle);
                            result = TemplateMatching.TemplateMatchingScenario(source, rotatedTemplate, templateMatchModes, threshold, false);
                            rotatedTemplate.Dispose();

                            results.Add(result);
                            angleDictionary[-detectAngle] = result;
                            if(result.ResultCode == PhotographicResult.ResultCode.Success)
                            {
                                System.Threading.Interlocked.Increment(ref detectCount);
                            }
                        }
                    }
                });

                // Both picks sort by rate: the dictionary supplies the angle and the bag supplies
                // the result. If no step ran, the angle falls back to key 0.
                var mostResembleKey = angleDictionary.OrderByDescending(x => x.Value.TemplateMathingRate).FirstOrDefault();
                
                angle = mostResembleKey.Key;

                return results.OrderByDescending(x => x.TemplateMathingRate).FirstOrDefault();
            }

            // With the sweep off, a single match is made with the template rotated by the last
            // stored angle, and the rotated copy is disposed once that match returns.
            angle = BeforeAngle;
            using (Mat rotatedTemplate = RotateTemplate(template, angle))
            {
                result = TemplateMatching.TemplateMatchingScenario(source, rotatedTemplate, templateMatchModes, threshold, false);
                return result;
            }
        }
    }
}
