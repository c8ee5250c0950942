/*
 * Finds a pattern key mark (a cut-corner key, pattern IDs 1 to 8) in a camera image and reports
 * its origin, rotation and match rate. SelectTemplate must run first to load and scale the
 * template for the pattern. The two matching overrides binarize the image by the saved simple
 * adjustment conditions, in gray or HSV, then hand it to the private overload. That overload
 * locates the key by template matching and takes its contour inside the match. It derives corner
 * points M1 to M6 from the contour and turns them into an origin and an angle.
 */
using OBSCURAS.Calibration;
using OBSCURAS.Common;
using OBSCURAS.ImageProcessing;
using OBSCURAS.Properties;
using OBSCURAS.Log;
using OBSCURAS.Json;
using OpenCvSharp;
using PhotographicResult;
using System;

namespace OBSCURAS.Mark
{
    /// <summary>
    /// パターンキー(キー角カット)のマーク検出クラス
    /// </summary>
    internal class DetectKeyMark : DetectMark
    {
        /// <summary>
        /// パターンID (1～8)
        /// </summary>
        private readonly ushort patternId;

        /// <summary>
        /// The key template chosen by SelectTemplate, resized to the current pixel size.
        /// </summary>
        public Mat Template { get; private set; }

        public DetectKeyMark(ushort patternId) : base()
        {
            // The ID is kept for SelectTemplate and passed to the KeyMCoordinate and KeyAngle
            // calls that take a pattern.
            this.patternId = patternId;
        }

        /// <summary>
        /// パターンIDに合うテンプレートを選ぶ
        /// </summary>
        public void SelectTemplate()
        {
            System.Drawing.Bitmap bitmap;
            // Patterns 1 to 4 use the KeyOut images and 5 to 8 the KeyIn ones, each for one
            // corner. Any other ID logs an error and leaves Template unchanged, which is null if
            // it was never set.
            switch ((KeyPattern)patternId)
            {
                case KeyPattern.Pattern1: bitmap = Resources.KeyOut_LowLeft_10mm_350; break;
                case KeyPattern.Pattern2: bitmap = Resources.KeyOut_LowRight_10mm_350; break;
                case KeyPattern.Pattern3: bitmap = Resources.KeyOut_UpLeft_10mm_350; break;
                case KeyPattern.Pattern4: bitmap = Resources.KeyOut_UpRight_10mm_350; break;
                case KeyPattern.Pattern5: bitmap = Resources.KeyIn_LowLeft_10mm_350; break;
                case KeyPattern.Pattern6: bitmap = Resources.KeyIn_LowRight_10mm_350; break;
                case KeyPattern.Pattern7: bitmap = Resources.KeyIn_UpLeft_10mm_350; break;
                case KeyPattern.Pattern8: bitmap = Resources.KeyIn_UpRight_10mm_350; break;
                default:
                    Loggg.Error($"No key template for pattern {patternId}.");
                    return;
            }
            // The template is scaled by the current 10 mm diameter in the pixel data. A later
            // change of pixel size is not reflected until SelectTemplate runs again.
            Template = ResizeTemplate(OpenCvSharp.Extensions.BitmapConverter.ToMat(bitmap), PixelData.GetInstance().Diameter10_um);
        }

        #region main method

        /// <summary>
        /// 検査用のテンプレートマッチング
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
            // Monochrome matching takes the gray binarization path (isHsv false).
            return DetectOfKeyMark(source, template, templateMatchModes, templateMatchingThreshold, areaMinThreshold, areaMaxThreshold, false);
        }

