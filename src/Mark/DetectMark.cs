/*
 * Finds a pattern key mark in a camera image by template matching and reports its centre in
 * micrometres. MarkTemplateMatching and ColorTemplateMatching read the simple-adjustment settings
 * and convert the source to grey or HSV form, using either an automatic threshold or a fixed
 * detection range. They then pass the converted image to DetectOfMark. DetectOfMark matches the
 * template, rotated first by the inherited BeforeAngle when that is nonzero, then searches
 * contours inside the matched rectangle and builds the result. The Base* entry points throw here,
 * and DetectSquareMark overrides them and sets BeforeAngle.
 */
using OBSCURAS.Calibration;
using OBSCURAS.ImageProcessing;
using OBSCURAS.Log;
using OBSCURAS.Json;
using OpenCvSharp;
using PhotographicResult;
using System.Windows.Forms;
using System;
using OBSCURAS.Properties;
using OpenCvSharp.Extensions;

namespace OBSCURAS.Mark {
    /// <summary>
    /// パターンキーマーク（方位マーク）の検出クラス
    /// </summary>
    public class DetectMark : DetectMarkBase {

        #region main method

        /// <summary>
        /// 画素数に基づきTemplate画像サイズを再設定する
        /// </summary>
        /// <param name="template">テンプレート画像</param>
        /// <param name="diameter_um">偏光子直径</param>
        /// <returns>リサイズ後のテンプレート画像</returns>
        public Mat ResizeTemplate(Mat template, int diameter_um)
        {
            // Created before the try block, so if scaling throws the caller gets this empty Mat
            // instead of an exception; the error only goes to the debug log.
            Mat result = new Mat();

            try
            {
                Loggg.Debug($"Template Size                : (x = {template.Width} [px], y = {template.Height} [px])");

                // The factor converts the mark diameter to pixels and divides by the template
                // width, so the resized width matches the mark's expected size in the image. For
                // example, 10000 µm at 5 µm per pixel is 2000 px, and a 400 × 400 px template gets
                // a factor of 5 and a 2000 × 2000 px result.
                var coefficient = diameter_um / PixelData.GetInstance().OnePixelSize_um / template.Width;
                // Both axes use the same factor, so the aspect ratio is kept; the zero fx and fy
                // make OpenCV take the scale from the explicit size.
                Cv2.Resize(template, result, new OpenCvSharp.Size(template.Width * coefficient, template.Height * coefficient),0,0, InterpolationFlags.Linear);
                Loggg.Debug($"Template Size after resizing : (x = {result.Width} [px], y = {result.Height} [px])");
            }
            catch (Exception ex)
            {
                Loggg.Debug(ex.Message);
            }
           return result;
        }

        /// <summary>
        /// 粗調整用のテンプレートマッチング(left for 12 mm, not for simple adjust)
        /// </summary>
        /// <param name="source">画像</param>
        /// <param name="template">テンプレート</param>
        /// <param name="templateMatchModes">テンプレートマッチングの検出条件</param>
        /// <param name="templateMatchingThreshold">テンプレートマッチングの到達点</param>
        /// <param name="areaMinThreshold">検出するマークの最小面積</param>
        /// <param name="areaMaxThreshold">検出するマークの最大面積</param>
        /// <param name="fromCommand">コマンドから受信した検出か(チップ単体検査かどうか)</param>
        /// <returns>位置情報/検出結果</returns>
        public virtual DetectResultDto BaseMarkTemplateMatching(Mat source, Mat template, TemplateMatchModes templateMatchModes, double templateMatchingThreshold, int areaMinThreshold, int areaMaxThreshold, bool fromCommand = true)
        {
            // There is no coarse detection at this level, so calling this on an instance that
            // doesn't override it throws InvalidOperationException; DetectSquareMark overrides it.
            throw new InvalidOperationException("it is not custmized.");
            
        }


