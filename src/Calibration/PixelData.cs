namespace OBSCURAS.Calibration
{
    /// <summary>
    /// Size of one camera pixel, set from the calibration size of the API condition.
    /// </summary>
    public class PixelData
    {
        private static readonly PixelData _instance = new PixelData();

        private PixelData() { }

        public static PixelData GetInstance() => _instance;

        /// <summary>Size of one pixel in µm.</summary>
        public double OnePixelSize_um { get; set; }

        /// <summary>Width of the templates: the 10 mm mark in µm.</summary>
        public int Diameter10_um { get; } = 10000;
    }
}
