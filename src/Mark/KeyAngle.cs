using OBSCURAS.Common;
using OBSCURAS.Log;
using OpenCvSharp;
using OpenCvSharp.Extensions;
using OpenCvSharp.Flann;
using Point = OpenCvSharp.Point;

namespace OBSCURAS.Mark {

    /// <summary>
    /// パターンキーの角度検出クラス
    /// </summary>
    #region static class
    internal static class KeyAngle {

        /// <summary>
        /// 内点上＋外店左下かどうか判別
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="m3"></param>
        /// <returns></returns>
        private static AngleSign JudgeAngleSignOfUpLeftOutLowRight(Rect rect, Point m3) {
            // The point counts as lying on the top edge if it is within 2 px below rect.Y, both
            // ends included.
            if (rect.Y <= m3.Y && m3.Y <= rect.Y + 2) {
                return AngleSign.Positive;
            } else {
                return AngleSign.Negative;
            }
        }
        /// <summary>
        /// 内点上右＋外店左下のマークかどうかを判別
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="m3"></param>
        /// <returns></returns>
        private static AngleSign JudgeAngleSignOfUpRightOutLowLeft(Rect rect, Point m3) {
            if (rect.Y <= m3.Y && m3.Y <= rect.Y + 2) {
                return AngleSign.Positive;
            } else {
                return AngleSign.Negative;
            }
        }
        /// <summary>
        /// 内点左下＋外点右上かどうかを判別
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="coordinate"></param>
        /// <returns></returns>
        private static AngleSign JudgeAngleSignOfInLowleftOutUpRight(Rect rect, Point coordinate) {
            // This is the same 2 px tolerance, measured from the left edge.
            if (rect.X <= coordinate.X && coordinate.X <= rect.X + 2) {
                return AngleSign.Positive;

            } else {
                return AngleSign.Negative;
            }
        }
        /// <summary>
        /// 内点右下＋外点左上のマークかどうかを判別
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="m3"></param>
        /// <returns></returns>
        private static AngleSign JudgeAngleSignOfInLowRightOutUpleft(Rect rect, Point m3) {
            // This is the same 2 px tolerance, measured inward from the right edge.
            if (rect.BottomRight.X - 2 <= m3.X && m3.X <= rect.BottomRight.X) {
                return AngleSign.Positive;
            } else {
                return AngleSign.Negative;
            }
        }

        #region public
        /// <summary>
        /// キーアンングル（符号）を判別
        /// </summary>
        /// <param name="patternId"></param>
        /// <param name="rect"></param>
        /// <param name="m3"></param>
        /// <returns></returns>
        internal static AngleSign JudgeKeyAngleSign(int patternId, Rect rect, Point m3) {

            // The pattern ids are handled in pairs. Any id not listed, including unexpected ones,
            // falls through to the last case.
            if (patternId == (int)KeyPattern.Pattern7 || patternId == (int)KeyPattern.Pattern2) {
                return JudgeAngleSignOfUpLeftOutLowRight(rect, m3);
            } else if (patternId == (int)KeyPattern.Pattern8 || patternId == (int)KeyPattern.Pattern1) {
                return JudgeAngleSignOfUpRightOutLowLeft(rect, m3);
            } else if (patternId == (int)KeyPattern.Pattern5 || patternId == (int)KeyPattern.Pattern4) {
                return JudgeAngleSignOfInLowleftOutUpRight(rect, m3);
            } else {
                return JudgeAngleSignOfInLowRightOutUpleft(rect, m3);
            }

        }

