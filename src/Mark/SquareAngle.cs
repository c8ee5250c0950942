/*
 * Measures the rotation of a square mark in degrees from its contour and bounding rectangle.
 * AngleScenario takes M3 from the contour points and decides, from M3's distance to the
 * rectangle's bottom-right corner, whether the angle is zero, positive or negative. It then picks
 * M2 according to that sign and turns the Atan2 result of CalculateAngle into degrees.
 */
using OpenCvSharp;
using System.Collections.Generic;
using OBSCURAS.ImageProcessing;
using Point = OpenCvSharp.Point;

namespace OBSCURAS.Mark
{
    static class SquareAngle
    {
        public static double AngleScenario(Rect rect, Point[] coordinates)
        {
            var contourList = Contour.ConvetPointArrayToList(coordinates);
            var m3 = Contour.MaxCoordinate(coordinates);
            var sign =JudgeSquareAngleSign(rect, m3, contourList);
            if (sign == AngleSign.Zero)
            {
                // An M3 exactly on the bottom-right corner means no rotation, so no M2 or angle is
                // computed.
                return 0;
            }
            var m2 = GetBottomLeftCoordinate(sign, contourList);
            return KeyAngle.ConvertRadToDeg(CalculateAngle(sign, m2, m3, rect));
        }

        /// <summary>
        /// M3の位置を判断
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="m3"></param>
        /// <param name="contourList"></param>
        /// <returns></returns>
        private static AngleSign JudgeSquareAngleSign(Rect rect, Point m3, List<Point> contourList)
        {
            if (m3.X == rect.BottomRight.X && m3.Y == rect.BottomRight.Y)
            {
                //M3が右下
                return AngleSign.Zero;
            }

            //四角用判定処理
            var dX = System.Math.Abs(m3.X - rect.BottomRight.X);
            var dY = System.Math.Abs(m3.Y - rect.BottomRight.Y);
            // Within 3 pixels on both axes the distances cannot tell the sign, so it is taken from
            // whether the point from MinXInMaxYCoordinates lies below M3.
            if(dX <= 3 && dY <= 3)
            {
                var minXMaxYCoordinates = Contour.MinXInMaxYCoordinates(contourList);
                if (minXMaxYCoordinates.Y > m3.Y)
                {
                    return AngleSign.Positive;
                }
                else
                {
                    return AngleSign.Negative;
                }
            }
            // Otherwise the axis closer to the corner decides when it is within 3 pixels; e.g. dX
            // 2 and dY 8 give Positive.
            if(dX < dY)
            {
                if(dX <= 3)
                {
                    return AngleSign.Positive;
                }
                else if(dY <= 3)
                {
                    return AngleSign.Negative;
                }
            }
            else
            {
                if(dY <= 3)
                {
                    return AngleSign.Negative;
                }
                else if(dX <= 3)
                {
                    return AngleSign.Positive;
                }
            }

            //四角用判定処理に上記以外に属さないときは以下の処理にまわす
            if(dX >= dY)
            {
                // Neither axis is within 3 pixels, so the larger distance decides; e.g. dX 7 and
                // dY 5 give Negative.
                return AngleSign.Negative;
            }
            else
            {
                return AngleSign.Positive;
            }
        }

        private static Point GetBottomLeftCoordinate(AngleSign sign, List<Point> contourList)
        {
            //M2取得
            if (sign == AngleSign.Positive)
            {
                return Contour.MinXInMaxYCoordinates(contourList);
            }
            else
            {
                return Contour.MaxYInMinXCooordinates(contourList);
            }
        }

        /// <summary>
        /// Returns radians, and 0 for any sign other than Positive or Negative. For Positive with
        /// bottom-right (200,150), M3 at (200,140) and M2 at X 100, the result is Atan2(10, 100),
        /// about 0.0997 rad or 5.71 degrees.
        /// </summary>
        private static double CalculateAngle(AngleSign sign, Point m2,Point m3, Rect rect)
        {
            double res = 0;
            if(sign == AngleSign.Positive)
            {
                var rectBottomRight = new Point(rect.BottomRight.X, rect.BottomRight.Y);
                var mX = rectBottomRight.X - m2.X;
                res = System.Math.Atan2(rectBottomRight.Y - m3.Y, mX); 
            }
            else if(sign == AngleSign.Negative)
            {
                // The reference point is the rectangle's bottom-left corner, (rect.X, rect.Y +
                // rect.Height).
                var rectLeftTop = new Point(rect.X, rect.Y + rect.Height);
                var mX = m3.X - rectLeftTop.X;
                res = System.Math.Atan2(m2.Y - rectLeftTop.Y, mX);
            }
            return res;
        }
    }
}
