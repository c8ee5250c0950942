/*
 * Wraps single OpenCV steps for the image pipeline: building BGR Mats from raw camera bytes,
 * grayscale, HSV and hue extraction, Canny, median blur, gamma, fixed and Otsu thresholding,
 * masking outside a rectangle, and colour-mode detection. Each converter allocates a new Mat and
 * returns it, so the caller owns and must dispose it, while the input Mat is left unchanged.
 * Failures are logged and swallowed, and the method then returns whatever destination Mat it had,
 * which may be empty. The scenario methods chain these steps, for example grayscale then inverted
 * Otsu, and dispose the intermediate Mats with using blocks.
 */
using System;
using System.Drawing;
using OpenCvSharp;
using OpenCvSharp.Extensions;
using OpenCvSharp.Flann;
using PhotographicResult;
using Sentech.StApiDotNET;

namespace OBSCURAS.ImageProcessing
{
	/// <summary>
	/// 画像処理(基盤)
	/// </summary>
	internal static class BasicProcessing
	{
		/// <summary>
		/// Passed as the threshold argument to the Otsu calls, where OpenCV ignores it and uses the
		/// value it computes.
		/// </summary>
		private static double MIN { get; } = 0.0;

		/// <summary>
		/// Value written to pixels that pass a binary threshold, so the binary images hold only 0
		/// and 255.
		/// </summary>
		private static double MAX { get; } = 255.0;

		/// <summary>
		/// Mat作成
		/// </summary>
		public static Mat CreateMatFromBytes(ref byte[] bytes, int width, int height)
		{
			Mat mat = null;
			try
			{
				// FromPixelData wraps the caller's array rather than copying it and expects
				// height*width*3 bytes of 8-bit 3-channel data. The clone gives the result its own
				// buffer, independent of the array.
				mat = Mat.FromPixelData(height, width, MatType.CV_8UC3, bytes);
				Mat clone = mat.Clone();
				mat.Dispose();
				return clone;
			}
			catch (Exception ex)
			{
				global::OBSCURAS.Log.Loggg.ExceptionError(ex.Message, ex);
				return mat;
			}
		}

		/// <summary>
		/// Mat作成
		/// </summary>
		public static Mat CreateMatFromBytes(ref byte[] bytes, ref IStImage stIMage)
		{
			Mat mat = null;
			try
			{
				// Works the same as the width/height overload, but takes its dimensions from the
				// camera image and casts them to int.
				mat = Mat.FromPixelData((int)stIMage.ImageHeight, (int)stIMage.ImageWidth, MatType.CV_8UC3, bytes);
				Mat clone = mat.Clone();
				mat.Dispose();
				return clone;
			}
			catch (Exception ex)
			{
				global::OBSCURAS.Log.Loggg.ExceptionError(ex.Message, ex);
				return mat;
			}
		}

		/// <summary>
		/// グレースケール化処理
		/// </summary>
		public static Mat ConvertToGray(Mat colorSrc)
		{
			Mat mat = new Mat();
			try
			{
				// BGR2GRAY expects 3- or 4-channel input. A single-channel Mat makes OpenCV throw,
				// and an empty Mat is returned.
				Cv2.CvtColor(colorSrc, mat, ColorConversionCodes.BGR2GRAY, 0);
			}
			catch (Exception ex)
			{
				global::OBSCURAS.Log.Loggg.ExceptionError(ex.Message, ex);
			}
			return mat;
		}

		public static Mat ConvertToCanny(Mat src)
		{
			Mat mat = new Mat();
			try
			{
				// Uses hysteresis thresholds 50 and 150, a 3x3 Sobel aperture and the L1 gradient
				// norm. Edges above 150 are kept, and edges between 50 and 150 are kept only if
				// connected to a strong edge. The output holds 0 or 255.
				Cv2.Canny(src, mat, 50.0, 150.0, 3, false);
			}
			catch (Exception ex)
			{
				global::OBSCURAS.Log.Loggg.ExceptionError(ex.Message, ex);
			}
			return mat;
		}