        /// <summary>
        /// 調芯用のテンプレートマッチングによるマーク検出(カラー画像)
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
            // Color matching takes the HSV binarization path (isHsv true).
            return DetectOfKeyMark(source, template, templateMatchModes, templateMatchingThreshold, areaMinThreshold, areaMaxThreshold, true);
        }

        #endregion

        /// <summary>
        /// 簡易調整の条件で2値化し（HSV またはグレー）、キーを検出する
        /// </summary>
        private DetectResultDto DetectOfKeyMark(Mat source, Mat template, TemplateMatchModes templateMatchModes, double templateMatchingThreshold, int areaMinThreshold, int areaMaxThreshold, bool isHsv)
        {
            //自動調整用画像しきい値の受け取りと2値化画像生成
            double autoThreshold = 128;
            bool autoAdjustmentDetectionArea = true;
            int detectionRange = 0;

            // When no condition is loaded, the defaults above stand: automatic detection area and
            // range 0.
            SimpleAdjustmentConditionJson.SimpleAdjustmentCondition simple = SimpleAdjustmentConditionJson._SimpleAdjustmentCondition;
            if (simple != null)
            {
                autoAdjustmentDetectionArea = simple.AutoAdjustmentDetectionArea;
                detectionRange = simple.DetectionRange;
            }

            Mat targetSource;
            // Automatic mode lets the converter choose the threshold and report it through
            // autoThreshold. Manual mode binarizes with the saved detection range and leaves
            // autoThreshold at 128, which is then reported in the result.
            if (autoAdjustmentDetectionArea)
            {
                targetSource = isHsv ? TemplateMatching.ConvertImageForTemplateMatchingForHsv(source, out autoThreshold)
                    : TemplateMatching.ConvertImageForTemplateMatching(source, out autoThreshold);
            }
            else
            {
                targetSource = isHsv ? TemplateMatching.ConvertImageForTemplateMatchingForHsv(source, detectionRange)
                    : TemplateMatching.ConvertImageForTemplateMatching(source, detectionRange);
            }

            // The untouched source goes along for contour drawing and coordinate conversion, while
            // targetSource is the binarized image that is matched.
            return DetectOfKeyMark(source, targetSource, template, templateMatchModes, templateMatchingThreshold, areaMinThreshold, areaMaxThreshold, autoThreshold);
        }

        /// <summary>
        /// テンプレートマッチングと輪郭からキーの原点と角度を求める
        /// </summary>
        /// <param name="source">matに変換された処理対象画像データ</param>
        /// <param name="targetSource">matに変換された検査対象画像データ</param>
        /// <param name="template">テンプレートデータ</param>
        /// <param name="templateMatchModes">パターンマッチング モード</param>
        /// <param name="templateMatchingThreshold">マークの一致率</param>
        /// <param name="areaMinThreshold">マークの最小面積閾値px^2</param>
        /// <param name="areaMaxThreshold">マークの最大面積閾値px^2</param>
        /// <param name="autoThreshold">2値化しきい値</param>
        /// <returns>検出結果情報(原点 µm、角度 0.1°)</returns>
        private DetectResultDto DetectOfKeyMark(Mat source, Mat targetSource, Mat template, TemplateMatchModes templateMatchModes, double templateMatchingThreshold, int areaMinThreshold, int areaMaxThreshold, double autoThreshold)
        {
            // One match with the template turned by the angle of the previous detection.
            TemplateMatching.TemplateMathingDto templateMathingDto;
            // The rotated copy is disposed as soon as matching ends, and the passed template is
            // not changed.
            using (Mat rotatedTemplate = RotateTemplate(template, BeforeAngle))
            {
                templateMathingDto = TemplateMatching.TemplateMatchingScenario(targetSource, rotatedTemplate, templateMatchModes, templateMatchingThreshold, false, false);
            }
            // Any matching failure returns at once, carrying the matching result code, with zero
            // position, angle and rate and no points.
            if (templateMathingDto.ResultCode != ResultCode.NoProblem)
            {
                Loggg.Error($"r1 = {(int)templateMathingDto.ResultCode}({templateMathingDto.ResultCode}), before 4bite = 0, after 4bite ={0}");
                return CreateResult(templateMathingDto.ResultCode, 0, 0, 0, 0, null, autoThreshold);
            }

            Scalar targetColor = new Scalar(0, 0, 0);
            // The contour is searched only inside the matched rectangle, with the fixed
            // BinaryThreshold setting and the given area limits in px².
            var countourRes = Contour.ContourScenario(targetSource, templateMathingDto.Rect, Settings.Default.BinaryThreshold, areaMinThreshold, areaMaxThreshold, source, targetColor);
            if (countourRes.resultCode != ResultCode.NoProblem)
            {
                Loggg.Error($"Area of mark is out of range. r1 = {(int)countourRes.resultCode}({countourRes.resultCode}), before 4bite = 0, after 4bite ={0}");
                return CreateResult(countourRes.resultCode, 0, 0, 0, 0, null, autoThreshold);
            }

            // The contour points are taken once as an array for the M3 search and once as a list
            // for the other corner searches.
            var keyPoints = Contour.GetMacContourPoints(countourRes.points);
            var keyList = Contour.ConvetPointArrayToList(keyPoints);
            var rect = countourRes.rect;

            // M3 is the outer corner opposite the notch; the others are found from it and the
            // angle sign.
            var m3 = KeyMCoordinate.GetM3Coordinate(patternId, keyPoints);
            var m3Position = new M3Position(m3, rect);
            // The sign is judged from the pattern, the bounding rectangle and M3. It is then
            // passed to the M1, M2, M4 and M5 searches and to the angle calculation.
            var sign = KeyAngle.JudgeKeyAngleSign(patternId, rect, m3);
            var m1 = KeyMCoordinate.GetM1Coordinate(patternId, sign, keyList, rect);
            var m2 = KeyMCoordinate.GetM2Coordinate(patternId, sign, keyList, m3Position);
            var m4 = KeyMCoordinate.GetM4Coordinate(patternId, sign, keyList, m3Position);
            var m5 = KeyMCoordinate.GetM5Coordinate(patternId, sign, keyList, rect);
            var m6 = KeyMCoordinate.GetM6Coordinate(m1, m2, m3, m4, m5);
            Loggg.Debug($"M1 = {m1}, M2 = {m2}, M3 = {m3}, M4 = {m4}, M5 = {m5}, M6 = {m6}, sign = {sign}");

            // The origin comes from M3 and M6 in pixels. It is then placed in image coordinates by
            // CalculateCoordinate and converted to micrometers.
            var origin = KeyMCoordinate.CalculateKeyOriginWithAngel(m3, m6);
            var microOrigin = Coordinate.ConvertCoordinateToMicroMeter(Coordinate.CalculateCoordinate(source, origin));
            double rotationAngle = KeyAngle.CalculateAngle(patternId, sign, m2, m3, rect);
            // The rate is rounded to two decimals before scaling, so 0.8765 becomes 0.88 and is
            // reported as 88 percent.
            var matchingRate = 100 * Math.Round(templateMathingDto.TemplateMathingRate, 2);

            Loggg.Info($"rData:(x = {microOrigin.X}, y = {microOrigin.Y}), Angle = {rotationAngle} Pattern Matching Rate = {matchingRate}%");
            // On success the contour result code and its points go into the result, together with
            // the binarization threshold that was used.
            return CreateResult(countourRes.resultCode, microOrigin.X, microOrigin.Y, rotationAngle, matchingRate, countourRes.points, autoThreshold);
        }
    }
}
