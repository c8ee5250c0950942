/*
 * Finds a circular mark with an inner square in a camera image and reports the circle centre in
 * micrometres, an angle in tenths of a degree and the match score. TemplateMatching and
 * TemplateMatchingForHsv binarize the image, either with an automatically chosen threshold or with
 * the configured detection range, and pass it to DetectCircle. DetectCircle template-matches a
 * resized circle template, which RepeatTemplateMatching may rotate, and then finds the circle
 * contour inside the match. It then finds the square contour inside a narrowed rectangle of an
 * inverted copy. The angle comes from the square's minimum-area rectangle combined with where the
 * square sits relative to the circle centre. The constructor must run first, because it sizes
 * Template and looks up TargetModel, which later angle calculations read.
 */
using System;
using OBSCURAS.ImageProcessing;
using OBSCURAS.Log;
using OBSCURAS.Properties;
using OpenCvSharp;
using OpenCvSharp.Extensions;
using OBSCURAS.Calibration;
using OBSCURAS.Json;
using PhotographicResult;
using OBSCURAS.Mark;
using static OBSCURAS.ImageProcessing.TemplateMatching;

namespace OBSCURAS.Mark
{
    /// <summary>
    /// 円角検出検出器
    /// </summary>
    class DetectCircleAngleMark : DetectMark
    {
        /// <summary>
        /// モデル情報
        /// </summary>
        private Json.Model TargetModel { get; } = null;

