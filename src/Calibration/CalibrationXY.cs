/*
 * Measures how far the calibration mark sits from its expected position and reports it as an XY
 * correction. CalibrateXY detects the mark with widths 250–350 plus the oversize check and
 * releases the binarized image it gets back. JudgeOfDetectMark then passes through any detection
 * failure with zero offsets. On success it takes the mark's rectangle centre, computes a pixel
 * offset against src, converts that offset to µm, and sorts the result into NoProblem,
 * OutOfAdjustmentRange or OutOfPosition.
 */
using System;
using OpenCvSharp;
using Point = OpenCvSharp.Point;
using PointD = OpenCvSharp.Point2d;

namespace OBSCURAS.Calibration
{
    /// <summary>
    /// XY方向の校正
    /// </summary>
    internal class CalibrationXY : Calibration
    {
        /// <summary>
        /// 校正マークの座標差を算出する。
        /// </summary>
        /// <param name="src"> 取得画像 </param>
        /// <returns></returns>
        public CalibrateXYDto CalibrateXY(Mat src)
        {
            Log.Loggg.Info("Start Calibration X,Y ");
            // (1) 画像中から校正マークを検出する。
            var detectedMarkResult = Calibrate(src,
                   Properties.Settings.Default.CalibrationTemplateMatchingThreshold,
                   out Mat outputSource, 250, 350, true); // (1_1)  校正マークの検出する。 
            // (2) 先の操作で検出した校正マークを判定する。
            CalibrateXYDto judgeOfDetectMarkResult = JudgeOfDetectMark(src, detectedMarkResult); // (2)  先の検出結果が正しいかを判定する。
            // The binarized image written to outputSource is not passed on here, so it is released.
            outputSource.Dispose();
            // The code and offsets come entirely from JudgeOfDetectMark, including OutOfForcus
            // passed through from detection.
            return judgeOfDetectMarkResult;   // 判定結果を返却する。 
        }

        /// <summary>
        /// 校正マーク検出判定
        /// </summary>
        /// <param name="src"></param>
        /// <param name="detecteResult"></param>
        /// <returns></returns>
        public CalibrateXYDto JudgeOfDetectMark(Mat src, ImageProcessing.TemplateMatching.TemplateMathingDto detecteResult)
        {
            // ① 校正マークの検出状態を判定する。
            // テンプレートマッチングの検出状態を判定する。
            Log.Loggg.Info("Calibration X,Y judge start.");
            // Any code other than NoProblem, OutOfForcus included, is returned as it stands with
            // both offsets set to 0.
            if (detecteResult.ResultCode != PhotographicResult.ResultCode.NoProblem)
            {
                Log.Loggg.Error(string.Format("r1 = {0}({1}), before 4bite = {2}, after 4bite = {3}",
                      (int)PhotographicResult.ResultCode.OutOfAdjustmentRange, PhotographicResult.ResultCode.OutOfAdjustmentRange, 0, 0));
                return CreateResult(detecteResult.ResultCode, 0, 0); // 検出状態が不適切な場合
            }

            // ② 校正マークの座標差を算出する。
            PointD centralcoordinateOfCalibrationMark = OBSCURAS.Mark.Coordinate.MeasureCentralCoordinate(detecteResult.Rect); // (3)  校正マークの中心座標を測量する。
            // Both offsets are integer Points, so the pixel and µm differences carry no fractional
            // part.
            Point differenceCordinatePx = OBSCURAS.Mark.Coordinate.CalculateCoordinate(src, centralcoordinateOfCalibrationMark); // (4)  理論上の中心座標（センサー中心）との座標差分を算出する。（px単位）                         
            Point differenceCordinateμm = OBSCURAS.Mark.Coordinate.ConvertCoordinateToMicroMeter(differenceCordinatePx);  // (5)  先のpx単位で算出した座標差分をμm単位に変換し、 
            Log.Loggg.Info(string.Format("Difference cordinate_px          : (x = {0} [px], y = {1} [px])", differenceCordinatePx.X, differenceCordinatePx.Y));
            Log.Loggg.Info(string.Format("Difference cordinate_um          : (x = {0} [um], y = {1} [um])", differenceCordinateμm.X, differenceCordinateμm.Y));
            // 100未満の差分は誤差とみなし0にする。
            if (Math.Abs(differenceCordinateμm.X) < 100)
                differenceCordinateμm.X = 0;
            // Each axis is zeroed on its own. For example, (80, -150) µm becomes (0, -150), which
            // still counts as off position.
            if (Math.Abs(differenceCordinateμm.Y) < 100)
                differenceCordinateμm.Y = 0;
            //軸座標を引いた結果がゼロならセンター調整完了とする
            if (differenceCordinateμm.X == 0 && differenceCordinateμm.Y == 0)
            {
                // Only reached when both axes fall inside the 100 µm dead band.
                Log.Loggg.Info("End Calibration X,Y ");
                Log.Loggg.Info(string.Format("r1 = {0}({1}), before 4bite = {2}, after 4bite = {3}",
                      (int)PhotographicResult.ResultCode.NoProblem, PhotographicResult.ResultCode.NoProblem, 0, 0));
                return CreateResult(PhotographicResult.ResultCode.NoProblem, 0, 0);
            }

            // 差分座標が調整範囲から外れている場合
            if (Math.Abs(differenceCordinatePx.X) > Properties.Settings.Default.OutOfRangeThreshold
                || Math.Abs(differenceCordinatePx.Y) > Properties.Settings.Default.OutOfRangeThreshold)
            {
                // The range limit is checked against the pixel offset, not the µm one, and only
                // after the dead band has already zeroed small offsets.
                Log.Loggg.Error(string.Format("{0}({1}), before 4bite = 0, after 4bite = 0",
                    (int)PhotographicResult.ResultCode.OutOfAdjustmentRange, PhotographicResult.ResultCode.OutOfAdjustmentRange));
                return CreateResult(PhotographicResult.ResultCode.OutOfAdjustmentRange, 0, 0); // 検出状態が不適切な場合
            }

            // ③ 座標差を返却する。
            Log.Loggg.Info(string.Format("r1 = {0}({1}), before 4bite = {2}, after 4bite = {3}",
                     (int)PhotographicResult.ResultCode.OutOfPosition, PhotographicResult.ResultCode.OutOfPosition, 0, 0));//XY軸校正を行う
            Log.Loggg.Info("End Calibration X,Y ");
            // X goes into Before4Byte and Y into After4Byte, as µm with the dead band applied.
            return CreateResult(PhotographicResult.ResultCode.OutOfPosition, differenceCordinateμm.X, differenceCordinateμm.Y);
        }

        /// <summary>
        /// 判定結果を引数から返却
        /// </summary>
        /// <param name="result"></param>
        /// <param name="before4byte"></param>
        /// <param name="after4byte"></param>
        /// <returns></returns>
        private CalibrateXYDto CreateResult(PhotographicResult.ResultCode result, double before4byte, double after4byte)
        {
            // All three fields are set explicitly, so the NoData default is never left in a result
            // built here.
            return new CalibrateXYDto
            {
                ResultCode = result,
                Before4Byte = before4byte,
                After4Byte = after4byte,
            };
        }

        /// <summary>
        /// XY軸判定結果
        /// </summary>
        public class CalibrateXYDto
        {
            public double Before4Byte { get; set; }
            public double After4Byte { get; set; }
            /// <summary>
            /// NoData stays only when an instance is created without setting ResultCode.
            /// </summary>
            public PhotographicResult.ResultCode ResultCode { get; set; } = PhotographicResult.ResultCode.NoData;
        }
    }
}
