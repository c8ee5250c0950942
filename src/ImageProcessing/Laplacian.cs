/*
 * Measures image sharpness: the source is converted to grayscale and filtered with a Laplacian,
 * and the variance of the response is returned. Higher values mean more edge detail.
 */
using System;
using OpenCvSharp;

namespace OBSCURAS.ImageProcessing
{
	internal static class Laplacian
	{
		public static Mat LaplacianFilter(Mat source, int ksize = 1, int scale = 1, int delta = 80)
		{
			MatType ddepth = source.Type();
			BorderTypes borderType = BorderTypes.Default;
			using (Mat result = new Mat())
			{
				try
				{
					using Mat gray = BasicProcessing.ConvertToGray(source);
					// The output depth follows the source type, so 8-bit results saturate. Delta
					// 80 is added to every response, so -30 becomes 50, which keeps part of the
					// negative side.
					Cv2.Laplacian(gray, result, ddepth, ksize, scale, delta, borderType);
				}
				catch (Exception ex)
				{
					global::OBSCURAS.Log.Loggg.ExceptionError(ex.Message, ex);
				}
				return result.Clone();
			}
		}

		public static double CalculateLaplacianVarience(Mat laplacian)
		{
			Scalar stdDev;
			Scalar mean;
			Cv2.MeanStdDev(laplacian, out mean, out stdDev);
			return stdDev.Val0 * stdDev.Val0;
		}

		public static double DetectBlurScenario(Mat source, int brightness = 255)
		{
			using (Mat laplacian = Laplacian.LaplacianFilter(source, 1, 1, 80))
			{
				double variance = Laplacian.CalculateLaplacianVarience(laplacian);
				global::OBSCURAS.Log.Loggg.Debug(string.Format("Laplacian Varience is {0}", variance));
				return variance;
			}
		}
	}
}
