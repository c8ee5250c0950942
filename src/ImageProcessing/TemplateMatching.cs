/*
 * Locates a mark in an image by template matching. Source images are prepared by the
 * ConvertImageForTemplateMatching variants: a grayscale or hue path, gamma, then Otsu or a given
 * threshold, a morphological opening and an inversion. TemplateMatchingScenario binarizes the
 * template itself, runs MatchTemplate, and hands the score map to DetectRectangle. DetectRectangle
 * repeatedly takes the best remaining score, optionally verifies it with a contour check, and
 * clears that peak. It then returns the candidate nearest the centre, with a ResultCode and its
 * score, in a TemplateMathingDto.
 */
using System;
using System.Collections.Generic;
using OpenCvSharp;
using PhotographicResult;

namespace OBSCURAS.ImageProcessing
{
	/// <summary>
	/// テンプレートマッチング
	/// </summary>
	internal static class TemplateMatching
	{
		/// <summary>
		/// Gamma of 3 for the BasicProcessing.Gamma lookup table, which brightens dark tones before
		/// thresholding.
		/// </summary>
		private static int CONST_GAMMA_DEFAULT = 3;

		/// <summary>
		/// Holds the result of a search: the status code, the matched rectangle in source
		/// coordinates, and the match score.
		/// </summary>
		public class TemplateMathingDto
		{
			public ResultCode ResultCode { get; set; }

			public global::OpenCvSharp.Rect Rect { get; set; }

			public double TemplateMathingRate { get; set; }
		}

		/// <summary>
		/// Runs grayscale, gamma 3, Otsu binary, opening and inversion in that order. The Otsu
		/// threshold is reported through threshold.
		/// </summary>
		public static Mat ConvertImageForTemplateMatching(Mat source, out double threshold)
		{
			using (Mat gray = BasicProcessing.ConvertToGray(source))
			{
				using (Mat gamma = BasicProcessing.Gamma(gray, CONST_GAMMA_DEFAULT))
				{
					using (Mat binary = BasicProcessing.ConvertToBinaryByOtsu(gamma, out threshold))
					{
						Cv2.GetStructuringElement(MorphShapes.Cross, new OpenCvSharp.Size(5.0, 5.0));
						OpenCvSharp.MorphTypes morphType = OpenCvSharp.MorphTypes.Open;
						int iterations = 3;
						// A null kernel means OpenCV's default 3x3 rectangle. Three opening passes
						// remove small white specks before the image is inverted.
						Mat morphology = binary.MorphologyEx(morphType, null, null, iterations, BorderTypes.Constant, null);
						try
						{
							using Mat inverted = new Mat();
							Cv2.BitwiseNot(morphology, inverted, null);
							// The clone is needed because inverted is disposed at the end of its
							// using scope.
							return inverted.Clone();
						}
						finally
						{
							if (morphology != null)
							{
								morphology.Dispose();
							}
						}
					}
				}
			}
		}

