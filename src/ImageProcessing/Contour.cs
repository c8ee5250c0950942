using OBSCURAS.Log;
using OpenCvSharp;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;

namespace OBSCURAS.ImageProcessing
{
    /// <summary>
    /// 輪郭検出用の処理クラス
    /// </summary>
    static class Contour
    {
        /// <summary>
        /// 輪郭検出の対象があるときはIcommon.ResultCode.NoProblemとRect.Emptyが帰ってくる<br/>
        /// <br/>
        /// 変数：Mat type Source<br/>
        /// 戻り値：Rect<br/>
        /// 戻り値：int<br/>
        /// <br/>
        ///     param Mat source 元画像<br/>
        ///     param Rect rect 切り取り画像の範囲<br/>
        ///     param int threshold しきい値(輪郭検出の感度)<br/>
        ///     param int areaMin 検出対象の最小値<br/>
        ///     param int areaMax 検出対象の最大値<br/>
        /// <br/>
        /// returns> test return<br/>
        /// param> test rect<br/>
        /// returns> test result<br/>
        /// <br/>
        /// return Rect detectRect	検出した矩形の情報<br/>
        /// return int result		エラー情報<br/>
        /// </summary>
        public static (PhotographicResult.ResultCode resultCode, Rect rect, Point[][] points) ContourScenario(Mat source, Rect rect, int threshold, int areaMin, int areaMax, Mat baseSource, Scalar scalar)
        {
            // The initial 128 is overwritten by the out parameter of the Otsu conversion. The
            // threshold argument of this method is not used in the shown code.
            double otsuThreshold = 128;
            // The border image and the binary image are disposed when the block ends. The returned
            // contours are managed Point arrays, so they stay valid after disposal.
            using (Mat addBorderSony = BasicProcessing.AddSpace(source, rect, scalar))
            using (Mat binarization = BasicProcessing.ConvertToBinaryByOtsu(addBorderSony, out otsuThreshold))
            {
                var contours = FindContours(binarization);
                (PhotographicResult.ResultCode result, Rect detectRect, RotatedRect retateRect) = BoundingRectangle(contours, areaMin, areaMax);
                return (result, detectRect, contours);
            }
        }
        /// <summary>
        /// 輪郭検出の対象があるときはIcommon.ResultCode.NoProblemとRect.Emptyが帰ってくる（すべての輪郭を取得）<br/>
        /// <br/>
        /// 変数：Mat type Source<br/>
        /// 戻り値：Rect<br/>
        /// 戻り値：int<br/>
        /// <br/>
        ///     param Mat source 元画像<br/>
        ///     param Rect rect 切り取り画像の範囲<br/>
        ///     param int threshold しきい値(輪郭検出の感度)<br/>
        ///     param int areaMin 検出対象の最小値<br/>
        ///     param int areaMax 検出対象の最大値<br/>
        /// <br/>
        /// returns> test return<br/>
        /// param> test rect<br/>
        /// returns> test result<br/>
        /// <br/>
        /// return Rect detectRect	検出した矩形の情報<br/>
        /// return int result		エラー情報<br/>
        /// </summary>
        public static (PhotographicResult.ResultCode, Rect, Point[][]) ContourScenarioWithRetrList(Mat source, Rect rect, int threshold, int areaMin, int areaMax, Mat baseSource)
        {
            double otsuThreshold = 128;
            // Unlike ContourScenario, the padding colour is always black here.
            using (Mat addBorderSony = BasicProcessing.AddSpace(source, rect, Scalar.Black))
            using (Mat binarization = BasicProcessing.ConvertToBinaryByOtsu(addBorderSony, out otsuThreshold))
            {
                // List mode also returns inner contours such as holes, so the area filter can
                // match more than one contour. isFirst is therefore set so that this is not
                // reported as a duplicate.
                var contours = FindContours(binarization, RetrievalModes.List);
                (PhotographicResult.ResultCode result, Rect detectRect, RotatedRect retateRect) = BoundingRectangle(contours, areaMin, areaMax, isFirst: true);
                return (result, detectRect, contours);
            }
        }

        /// <summary>
        /// 輪郭検出を行う処理を実装<br/>
        /// <br/>
        /// 変数：Mat type Source<br/>
        /// 戻り値：Point[][]<br/>
        /// <br/>
        ///     param Mat binarySrc 二値化した画像<br/>
        /// <br/>
        /// returns> test result<br/>
        /// <br/>
        /// return Point[][] contours 輪郭情報
        /// </summary>
        public static Point[][] FindContours(Mat binarySrc, RetrievalModes retrievalMode = RetrievalModes.External)
        {

            // Stays null if Cv2.FindContours throws; the exception is only logged and null is
            // returned to the caller.
            Point[][] contours = null;
            HierarchyIndex[] hierarchy = null;
            try
            {
                // ApproxSimple keeps only the end points of straight horizontal, vertical and
                // diagonal runs. The corner finders below therefore see a reduced point set, not
                // every boundary pixel.
                Cv2.FindContours(binarySrc, out contours, out hierarchy, retrievalMode, ContourApproximationModes.ApproxSimple);
            }
            catch (Exception e)
            {
                Loggg.ExceptionError(e.Message, e);
            }
            return contours;
        }

