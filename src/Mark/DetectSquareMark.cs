/*
 * Detects the square pattern key and estimates its rotation, with grey and HSV variants. The
 * constructor scales the square template resource using PixelData's Diameter10_um. Each override
 * converts the image and calls RepeatTemplateMatching, which either sweeps the template over many
 * rotations in parallel when AngleFlag is set or matches once at BeforeAngle. The contour's
 * bounding rectangle then gives a micrometre centre, and its minimum-area rectangle gives an
 * angle. That angle is written back to BeforeAngle, which later matchings here and in DetectMark's
 * DetectOfMark use to rotate the template.
 */
using OBSCURAS.Calibration;
using OBSCURAS.ImageProcessing;
using OBSCURAS.Properties;
using OBSCURAS.Log;
using OBSCURAS.Json;
using OpenCvSharp;
using PhotographicResult;
using System.Windows.Forms;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using System.Linq;

namespace OBSCURAS.Mark
{
    /// <summary>
    /// パターンキー(方位マーク)の方形検出クラス
    /// </summary>
    internal class DetectSquareMark : DetectMark
    {
        /// <summary>
        /// The resource bitmap is converted once per instance. The constructor then replaces it
        /// with the resized copy, which a get-only auto-property allows only inside a constructor.
        /// </summary>
        public Mat Template { get; } = OpenCvSharp.Extensions.BitmapConverter.ToMat(Properties.Resources.Square_10mm_300);

        public DetectSquareMark():base()
        {
            // Uses the inherited ResizeTemplate, so if resizing fails Template becomes an empty
            // Mat.
            Template = ResizeTemplate(Template, PixelData.GetInstance().Diameter10_um);
        }

        #region main method

        /// <summary>
        /// 検査用のテンプレートマッチング(left for 12 mm, for simple adjust or command)
        /// </summary>
        /// <param name="source">画像</param>
        /// <param name="template">テンプレート</param>
        /// <param name="templateMatchModes">テンプレートマッチングの検出条件</param>
        /// <param name="templateMatchingThreshold">テンプレートマッチングの到達点</param>
        /// <param name="areaMinThreshold">検出するマークの最小面積</param>
        /// <param name="areaMaxThreshold">検出するマークの最大面積</param>
        /// <param name="fromCommand">コマンドから受信した検出か(チップ単体検査かどうか)</param>
        /// <returns>位置情報/検出結果</returns>
        public override DetectResultDto BaseMarkTemplateMatching(Mat source, Mat template, TemplateMatchModes templateMatchModes, double templateMatchingThreshold, int areaMinThreshold, int areaMaxThreshold, bool fromCommand = true)
        {
            //自動調整用画像しきい値の受け取りと2値化画像生成
            double autoThreshold = 128;
            // These defaults apply when no settings are loaded; autoThreshold stays 128 unless the
            // automatic branch reports its own value.
            bool autoAdjustmentDetectionArea = true;
            int detectionRange = 0;

            SimpleAdjustmentConditionJson.SimpleAdjustmentCondition simple = SimpleAdjustmentConditionJson._SimpleAdjustmentCondition;
            if (simple != null)
            {
                autoAdjustmentDetectionArea = simple.AutoAdjustmentDetectionArea;
                detectionRange = simple.DetectionRange;

            }

            Mat targetSource;
            if (autoAdjustmentDetectionArea)
            {
                targetSource = TemplateMatching.ConvertImageForTemplateMatching(source, out autoThreshold);
            }
            else
            {
                targetSource = TemplateMatching.ConvertImageForTemplateMatching(source, detectionRange);
            }

            // targetSource is not in a using block, so each exit path below disposes it by hand.
            var templateMathingDto = RepeatTemplateMatching(targetSource, template, templateMatchModes, templateMatchingThreshold, out double angle, fromCommand);
            if (templateMathingDto.ResultCode != ResultCode.NoProblem)
            {
                Loggg.Error($"r1 = {(int)templateMathingDto.ResultCode}({templateMathingDto.ResultCode}), before 4bite = 0, after 4bite ={0}");
                targetSource.Dispose();
                return CreateResult(templateMathingDto.ResultCode, 0, 0, 0, 0, null, autoThreshold);
            }

            Scalar targetColor = new Scalar(0, 0, 0);
            // The contour search reads targetSource, so disposing it must wait until after this
            // call.
            var countourRes = Contour.ContourScenario(targetSource, templateMathingDto.Rect, Settings.Default.BinaryThreshold, areaMinThreshold, areaMaxThreshold, source, targetColor);
            targetSource.Dispose();
            // Key points taken from the contour feed the minimum-area rectangle that gives the
            // angle; the centre is measured separately.
            var keyPoints = Contour.GetMacContourPoints(countourRes.points);

            // The second tuple item is the bounding rectangle used for the centre, which goes
            // through the same pixel-to-micrometre conversion as in DetectMark.
            var measureRect = Contour.BoundingRectangle(countourRes.points, areaMinThreshold, areaMaxThreshold, false);
            var center = Coordinate.MeasureCentralCoordinate(measureRect.Item2);
            var microCenter = Coordinate.ConvertCoordinateToMicroMeter(Coordinate.CalculateCoordinate(source, center));
            var matchingRate = 100 * Math.Round(templateMathingDto.TemplateMathingRate, 2);

            // The rotation is estimated only when AngleFlag is set. Otherwise the result reports 0
            // and BeforeAngle keeps its previous value.
            double rotationAngle = 0;
            if (AngleFlag)
            {
                // The value is in the tenths-of-a-degree form that CalculateAngleMinAreaRect
                // returns, e.g. a box angle of 80 gives 100. Storing it in BeforeAngle makes later
                // matchings rotate the template by it.
                rotationAngle = KeyAngle.CalculateAngleMinAreaRect(keyPoints);
                Loggg.Info($"rData:(x = {microCenter.X}, y = {microCenter.Y}), Angle = {rotationAngle} Pattern Matching Rate = {matchingRate}%");
                BeforeAngle = rotationAngle;

            }

            return CreateResult(countourRes.resultCode, microCenter.X, microCenter.Y, rotationAngle, matchingRate, countourRes.points, autoThreshold);
        }

