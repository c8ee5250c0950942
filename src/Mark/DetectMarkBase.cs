using OBSCURAS.Calibration;
using OBSCURAS.ImageProcessing;
using OBSCURAS.Json;
using OBSCURAS.Log;
using OpenCvSharp;
using System;
using System.IO;

namespace OBSCURAS.Mark
{
    /// <summary>
    /// Shared state and helpers for mark detection: the angle flag chooses a full rotation search
    /// or reuse of the last angle.
    /// </summary>
    public class DetectMarkBase
    {
        /// <summary>
        /// Detection result angle changes flag.
        /// </summary>
        private bool angleFlag = true;
        
        /// <summary>
        /// Detection angle change flag
        /// If the set angle or less, set false.
        /// </summary>
        public bool AngleFlag
        {
            get => angleFlag;
            set => angleFlag = value;
        }

        /// <summary>
        /// Detection angle saved from the previous detection
        /// </summary>
        private double beforeAngle = 0;
        /// <summary>
        /// Property Angle
        /// </summary>
        public double BeforeAngle
        {
            get => beforeAngle;
            set => beforeAngle = value;
        }

        /// <summary>
        /// Create the result object
        /// </summary>
        /// <param name="resultCode">Processing result code</param>
        /// <param name="x">X-coordinate (in µm)</param>
        /// <param name="y">Y-coordinate (in µm)</param>
        /// <param name="angle">Angle (in degree)</param>
        /// <param name="matchingRate">rate (in %)</param>
        /// <param name="contours">OpenCvSharp point-array</param>
        /// <param name="autoThreshold">Auto binary threashold</param>
        /// <returns></returns>
        public PhotographicResult.DetectResultDto CreateResult(PhotographicResult.ResultCode resultCode, int x, int y, double angle, double matchingRate, Point[][] contours, double autoThreshold)
        {
            return new PhotographicResult.DetectResultDto { ResultCode = resultCode, X = x, Y = y, Angle = angle, MatchingRate = matchingRate, Contours = contours, BinaryInvThreshold = autoThreshold };
        }

        /// <summary>
        /// Create the result object
        /// </summary>
        /// <param name="resultCode">Processing result code</param>
        /// <param name="x">X-coordinate (in µm)</param>
        /// <param name="y">Y-coordinate (in µm)</param>
        /// <param name="matchingRate">rate (in %)</param>
        /// <param name="contours">OpenCvSharp point-array</param>
        /// <param name="autoThreshold">Auto binary threashold</param>
        /// <returns></returns>
        public PhotographicResult.DetectResultDto CreateResult(PhotographicResult.ResultCode resultCode, int x, int y, double matchingRate, Point[][] contours, double autoThreshold)
        {
            return new PhotographicResult.DetectResultDto { ResultCode = resultCode, X = x, Y = y, Angle = 0, MatchingRate = matchingRate, Contours = contours, BinaryInvThreshold = autoThreshold };
        }

        /// <summary>
        /// Rotate image (Template)
        /// </summary>
        /// <param name="template">Input template</param>
        /// <param name="angle">Rotation angle (in degree)</param>
        /// <returns>Rotated Template</returns>
        protected Mat RotateTemplate(Mat template, double angle)
        {
            int w = template.Width;
            int h = template.Height;
            double rad = angle * Math.PI / 180;

            // Bounding box of a w by h image rotated by the angle, e.g. 100x50 at 90 degrees gives
            // 50x100, so corners are not clipped.
            int adjustedWidth = (int)(h * Math.Abs(Math.Sin(rad)) + w * Math.Abs(Math.Cos(rad)));
            int adjustedHeight = (int)(h * Math.Abs(Math.Cos(rad)) + w * Math.Abs(Math.Sin(rad)));

            Size adjustedSize = new Size(adjustedWidth, adjustedHeight);

            Point center = new Point(w / 2, h / 2);
            double scale = 1.0;

            // Rotates about the template centre, then the translation terms move that centre to
            // the centre of the enlarged canvas.
            using Mat rotationMatrix = Cv2.GetRotationMatrix2D(center, angle, scale);
            rotationMatrix.GetArray(out double[] rotationArray);
            double[] affineArray = rotationArray;
            affineArray[2] = rotationArray[2] - w / 2 + adjustedWidth / 2;
            affineArray[5] = rotationArray[5] - h / 2 + adjustedHeight / 2;

            using Mat affineMatrix = new Mat(2, 3, MatType.CV_64FC1);
            affineMatrix.SetArray(affineArray);

            var result = new Mat();
            // New border pixels are filled white so the padding reads as background, not as mark.
            Cv2.WarpAffine(template, result, affineMatrix, adjustedSize, InterpolationFlags.Cubic, BorderTypes.Constant, Scalar.White);
            return result;
        }

        /// <summary>
        /// Get Setting File `SaveFlag` for Application Debug.
        /// </summary>
        /// <returns>bool(false is default.)</returns>
        protected bool IsSaveDebugImage()
        {
            return AppSettingJson.GetAppSettingRoot().AppSetting.IsSaved;
        }

        /// <summary>
        /// Save debug image to Local Disk.
        /// </summary>
        /// <param name="source">Save image file.</param>
        /// <param name="label">Label of image file.</param>
        protected void SaveDebugImage(Mat source, string label = "")
        {
            // The millisecond timestamp in the name keeps images saved in quick succession from
            // overwriting each other.
            var nowDateString = DateTime.Now.ToString("yyyyMMddHHmmssfff");
            if (IsSaveDebugImage())
            {
                string debugImageFolderPath = System.IO.Path.Combine(OBSCURAS.ExternalComm.Commons.CommonValue.ALLUSER_PROFILE_FOLDER, OBSCURAS.ExternalComm.Commons.CommonValue.IMAGE_SAVE_FOLDER);
                // Images are written only when the setting is on and the folder already exists; it
                // is never created here.
                if (Directory.Exists(debugImageFolderPath))
                {
                    string debugImagePath = System.IO.Path.Combine(debugImageFolderPath, label + nowDateString + ".bmp");

                    source.SaveImage(debugImagePath);
                }

            }
        }
    }
}
