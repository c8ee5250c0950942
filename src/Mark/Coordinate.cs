using OBSCURAS.Calibration;
using OBSCURAS.Log;
using OpenCvSharp;
using System;

namespace OBSCURAS.Mark
{
    /// <summary>
    /// Converts between pixel positions and micrometre offsets from the image centre.
    /// </summary>
    internal static class Coordinate
    {
        /// <summary>
        /// Calculate 2d coordinate.
        /// </summary>
        /// <param name="src">Original image.</param>
        /// <param name="detectedCentralCoordinate">Detected rect central coordinate(relative).</param>
        /// <returns>Point of CV_Point(2d coordinate)</returns>
        internal static OpenCvSharp.Point CalculateCoordinate(Mat src, OpenCvSharp.Point2d detectedCentralCoordinate)
        {
            //Calculate base registration coordinate
            OpenCvSharp.Point2d baseCoordinate = new OpenCvSharp.Point2d(src.Width / 2, src.Height / 2);

            // Offset from the image centre, truncated toward zero; Y is negated so a point above
            // centre is positive.
            int x = (int)(detectedCentralCoordinate.X - baseCoordinate.X);
            int y = -(int)(detectedCentralCoordinate.Y - baseCoordinate.Y);

            Loggg.Info($"Image central coordinate         : (x = {baseCoordinate.X}, y = {baseCoordinate.Y})");
            Loggg.Info($"Detected rect central coordinate : (x = {detectedCentralCoordinate.X}, y = {detectedCentralCoordinate.Y})");
            Loggg.Info($"Difference                       : (x = {x}, y = {y})");

            return new OpenCvSharp.Point(x, y);
        }

        /// <summary>
        /// (X = DetectedRect.X + (DetectedRect.Width / 2))
        /// (Y = DetectedRect.Y + (DetectedRect.Height / 2))
        /// </summary>
        /// <param name="rect">Detected rect(ROI).</param>
        /// <returns>Central coordinate</returns>
        internal static OpenCvSharp.Point2d MeasureCentralCoordinate(OpenCvSharp.Rect rect)
        {
            // Integer division truncates, e.g. a rect at x 10 with width 5 gives a centre of 12.
            return new OpenCvSharp.Point2d(rect.X + (rect.Width / 2), rect.Y + (rect.Height / 2));
        }

        /// <summary>
        /// Convert to coordinate for micro meter
        /// </summary>
        /// <param name="point">2d</param>
        /// <returns>Coordinate for micrometer</returns>
        internal static OpenCvSharp.Point ConvertCoordinateToMicroMeter(OpenCvSharp.Point point)
        {
            // Pixels times OnePixelSize_um, truncated toward zero, e.g. 15 px at 2.5 um gives 37
            // um.
            int x = (int)(point.X * PixelData.GetInstance().OnePixelSize_um);
            int y = (int)(point.Y * PixelData.GetInstance().OnePixelSize_um);

            return new OpenCvSharp.Point(x, y);
        }

		/// <summary>
		/// Convert to coordinate of protocol
		/// </summary>
		/// <param name="point">Coordinate for micrometer</param>
		/// <returns>protocol value</returns>
		internal static OpenCvSharp.Point ConvertMicroMeterToCoordinate(OpenCvSharp.Point point)
        {
			// Inverse scaling, truncated, so micrometres to pixels and back can lose up to one
			// unit.
			int x = (int)(point.X / PixelData.GetInstance().OnePixelSize_um);
			int y = (int)(point.Y / PixelData.GetInstance().OnePixelSize_um);

			return new OpenCvSharp.Point(x, y);
		}

		/// <summary>
		/// Convert to coordinate for micro meter
		/// </summary>
		/// <param name="x">pixel value.(X)</param>
		/// <param name="y">pixel value.(Y)</param>
		/// <returns>Coordinate for micrometer</returns>
		internal static OpenCvSharp.Point ConvertCoordinateToMicroMeter(double x, double y)
        {
            int xAxis = (int)(x * PixelData.GetInstance().OnePixelSize_um);
            int yAxis = (int)(y * PixelData.GetInstance().OnePixelSize_um);

            return new OpenCvSharp.Point(xAxis, yAxis);
        }

        /// <summary>
        /// Calculate length between two points
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <returns></returns>
        public static double LengthBetweenPoint2Point(Point p1, Point p2)
        {
            return System.Math.Sqrt(System.Math.Pow((p1.X - p2.X), 2) + System.Math.Pow((p1.Y - p2.Y), 2));
        }
    }
}