		/// <summary>
		/// 白黒化処理
		/// </summary>
		public static Mat ConvertToBinary(Mat greySrc, int threhsold)
		{
			Mat mat = new Mat();
			try
			{
				// Pixels strictly above the threshold become 255 and the rest become 0. For
				// example, with threshold 128, a pixel of 129 becomes 255 and a pixel of 128
				// becomes 0.
				Cv2.Threshold(greySrc, mat, threhsold, BasicProcessing.MAX, ThresholdTypes.Binary);
			}
			catch (Exception ex)
			{
				global::OBSCURAS.Log.Loggg.ExceptionError(ex.Message, ex);
			}
			return mat;
		}

		public static Mat ConvertToBinaryinv(Mat greySrc, int threhsold)
		{
			Mat mat = new Mat();
			try
			{
				// Inverse of ConvertToBinary: pixels above the threshold become 0 and the rest
				// become 255.
				Cv2.Threshold(greySrc, mat, threhsold, BasicProcessing.MAX, ThresholdTypes.BinaryInv);
			}
			catch (Exception ex)
			{
				global::OBSCURAS.Log.Loggg.ExceptionError(ex.Message, ex);
			}
			return mat;
		}

		/// <summary>
		/// 白黒化処理(しきい値自動)
		/// </summary>
		public static Mat ConvertToBinaryByOtsu(Mat graySrc, out double threshold)
		{
			Mat mat = new Mat();
			// This fallback value is what the out parameter reports if thresholding throws.
			threshold = 128.0;
			try
			{
				// The Otsu flag makes OpenCV choose the threshold from the histogram and return
				// it. The output is an ordinary binary image.
				threshold = Cv2.Threshold(graySrc, mat, BasicProcessing.MIN, BasicProcessing.MAX, ThresholdTypes.Otsu);
				global::OBSCURAS.Log.Loggg.Info(string.Format("Threshold by Otsu is {0}", threshold));
			}
			catch (Exception ex)
			{
				global::OBSCURAS.Log.Loggg.ExceptionError(ex.Message, ex);
			}
			return mat;
		}

		public static Mat ConvertToBinaryInvByOtsuWithLimit(Mat graySrc, int limitThrshold, out double threshold)
		{
			Mat mat = new Mat();
			threshold = 128.0;
			try
			{
				threshold = Cv2.Threshold(graySrc, mat, BasicProcessing.MIN, BasicProcessing.MAX, ThresholdTypes.Otsu);
				global::OBSCURAS.Log.Loggg.Info(string.Format("Threshold by Otsu is {0}", threshold));
				// The limit can only lower the threshold. With an Otsu value of 140 and a limit of
				// 100, the image is re-thresholded at 100 and threshold becomes 100. A limit that
				// is 0, negative, or at least the Otsu value keeps the Otsu result.
				if (0.0 < limitThrshold && limitThrshold < threshold)
				{
					threshold = Cv2.Threshold(graySrc, mat, limitThrshold, BasicProcessing.MAX, ThresholdTypes.Binary);
					global::OBSCURAS.Log.Loggg.Info(string.Format("Limit over({0}). Threshold by Otsu is {1}", limitThrshold, threshold));
				}
				// Inverting in place makes pixels at or below the threshold white.
				Cv2.BitwiseNot(mat, mat, null);
			}
			catch (Exception ex)
			{
				global::OBSCURAS.Log.Loggg.ExceptionError(ex.Message, ex);
			}
			return mat;
		}

		public static Mat ConvertToBinaryInvByOtsu(Mat graySrc, out double threshold)
		{
			Mat mat = new Mat();
			threshold = 128.0;
			try
			{
				threshold = Cv2.Threshold(graySrc, mat, BasicProcessing.MIN, BasicProcessing.MAX, ThresholdTypes.Otsu);
				global::OBSCURAS.Log.Loggg.Info(string.Format("Threshold by Otsu is {0}", threshold));
				Cv2.BitwiseNot(mat, mat, null);
			}
			catch (Exception ex)
			{
				global::OBSCURAS.Log.Loggg.ExceptionError(ex.Message, ex);
			}
			return mat;
		}

		public static Mat ConvertColorBinaryInvByOtsuScenario(Mat src, int limitThrshold = 0)
		{
			double threshold = 0.0;
			using Mat gray = BasicProcessing.ConvertToGray(src);
			Mat mat;
			// A non-zero limit selects the capped variant. The computed threshold is discarded
			// here.
			if (limitThrshold != 0)
			{
				mat = BasicProcessing.ConvertToBinaryInvByOtsuWithLimit(gray, limitThrshold, out threshold);
			}
			else
			{
				mat = BasicProcessing.ConvertToBinaryInvByOtsu(gray, out threshold);
			}
			return mat;
		}