        /// <summary>
        /// 次の処理で矩形の情報を作るため、液滴の近似矩形情報を作成する<br/>
        /// <br/>
        /// 変数：Point[][] type points<br/>
        /// 戻り値：Rect<br/>
        /// 戻り値：int<br/>
        /// <br/>
        ///     param Point[][] points 輪郭情報<br/>
        ///     param int minArea 検出対象の最小値<br/>
        ///     param int maxArea 検出対象の最大値<br/>
        /// <br/>
        /// returns> test result<br/>
        /// <br/>
        /// return Rect 矩形情報<br/>
        /// return int エラー情報
        /// </summary>
        public static (PhotographicResult.ResultCode, Rect, RotatedRect) BoundingRectangle(Point[][] points, int minArea, int maxArea, bool isFirst = false)
        {
            var rectListTemp = new List<Rect>();
            var rotateRectList = new List<RotatedRect>();

            // A null points array throws here. FindContours returns null when OpenCV raises an
            // exception, so that failure surfaces in this loop.
            foreach (var doti in points)   //ドットごとにループで
            {
                var rect = Cv2.BoundingRect(doti);
                var rotateRect = Cv2.MinAreaRect(doti);

                var area = Cv2.ContourArea(doti, false);  //輪郭面積算出
                // Both bounds are exclusive: a contour whose area equals minArea or maxArea is
                // rejected. With minArea 100 and maxArea 5000, an area of 100 is dropped and 101
                // is kept.
                if (minArea < area && area < maxArea)  //面積が最小値より大きく最大値より小さければ対象
                {
                    rectListTemp.Add(rect);
                    rotateRectList.Add(rotateRect);

                    Loggg.Debug("----- Rectangle of Detected Contour -----");
                    Loggg.Debug($"Contour Area             : {area}");
                    Loggg.Debug($"Rectangle Size           : (Width = {rect.Width} [px], Height = {rect.Height} [px])");
                    Loggg.Debug($"Rectangle Location       : (x = {rect.Location.X}, y = {rect.Location.Y})");
                    Loggg.Debug($"Rotated rectangle Size   : (x = {rotateRect.Size.Width}, y = {rotateRect.Size.Height})");
                    Loggg.Debug($"Rotated rectangle Angle  : {rotateRect.Angle}");
                    Loggg.Debug($"------------------------------------------");
                }
            }

            //該当なしの場合
            if (rectListTemp.Count == 0)
            {
                // On failure an empty Rect and an empty RotatedRect are returned, so callers must
                // check the result code before using the rectangles.
                return (PhotographicResult.ResultCode.CannotDetectPattern, new Rect(), new RotatedRect());
            }

            //2箇所以上検出時はエラー
            if (rectListTemp.Count >= 2 && isFirst == false)
            {
                return (PhotographicResult.ResultCode.DetectDuplicatePatterns, new Rect(), new RotatedRect());
            }

            // The Rect and RotatedRect lists are filled together, so index 0 always refers to the
            // same contour in both.
            return (PhotographicResult.ResultCode.NoProblem, rectListTemp[0], rotateRectList[0]);
        }

        /// <summary>
        /// (x, y) を評価値の降順でソートして返す.<br/>
        /// </summary>
        /// <param name="coordinate">対象となる座標(x, y)。</param>
        /// <returns> (x, y)から対象になる座標(X, Y)をだして返却	</returns>
        public static Point MaxCoordinate(Point[] coordinate)
        {
            // Ranks points by X+Y, which is largest toward the bottom-right corner in image
            // coordinates where Y grows downward. For (3,4) and (5,1) the scores are 7 and 6, so
            // (3,4) wins.
            var list = new List<(int Index, int)>();

            for (int index = 0; index < coordinate.Length; index++)
            {
                list.Add((index, coordinate[index].X + coordinate[index].Y));
            }

            // The LINQ sort is stable, so on equal scores the earliest point in the array is
            // chosen. An empty array makes FirstOrDefault return a default tuple with Index 0, and
            // indexing the empty array then throws.
            var result = list.OrderByDescending(s => s.Item2).FirstOrDefault();

            return new Point(coordinate[result.Index].X, coordinate[result.Index].Y);
        }


        /// <summary>
        /// (x, y) を評価値の昇順でソートして返す.<br/>
        /// </summary>
        /// <param name="coordinate">対象となる座標(x, y)。</param>
        /// <returns> (x, y)から対象になる座標(X, Y)をだして返却	</returns>
        public static Point MinCoordinate(Point[] coordinate)
        {
            var list = new List<(int Index, int)>();

            for (int index = 0; index < coordinate.Length; index++)
            {
                list.Add((index, coordinate[index].X + coordinate[index].Y));
            }

            // Smallest X+Y means the point nearest the top-left corner. Ties and empty input
            // behave as in MaxCoordinate.
            var result = list.OrderBy(s => s.Item2).FirstOrDefault();

            return new Point(coordinate[result.Index].X, coordinate[result.Index].Y);
        }
        /// <summary>
        /// X-Yの値が一番大きいものを採用する<br/>
        /// <br/>
        /// 変数：Point[] type coordinate<br/>
        /// 戻り値：Point<br/>
        /// <br/>
        ///     param Point[] coordinate 輪郭情報<br/>
        /// <br/>
        /// returns> test result<br/>
        /// <br/>
        /// return Point 処理後の座標情報
        /// </summary>
        public static Point MaxCoordinateInXMinusY(Point[] coordinate)
        {
            var list = new List<(int Index, int XMinusY)>();

            for (int index = 0; index < coordinate.Length; index++)
            {
                // Largest X−Y picks the top-right extreme. For (10,2) and (8,1) the scores are 8
                // and 7, so (10,2) wins.
                list.Add((index, coordinate[index].X - coordinate[index].Y));
            }

            var result = list.OrderByDescending(value => value.Item2).FirstOrDefault();

            return new Point(coordinate[result.Index].X, coordinate[result.Index].Y);
        }