        /// <summary>
        /// 調芯用のテンプレートマッチングによるマーク検出
        /// </summary>
        /// <param name="source">画像</param>
        /// <param name="template">テンプレート</param>
        /// <param name="templateMatchModes">テンプレートマッチングの検出条件</param>
        /// <param name="templateMatchingThreshold">テンプレートマッチングの到達点</param>
        /// <param name="areaMinThreshold">検出するマークの最小面積</param>
        /// <param name="areaMaxThreshold">検出するマークの最大面積</param>
        /// <param name="fromCommand">コマンドから受信した検出か(チップ単体検査かどうか)</param>
        /// <returns>位置情報/検出結果</returns>
        public override DetectResultDto BaseColorTemplateMatching(Mat source, Mat template, TemplateMatchModes templateMatchModes, double templateMatchingThreshold, int areaMinThreshold, int areaMaxThreshold, bool fromCommand = true)
        {

            //自動調整用画像しきい値の受け取りと2値化画像生成
            double autoThreshold = 128;
            // Same defaults as the grey variant; only the HSV conversion differs before matching.
            bool autoAdjustmentDetectionArea = true;
            int detectionRange = 0;

            SimpleAdjustmentConditionJson.SimpleAdjustmentCondition simple = SimpleAdjustmentConditionJson._SimpleAdjustmentCondition;
            if (simple != null)
            {
                autoAdjustmentDetectionArea = simple.AutoAdjustmentDetectionArea;
                detectionRange = simple.DetectionRange;

            }

            Mat targetSource;
            if (autoAdjustmentDetectionArea)
            {
                targetSource = TemplateMatching.ConvertImageForTemplateMatchingForHsv(source, out autoThreshold);
            }
            else
            {
                targetSource = TemplateMatching.ConvertImageForTemplateMatchingForHsv(source, detectionRange);
            }

            // A failed match disposes the converted image and returns zeros, as the grey variant
            // does.
            var templateMathingDto = RepeatTemplateMatching(targetSource, template, templateMatchModes, templateMatchingThreshold, out double angle, fromCommand);
            if (templateMathingDto.ResultCode != ResultCode.NoProblem)
            {
                Loggg.Error($"r1 = {(int)templateMathingDto.ResultCode}({templateMathingDto.ResultCode}), before 4bite = 0, after 4bite ={0}");
                targetSource.Dispose();
                return CreateResult(templateMathingDto.ResultCode, 0, 0, 0, 0, null, autoThreshold);
            }

            Scalar targetColor = new Scalar(0, 0, 0);
            var countourRes = Contour.ContourScenario(targetSource, templateMathingDto.Rect, Settings.Default.BinaryThreshold, areaMinThreshold, areaMaxThreshold, source, targetColor);
            targetSource.Dispose();
            // This variant checks the contour result and stops with zero coordinates if it is not
            // NoProblem; the converted image is already disposed by then.
            if (countourRes.resultCode != ResultCode.NoProblem)
            {
                Loggg.Error($"Area of \u200B\u200Bmark is out of range. r1 = {(int)countourRes.resultCode}({countourRes.resultCode}), before 4bite = 0, after 4bite ={0}");
                return CreateResult(countourRes.resultCode, 0, 0, 0, 0, null, autoThreshold);
            }

            var keyPoints = Contour.GetMacContourPoints(countourRes.points);

            var measureRect = Contour.BoundingRectangle(countourRes.points, areaMinThreshold, areaMaxThreshold, false);
            var center = Coordinate.MeasureCentralCoordinate(measureRect.Item2);
            var microCenter = Coordinate.ConvertCoordinateToMicroMeter(Coordinate.CalculateCoordinate(source, center));
            // Here the angle is computed and stored in BeforeAngle on every success, whatever
            // AngleFlag is.
            double rotationAngle = KeyAngle.CalculateAngleMinAreaRect(keyPoints);
            var matchingRate = 100 * Math.Round(templateMathingDto.TemplateMathingRate, 2);

            Loggg.Info($"rData:(x = {microCenter.X}, y = {microCenter.Y}), Angle = {rotationAngle} Pattern Matching Rate = {matchingRate}%");
            BeforeAngle = rotationAngle;
            return CreateResult(countourRes.resultCode, microCenter.X, microCenter.Y, rotationAngle, matchingRate, countourRes.points, autoThreshold);
        }

