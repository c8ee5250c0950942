using OBSCURAS.Calibration;
using OpenCvSharp;

namespace OBSCURAS.Mark
{
    /// <summary>
    /// 円形マーク検出クラス: the inherited matching with isCircle finds the 10 mm circle.
    /// </summary>
    public class DetectCircleMark : DetectMark
    {
        /// <summary>
        /// The 10 mm circle template, resized to the current pixel size by the constructor.
        /// </summary>
        public Mat Template { get; set; } = OpenCvSharp.Extensions.BitmapConverter.ToMat(Properties.Resources.Circle_10mm_300);

        public DetectCircleMark() : base()
        {
            Template = ResizeTemplate(Template, PixelData.GetInstance().Diameter10_um);
        }
    }
}