        /// <summary>
        /// 調芯用のテンプレートマッチング(right for 10 mm, not for simple adjust)
        /// </summary>
        /// <param name="source">画像</param>
        /// <param name="template">テンプレート</param>
        /// <param name="templateMatchModes">テンプレートマッチングの検出条件</param>
        /// <param name="templateMatchingThreshold">テンプレートマッチングの到達点</param>
        /// <param name="areaMinThreshold">検出するマークの最小面積</param>
        /// <param name="areaMaxThreshold">検出するマークの最大面積</param>
        /// <param name="isCircle">マークに使用された画像が円かどうか</param>
        /// <param name="isCircleBase">比較対象が円机かどうか</param>
        /// <returns>位置情報/検出結果</returns>
        public virtual DetectResultDto MarkTemplateMatching(Mat source, Mat template, TemplateMatchModes templateMatchModes, double templateMatchingThreshold, int areaMinThreshold, int areaMaxThreshold, bool isCircle = false, bool isCircleBase = false) {


            //自動調整用画像しきい値の受け取りと2値化画像生成
            double autoThreshold = 128;
            // These defaults apply when no simple-adjustment settings are loaded. Automatic mode
            // is on, so the threshold comes from the conversion; autoThreshold stays 128 only on
            // the fixed-range branch, because only the automatic branch writes it.
            bool autoAdjustmentDetectionArea = true;
            int detectionRange = 0;

            // The settings are read from a static field on each call, so a change to them applies
            // to the next detection.
            SimpleAdjustmentConditionJson.SimpleAdjustmentCondition simple = SimpleAdjustmentConditionJson._SimpleAdjustmentCondition;
            if (simple != null) {
                autoAdjustmentDetectionArea = simple.AutoAdjustmentDetectionArea;
                detectionRange = simple.DetectionRange;

            }

            Mat targetSource;
            // In automatic mode the conversion picks and reports the binarisation threshold.
            // Otherwise the configured DetectionRange is passed instead, and the reported
            // threshold stays 128.
            if (autoAdjustmentDetectionArea) {
                targetSource = TemplateMatching.ConvertImageForTemplateMatching(source, out autoThreshold);
            } else {
                targetSource = TemplateMatching.ConvertImageForTemplateMatching(source, detectionRange);
            }

            // The converted image is disposed when DetectOfMark returns, on success or failure.
            // The original source stays with the caller and is still needed inside DetectOfMark
            // for the coordinate conversion.
            using (targetSource) {
                return DetectOfMark(source, targetSource, template, templateMatchModes, templateMatchingThreshold, areaMinThreshold, areaMaxThreshold, autoThreshold, isCircle, isCircleBase);
            }
        }

        /// <summary>
        /// テンプレートマッチングによるマーク検出
        /// </summary>
        /// <param name="source">matに変換された処理対象画像データ</param>
        /// <param name="targetSource">matに変換された検査対象画像データ(標準サイズ化・円抽出をしたもの)</param>
        /// <param name="template">テンプレートデータ</param>
        /// <param name="templateMatchModes">パターンマッチング モード</param>
        /// <param name="templateMatchingThreshold">マークの一致率</param>
        /// <param name="areaMinThreshold">マークの最小面積閾値px^2</param>
        /// <param name="areaMaxThreshold">マークの最大面積閾値px^2</param>
        /// <param name="autoThreshold">kmeansによるしきい値</param>
        /// <returns>検出結果情報</returns>
        private DetectResultDto DetectOfBaseMark(Mat source, Mat targetSource, Mat template, TemplateMatchModes templateMatchModes, double templateMatchingThreshold, int areaMinThreshold, int areaMaxThreshold, double autoThreshold)
        {
            // Throws every time, like the Base* members of this class.
            throw new InvalidOperationException("it is not custmized.");

        }

        /// <summary>
        /// テンプレートマッチングによるマーク検出
        /// </summary>
        /// <param name="source">matに変換された処理対象画像データ</param>
        /// <param name="targetSource">matに変換された検査対象画像データ(標準サイズ化・円抽出をしたもの)</param>
        /// <param name="template">テンプレートデータ</param>
        /// <param name="templateMatchModes">パターンマッチング モード</param>
        /// <param name="templateMatchingThreshold">マークの一致率</param>
        /// <param name="areaMinThreshold">マークの最小面積閾値px^2</param>
        /// <param name="areaMaxThreshold">マークの最大面積閾値px^2</param>
        /// <param name="autoThreshold">kmeansによるしきい値</param>
        /// <param name="isCircle">円かどうか</param>
        /// <param name="isCircleBase">比較対象が円底面かどうか</param>
        /// <returns>検出結果情報</returns>
        private DetectResultDto DetectOfMark(Mat source, Mat targetSource, Mat template, TemplateMatchModes templateMatchModes, double templateMatchingThreshold, int areaMinThreshold, int areaMaxThreshold, double autoThreshold, bool isCircle = false, bool isCircleBase = false) {

            //generate result
            TemplateMatching.TemplateMathingDto templateMathingDto = null;
            // BeforeAngle is shared state written by the derived detector after an angle estimate.
            // At zero the template is matched as it is; otherwise a rotated copy is matched and
            // disposed right after.
            if (BeforeAngle == 0) {
                templateMathingDto = TemplateMatching.TemplateMatchingScenario(targetSource, template, templateMatchModes, templateMatchingThreshold, isCircle, isCircleBase, source);
            } else {
                using (var rotatedTemplate = RotateTemplate(template, BeforeAngle)) {
                    templateMathingDto = TemplateMatching.TemplateMatchingScenario(targetSource, rotatedTemplate, templateMatchModes, templateMatchingThreshold, isCircle, isCircleBase, source);
                }
            }
            // A failed match ends detection early with zero coordinates, zero rate and no contour
            // points, but keeps the matching result code and the threshold used.
            if (templateMathingDto.ResultCode != ResultCode.NoProblem) {
                Loggg.Error($"r1 = {(int)templateMathingDto.ResultCode}({templateMathingDto.ResultCode}), before 4bite = 0, after 4bite ={0}");
                return CreateResult(templateMathingDto.ResultCode, 0, 0, 0, 0, null, autoThreshold);
            }
            Scalar targetColor = new Scalar(0, 0, 0);
            // Contours are searched only inside the matched rectangle, using the configured
            // BinaryThreshold and the given area limits in px², with black as the target colour.
            // Any failure code ends detection, just as a failed match does.
            var countourRes = Contour.ContourScenario(targetSource, templateMathingDto.Rect, Settings.Default.BinaryThreshold, areaMinThreshold, areaMaxThreshold, source, targetColor);
            if (countourRes.resultCode != ResultCode.NoProblem) {
                Loggg.Error(string.Format("r1 = {0}({1}), before 4bite = {2}, after 4bite ={3}",
                (int)countourRes.resultCode ,countourRes.resultCode, 0, 0));
                return CreateResult(countourRes.resultCode, 0, 0, 0, 0, null, autoThreshold);
            }

            // The centre of the contour rectangle is computed against the source image and then
            // converted to micrometres.
            var center = Coordinate.MeasureCentralCoordinate(countourRes.rect);
            var microCenter = Coordinate.ConvertCoordinateToMicroMeter(Coordinate.CalculateCoordinate(source, center));
            // The rate is rounded to two decimals before it is scaled to a percentage, e.g. 0.8765
            // becomes 0.88 and then 88.
            var matchingRate = 100 * Math.Round(templateMathingDto.TemplateMathingRate, 2);
            Loggg.Info($"rData:(x = {microCenter.X}, y = {microCenter.Y}), Pattern Matching Rate = {matchingRate}%");

            return CreateResult(PhotographicResult.ResultCode.NoProblem, microCenter.X, microCenter.Y, matchingRate, countourRes.points, autoThreshold);
        }
        #endregion