        /// <summary>
        /// Y-Xの値が一番大きいものを採用する<br/>
        /// <br/>
        /// 変数：Point[] type coordinate<br/>
        /// 戻り値：Point<br/>
        /// <br/>
        ///     param Point[] coordinate 輪郭情報<br/>
        /// <br/>
        /// returns> test result<br/>
        /// <br/>
        /// return Point 処理後の座標情報
        /// </summary>
        public static Point MaxCoordinateInYMinusX(Point[] coordinate)
        {
            var list = new List<(int Index, int YMinusX)>();

            for (int index = 0; index < coordinate.Length; index++)
            {
                // Largest Y−X picks the bottom-left extreme.
                list.Add((index, coordinate[index].Y - coordinate[index].X));
            }

            var result = list.OrderByDescending(value => value.Item2).FirstOrDefault();

            return new Point(coordinate[result.Index].X, coordinate[result.Index].Y);
        }

        /// <summary>
        /// X座標が一番小さいものの中から一番最大のY値を返却<br/>
        /// <br/>
        /// 変数：List<Point> contourPoints<br/>
        /// 戻り値：Point<br/>
        /// <br/>
        ///     param List<Point> contourPoints 処理前の座標情報<br/>
        /// <br/>
        /// returns> test result<br/>
        /// <br/>
        /// return Point 抽出後の座標情報<br/>
        /// </summary>
        public static Point MaxYInMinXCooordinates(List<Point> contourPoints)
        {
            var pointslist = new List<Point>();
            // minPoint holds the point with the smallest X. On an empty list it is the default
            // point (0,0), and the method returns that default point.
            var minPoint = contourPoints.OrderBy(coordinate => coordinate.X).FirstOrDefault();
            Loggg.Debug($"min x({minPoint.X}) List ");
            foreach (var item in contourPoints)
            {
                // Points within the ±2 tolerance of the minimum X are grouped, so the chosen Y may
                // come from a column 2 pixels to the right of the true minimum.
                if (EquasPointAxixs(item.X, minPoint.X))
                {
                    pointslist.Add(item);
                }
            }
            return pointslist.OrderByDescending(s => s.Y).FirstOrDefault();
        }


        /// <summary>
        /// X座標が一番小さいものの中から一番小さいY値を返却<br/>
        /// <br/>
        /// 変数：List<Point> contourPoints<br/>
        /// 戻り値：Point<br/>
        /// <br/>
        ///     param List<Point> contourPoints 処理前の座標情報<br/>
        /// <br/>
        /// returns> test result<br/>
        /// <br/>
        /// return Point 抽出後の座標情報<br/>
        /// </summary>
        public static Point MinYInMinXCooordinates(List<Point> contourPoints)
        {
            var pointslist = new List<Point>();
            // This is the same selection as MinYInMinXCoordinates; only the debug log differs.
            var minPoint = contourPoints.OrderBy(coordinate => coordinate.X).FirstOrDefault();
            Loggg.Debug($"min x({minPoint.X}) List ");
            foreach (var item in contourPoints)
            {
                if (EquasPointAxixs(item.X, minPoint.X))
                {
                    pointslist.Add(item);
                }
            }
            return pointslist.OrderBy(s => s.Y).FirstOrDefault();
        }