		/// <summary>
		/// 指定領域への四辺の描画
		/// </summary>
		public static Mat DrawRectangle(Mat src, global::OpenCvSharp.Rect rect, Scalar scalar, int thickness = 2)
		{
			// Drawing is done on a copy so the source stays unmarked.
			Mat mat = src.Clone();
			try
			{
				Cv2.Rectangle(mat, rect, scalar, thickness, LineTypes.Link8, 0);
			}
			catch (Exception ex)
			{
				global::OBSCURAS.Log.Loggg.ExceptionError(ex.Message, ex);
			}
			return mat;
		}

		public static int MeanColor(Mat src)
		{
			Scalar mean;
			Scalar stdDev;
			try
			{
				Cv2.MeanStdDev(src, out mean, out stdDev);
				// The sum of the three channel means is truncated to int before integer division.
				// For example, means of 100.4, 100.4 and 100.4 give 301 / 3 = 100. For a
				// single-channel Mat the other two means are 0, so the result is a third of that
				// channel's mean.
				int average = (int)(mean.Val0 + mean.Val1 + mean.Val2) / 3;
				global::OBSCURAS.Log.Loggg.Debug(string.Format("mean = {0}, Average = {1}", mean, average));
				return average;
			}
			catch (Exception ex)
			{
				global::OBSCURAS.Log.Loggg.ExceptionError(ex.Message, ex);
				return 0;
			}
		}

		public static Mat MedianBlur(Mat src, int ksize = 7)
		{
			Mat mat = new Mat();
			try
			{
				// OpenCV requires an odd kernel size greater than 1. An even size throws, and an
				// empty Mat is returned.
				Cv2.MedianBlur(src, mat, ksize);
			}
			catch (Exception ex)
			{
				global::OBSCURAS.Log.Loggg.ExceptionError(ex.Message, ex);
			}
			return mat;
		}

		public static Mat Gamma(Mat grey, double gamma)
		{
			Mat mat = new Mat();
			byte[] table = new byte[256];
			int index = 0;
			while (index < table.Length)
			{
				// The table maps v to 255*(v/255)^(1/gamma), truncated. With gamma 3, 64 maps to
				// 160 while 0 and 255 stay fixed, so a gamma above 1 brightens dark tones.
				table[index] = (byte)(Math.Pow(index / 255.0, 1.0 / gamma) * 255.0);
				index++;
			}
			try
			{
				// LUT needs 8-bit input and replaces each pixel with its table entry.
				Cv2.LUT(grey, table, mat);
			}
			catch (Exception ex)
			{
				global::OBSCURAS.Log.Loggg.Error(ex.Message);
			}
			return mat;
		}

		public static Mat AddSpace(Mat src, global::OpenCvSharp.Rect rect, Scalar color, int margin = 0)
		{
			// The output is the same size as src. The rect, grown by margin on every side, is
			// copied, and everything else is filled with color. Example: src 200x100, rect
			// (10,20,50,40), margin 5 gives a crop of (5,15,60,50). The borders are top 15, bottom
			// 35, left 5 and right 135, which restores 200x100.
			int left = rect.Location.X - margin;
			int top = rect.Location.Y - margin;
			int right = src.Width - (rect.Width + left + margin * 2);
			int bottom = src.Height - (rect.Height + top + margin * 2);
			// These values are clamped to 0 when the grown rect reaches the right or bottom edge,
			// so no negative border is requested.
			if (right <= 0)
			{
				right = 0;
			}
			if (bottom <= 0)
			{
				bottom = 0;
			}
			// Caps the crop so it does not extend past the right and bottom edges of src.
			int width = Math.Min(src.Width - left - margin * 2, rect.Width);
			int height = Math.Min(src.Height - top - margin * 2, rect.Height);
			Mat mat = new Mat();
			try
			{
				mat = src.Clone(new global::OpenCvSharp.Rect(left, top, width + margin * 2, height + margin * 2));
				Cv2.CopyMakeBorder(mat, mat, top, bottom, left, right, BorderTypes.Constant, color);
			}
			catch (Exception ex)
			{
				global::OBSCURAS.Log.Loggg.ExceptionError(ex.Message, ex);
			}
			return mat;
		}

