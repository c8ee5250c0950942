using System.Numerics;
using OpenCvSharp;

namespace OBSCURAS.Calibration
{
    /// <summary>
    /// Z方向(焦点)の校正
    /// </summary>
    internal class CalibrationZ : Calibration
    {
        /// <summary>
        /// 前回の校正撮影の焦点値。Reset(初期化)で0に戻る。
        /// </summary>
        private static Complex beforeFocus = Complex.Zero;

        /// <summary>
        /// 校正マークの検出結果(XY方向の校正に渡す)
        /// </summary>
        public ImageProcessing.TemplateMatching.TemplateMathingDto DetectResult { get; private set; }

        /// <summary>
        /// 焦点値の記録を初期化する。
        /// </summary>
        public static void Reset()
        {
            beforeFocus = Complex.Zero;
        }

        /// <summary>
        /// 校正マークを検出し、焦点が合っているかを判定する。
        /// </summary>
        /// <param name="src"> 取得画像 </param>
        /// <returns>判定結果</returns>
        public CalibrateZDto CalibrateZ(Mat src)
        {
            Log.Loggg.Info("Start Calibration Z ");
            // (1) 画像中から校正マークを検出する。350より大きいサイズでしか合わない場合はOutOfForcus。
            DetectResult = Calibrate(src, Properties.Settings.Default.CalibrationTemplateMatchingThreshold, out Mat outputSource, 250, 350, true);
            outputSource?.Dispose();
            if (DetectResult.ResultCode != PhotographicResult.ResultCode.NoProblem && DetectResult.ResultCode != PhotographicResult.ResultCode.OutOfForcus)
            {
                Log.Loggg.Error(string.Format("r1 = {0}({1}), before 4bite = 0", (int)DetectResult.ResultCode, DetectResult.ResultCode));
                return CreateResult(DetectResult.ResultCode, Complex.Zero);
            }

            // (2) ラプラシアンの分散を焦点曲線 A*x^4 + B*x^3 + C*x^2 + D*x + E = 分散 で焦点値 x に換算する。
            // The second root is the real one that grows with the variance; it is 0 where the
            // variance equals CoefficientE, so a negative value means the image is too blurred.
            var variance = ImageProcessing.Laplacian.DetectBlurScenario(src);
            var focus = new Equation.QuarticEquation(variance).Solution2Otherwise();
            var change = focus - beforeFocus;
            beforeFocus = focus;
            Log.Loggg.Info($"Laplacian variance = {variance}, focus = {focus.Real}, change = {change.Real}");

            // (3) 焦点が合っていなければ、前回の撮影からの焦点値の変化を返す。
            if (DetectResult.ResultCode == PhotographicResult.ResultCode.OutOfForcus || focus.Real < 0)
            {
                Log.Loggg.Error(string.Format("r1 = {0}({1}), before 4bite = {2}", (int)PhotographicResult.ResultCode.OutOfForcus, PhotographicResult.ResultCode.OutOfForcus, change.Real));
                return CreateResult(PhotographicResult.ResultCode.OutOfForcus, change);
            }

            Log.Loggg.Info("End Calibration Z ");
            return CreateResult(PhotographicResult.ResultCode.Ok, focus);
        }

        /// <summary>
        /// 判定結果を引数から返却
        /// </summary>
        /// <param name="result"></param>
        /// <param name="before4byte"></param>
        /// <returns></returns>
        private CalibrateZDto CreateResult(PhotographicResult.ResultCode result, Complex before4byte)
        {
            return new CalibrateZDto
            {
                ResultCode = result,
                Before4Byte = before4byte,
            };
        }

        /// <summary>
        /// Z軸判定結果
        /// </summary>
        public class CalibrateZDto
        {
            public Complex Before4Byte { get; set; }
            /// <summary>
            /// NoData is the default until a result is assigned.
            /// </summary>
            public PhotographicResult.ResultCode ResultCode { get; set; } = PhotographicResult.ResultCode.NoData;
        }
    }
}