        /// <summary>
        /// X座標が一番最小のもの内で一番小さいY値を返却<br/>
        /// <br/>
        /// 変数：List<Point> contourPoints<br/>
        /// 戻り値：Point<br/>
        /// <br/>
        ///     param List<Point> contourPoints 処理前の座標情報<br/>
        /// <br/>
        /// returns> test result<br/>
        /// <br/>
        /// return Point　抽出後の座標情報<br/>
        /// </summary>
        public static Point MinYInMinXCoordinates(List<Point> contourPoints)
        {
            var pointsList = new List<Point>();

            var minPoint = contourPoints.OrderBy(coordinate => coordinate.X).FirstOrDefault();

            foreach (var item in contourPoints)
            {
                if (EquasPointAxixs(item.X, minPoint.X))
                {
                    pointsList.Add(item);
                }
            }
            return pointsList.OrderBy(coordinate => coordinate.Y).FirstOrDefault();

        }
        /// <summary>
        /// X座標が一番最小のもの内で一番大きいY値を返却<br/>
        /// <br/>
        /// 変数：List<Point> contourPoints<br/>
        /// 戻り値：Point<br/>
        /// <br/>
        ///     param List<Point> contourPoints 処理前の座標情報<br/>
        /// <br/>
        /// returns> test result<br/>
        /// <br/>
        /// return Point　抽出後の座標情報<br/>
        /// </summary>
        public static Point MaxYInMinXCoordinates(List<Point> contourPoints)
        {
            var pointsList = new List<Point>();

            var minPoint = contourPoints.OrderBy(coordinate => coordinate.X).FirstOrDefault();

            foreach (var item in contourPoints)
            {
                if (EquasPointAxixs(item.X, minPoint.X))
                {
                    pointsList.Add(item);
                }
            }
            return pointsList.OrderByDescending(coordinate => coordinate.Y).FirstOrDefault();

        }
        /// <summary>
        /// X座標が一番最大のもの内で一番小さいY値を返却<br/>
        /// <br/>
        /// 変数：List<Point> contourPoints<br/>
        /// 戻り値：Point<br/>
        /// <br/>
        ///     param List<Point> contourPoints 処理前の座標情報<br/>
        /// <br/>
        /// returns> test result<br/>
        /// <br/>
        /// return Point　抽出後の座標情報<br/>
        /// </summary>
        public static Point MinYInMaxXCoordinates(List<Point> contourPoints)
        {
            var pointsList = new List<Point>();

            var maxPoint = contourPoints.OrderByDescending(coordinate => coordinate.X).FirstOrDefault();

            foreach (var item in contourPoints)
            {
                if (EquasPointAxixs(item.X, maxPoint.X))
                {
                    pointsList.Add(item);
                }
            }
            return pointsList.OrderBy(coordinate => coordinate.Y).FirstOrDefault();
        }
        /// <summary>
        /// Y座標が一番最大のもの内で一番小さいX値を返却<br/>
        /// <br/>
        /// 変数：List<Point> contourPoints<br/>
        /// 戻り値：Point<br/>
        /// <br/>
        ///     param List<Point> contourPoints 処理前の座標情報<br/>
        /// <br/>
        /// returns> test result<br/>
        /// <br/>
        /// return Point　抽出後の座標情報<br/>
        /// </summary>
        public static Point MinXInMaxYCoordinates(List<Point> contourPoints)
        {
            var pointsList = new List<Point>();

            var maxPoint = contourPoints.OrderByDescending(coordinate => coordinate.Y).FirstOrDefault();

            foreach (var item in contourPoints)
            {
                if (EquasPointAxixs(item.Y, maxPoint.Y))
                {
                    pointsList.Add(item);
                }
            }
            return pointsList.OrderBy(coordinate => coordinate.X).FirstOrDefault();
        }
        /// <summary>
        /// Y座標が一番最大のもの内で一番大きいX値を返却<br/>
        /// <br/>
        /// 変数：List<Point> contourPoints<br/>
        /// 戻り値：Point<br/>
        /// <br/>
        ///     param List<Point> contourPoints 処理前の座標情報<br/>
        /// <br/>
        /// returns> test result<br/>
        /// <br/>
        /// return Point　抽出後の座標情報<br/>
        /// </summary>
        public static Point MaxXInMaxYCoordinates(List<Point> contourPoints)
        {
            var pointsList = new List<Point>();

            var maxPoint = contourPoints.OrderByDescending(coordinate => coordinate.Y).FirstOrDefault();

            foreach (var item in contourPoints)
            {
                if (EquasPointAxixs(item.Y, maxPoint.Y))
                {
                    pointsList.Add(item);
                }
            }
            return pointsList.OrderByDescending(coordinate => coordinate.X).FirstOrDefault();
        }
        /// <summary>
        /// Y座標が一番最小のもの内で一番最小のX値を返却<br/>
        /// <br/>
        /// 変数：List<Point> contourPoints<br/>
        /// 戻り値：Point<br/>
        /// <br/>
        ///     param List<Point> contourPoints 処理前の座標情報<br/>
        /// <br/>
        /// returns> test result<br/>
        /// <br/>
        /// return Point　抽出後の座標情報<br/>
        /// </summary>
        public static Point MinXInMinYCoordinates(List<Point> contourPoints)
        {
            var pointsList = new List<Point>();

            var minPoint = contourPoints.OrderBy(coordinate => coordinate.Y).FirstOrDefault();

            foreach (var item in contourPoints)
            {
                if (EquasPointAxixs(item.Y, minPoint.Y))
                {
                    pointsList.Add(item);
                }
            }
            return pointsList.OrderBy(coordinate => coordinate.X).FirstOrDefault();
        }
        /// <summary>
        /// Y座標が一番最小のもの内で一番大きいX値を返却<br/>
        /// 変数：List<Point> contourPoints<br/>
        /// 戻り値：Point<br/>
        /// <br/>
        ///     param List<Point> contourPoints 処理前の座標情報<br/>
        /// <br/>
        /// returns> test result<br/>
        /// <br/>
        /// return Point　抽出後の座標情報<br/>
        /// </summary>
        public static Point MaxXInMinYCoordinates(List<Point> contourPoints)
        {
            var pointsList = new List<Point>();

            var minPoint = contourPoints.OrderBy(coordinate => coordinate.Y).FirstOrDefault();

            foreach (var item in contourPoints)
            {
                // The arguments are reversed compared with the sibling methods, but the tolerance
                // check is symmetric, so the result is the same.
                if (EquasPointAxixs(minPoint.Y, item.Y))
                {
                    pointsList.Add(item);
                }
            }
            return pointsList.OrderByDescending(coordinate => coordinate.X).FirstOrDefault();
        }

        #region 　Y座標の1/2にした物から最小X値^最小Y値を返却　：　FreeFloat