        /// <summary>
        /// Loaded from the resource bitmap when the object is created, then replaced in the
        /// constructor by a copy resized from PixelData's 10 mm diameter value.
        /// </summary>
        public Mat Template { get; set; } = BitmapConverter.ToMat(Resources.Circle_Angle_10mm_300px);

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DetectCircleAngleMark()
        {
            // 補助線画像をリサイズする
            Template = ResizeTemplate(Template, PixelData.GetInstance().Diameter10_um);

            // ターゲットのモデル情報を設定
            CutDeviceRoot cutDeviceRoot = CutDeviceJson.GetInstance()?.CutDeviceRootItem;
            // TargetModel stays null unless the first cut device names a model found in ModelJson;
            // the angle code then treats the model rotation as 0.
            if (cutDeviceRoot != null)
            {
                if (cutDeviceRoot.CutDevice != null)
                {
                    if (0 < cutDeviceRoot.CutDevice.Count)
                    {
                        CutDevice cutDevice = cutDeviceRoot.CutDevice[0];

                        if (cutDevice != null)
                        {
                            string modelName = cutDevice.Model;

                            // モデル情報取得
                            foreach (Model model in ModelJson.GetInstance().ModelRootItem.Model)
                            {
                                // Names are compared with ordinal string equality and the first
                                // matching model wins because of the break.
                                if (modelName == model.ModelName)
                                {
                                    this.TargetModel = model;

                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// テンプレートマッチング
        /// </summary>
        /// <param name="source">入力画像</param>
        /// <param name="templateMatchModes">テンプレートマッチングモード</param>
        /// <param name="templateMatchingThreshold">スコア比較の閾値</param>
        /// <returns>検出結果</returns>
        public DetectResultDto TemplateMatching(Mat source, TemplateMatchModes templateMatchModes, double templateMatchingThreshold)
        {
            // These defaults hold when no SimpleAdjustmentCondition is loaded: automatic area
            // adjustment, range 0, and 128 as the threshold reported back in the result.
            double autoThreshold = 128;
            bool autoAdjustmentDetectionArea = true;
            int detectionRange = 0;

            if (SimpleAdjustmentConditionJson._SimpleAdjustmentCondition is SimpleAdjustmentConditionJson.SimpleAdjustmentCondition simpleAdj)
            {
                autoAdjustmentDetectionArea = simpleAdj.AutoAdjustmentDetectionArea;
                detectionRange = simpleAdj.DetectionRange;
            }

            Mat targetSource;

            // Only the automatic branch overwrites autoThreshold through its out parameter; with a
            // fixed detection range the result still carries 128.
            if (autoAdjustmentDetectionArea)
            {
                // 検出範囲が自動調整の場合
                targetSource = ConvertImageForTemplateMatching(source, out autoThreshold);
            }
            else
            {
                // 検出範囲が自動調整以外の場合
                targetSource = ConvertImageForTemplateMatching(source, detectionRange);
            }

            // The original source is passed along with the binarized image so that later steps can
            // use it for coordinate conversion and contour helpers.
            return DetectCircle(source, targetSource, templateMatchModes, templateMatchingThreshold, autoThreshold);
        }

        /// <summary>
        /// 円形状を検出する
        /// </summary>
        /// <param name="source">元画像</param>
        /// <param name="targetSource">テンプレートマッチング対象画像</param>
        /// <param name="templateMatchModes">テンプレートマッチングモード</param>
        /// <param name="templateMatchingThreshold">スコア比較の閾値</param>
        /// <param name="autoThreshold">自動決定した検出範囲</param>
        /// <returns>検出結果</returns>
        private DetectResultDto DetectCircle(Mat source, Mat targetSource, TemplateMatchModes templateMatchModes, double templateMatchingThreshold, double autoThreshold)
        {
            // 検出対象が存在しているかを確認する
            this.IsThereCircle(targetSource);

            // テンプレートマッチング
            // 補助線画像をn度ずつ回転させて閾値を超えた補助線画像の角を求める
            TemplateMathingDto templateMathingResult = this.RepeatTemplateMatching(source, targetSource, this.Template, Settings.Default.CircleTemplateMatchingThreshold);

            // The rotation search uses CircleTemplateMatchingThreshold from settings rather than
            // this method's threshold argument. Every failure below returns the failing code with
            // zero coordinates and angle, no contour points and the threshold in use.
            if (templateMathingResult.ResultCode != ResultCode.Success)
            {
                Loggg.Error($"r1 = {(int)templateMathingResult.ResultCode}({templateMathingResult.ResultCode}), before 4bite = {0}, after 4bite ={0}");
                return CreateResult(templateMathingResult.ResultCode, 0, 0, 0, 0, null, autoThreshold);
            }

            // 白領域を輪郭検出置く
            (ResultCode resultCode, Rect circleRect, Point[][] circleAreaPoints) = Contour.ContourScenario(targetSource, templateMathingResult.Rect, Settings.Default.BinaryThreshold, Settings.Default.CircleAreaMin, Settings.Default.CircleAreaMax, source, new Scalar(0, 0, 0, 0));

            // The circle contour is searched only inside the matched template rectangle, and its
            // area must lie between CircleAreaMin and CircleAreaMax.
            if (resultCode != ResultCode.Success)
            {
                Loggg.Error($"r1 = {(int)resultCode}({resultCode}), before 4bite = {0}, after 4bite ={0}");
                return CreateResult(resultCode, 0, 0, 0, 0, null, autoThreshold);
            }

            // テンプレートマッチングの結果から四角の探索範囲を決定する
            Rect searchRange = GetRectangle(templateMathingResult.Rect, 6);

            // 四角領域を絞る
            Mat iSource = targetSource.Clone();

            // 表裏反転する
            Cv2.BitwiseNot(iSource, iSource);

            // 四角領域を輪郭検出する
            (resultCode, Rect squareRect, Point[][] squareAreaPoints) = Contour.ContourScenarioWithRetrList(iSource, searchRange, Settings.Default.BinaryThreshold, Settings.Default.SquareInCircleMin, Settings.Default.SquareInCircleMax, source);

            // The square search area is the match rectangle shrunk by GetRectangle with margin 6.
            // It runs on an inverted clone, so the dark square inside the white circle becomes a
            // white region while targetSource itself is left unchanged.
            if (resultCode != ResultCode.Success)
            {
                Loggg.Error($"r1 = {(int)resultCode}({resultCode}), before 4bite = {0}, after 4bite ={0}");
                return CreateResult(resultCode, 0, 0, 0, 0, null, autoThreshold);
            }

            // 座標を算出する
            Point circlePoint = new Point(circleRect.Width / 2 + circleRect.X, circleRect.Height / 2 + circleRect.Y);
            // Centres use integer halves of the bounding rectangles; for example, a rectangle at
            // (10,20) sized 31x41 gives (25,40).
            Point squarePoint = new Point(squareRect.Width / 2 + squareRect.X, squareRect.Height / 2 + squareRect.Y);

            // 角度を計算する
            double angle = 0;

            // Without AngleFlag the angle stays 0, and only the template rotation in
            // RepeatTemplateMatching accounts for orientation.
            if (this.AngleFlag) // 設定条件モードの場合、角度を算出する
            {
                angle = this.CalculateAngleMinAreaRect(squareAreaPoints, circlePoint, squarePoint, Settings.Default.SquareInCircleMin, Settings.Default.SquareInCircleMax);

                // モデルの回転角度と検出角度を足した補正角度を求める、※モデルの回転角度は、10°単位のため、10倍して角度の単位を合わせておく
                double modelAngle = 0;

                if (this.TargetModel != null)
                {
                    // RotationAngle is multiplied by 10 before being added to the angle, which
                    // CalculateAngleMinAreaRect returns in tenths of a degree.
                    modelAngle = (this.TargetModel.RotationAngle() * 10);
                }

                angle += modelAngle;

                // A single subtraction maps sums in [3600, 7200) to [0, 3600). For example, a
                // square straight above the circle with no qualifying contour yields 3600, which
                // becomes 0 when the model angle is 0.
                if(angle >= 3600)
                {
                    angle -= 3600;
                }

                Loggg.Info($"corrected angle = {angle}");
                Loggg.Info($"mount angle = {modelAngle}");
            }

            // 円中心の座標
            Point circleCenter = Coordinate.ConvertCoordinateToMicroMeter(Coordinate.CalculateCoordinate(source, circlePoint));

            // The circle centre is converted from image pixels to micrometres. The match rate is
            // scaled by 100, so 0.87 is reported as 87. resultCode here is the square step's
            // Success.
            return CreateResult(resultCode, circleCenter.X, circleCenter.Y, angle, templateMathingResult.TemplateMathingRate * 100, circleAreaPoints, autoThreshold);
        }

        /// <summary>
        /// テンプレートマッチング
        /// </summary>
        /// <param name="source">入力画像</param>
        /// <param name="templateMatchModes">テンプレートマッチングモード</param>
        /// <param name="templateMatchingThreshold">スコア比較の閾値</param>
        /// <returns>検出結果</returns>
        public DetectResultDto TemplateMatchingForHsv(Mat source, TemplateMatchModes templateMatchModes, double templateMatchingThreshold)
        {
            // Takes the same steps as TemplateMatching: the same defaults, the same choice between
            // automatic and fixed-range binarization, and the same DetectCircle call.
            double autoThreshold = 128;
            bool autoAdjustmentDetectionArea = true;
            int detectionRange = 0;

            if (SimpleAdjustmentConditionJson._SimpleAdjustmentCondition is SimpleAdjustmentConditionJson.SimpleAdjustmentCondition simpleAdj)
            {
                autoAdjustmentDetectionArea = simpleAdj.AutoAdjustmentDetectionArea;
                detectionRange = simpleAdj.DetectionRange;
            }

            Mat targetSource;

            if (autoAdjustmentDetectionArea)
            {
                // 検出範囲が自動調整の場合
                targetSource = ConvertImageForTemplateMatching(source, out autoThreshold);
            }
            else
            {
                // 検出範囲が自動調整以外の場合
                targetSource = ConvertImageForTemplateMatching(source, detectionRange);
            }

            return DetectCircle(source, targetSource, templateMatchModes, templateMatchingThreshold, autoThreshold);
        }

        /// <summary>
        /// 一定の円が存在しているか。
        /// </summary>
        /// <param name="source">入力画像</param>
        private bool IsThereCircle(Mat source)
        {
            // 白領域を輪郭検出置く
            Point[][] centersContours = Contour.FindContours(source, RetrievalModes.External);

            // Only outer contours are examined. The method returns true at the first one whose
            // area lies strictly between CircleAreaMin and CircleAreaMax, and false when the list
            // is empty or nothing qualifies.
            foreach (Point[] contour in centersContours)
            {
                double area = Cv2.ContourArea(contour, false);

                // 検出円の大きさが0度の円とほとんど同じ物を抽出する
                if (Settings.Default.CircleAreaMin < area && area < Settings.Default.CircleAreaMax)
                {
                    // 一定の円が存在していればreturn
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 長方形の回転角を算出する
        /// </summary>
        /// <param name="squareOrigin">四角求</param>
        private double CalculateAngle(Point Circleorigin, Point squareOrigin)
        {
            /// 座標のズレを割り出す
            int gapY = squareOrigin.Y - Circleorigin.Y;
            // Offsets are in image coordinates, where Y grows downward, so a negative gapY means
            // the square is above the circle centre.
            int gapX = squareOrigin.X - Circleorigin.X;

            /// 除外するData
            if (gapX == 0)
            {
                // When gapX is 0, identical points give 0 and any vertical offset, above or below,
                // gives 180.
                if (gapY == 0) return 0;
                return 180;
            }


            // 回転角度を算出する
            double RotationAngle = System.Math.Atan2(gapX, -gapY);
            // Atan2(gapX, -gapY) measures from straight up. For example, gapX=-10 and gapY=-10 (up
            // and to the left) gives 45, and gapX=10 and gapY=-10 gives -45, which the next step
            // turns into 315.
            var Angle = 180.0 / System.Math.PI * RotationAngle;
            // Folding into 0 to 360 makes the angle grow counter-clockwise on screen: left is 90,
            // below is 180 and right is 270.
            if (0 < gapX)
            {
                Angle = 360 - System.Math.Abs(Angle);
            }
            else
            {
                Angle = System.Math.Abs(Angle);
            }
            return Angle;
        }

        /// <summary>
        /// 長方形の回転角を算出する 
        /// 検出した四角に沿うように外接四角を形成し、その角度を使い算出する
        /// </summary>
        /// <param name="squareOrigin">四角求</param>
        private double CalculateAngleMinAreaRect(OpenCvSharp.Point[][] points, Point circleOrigin, Point squareOrigin, int areaMin, int areaMax)
        {
            // 外接四角の角度を格納する変数
            double angle = 0;

            // 角度計算回数カウンタ
            int counter = 1;

            // 外周処理
            foreach (OpenCvSharp.Point[] element in points)
            {
                // Every contour is tested; when several fall in the area range, the last one's
                // rectangle angle is kept. With none, the angle stays 0 and is still mapped below.
                double area = OpenCvSharp.Cv2.ContourArea(element, false);

                // 検出四角の大きさが0度の四角とほとんど同じ物を抽出する
                if (areaMin < area && area < areaMax)
                {
                    // The rectangle angle describes only the square's tilt within a 90 degree
                    // range; the offset checks below choose which quadrant of the full circle it
                    // belongs to.
                    OpenCvSharp.RotatedRect rotatedRect = Cv2.MinAreaRect(element);
                    angle = rotatedRect.Angle;
                    // OpenCV 4.13 reports [-90, 0); move it to (0, 90].
                    if (angle <= 0) angle += 90;

                    // The counter starts at 1 and is only used for logging how many contours
                    // qualified.
                    Loggg.Debug($"CalculateAngleMinAreaRect angle count ={counter++} ");
                    Loggg.Debug($"CalculateAngleMinAreaRect origin angle ={angle} ");
                }
            }

            // 座標のズレを算出する
            int Ysa = squareOrigin.Y - circleOrigin.Y;
            // The square centre's offset from the circle centre picks the quadrant. The results
            // increase counter-clockwise with Y pointing down: left near 90, below near 180, right
            // near 270 and above near 0 or 360.
            int Xsa = squareOrigin.X - circleOrigin.X;

            // Horizontal offsets win ties. The left branch yields results in [45,135] and the
            // right branch in [225,315]. For example, Xsa=30, Ysa=-5 and a rectangle angle of 10
            // fall into the "angle < 45" case on the right, giving 270-10=260.
            if (Math.Abs(Xsa) >= Math.Abs(Ysa))
            {
                if (Xsa < 0)
                {
                    if (angle == 90)
                    {
                        angle = 90;
                        Loggg.Debug("Circle Angle pattern 0-1(90)");
                    }
                    else if (angle == 45)
                    {
                        if (Ysa < 0)
                        {
                            angle = 90.0 - angle;
                            Loggg.Debug("Circle Angle pattern 1-1");
                        }
                        else
                        {
                            angle = 180.0 - angle;
                            Loggg.Debug("Circle Angle pattern 2-1");
                        }
                    }
                    else if (angle < 45)
                    {
                        angle = 90.0 - angle;
                        Loggg.Debug("Circle Angle pattern 1-2");
                    }
                    else
                    {
                        angle = 180.0 - angle;
                        Loggg.Debug("Circle Angle pattern 2-2");
                    }
                }
                else
                {
                    if (angle == 90)
                    {
                        angle = 270;
                        Loggg.Debug("Circle Angle pattern 0-2(270)");
                    }
                    else if (angle == 45)
                    {
                        if (Ysa > 0)
                        {
                            angle = 270.0 - angle;
                            Loggg.Debug("Circle Angle pattern 3-1");
                        }
                        else
                        {
                            angle = 360.0 - angle;
                            Loggg.Debug("Circle Angle pattern 4-1");
                        }
                    }
                    else if (angle < 45)
                    {
                        angle = 270.0 - angle;
                        Loggg.Debug("Circle Angle pattern 3-2");
                    }
                    else
                    {
                        angle = 360.0 - angle;
                        Loggg.Debug("Circle Angle pattern 4-2");
                    }
                }
            }
            else
            {
                // Vertical cases: above (Ysa<0) gives [0,45] or [315,360), and below gives
                // [135,225]. An exact 45 is split by the sign of Xsa. Here the test on the above
                // side is angle > 45 rather than angle < 45.
                if(Ysa < 0) 
                {
                    if (angle == 90)
                    {
                        angle = 0;                       
                        Loggg.Debug("Circle Angle pattern 0-3(0)");
                    }
                    else if (angle == 45)
                    {
                        if (Xsa < 0)
                        {
                            angle = 90.0 - angle;
                            Loggg.Debug("Circle Angle pattern 5-1");
                        }
                        else
                        {
                            angle = 360.0 - angle;
                            Loggg.Debug("Circle Angle pattern 6-1");
                        }
                    }
                    else if (angle > 45)
                    {
                        angle = 90.0 - angle;
                        Loggg.Debug("Circle Angle pattern 5-2");
                    }
                    else
                    {                     
                        angle =  360.0 - angle;
                        Loggg.Debug("Circle Angle pattern 6-2");
                    }                   
                }
                else
                {
                    if (angle == 90)
                    {
                        angle = 180;                        
                        Loggg.Debug("Circle Angle pattern 0-4(180)");
                    }
                    else if (angle == 45)
                    {
                        if (Xsa < 0)
                        {
                            angle = 180.0 - angle;
                            Loggg.Debug("Circle Angle pattern 7-1");
                        }
                        else
                        {
                            angle = 270.0 - angle;
                            Loggg.Debug("Circle Angle pattern 8-1");
                        }
                    }
                    else if (angle < 45)
                    {
                        angle = 180.0 - angle;
                        Loggg.Debug("Circle Angle pattern 7-2");
                    }
                    else
                    {                      
                        angle = 270.0 - angle;
                        Loggg.Debug("Circle Angle pattern 8-2");
                    }
                }
            }
            // Degrees are scaled to tenths, so 260 becomes 2600. DetectCircle then adds the scaled
            // model rotation.
            angle = angle * 10;
            Loggg.Debug("Circle Angle Result : Angle=" + angle + ",squareOrigin.X=" + squareOrigin.X +
                ",squareOrigin.Y=" + squareOrigin.Y +
                ",circleOrigin.X=" + circleOrigin.X + ",circleOrigin.Y=" + circleOrigin.Y);
            return angle;
        }

        /// <summary>
        /// テンプレートを回転させる
        /// </summary>
        /// <param name="template">テンプレート画像</param>
        /// <param name="angle">角度</param>
        /// <returns>回転したテンプレート画像</returns>
        private Mat RotateTemplate(Mat template, int angle)
        {
            int width = template.Width;
            int height = template.Height;
            double theta = angle * Math.PI / 180.0;
            // The output canvas is the bounding box of the rotated template. For example, 200x100
            // at 90 degrees gives 100x200, and 100x100 at 45 degrees gives 141x141 after
            // truncation.
            int rotatedWidth = (int)(height * Math.Abs(Math.Sin(theta)) + width * Math.Abs(Math.Cos(theta)));
            int rotatedHeight = (int)(height * Math.Abs(Math.Cos(theta)) + width * Math.Abs(Math.Sin(theta)));
            Size rotateSize = new Size(rotatedWidth, rotatedHeight);
            Point center = new Point(width / 2, height / 2);

            // 回転行列を求める
            double scale = 1.0;
            double[] affineArray;
            // The matrix rotates about the template centre with scale 1. Its translation terms, at
            // indices 2 and 5 of the flattened 2x3 array, are adjusted next.
            Cv2.GetRotationMatrix2D(center, angle, scale).GetArray(out affineArray);

            // 画像の中心を求める
            affineArray[2] = affineArray[2] - (width / 2) + (rotatedWidth / 2);
            // Shifting by the difference between the old and new half-sizes moves the rotated
            // centre to the centre of the larger canvas, so corners are not clipped.
            affineArray[5] = affineArray[5] - (height / 2) + (rotatedHeight / 2);
            Mat affineMatrix = new Mat(2, 3, MatType.CV_64FC1);
            affineMatrix.SetArray(affineArray);

            // アフィン変換を行う
            Mat rotatedTemplate = new Mat();
            // Uncovered canvas areas are filled with white. Cubic interpolation smooths edges at
            // angles that are not multiples of 90.
            Cv2.WarpAffine(template, rotatedTemplate, affineMatrix, rotateSize, InterpolationFlags.Cubic, BorderTypes.Constant, Scalar.White);

            return rotatedTemplate;
        }

        /// <summary>
        /// n度回転させたテンプレートでテンプレートマッチングを繰り返し閾値を超えたデータを得る
        /// </summary>
        /// <param name="source">入力画像</param>
        /// <param name="template">テンプレート画像</param>
        /// <param name="threshold">閾値</param>
        /// <returns>閾値を超えたテンプレートマッチング結果</returns>
        private TemplateMathingDto RepeatTemplateMatching(Mat source, Mat tSource, Mat template, double threshold)
        {
            // If AngleFlag is set but the loop body never runs, this empty DTO is what gets
            // returned.
            TemplateMathingDto templateMathingResult = new TemplateMathingDto();

            // 角度オン時は常に角度計算を行う
            if (this.AngleFlag)
            {
                //テンプレートを設定角度ずつ回転させたものを用いてテンプレートマッチングする
                int max = 270;

                // Angles go from 0 to 270 in steps of CircleRotatedAngle; a step of 90 tries 0,
                // 90, 180 and 270. Each rotated template is disposed after its match.
                for (int degree = 0; degree <= max; degree += Settings.Default.CircleRotatedAngle)
                {
                    // 回転させたテンプレートを生成する
                    using Mat rTemplate = RotateTemplate(template, degree);

                    // テンプレートマッチング
                    templateMathingResult = TemplateMatchingScenario(tSource, rTemplate, TemplateMatchModes.CCorrNormed, threshold, true, true, source);

                    // The first rotation whose rate exceeds KeyTemplateMatchingThreshold is
                    // returned. If none does, the result of the last angle tried is returned, and
                    // DetectCircle checks its ResultCode.
                    if (templateMathingResult.TemplateMathingRate > Settings.Default.KeyTemplateMatchingThreshold)
                    {
                        return templateMathingResult;
                    }
                }
            }
            else
            {
                // Without AngleFlag, a single match is made using the inherited BeforeAngle minus
                // the model rotation, taken unscaled here. The inherited RotateTemplate is called
                // instead of the private one.
                double modelAngle = this.TargetModel == null ? 0 : this.TargetModel.RotationAngle();

                // 回転させたテンプレートを生成する
                using Mat rTemplate = base.RotateTemplate(template, this.BeforeAngle - modelAngle);

                // テンプレートマッチング
                templateMathingResult = TemplateMatchingScenario(tSource, rTemplate, TemplateMatchModes.CCorrNormed, threshold, true, true, source);
            }

            // The DTO carries the ResultCode, the match Rect and the rate that DetectCircle reads.
            return templateMathingResult;
        }

        /// <summary>
        /// 点情報を含む矩形を生成する
        /// </summary>
        /// <param name="circleRect">円位置情報</param>
        /// <param name="margin">拡張する倍率</param>
        /// <returns>点情報を含む矩形</returns>
        private Rect GetRectangle(Rect circleRect, int margin)
        {
            // The inset is the width divided by margin, with integer division. For example, width
            // 120 and margin 6 give an inset of 20.
            int dMargin = circleRect.Width / margin;
            int margineX = circleRect.X + dMargin;

            // The inset is applied to all four sides, using the width-based value for the height
            // too. For example, (100,50,120,120) becomes (120,70,80,80).
            return new Rect(margineX, circleRect.Y + dMargin, circleRect.Width - (dMargin * 2), circleRect.Height - (dMargin * 2));
        }
    }
}