        #endregion


        /// <summary>
        /// 角度解析アルゴリズム適用時のテンプレートマッチの手動テスト
        /// </summary>
        /// <returns></returns>
        private TemplateMatching.TemplateMathingDto RepeatTemplateMatching(Mat source, Mat template, TemplateMatchModes templateMatchModes, double threshold, out double angle, bool fromCommand)
        {
            // Only the single-match path returns this; the sweep path returns an element of
            // results instead.
            TemplateMatching.TemplateMathingDto templateMathingDto = new TemplateMatching.TemplateMathingDto();
            // Up to two iterations write at once, so these are thread-safe collections. results
            // keeps every match, and angleDictionary maps each tested angle to its match.
            ConcurrentBag<TemplateMatching.TemplateMathingDto> results = new ConcurrentBag<TemplateMatching.TemplateMathingDto>();
            ConcurrentDictionary<int, TemplateMatching.TemplateMathingDto> angleDictionary = new ConcurrentDictionary<int, TemplateMatching.TemplateMathingDto>();
            // Command-driven detection uses 16 steps; otherwise the count comes from the settings.
            // Step i tests i × KeyRotateAngle and its negative, so 16 steps with a step of 5 cover
            // 0, ±5 … ±75, which is at most 31 matchings.
            var count = fromCommand? 16 : Settings.Default.SimpleAdjustmentTemplateMatchCount;
            if (AngleFlag)
            {
                //KeyAngleを推定するためにテンプレートを回転させ、複数回テンプレートマッチングを実施する。
                int detectCount = 0;

                ParallelOptions parallelOptions = new ParallelOptions
                {
                    MaxDegreeOfParallelism = 2
                };

                // MaxDegreeOfParallelism caps concurrent matchings at two.
                Parallel.For(0, count, parallelOptions, (i) =>
                {
                    // Once two matches pass the threshold, later iterations skip their work. The
                    // counter is read without synchronisation, and iterations already running
                    // still finish, so more than two passing matches can be recorded.
                    if (detectCount < 2)
                    {
                        int rotateAngle = i * Settings.Default.KeyRotateAngle;
                        // The template and the result are this iteration's own, as two run at once.
                        Mat rotatedTemplate = RotateTemplate(template, rotateAngle);
                        var templateMathingDto = TemplateMatching.TemplateMatchingScenario(source, rotatedTemplate, templateMatchModes, threshold, false,false);
                        rotatedTemplate.Dispose();
                        results.Add(templateMathingDto);
                        // TryAdd keeps the first match for each angle, so a repeated angle is
                        // stored only once; for example, when KeyRotateAngle is 0 every step tests
                        // angle 0.
                        angleDictionary.TryAdd(rotateAngle, templateMathingDto);
                        if (templateMathingDto.ResultCode == ResultCode.NoProblem)
                            System.Threading.Interlocked.Increment(ref detectCount);

                        // Angle 0 has no negative twin, so it is matched only once.
                        if (rotateAngle != 0)
                        {
                            rotatedTemplate = RotateTemplate(template, -rotateAngle);
                            templateMathingDto = TemplateMatching.TemplateMatchingScenario(source, rotatedTemplate, templateMatchModes, threshold, false, false);
                            rotatedTemplate.Dispose();
                            results.Add(templateMathingDto);
                            angleDictionary.TryAdd(-rotateAngle, templateMathingDto);
                            if (templateMathingDto.ResultCode == ResultCode.NoProblem)
                                System.Threading.Interlocked.Increment(ref detectCount);
                        }
                    }
                });

                // The highest-rated angle is chosen whatever its ResultCode, so a rotation that
                // failed the threshold can still be picked if it rates highest.
                var mostResembleKey = angleDictionary.OrderByDescending(x => x.Value.TemplateMathingRate).FirstOrDefault();

                angle = mostResembleKey.Key;
                // Likewise, the best-rated DTO is returned whether or not it passed, and the
                // caller's ResultCode check decides. With a count of 0 no iteration runs, so this
                // returns null and the angle is 0.
                return results.OrderByDescending(x => x.TemplateMathingRate).FirstOrDefault();
            }

            // Without AngleFlag there is a single matching at the stored BeforeAngle, and the
            // rotated copy is disposed after use.
            angle = BeforeAngle;

            using (Mat rotatedTemplate = RotateTemplate(template, angle))
            {
                templateMathingDto = TemplateMatching.TemplateMatchingScenario(source, rotatedTemplate, templateMatchModes, threshold, false,false);
            }
            return templateMathingDto;
        }

    }
}