        /// <summary>
        /// 元画像の半分より上の部分から最小X値^最小Y値の座標を返却<br/>
        /// <br/>
        /// 変数：List<Point> contourPoints<br/>
        /// 　　　OpenCvSharp.Rect rect<br/>
        /// 戻り値：Point<br/>
        /// <br/>
        ///     param List<Point> contourPoints 処理前の座標情報<br/>
        /// <br/>
        /// returns> test result<br/>
        /// <br/>
        /// return Point　抽出後の座標情報<br/>
        /// </summary>
        /// <param name="contourPoints">輪郭検出の座標</param>
        /// <param name="rect">対象範囲の矩形</param>
        /// <returns></returns>
        public static Point MinXMinYInAboveMidPoint(List<Point> contourPoints, Rect rect)
        {
            // Integer division rounds the midline down. With Y=10 and Height=5, midY is 12, and
            // only points with Y below 12 count as above.
            var midY = rect.Y + (rect.Height / 2);
            var aboveMinusPoints = new List<Point>();

            foreach (var item in contourPoints)
            {
                // The comparison is strict, so points lying exactly on the midline are excluded.
                // If no point qualifies, the method returns the default point (0,0).
                if (item.Y < midY)
                {
                    aboveMinusPoints.Add(item);
                }
            }
            var minPoint = aboveMinusPoints.OrderBy(coordinate => coordinate.X).FirstOrDefault();

            var pointsList = new List<Point>();
            foreach (var m in aboveMinusPoints)
            {
                if (EquasPointAxixs(minPoint.X, m.X))
                {
                    pointsList.Add(m);
                }
            }
            return pointsList.OrderBy(coordinate => coordinate.Y).FirstOrDefault();
        }
        /// <summary>
        /// 元画像の半分より上の部分から最大X値^最小Y値の座標を返却<br/>
        /// <br/>
        /// 変数：List<Point> contourPoints<br/>
        /// 　　　OpenCvSharp.Rect rect<br/>
        /// 戻り値：Point<br/>
        /// <br/>
        ///     param List<Point> contourPoints 処理前の座標情報<br/>
        ///     param OpenCvSharp.Rect rect<br/>
        /// <br/>
        /// returns> test result<br/>
        /// <br/>
        /// return Point　抽出後の座標情報<br/>
        /// </summary>
        /// <param name="contourPoints">輪郭検出の座標</param>
        /// <param name="rect">対象範囲の矩形</param>
        /// <returns></returns>
        public static Point MinYInMaxXInAboveMidPoint(List<Point> contourPoints, Rect rect)
        {
            var midY = rect.Y + rect.Height / 2;
            var aboveMinusPoints = new List<Point>();

            foreach (var item in contourPoints)
            {
                if (item.Y < midY)
                {
                    aboveMinusPoints.Add(item);
                }
            }
            var maxPoint = aboveMinusPoints.OrderByDescending(coordinate => coordinate.X).FirstOrDefault();

            var pointsList = new List<Point>();
            foreach (var m in aboveMinusPoints)
            {
                if (EquasPointAxixs(maxPoint.X, m.X))
                {
                    pointsList.Add(m);
                }
            }
            return pointsList.OrderBy(coordinate => coordinate.Y).FirstOrDefault();
        }

        /// <summary>
        /// 最小Y値^最小X値の座標を返却<br/>
        /// <br/>
        /// 変数：List<Point> contourPoints<br/>
        /// 　　　OpenCvSharp.Rect rect<br/>
        /// 戻り値：Point<br/>
        /// <br/>
        ///     param List<Point> contourPoints 処理前の座標情報<br/>
        ///     param OpenCvSharp.Rect rect<br/>
        /// <br/>
        /// returns> test result<br/>
        /// <br/>
        /// return Point　抽出後の座標情報<br/>
        /// </summary>
        /// <param name="contourPoints">輪郭検出の座標</param>
        /// <param name="rect">対象範囲の矩形</param>
        /// <returns></returns>
        public static Point MinXMinYInLeftMidPoint(List<Point> contourPoints, Rect rect)
        {
            var midX = rect.X + rect.Width / 2;
            var leftPoints = new List<Point>();

            foreach (var item in contourPoints)
            {
                if (item.X < midX)
                {
                    leftPoints.Add(item);
                }
            }
            var minPoint = leftPoints.OrderBy(coordinate => coordinate.Y).FirstOrDefault();

            var pointsList = new List<Point>();
            foreach (var m in leftPoints)
            {
                if (EquasPointAxixs(minPoint.Y, m.Y))
                {
                    pointsList.Add(m);
                }
            }
            return pointsList.OrderBy(coordinate => coordinate.X).FirstOrDefault();
        }

        /// <summary>
        /// 元画像の左半分かつ下半分の部分で最小Y最小X値の座標を返却<br/>
        /// <br/>
        /// 変数：List<Point> contourPoints<br/>
        ///     OpenCvSharp.Rect rect<br/>
        /// 戻り値：Point<br/>
        /// <br/>
        ///     param List<Point> contourPoints 処理前の座標情報<br/>
        /// <br/>
        /// returns> test result<br/>
        /// <br/>
        /// return Point　抽出後の座標情報<br/>
        /// </summary>
        /// <param name="contourPoints">輪郭検出の座標</param>
        /// <param name="rect">対象範囲の矩形</param>
        /// <returns></returns>
        public static Point MaxXInMinYInLeftArea(List<Point> contourPoints, Rect rect)
        {
            var w = rect.X + rect.Width / 2;
            var h = rect.Y + rect.Height / 2;
            var lowerLeftPoints = new List<Point>();

            foreach (var item in contourPoints)
            {
                // Both comparisons are strict, so points on the vertical or horizontal midline are
                // excluded. This region is the lower-left quadrant of rect.
                if (item.X < w && item.Y > h)
                {
                    lowerLeftPoints.Add(item);
                }
            }
            var minPoint = lowerLeftPoints.OrderBy(coordinate => coordinate.Y).FirstOrDefault();

            var pointsList = new List<Point>();
            foreach (var m in lowerLeftPoints)
            {
                if (EquasPointAxixs(minPoint.Y, m.Y))
                {
                    pointsList.Add(m);
                }
            }
            return pointsList.OrderBy(coordinate => coordinate.X).FirstOrDefault();
        }