		public static Mat ConvertImageForTemplateMatching(Mat source, double threshold)
		{
			using (Mat gray = BasicProcessing.ConvertToGray(source))
			{
				using (Mat gamma = BasicProcessing.Gamma(gray, CONST_GAMMA_DEFAULT))
				{
					// Convert.ToInt32 rounds to the nearest integer, with halves going to even:
					// 140.5 becomes 140 and 141.5 becomes 142.
					using (Mat binary = BasicProcessing.ConvertToBinary(gamma, Convert.ToInt32(threshold)))
					{
						Cv2.GetStructuringElement(MorphShapes.Cross, new OpenCvSharp.Size(5.0, 5.0));
						OpenCvSharp.MorphTypes morphType = OpenCvSharp.MorphTypes.Open;
						int iterations = 3;
						Mat morphology = binary.MorphologyEx(morphType, null, null, iterations, BorderTypes.Constant, null);
						try
						{
							using Mat inverted = new Mat();
							Cv2.BitwiseNot(morphology, inverted, null);
							return inverted.Clone();
						}
						finally
						{
							if (morphology != null)
							{
								morphology.Dispose();
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Hue path: HSV, then the hue channel, median blur 7, gamma 3, inverted Otsu, opening and
		/// inversion. The final polarity matches a plain Otsu binary, but the opening was applied
		/// to the inverted image.
		/// </summary>
		public static Mat ConvertImageForTemplateMatchingForHsv(Mat source, out double threshold)
		{
			using (Mat hsv = BasicProcessing.ConvertToHSV(source))
			{
				Mat[] channels = new Mat[4];
				try
				{
					Cv2.Split(hsv, out channels);
				}
				catch (Exception ex)
				{
					global::OBSCURAS.Log.Loggg.ExceptionError(ex.Message, ex);
				}
				Mat blurred = BasicProcessing.MedianBlur(channels[0], 7);
				// The blurred Mat is a new allocation, so every split channel can be released
				// here.
				foreach (Mat channel in channels)
				{
					channel?.Dispose();
				}
				try
				{
					Mat gamma = BasicProcessing.Gamma(blurred, CONST_GAMMA_DEFAULT);
					try
					{
						Mat binary = BasicProcessing.ConvertToBinaryInvByOtsu(gamma, out threshold);
						try
						{
							OpenCvSharp.MorphTypes morphType = OpenCvSharp.MorphTypes.Open;
							int iterations = 3;
							Mat morphology = binary.MorphologyEx(morphType, null, null, iterations, BorderTypes.Constant, null);
							try
							{
								using Mat inverted = new Mat();
								Cv2.BitwiseNot(morphology, inverted, null);
								return inverted.Clone();
							}
							finally
							{
								if (morphology != null)
								{
									morphology.Dispose();
								}
							}
						}
						finally
						{
							if (binary != null)
							{
								binary.Dispose();
							}
						}
					}
					finally
					{
						if (gamma != null)
						{
							gamma.Dispose();
						}
					}
				}
				finally
				{
					if (blurred != null)
					{
						blurred.Dispose();
					}
				}
			}
		}

		public static Mat ConvertImageForTemplateMatchingForHsv(Mat source, double threshold)
		{
			using (Mat hsv = BasicProcessing.ConvertToHSV(source))
			{
				Mat[] channels = new Mat[4];
				try
				{
					Cv2.Split(hsv, out channels);
				}
				catch (Exception ex)
				{
					global::OBSCURAS.Log.Loggg.ExceptionError(ex.Message, ex);
				}
				Mat blurred = BasicProcessing.MedianBlur(channels[0], 7);
				foreach (Mat channel in channels)
				{
					channel?.Dispose();
				}
				try
				{
					Mat gamma = BasicProcessing.Gamma(blurred, CONST_GAMMA_DEFAULT);
					try
					{
						// The fixed threshold is rounded as in the grayscale overload and applied
						// inverted, mirroring the Otsu path.
						Mat binary = BasicProcessing.ConvertToBinaryinv(gamma, Convert.ToInt32(threshold));
						try
						{
							OpenCvSharp.MorphTypes morphType = OpenCvSharp.MorphTypes.Open;
							int iterations = 3;
							Mat morphology = binary.MorphologyEx(morphType, null, null, iterations, BorderTypes.Constant, null);
							try
							{
								using Mat inverted = new Mat();
								Cv2.BitwiseNot(morphology, inverted, null);
								return inverted.Clone();
							}
							finally
							{
								if (morphology != null)
								{
									morphology.Dispose();
								}
							}
						}
						finally
						{
							if (binary != null)
							{
								binary.Dispose();
							}
						}
					}
					finally
					{
						if (gamma != null)
						{
							gamma.Dispose();
						}
					}
				}
				finally
				{
					if (blurred != null)
					{
						blurred.Dispose();
					}
				}
			}
		}

		public static TemplateMathingDto TemplateMatchingScenario(Mat source, Mat template, TemplateMatchModes templateMatchModes, double templateMatchingthreshold, bool isCircle = false, bool isCircleBase = false, Mat sourceBase = null)
		{
			// Only the template is binarized here. The source is matched as given.
			using (Mat binaryTemplate = BasicProcessing.ConvertColorBinaryInvByOtsuScenario(template, 0))
			{
				using (Mat matchResult = TemplateMatch(source, binaryTemplate, templateMatchModes, templateMatchingthreshold))
				{
					// The arguments shift names in this call: source becomes tSource in
					// DetectRectangle, and sourceBase becomes its source.
					return DetectRectangle(matchResult, binaryTemplate, templateMatchingthreshold, isCircle, isCircleBase, sourceBase, source);
				}
			}
		}

		public static Mat TemplateMatch(Mat source, Mat template, TemplateMatchModes templateMatchModes, double threshold)
		{
			Mat mat = new Mat();
			try
			{
				Cv2.MatchTemplate(source, template, mat, templateMatchModes, null);
				// ToZero keeps scores above the threshold and sets the rest to 0. With threshold
				// 0.8, a score of 0.75 becomes 0 and 0.9 stays 0.9.
				Cv2.Threshold(mat, mat, threshold, 1.0, ThresholdTypes.Tozero);
			}
			catch (Exception ex)
			{
				global::OBSCURAS.Log.Loggg.ExceptionError(ex.Message, ex);
			}
			return mat;
		}

		public static TemplateMathingDto DetectRectangle(Mat templateMatchingResult, Mat template, double threshold, bool isCircle = false, bool isCircleBase = false, Mat source = null, Mat tSource = null)
		{
			List<ValueTuple<global::OpenCvSharp.Rect, double>> candidates = new List<ValueTuple<global::OpenCvSharp.Rect, double>>();
			double minVal;
			double maxVal;
			Point minLoc;
			Point maxLoc;
			for (;;)
			{
				Cv2.MinMaxLoc(templateMatchingResult, out minVal, out maxVal, out minLoc, out maxLoc, null);
				global::OBSCURAS.Log.Loggg.Debug(string.Format("threshold={0}, maxval={1}", threshold, maxVal));
				// The loop stops once the best remaining score is below the threshold.
				if (!(maxVal >= threshold))
				{
					break;
				}
				global::OpenCvSharp.Rect rect = new global::OpenCvSharp.Rect(maxLoc.X, maxLoc.Y, template.Width, template.Height);
				if (isCircle)
				{
					// The rect is inset by width/6 on each side. For example, a 60x60 rect at
					// (100,50) becomes a 40x40 rect at (110,60).
					global::OpenCvSharp.Rect innerRect = TemplateMatching.GetRectangle(rect, 6);
					using Mat inverted = tSource.Clone();
					Cv2.BitwiseNot(inverted, inverted, null);
					ValueTuple<ResultCode, global::OpenCvSharp.Rect, Point[][]> contourResult = Contour.ContourScenarioWithRetrList(inverted, innerRect, OBSCURAS.Properties.Settings.Default.BinaryThreshold, OBSCURAS.Properties.Settings.Default.SquareInCircleMin, OBSCURAS.Properties.Settings.Default.SquareInCircleMax, source);
					// With isCircleBase the peak must pass the contour check; otherwise it must
					// fail it. A peak that does not meet this ends the whole search, so later
					// peaks are never examined.
					if ((isCircleBase && contourResult.Item1 != ResultCode.NoProblem) || (!isCircleBase && contourResult.Item1 == ResultCode.NoProblem))
					{
						break;
					}
				}
				candidates.Add(new ValueTuple<global::OpenCvSharp.Rect, double>(new global::OpenCvSharp.Rect(maxLoc.X, maxLoc.Y, template.Width, template.Height), maxVal));
				OpenCvSharp.Rect filledRect;
				// Clears the connected region around the peak whose scores lie within 0.1 below
				// and 1.0 above it, so the next MinMaxLoc finds a different match.
				Cv2.FloodFill(templateMatchingResult, maxLoc, new Scalar(0.0, 0.0, 0.0), out filledRect, new Scalar(0.1), new Scalar(1.0), FloodFillFlags.Link4);
			}
			if (candidates.Count == 0)
			{
				global::OBSCURAS.Log.Loggg.Error("Couldn't find Mark.");
				// The reported rate is the last maximum read. It is below the threshold unless the
				// search ended because a peak was rejected by the contour check.
				return TemplateMatching.CreateResult(ResultCode.NoMarkCircleOrCenter, default(global::OpenCvSharp.Rect), maxVal);
			}
			// The score map is (W-w+1)x(H-h+1), and its centre is where a template would sit if
			// centred in the source. Example: a 200x200 source and a 40x40 template give a 161x161
			// map with centre (80,80), whose rect is centred at (100,100).
			int centerX = templateMatchingResult.Width / 2;
			int centerY = templateMatchingResult.Height / 2;
			global::OpenCvSharp.Point center = new global::OpenCvSharp.Point(centerX, centerY);
			global::OpenCvSharp.Point position = new global::OpenCvSharp.Point(0, 0);
			KeyValuePair<int, double> nearest = default(KeyValuePair<int, double>);
			int index = 0;
			foreach (ValueTuple<global::OpenCvSharp.Rect, double> candidate in candidates)
			{
				position.X = candidate.Item1.X;
				position.Y = candidate.Item1.Y;
				double distance = global::OBSCURAS.Mark.Coordinate.LengthBetweenPoint2Point(position, center);
				// Candidates are compared by their top-left corners. On equal distance the earlier
				// candidate is kept, and its score is never lower than later ones.
				if (index == 0 || distance < nearest.Value)
				{
					nearest = new KeyValuePair<int, double>(index, distance);
				}
				index++;
			}
			int key = nearest.Key;
			return TemplateMatching.CreateResult(ResultCode.NoProblem, candidates[key].Item1, candidates[key].Item2);
		}

		private static global::OpenCvSharp.Rect GetRectangle(global::OpenCvSharp.Rect circleRect, int margin)
		{
			// margin acts as a divisor here, and the height is inset by the same width-based
			// amount.
			int inset = circleRect.Width / margin;
			return new global::OpenCvSharp.Rect(circleRect.X + inset, circleRect.Y + inset, circleRect.Width - inset * 2, circleRect.Height - inset * 2);
		}

		private static TemplateMathingDto CreateResult(ResultCode resultCode, global::OpenCvSharp.Rect rect, double rate)
		{
			return new TemplateMathingDto
			{
				ResultCode = resultCode,
				Rect = rect,
				TemplateMathingRate = rate
			};
		}
	}
}