        /// <summary>
        /// アングルサイズを計算する
        /// </summary>
        /// <param name="patternId"></param>
        /// <param name="keyAngle"></param>
        /// <param name="m2"></param>
        /// <param name="m3"></param>
        /// <param name="rect"></param>
        /// <returns></returns>
        internal static double CalculateAngle(int patternId, AngleSign keyAngle, Point m2, Point m3, Rect rect) {

            // The grouping of pattern ids must stay the same as in JudgeKeyAngleSign, so that the
            // sign and the angle formula refer to the same mark layout. 7/2 and 5/4 are mirror
            // images of 8/1 and 3/6, so their angle is negated to keep counter-clockwise positive.
            if (patternId == (int)KeyPattern.Pattern7 || patternId == (int)KeyPattern.Pattern2) {
                return ConvertRadToDeg(-CalculateAngleOfInUpleftOutLowRight(keyAngle, m2, m3, rect));
            } else if (patternId == (int)KeyPattern.Pattern8 || patternId == (int)KeyPattern.Pattern1) {
                return ConvertRadToDeg(CalculateAngleOfInUpRightOutLowLeft(keyAngle, m2, m3, rect));
            } else if (patternId == (int)KeyPattern.Pattern5 || patternId == (int)KeyPattern.Pattern4) {
                return ConvertRadToDeg(-CalculateAngelOfInLowLeftOutUpRight(keyAngle, m2, m3, rect));
            } else {
                return ConvertRadToDeg(CalculateAngleOfInLowRightOutUpLeft(keyAngle, m2, m3, rect));
            }
        }

        /// <summary>
        /// 外点上＋内点左下アングルサイズを計算する
        /// </summary>
        /// <param name="keyAngle"></param>
        /// <param name="m2"></param>
        /// <param name="m3"></param>
        /// <param name="rect"></param>
        /// <returns></returns>
        private static double CalculateAngleOfInUpleftOutLowRight(AngleSign keyAngle, Point m2, Point m3, Rect rect) {
            double result = 0;
            if (keyAngle == AngleSign.Positive) {
                // The angle comes from a triangle built from m3, m2 and one corner of the
                // rectangle. The corner and the leg order depend on the sign.
                var A3 = new Point(rect.X + rect.Width, rect.Y);
                int x = A3.X - m3.X;
                int y = m2.Y - A3.Y;
                // Atan2 keeps the quadrant. ConvertRadToDeg later folds negative results into the
                // 0 to 360 range.
                result = System.Math.Atan2(y, x); //rad (-pi ~ pi)
                Loggg.Debug($"Triangle Coordinate A = {m3}, B = {m2}, C = {A3}");
                Loggg.Debug($"Arctan y = {y} / x = {x} ");
            }
            if (keyAngle == AngleSign.Negative) {
                var A2 = new Point(rect.X, rect.Y);
                int x = m2.X - A2.X;
                int y = A2.Y - m3.Y;
                result = System.Math.Atan2(y, x); //rad (-pi ~ pi)
                Loggg.Debug($"Triangle Coordinate A = {m3}, B = {m2}, C = {A2}");
                Loggg.Debug($"Arctan y = {y} / x = {x} ");
            }
            return result;
        }
        /// <summary>
        /// 外点右上＋内点左下マークのアングルサイズを計算する
        /// </summary>
        /// <param name="sign"></param>
        /// <param name="m2"></param>
        /// <param name="m3"></param>
        /// <param name="rect"></param>
        /// <returns></returns>
        private static double CalculateAngleOfInUpRightOutLowLeft(AngleSign sign, Point m2, Point m3, Rect rect) {
            double result = 0;
            if (sign == AngleSign.Positive) {
                var A3 = new Point(rect.X, rect.Y);
                int x = m3.X - A3.X;
                int y = m2.Y - A3.Y;
                result = System.Math.Atan2(y, x); //rad (-pi ~ pi)
                Loggg.Debug($"Triangle Coordinate A = {m3}, B = {m2}, C = {A3}");
                Loggg.Debug($"Arctan y = {y} / x = {x} ");
            }
            if (sign == AngleSign.Negative) {
                var A2 = new Point(rect.X + rect.Width, rect.Y);
                int x = A2.X - m2.X;
                int y = A2.Y - m3.Y;
                result = System.Math.Atan2(y, x); //rad (-pi ~ pi)
                Loggg.Debug($"Triangle Coordinate A = {m3}, B = {m2}, C = {A2}");
                Loggg.Debug($"Arctan y = {y} / x = {x} ");
            }
            return result;
        }
        /// <summary>
        /// 外点左下＋内点右上マークのアングルサイズを計算する
        /// </summary>
        /// <param name="sign"></param>
        /// <param name="m2"></param>
        /// <param name="m3"></param>
        /// <param name="rect"></param>
        /// <returns></returns>
        private static double CalculateAngelOfInLowLeftOutUpRight(AngleSign sign, Point m2, Point m3, Rect rect) {
            double result = 0;
            if (sign == AngleSign.Positive) {
                var A3 = new Point(rect.X, rect.Y + rect.Height);
                int x = m2.X - A3.X;
                int y = A3.Y - m3.Y;
                result = System.Math.Atan2(y, x); //rad (-pi ~ pi)
                Loggg.Debug($"Triangle Coordinate A = {m3}, B = {m2}, C = {A3}");
                Loggg.Debug($"Arctan y = {y} / x = {x} ");
            }
            if (sign == AngleSign.Negative) {
                var A2 = rect.BottomRight;
                int x = A2.X - m3.X;
                int y = m2.Y - A2.Y;
                result = System.Math.Atan2(y, x); //rad (-pi ~ pi)
                Loggg.Debug($"Triangle Coordinate A = {m3}, B = {m2}, C = {A2}");
                Loggg.Debug($"Arctan y = {y} / x = {x} ");
            }
            return result;
        }
        /// <summary>
        /// 外点右下＋内点左上マークのアングルサイズを計算する
        /// </summary>
        /// <param name="keyAngle"></param>
        /// <param name="m2"></param>
        /// <param name="m3"></param>
        /// <param name="rect"></param>
        /// <returns></returns>
        private static double CalculateAngleOfInLowRightOutUpLeft(AngleSign keyAngle, Point m2, Point m3, Rect rect) {
            double result = 0;
            if (keyAngle == AngleSign.Positive) {
                var A2 = new Point(rect.BottomRight.X, rect.BottomRight.Y);
                int x = A2.X - m2.X;
                int y = A2.Y - m3.Y;
                result = System.Math.Atan2(y, x); //rad (-pi ~ pi)
                Loggg.Debug($"Triangle Coordinate A = {m3}, B = {m2}, C = {A2}");
                Loggg.Debug($"Arctan y = {y} / x = {x} ");
            }
            if (keyAngle == AngleSign.Negative) {
                var A3 = new Point(rect.X, rect.Y + rect.Height);
                int x = m3.X - A3.X;
                int y = m2.Y - A3.Y;
                result = System.Math.Atan2(y, x); //rad (-pi ~ pi)
                Loggg.Debug($"Triangle Coordinate A = {m3}, B = {m2}, C = {A3}");
                Loggg.Debug($"Arctan y = {y} / x = {x} ");
            }
            return result;
        }