        /// <summary>
        /// 元画像の左半分の部分で最大Y最小X値の座標を返却<br/>
        /// <br/>
        /// 変数：List<Point> contourPoints<br/>
        /// 　　　OpenCvSharp.Rect rect<br/>
        /// 戻り値：Point<br/>
        /// <br/>
        ///     param List<Point> contourPoints 処理前の座標情報<br/>
        ///     param OpenCvSharp.Rect rect<br/>
        /// <br/>
        /// returns> test result<br/>
        /// <br/>
        /// return Point　抽出後の座標情報<br/>
        /// </summary>
        /// <param name="contourPoints">輪郭検出の座標</param>
        /// <param name="rect">対象範囲の矩形</param>
        /// <returns></returns>
        public static Point MinXInMaxYInLeftArea(List<Point> contourPoints, Rect rect)
        {
            var w = rect.X + rect.Width / 2;
            var leftPoints = new List<Point>();

            foreach (var item in contourPoints)
            {
                // Only the horizontal half is filtered here; points from the whole height of the
                // left half take part.
                if (item.X < w)
                {
                    leftPoints.Add(item);
                }
            }
            var maxPoint = leftPoints.OrderByDescending(coordinate => coordinate.Y).FirstOrDefault();

            var pointsList = new List<Point>();
            foreach (var m in leftPoints)
            {
                if (EquasPointAxixs(maxPoint.Y, m.Y))
                {
                    pointsList.Add(m);
                }
            }
            return pointsList.OrderBy(coordinate => coordinate.X).FirstOrDefault();
        }

        #endregion

        #region FreeFloat



        /// <summary>
        /// X座標が最大の物、その中で最大のY座標の座標を返却<br/>
        /// <br/>
        /// 変数：List<Point> contourPoints<br/>
        /// 戻り値：Point<br/>
        /// <br/>
        ///     param List<Point> contourPoints 処理前の座標情報<br/>
        /// <br/>
        /// returns> test result<br/>
        /// <br/>
        /// return Point　抽出後の座標情報<br/>
        /// </summary>
        /// <param name="contourPoints">輪郭検出の座標</param>
        /// <returns></returns>
        public static Point MaxYInMaxXCoordinates(List<Point> contourPoints)
        {
            var pointslist = new List<Point>();
            var maxPoint = contourPoints.OrderByDescending(coordinate => coordinate.X).FirstOrDefault();
            foreach (var item in contourPoints)
            {
                if (EquasPointAxixs(item.X, maxPoint.X))
                {
                    pointslist.Add(item);
                }
            }
            return pointslist.OrderByDescending(s => s.Y).FirstOrDefault();
        }
        /// <summary>
        /// 下半分の中から中からX座標が最大の物、その中で最大のY座標の座標を返却<br/>
        /// <br/>
        /// 変数：List<Point> contourPoints<br/>
        /// 　　　OpenCvSharp.Rect rect<br/>
        /// 戻り値：Point<br/>
        /// <br/>
        ///     param List<Point> contourPoints 処理前の座標情報<br/>
        ///     param OpenCvSharp.Rect rect<br/>
        /// <br/>
        /// returns> test result<br/>
        /// <br/>
        /// return Point　抽出後の座標情報<br/>
        /// </summary>
        public static Point MaxYInMaxXInBelowArea(List<Point> contourList, Rect rect)
        {
            // The filter keeps the lower half and X below three quarters of the width. It excludes
            // the far right quarter, not the whole right half.
            var _contourList = FilterBerrowAreaAndLeft(contourList, rect);
            var maxPoint = _contourList.OrderByDescending(coordinate => coordinate.X).FirstOrDefault();
            var pointslist = new List<Point>();
            foreach (var item in _contourList)
            {
                if (EquasPointAxixs(maxPoint.X, item.X))
                {
                    pointslist.Add(item);
                }
            }

            return pointslist.OrderByDescending(coordinate => coordinate.Y).FirstOrDefault();
        }
        /// <summary>
        /// 下半分の中から中からY座標が最大の物、その中で最大のX座標の座標を返却<br/>
        /// <br/>
        /// 変数：List<Point> contourPoints<br/>
        /// 　　　OpenCvSharp.Rect rect<br/>
        /// 戻り値：Point<br/>
        /// <br/>
        ///     param List<Point> contourPoints 処理前の座標情報<br/>
        ///     param OpenCvSharp.Rect rect<br/>
        /// <br/>
        /// returns> test result<br/>
        /// <br/>
        /// return Point　抽出後の座標情報<br/>
        /// </summary>
        public static Point MaxXInMaxYInBelowArea(List<Point> contourList, Rect rect)
        {
            var _contourList = FilterBerrowAreaAndLeft(contourList, rect);
            var maxPoint = _contourList.OrderByDescending(coordinate => coordinate.Y).FirstOrDefault();
            var pointslist = new List<Point>();
            foreach (var item in _contourList)
            {
                if (EquasPointAxixs(maxPoint.Y, item.Y))
                {
                    pointslist.Add(item);
                }
            }

            return pointslist.OrderByDescending(coordinate => coordinate.X).FirstOrDefault();
        }
        /// <summary>
        /// 下半分の中から中からY座標が最大の物、その中で最小のX座標の座標を返却<br/>
        /// <br/>
        /// 変数：List<Point> contourPoints<br/>
        /// 　　　OpenCvSharp.Rect rect<br/>
        /// 戻り値：Point<br/>
        /// <br/>
        ///     param List<Point> contourPoints 処理前の座標情報<br/>
        ///     param OpenCvSharp.Rect rect<br/>
        /// <br/>
        /// returns> test result<br/>
        /// <br/>
        /// return Point　抽出後の座標情報<br/>
        /// </summary>
        public static Point MinXInMaxYInBelowArea(List<Point> contourList, Rect rect)
        {
            // The ...AndRight filter keeps X above one quarter of the width, so three quarters of
            // the width take part, including the left-centre part.
            var _contourList = FilterBerrowAreaAndRight(contourList, rect);
            var maxPoint = _contourList.OrderByDescending(coordinate => coordinate.Y).FirstOrDefault();
            var pointslist = new List<Point>();
            foreach (var item in _contourList)
            {
                if (EquasPointAxixs(maxPoint.Y, item.Y))
                {
                    pointslist.Add(item);
                }
            }
            return pointslist.OrderBy(coordinate => coordinate.X).FirstOrDefault();
        }
        /// <summary>
        /// 下半分の中からX座標が最小の物、その中で最大のY座標の座標を返却<br/>
        /// <br/>
        /// 変数：List<Point> contourPoints<br/>
        /// 　　　OpenCvSharp.Rect rect<br/>
        /// 戻り値：Point<br/>
        /// <br/>
        ///     param List<Point> contourPoints 処理前の座標情報<br/>
        ///     param OpenCvSharp.Rect rect<br/>
        /// <br/>
        /// returns> test result<br/>
        /// <br/>
        /// return Point　抽出後の座標情報<br/>
        /// </summary>
        public static Point MaxYInMinXInBelowArea(List<Point> contourList, Rect rect)
        {
            var _contourList = FilterBerrowAreaAndRight(contourList, rect);
            var minPoint = _contourList.OrderBy(coordinate => coordinate.X).FirstOrDefault();
            var pointslist = new List<Point>();
            foreach (var item in _contourList)
            {
                if (EquasPointAxixs(minPoint.X, item.X))
                {
                    pointslist.Add(item);
                }
            }

            return pointslist.OrderByDescending(coordinate => coordinate.Y).FirstOrDefault();
        }