		public static Mat ConvertToHSV(Mat src)
		{
			Mat mat = new Mat();
			try
			{
				// The FULL variant spreads hue over 0-255 instead of 0-179.
				Cv2.CvtColor(src, mat, ColorConversionCodes.BGR2HSV_FULL, 0);
			}
			catch (Exception ex)
			{
				global::OBSCURAS.Log.Loggg.ExceptionError(ex.Message, ex);
			}
			return mat;
		}

		public static Mat ExtractHue(Mat srcHSV)
		{
			Mat[] channels = new Mat[4];
			try
			{
				// Split allocates one Mat per channel. Every channel except hue is disposed, and
				// the caller owns the returned hue Mat.
				Cv2.Split(srcHSV, out channels);
				for (int i = 1; i < channels.Length; i++)
				{
					channels[i].Dispose();
				}
			}
			catch (Exception ex)
			{
				global::OBSCURAS.Log.Loggg.ExceptionError(ex.Message, ex);
			}
			return channels[0];
		}

		public static bool IsColorImage(Mat src)
		{
			int mode = 0;
			// ProcessingMode from the loaded settings picks the decision. Mode 0, or no settings,
			// decides from the image. Mode 2 forces HSV, and any other value forces RGB.
			OBSCURAS.Json.SimpleAdjustmentConditionJson.SimpleAdjustmentCondition simpleAdjustmentCondition = OBSCURAS.Json.SimpleAdjustmentConditionJson._SimpleAdjustmentCondition;
			if (simpleAdjustmentCondition != null)
			{
				mode = simpleAdjustmentCondition.ProcessingMode;
				global::OBSCURAS.Log.Loggg.Info(string.Format("Color mode param={0}", mode));
			}
			if (mode == 0)
			{
				// Any exception during the automatic check falls through to the RGB result.
				try
				{
					using (Mat hsv = BasicProcessing.ConvertToHSV(src))
					{
						Scalar stdDev;
						Scalar mean;
						Cv2.MeanStdDev(hsv, out mean, out stdDev, null);
						global::OBSCURAS.Log.Loggg.Info(string.Format("mean = {0}, h = {1}", mean, mean[0]));
						// This is the average hue over the whole image. It counts as colour when
						// it lies strictly inside either of the two configured hue ranges.
						double hue = mean[0];
						if (global::OBSCURAS.Properties.Settings.Default.MeanOfColorImageMin1 < hue && hue < global::OBSCURAS.Properties.Settings.Default.MeanOfColorImageMax1)
						{
							global::OBSCURAS.Log.Loggg.Info("this image mode is HSV.");
							return true;
						}
						if (global::OBSCURAS.Properties.Settings.Default.MeanOfColorImageMin2 < hue && hue < global::OBSCURAS.Properties.Settings.Default.MeanOfColorImageMax2)
						{
							global::OBSCURAS.Log.Loggg.Info("this image mode is HSV.");
							return true;
						}
					}
				}
				catch (Exception)
				{
				}
			}
			else
			{
				bool isHsv = mode == 2;
				global::OBSCURAS.Log.Loggg.Info("this image mode is " + ((mode == 2) ? "HSV" : "RGB") + ".");
				return isHsv;
			}
			global::OBSCURAS.Log.Loggg.Info("this image mode is RGB.");
			return false;
		}

		public static Mat ConvertColorImageToBinaryScenario(Mat src, out double threshold)
		{
			Mat mat;
			// Binarizes on hue instead of brightness: HSV, then the hue channel, then inverted
			// Otsu. The intermediate Mats are disposed, and the caller owns the result.
			using (Mat hsv = BasicProcessing.ConvertToHSV(src))
			{
				using (Mat hue = BasicProcessing.ExtractHue(hsv))
				{
					mat = BasicProcessing.ConvertToBinaryInvByOtsu(hue, out threshold);
				}
			}
			return mat;
		}

		public static void Release(Mat mat)
		{
			try
			{
				// A null-tolerant dispose that swallows exceptions, so it can be called from
				// cleanup paths.
				if (mat != null)
				{
					mat.Dispose();
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
