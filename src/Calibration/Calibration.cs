/*
 * Finds the calibration mark in an image by template matching at a range of sizes. The source is
 * binarized once. The stored template is rescaled to each trial width from maxSize down to minSize
 * in steps of 10, binarized, and matched until one size reports NoProblem. If none does and
 * sizeOverModeFlag is set, three widths above maxSize are tried; a hit there changes the code to
 * OutOfForcus. The binarized source is handed back through the out parameter.
 */
using OpenCvSharp;
using OpenCvSharp.Extensions;
using Point = OpenCvSharp.Point;

namespace OBSCURAS.Calibration
{
    /// テンプレートマッチング機能(校正マーク検出用)
    internal class Calibration : Mark.DetectMark
    {
        /// テンプレートマッチング用 テンプレート
        public Mat CalibrationTemplate { get; set; } = BitmapConverter.ToMat(Properties.Resources.CalibrationTemplate);

        /// コンストラクタ
        public Calibration()
        {
            // 校正マークの検出時に使用する、テンプレートのサイズをPBS50分離膜校正マークに変更する。
            ResizeTemplate(CalibrationTemplate, PixelData.GetInstance().Diameter10_um);
        }

        /// <summary>
        /// テンプレートマッチングで校正マークを検出し、検出状態、取得画像、校正マークの位置を返す。
        /// </summary>
        /// <param name="source">校正画像</param>
        /// <param name="threhsold">閾値</param>
        /// <param name="converSource">2値化画像</param>
        /// <param name="minSize">最小サイズ</param>
        /// <param name="maxSize">最大サイズ</param>
        /// <param name="sizeOverModeFlag">最大サイズで検出するかどうか</param>
        /// <returns>テンプレートマッチング結果</returns>
        public ImageProcessing.TemplateMatching.TemplateMathingDto Calibrate(Mat source, double threhsold,
            out Mat converSource, double minSize = 250, double maxSize = 350, bool sizeOverModeFlag = true)
        {
            // Gives the out parameter a value before any work, so it is set even if nothing below
            // reaches the clone.
            converSource = null;

            // The binarized source is disposed when this block ends, which is why the out
            // parameter receives a clone of it rather than the image itself.
            using (var binarizedSrc = ImageProcessing.BasicProcessing.ConvertColorBinaryInvByOtsuScenario(source, Properties.Settings.Default.CalibrationBinaryThreshold))
            {
                // テスト用マーク検出結果
                ImageProcessing.TemplateMatching.TemplateMathingDto result = null;

                // サイズ変更のステップ
                double step = 10.0;
                // ここで校正判定の繰り返す回数を決める（インデックス付きのループも使用可能）
                double nowSize = maxSize;
                // With the defaults, (350 - 250) / 10 + 1 = 11 widths are tried: 350, 340 and so
                // on down to 250. The cast truncates, so for 255 to 350 it gives 9 + 1 = 10
                // widths, ending at 260 without reaching 255.
                int numOfTimes = (int)((maxSize - minSize) / step) + 1;

                for (int i = 0; i < numOfTimes; i++)
                {
                    using (var reSizedTemplate = new Mat())
                    {
                        // The scale sets the template's width to nowSize and keeps its aspect
                        // ratio. For example, a 100‑px‑wide template at nowSize 350 gets scale
                        // 3.5.
                        double resizeScale = nowSize / CalibrationTemplate.Width;

                        Cv2.Resize(CalibrationTemplate, reSizedTemplate, new Size(CalibrationTemplate.Width * resizeScale, CalibrationTemplate.Height * resizeScale), 0, 0, InterpolationFlags.Linear);

                        using (var binarizeredTempalte = ImageProcessing.BasicProcessing.ConvertColorBinaryInvByOtsuScenario(reSizedTemplate, 0))
                        {
                            // The same threshold goes to the matcher and to DetectRectangle below.
                            using (var matResult = ImageProcessing.TemplateMatching.TemplateMatch(binarizedSrc, binarizeredTempalte, TemplateMatchModes.CCoeffNormed, threhsold))
                            {
                                // Each failed size overwrites result, so after an unsuccessful
                                // scan it holds the outcome for the last width tried.
                                result = ImageProcessing.TemplateMatching.DetectRectangle(matResult, binarizeredTempalte, threhsold);
                                if (result.ResultCode == PhotographicResult.ResultCode.NoProblem)
                                {
                                    break;
                                }
                                // Only reached on a miss. After a break, nowSize stays at the
                                // width that matched.
                                nowSize -= step;
                            }
                        }
                    }
                }

                // 先の判定で校正マークを検出できない場合、それより大きい校正マークを認識できるか判定する。
                if (sizeOverModeFlag && result.ResultCode != PhotographicResult.ResultCode.NoProblem)
                {
                    // 判定開始サイズを調整する。
                    nowSize = maxSize + 10;
                    // With the defaults, this tries widths 360, 370 and 380.
                    for (int i = 0; i < 3; i++)
                    {
                        using (var reSizedTemplate = new Mat())
                        {
                            double resizeScale = nowSize / CalibrationTemplate.Width;

                            Cv2.Resize(CalibrationTemplate, reSizedTemplate, new Size(CalibrationTemplate.Width * resizeScale, CalibrationTemplate.Height * resizeScale), 0, 0, InterpolationFlags.Linear);

                            using (var binarizeredTempalte = ImageProcessing.BasicProcessing.ConvertColorBinaryInvByOtsuScenario(reSizedTemplate, 0))
                            {
                                using (var matResult = ImageProcessing.TemplateMatching.TemplateMatch(binarizedSrc, binarizeredTempalte, TemplateMatchModes.CCoeffNormed, threhsold))
                                {
                                    // A separate variable keeps the scan's failing result intact,
                                    // so only its ResultCode is changed below.
                                    var internalResult = ImageProcessing.TemplateMatching.DetectRectangle(matResult, binarizeredTempalte, threhsold);
                                    if (internalResult.ResultCode == PhotographicResult.ResultCode.NoProblem)
                                    {
                                        // A match only above maxSize does not count as success.
                                        // The rectangle from this match is not copied into result.
                                        result.ResultCode = PhotographicResult.ResultCode.OutOfForcus;
                                        break;
                                    }
                                    nowSize += step;
                                }
                            }
                        }
                    }
                }
                
                // カメラ焦点調整中に確認できる分離膜輪郭表示用の画像に使用する
                converSource = binarizedSrc.Clone();

                // The code is NoProblem for an in‑range match, OutOfForcus for an oversize match,
                // or otherwise the last failing code from the scan.
                return result;
            }
        }
    }
}