        #endregion

        #region 右側の部分から座標計測

        /// <summary>
        /// 元画像の半分より右部分のうち下1/4より上部の部分で最大Y最大X値の座標を返却
        /// </summary>
        /// <param name="contourList">輪郭検出の座標</param>
        /// <param name="rect">対象範囲の矩形</param>
        /// <returns></returns>
        public static Point MaxXInMaxYRightArea(List<Point> contourList, Rect rect)
        {
            var w = rect.X + (rect.Width / 2);
            // The (int) cast truncates toward zero. For Height=10 at Y=0, h is 7, so only points
            // with Y below 7 take part. The limit excludes the bottom quarter.
            var h = rect.Y + (int)(rect.Height * 0.75);
            var _contourList = new List<Point>();

            foreach (var item in contourList)
            {
                if (w < item.X && item.Y < h)
                {
                    _contourList.Add(item);
                }
            }
            var maxPoint = _contourList.OrderByDescending(coordinate => coordinate.Y).FirstOrDefault();

            var pointsList = new List<Point>();
            foreach (var m in _contourList)
            {
                if (EquasPointAxixs(maxPoint.Y, m.Y))
                {
                    pointsList.Add(m);
                }
            }
            return pointsList.OrderByDescending(coordinate => coordinate.X).FirstOrDefault();
        }

        /// <summary>
        /// 元画像の半分より右部分のうち下1/4より上部の部分で最大X最大Y値の座標を返却
        /// </summary>
        /// <param name="contourList">輪郭検出の座標</param>
        /// <param name="rect">対象範囲の矩形</param>
        /// <returns></returns>
        public static Point MaxYInMaxXRightArea(List<Point> contourList, Rect rect)
        {
            var w = rect.X + rect.Width / 2;
            var h = rect.Y + (int)(rect.Height * 0.75);
            var _contourList = new List<Point>();

            foreach (var item in contourList)
            {
                if (w < item.X && item.Y < h)
                {
                    _contourList.Add(item);
                }
            }
            var maxPoint = _contourList.OrderByDescending(coordinate => coordinate.X).FirstOrDefault();

            var pointsList = new List<Point>();
            foreach (var m in _contourList)
            {
                if (EquasPointAxixs(maxPoint.X, m.X))
                {
                    pointsList.Add(m);
                }
            }
            return pointsList.OrderByDescending(coordinate => coordinate.Y).FirstOrDefault();
        }