        #region color

        /// <summary>
        /// 粗調整用のテンプレートマッチング(left for 12 mm, not for simple adjust)
        /// </summary>
        /// <param name="source">画像</param>
        /// <param name="template">テンプレート</param>
        /// <param name="templateMatchModes">テンプレートマッチングの検出条件</param>
        /// <param name="templateMatchingThreshold">テンプレートマッチングの到達点</param>
        /// <param name="areaMinThreshold">検出するマークの最小面積</param>
        /// <param name="areaMaxThreshold">検出するマークの最大面積</param>
        /// <param name="fromCommand">コマンドから受信した検出か(チップ単体検査かどうか)</param>
        /// <returns>位置情報/検出結果</returns>
        public virtual DetectResultDto BaseColorTemplateMatching(Mat source, Mat template, TemplateMatchModes templateMatchModes, double templateMatchingThreshold, int areaMinThreshold, int areaMaxThreshold, bool fromCommand = true) {
            // Throws here as well; DetectSquareMark overrides this colour variant.
            throw new InvalidOperationException("it is not custmized.");

        }

        /// <summary>
        /// 調芯用のテンプレートマッチング(right for 10 mm, not for simple adjust)
        /// </summary>
        /// <param name="source">画像</param>
        /// <param name="template">テンプレート</param>
        /// <param name="templateMatchModes">テンプレートマッチングの検出条件</param>
        /// <param name="templateMatchingThreshold">テンプレートマッチングの到達点</param>
        /// <param name="areaMinThreshold">検出するマークの最小面積</param>
        /// <param name="areaMaxThreshold">検出するマークの最大面積</param>
        /// <param name="isCircle">マークに使用された画像が円かどうか</param>
        /// <param name="isCircleBase">比較対象が円机かどうか</param>
        /// <returns>位置情報/検出結果</returns>
        public DetectResultDto ColorTemplateMatching(Mat source, Mat template, TemplateMatchModes templateMatchModes, double templateMatchingThreshold, int areaMinThreshold, int areaMaxThreshold, bool isCircle = false, bool isCircleBase = false) {


            //自動調整用画像しきい値の受け取りと2値化画像生成
            double autoThreshold = 128;
            // Handles settings and defaults the same way as MarkTemplateMatching. The only
            // difference is the HSV-based conversion, after which detection follows the same
            // DetectOfMark path; this method is not virtual, so a subclass cannot replace it.
            bool autoAdjustmentDetectionArea = true;
            int detectionRange = 0;

            SimpleAdjustmentConditionJson.SimpleAdjustmentCondition simple = SimpleAdjustmentConditionJson._SimpleAdjustmentCondition;
            if (simple != null) {
                autoAdjustmentDetectionArea = simple.AutoAdjustmentDetectionArea;
                detectionRange = simple.DetectionRange;

            }

            Mat targetSource;
            if (autoAdjustmentDetectionArea) {
                targetSource = TemplateMatching.ConvertImageForTemplateMatchingForHsv(source, out autoThreshold);
            } else {
                targetSource = TemplateMatching.ConvertImageForTemplateMatchingForHsv(source, detectionRange);
            }

            // The HSV-converted image is disposed after detection, whether it succeeds or fails.
            using (targetSource) {
                return DetectOfMark(source, targetSource, template, templateMatchModes, templateMatchingThreshold, areaMinThreshold, areaMaxThreshold, autoThreshold, isCircle, isCircleBase);
            }
        }


        #endregion



    }
}