        /// <summary>
        /// MinAreaRect reports its angle in degrees. Values whose magnitude is below 0.1 are
        /// returned as they are, without the ×10 scaling applied to every other value.
        /// </summary>
        internal static double CalculateAngleMinAreaRect(Point[] points)
        {
            var measureRect = Cv2.MinAreaRect(points);
            var angle = measureRect.Angle;
            // OpenCV 4.13 reports [-90, 0); move it to (0, 90] so an unrotated box gives 90.
            if (angle <= 0) angle += 90;
            if (System.Math.Abs(angle) >= 0.1)
            {
                // Angles of 45 or more map to 90 minus the angle, and smaller angles to 360 minus
                // the angle, both in tenths of a degree. For example, 60 gives 300 and 30 gives 3300.
                if (angle >= 45)
                {
                    angle = (90-angle) * 10;
                }
                else
                {
                    angle = (360 - angle) * 10;
                }
            }
            Loggg.Debug($"MinAreaRect Result Angle = {angle}°");
            return angle;

        }
        internal static double ConvertRadToDeg(double angle_rad) {
            var result = angle_rad * 180 / System.Math.PI;
            Loggg.Debug($"theat degree = {result}, theat radian = {angle_rad}");
            // Angles from 0 to 0.1° inclusive are snapped to 0, and negative angles are wrapped by
            // adding 360.
            if (0 <= result && result <= 0.1) {
                return 0;
            } else if (result < 0) {
                result = 360 + result;
            }
            // The result is in tenths of a degree, rounded to one decimal. For example, -5°
            // becomes 355°, which is returned as 3550.
            return System.Math.Round(result * 10, 1);
        }
        #endregion

    }
    #endregion
}