        /// <summary>
        /// 元画像の半分より右部分で最大X最小Y値の座標を返却
        /// </summary>
        /// <param name="contourList">輪郭検出の座標</param>
        /// <param name="rect">対象範囲の矩形</param>
        /// <returns></returns>
        public static Point MinYInMaxXRightArea(List<Point> contourList, Rect rect)
        {
            var contourListTemp = new List<Point>();
            var w = rect.X + rect.Width / 2;

            foreach (var item in contourList)
            {
                // Strict comparison: points on the vertical centre line are excluded from the
                // right area.
                if (w < item.X)
                {
                    contourListTemp.Add(item);
                }
            }
            var maxPoint = contourListTemp.OrderByDescending(coordinate => coordinate.X).FirstOrDefault();

            var _contourList = new List<Point>();
            foreach (var m in contourListTemp)
            {
                if (EquasPointAxixs(maxPoint.X, m.X))
                {
                    _contourList.Add(m);
                }
            }
            return _contourList.OrderBy(coordinate => coordinate.Y).FirstOrDefault();
        }
        /// <summary>
        /// 元画像の半分より右部分で最小Y最大X値の座標を返却
        /// </summary>
        /// <param name="contourList">輪郭検出の座標</param>
        /// <param name="rect">対象範囲の矩形</param>
        /// <returns></returns>
        public static Point MaxXInMinYRightArea(List<Point> contourList, Rect rect)
        {
            var contourListTemp = new List<Point>();
            var w = rect.X + rect.Width / 2;

            foreach (var item in contourList)
            {
                if (w < item.X)
                {
                    contourListTemp.Add(item);
                }
            }
            var minPoint = contourListTemp.OrderBy(coordinate => coordinate.Y).FirstOrDefault();

            var _contourList = new List<Point>();
            foreach (var m in contourListTemp)
            {
                if (EquasPointAxixs(minPoint.Y, m.Y))
                {
                    _contourList.Add(m);
                }
            }
            return _contourList.OrderByDescending(coordinate => coordinate.X).FirstOrDefault();
        }

        #endregion

        /// <summary>
        /// 下半分かつ左領域の座標を抽出<br/>
        /// <br/>
        /// 変数：List<Point> contourList<br/>
        ///     OpenCvSharp.Rect rect<br/>
        /// 戻り値：List<Point><br/>
        /// <br/>
        ///     param List<Point> contourPoints 処理前の座標情報<br/>
        /// <br/>
        /// returns> test result<br/>
        /// <br/>
        /// return List<Point>　抽出後の座標情報<br/>
        /// </summary>
        private static List<Point> FilterBerrowAreaAndLeft(List<Point> contourList, Rect rect)
        {
            // For Y=0, Height=100, X=0 and Width=100, points need Y > 50 and X < 75. Both limits
            // are strict.
            var h = rect.Y + (int)(rect.Height * 0.5);
            var w = rect.X + (int)(rect.Width * 0.75);

            var _contourList = new List<Point>();
            foreach (var item in contourList)
            {
                if (h < item.Y && item.X < w)
                {
                    _contourList.Add(item);
                }
            }
            return _contourList;
        }
        private static List<Point> FilterBerrowAreaAndRight(List<Point> contourList, Rect rect)
        {
            var h = rect.Y + (int)(rect.Height * 0.5);
            // For the same rect, points need Y > 50 and X > 25.
            var w = rect.X + (int)(rect.Width * 0.25);

            var _contourList = new List<Point>();
            foreach (var item in contourList)
            {
                if (h < item.Y && w < item.X)
                {
                    _contourList.Add(item);
                }
            }
            return _contourList;
        }

        public static List<Point> ConvetPointArrayToList(Point[] points)
        {
            var list = new List<Point>();
            try
            {
                // A null array throws here. The error is logged and an empty list is returned, so
                // callers cannot tell a null input from an empty contour.
                foreach (var item in points)
                {
                    list.Add(item);
                }
            }
            catch (Exception e)
            {
                Loggg.Error(e.Message);
            }
            return list;
        }

        /// <summary>
        /// Treats two coordinates as equal when they differ by at most 2. For example 10 matches 8
        /// to 12.
        /// </summary>
        private static bool EquasPointAxixs(int first, int second)
        {
            // The check is symmetric, so swapping the arguments, as some callers do, gives the
            // same result.
            if (Math.Abs(first - second) <= 2) { return true; }
            return false;
        }
        /// <summary>
        /// 検出された中で最大のものを返却
        /// </summary>
        /// <param name="contours"></param>
        /// <returns></returns>
        public static Point[] GetMacContourPoints(Point[][] contours)
        {
            // Contours are ranked by point count, not by area. Because of ApproxSimple, a large
            // rectangle can have fewer points than a small curved outline.
            var contourList = new List<ContourPoints>();
            var index = 0;
            foreach (var contour in contours)
            {
                // index advances in step with foreach, so contours[index] is the same array as
                // contour.
                contourList.Add(new ContourPoints { length = contour.Length, points = contours[index] });
                index = index + 1;
            }

            // Returns null for an empty contour array. On equal point counts the first contour is
            // returned because the sort is stable.
            return contourList.OrderByDescending(x => x.length).FirstOrDefault()?.points;
        }

        /// <summary>
        /// Holds one contour together with its point count, so the contours can be sorted by that
        /// count.
        /// </summary>
        private class ContourPoints
        {
            public int length;
            public Point[] points;
        }
    }
}
