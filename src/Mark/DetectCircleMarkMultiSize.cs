/*
 * Scales a circle mark detector to the mark size of a given pattern. The coefficient is the
 * pattern's trim mark size divided by 10. A size of 20 gives 2.0, which doubles the template
 * diameter. Areas grow with the square of length, so the area limits read from settings are
 * multiplied by the coefficient twice; a CircleAreaMin of 100 becomes 400. The template is then
 * resized to the scaled diameter.
 */
using OBSCURAS.Calibration;
using OBSCURAS.ExternalComm.Commons;
using OBSCURAS.Properties;
using OpenCvSharp;
using OpenCvSharp.Extensions;

namespace OBSCURAS.Mark
{
    /// <summary>
    /// クランプサイズ可変用円形マーク検出クラス
    /// </summary>
    public class DetectCircleMarkMultiSize : DetectCircleMark
    {
        /// <summary>
        /// 円面積(下限)
        /// </summary>
        public int CircleAreaMin { get; set; } = OBSCURAS.Properties.Settings.Default.CircleAreaMin;

        /// <summary>
        /// 円面積(上限)
        /// </summary>
        public int CircleAreaMax { get; set; } = OBSCURAS.Properties.Settings.Default.CircleAreaMax;

        /// <summary>
        /// クランプサイズ可変用円形マーク検出クラスのコンストラクタ
        /// </summary>
        /// <param name="patterrn"></param>
        public DetectCircleMarkMultiSize(CommonValue.PatternID patterrn)
        {
            //マークのサイズ係数を算出
            double _coefficient = CommonValue.GetCircleTrimMarkSize(patterrn) / 10.0;

            // mmであれば px に
            int _diameter10_um =
                    System.Convert.ToInt32(PixelData.GetInstance().Diameter10_um * _coefficient);

            //誤検出の閾値 マークのサイズ係数をかける
            CircleAreaMin = System.Convert.ToInt32(CircleAreaMin * _coefficient * _coefficient);

            // 誤検出の閾値
            CircleAreaMax = System.Convert.ToInt32(CircleAreaMax * _coefficient * _coefficient);

            //クランプサイズ別テンプレート取得
            switch (patterrn)
            {
                // CB and FIBC replace Template with the 20 mm circle bitmap before the resize
                // below. The using block disposes the resource bitmap once ToMat has built the Mat
                // from it.
                case CommonValue.PatternID.CB:
                case CommonValue.PatternID.FIBC:
                    using (var circle20mm = OBSCURAS.Properties.Resources.Circle_20mm_600px)
                        Template = BitmapConverter.ToMat(circle20mm);
                    break;

                // Other patterns keep the current Template, which is still resized to their own
                // scaled diameter.
                default://if文だけだと挙動が怪しかったのでSwitch-Caseで
                    break;
            }

            //マーク検出 テンプレート変更
            Template = this.ResizeTemplate(Template, _diameter10_um);
        }

    }
}
