/*
 * Holds a mutable 2D vector of doubles for line-segment geometry. It converts from OpenCvSharp
 * points, does component arithmetic with dot and cross products, and builds segment tests and line
 * intersection on top of them. Equality compares coordinates, and two nulls count as equal.
 */
using OBSCURAS.Calibration;
using OBSCURAS.Utilities;
using OpenCvSharp;
using OpenCvSharp.Flann;
using System;
using System.Collections.Generic;
using System.Linq;

namespace OBSCURAS.Mark
{
    public class Vector2D
    {
        public double X { get; set; }

        public double Y { get; set; }

        public Vector2D(double x, double y)
        {
            X = x;
            Y = y;
        }

        public Vector2D(Point pt)
        {
            X = pt.X;
            Y = pt.Y;
        }

        public Vector2D()
        {
            X = 0;
            Y = 0;
        }

        /// <summary>
        /// Point convert to CV_Point2f
        /// </summary>
        /// <param name="vec">coodinate</param>
        /// <returns>Point2f</returns>
        public static Point2f ToPoint2f(Vector2D vec)
        {
            return new Point2f((float)vec.X, (float)vec.Y);
        }

        public static Vector2D operator +(Vector2D a, Vector2D b)
        {
            return new Vector2D(DoubleUtility.Add(a.X, b.X), DoubleUtility.Add(a.Y, b.Y));
        }

        public static Vector2D operator -(Vector2D a, Vector2D b)
        {

            return new Vector2D(DoubleUtility.Add(a.X, -b.X), DoubleUtility.Add(a.Y, -b.Y));
        }

        public static Vector2D operator *(Vector2D v, double d)
        {
            return new Vector2D(v.X * d, v.Y * d);
        }

        public static bool operator ==(Vector2D a, Vector2D b)
        {
            // A null vector and a non-null one compare unequal, since a null coordinate never
            // equals a number.
            return a?.X == b?.X && a?.Y == b?.Y || ((object)a == null && (object)b == null);
        }

        public static bool operator !=(Vector2D a, Vector2D b)
        {
            return !(a?.X == b?.X && a?.Y == b?.Y || ((object)a == null && (object)b == null));
        }

        public double Dot(Vector2D other)
        {
            return DoubleUtility.Add(X * other.X, Y * other.Y);
        }

        public double Cross(Vector2D other)
        {
            // This is X*other.Y - Y*other.X; zero means the two vectors are parallel.
            return DoubleUtility.Add(X * other.Y, -(Y * other.X));
        }

        public static bool OnSegment(Vector2D p1, Vector2D p2, Vector2D q)
        {
            // q lies on the closed segment when it is collinear with the ends and the vectors from
            // q to the two ends point opposite ways or one of them is zero. The comparisons are
            // exact.
            return (p1 - q).Cross(p2 - q) == 0 && (p1 - q).Dot(p2 - q) <= 0;
        }

        public static Vector2D Intersection(Vector2D p1, Vector2D p2, Vector2D q1, Vector2D q2)
        {
            // Crosses the two infinite lines. For p1 (0,0), p2 (2,0), q1 (1,-1) and q2 (1,1) the
            // factor is -2 / -4 = 0.5, giving (1,0). Parallel lines make the divisor zero.
            return p1 + (p2 - p1) * ((q2 - q1).Cross(q1 - p1) / (q2 - q1).Cross(p2 - p1));
        }

        public static bool IsOrthogonal(Vector2D p1, Vector2D p2, Vector2D q1, Vector2D q2, out double cos)
        {
            Func<double, double, bool> checkRange = (double tCos, double cCos) =>
            {
                bool isResult = false;
                if (cCos < 0)
                {
                    if (tCos <= 0 && cCos <= tCos)
                    {
                        isResult = true;
                    }
                }
                else
                {
                    if (0 <= tCos && tCos <= cCos)
                    {
                        isResult = true;
                    }
                }
                return isResult;
            };

        double p1p2q1q2 = (p2 - p1).Dot(q2 - q1);
        Vector2D lineP = p2 - p1;
        Vector2D lineQ = q2 - q1;
        double length1 = Math.Sqrt((lineP.X) * (lineP.X) + (lineP.Y) * (lineP.Y)) * Math.Sqrt((lineQ.X) * (lineQ.X) + (lineQ.Y) * (lineQ.Y));
        // This is the cosine of the angle between the two directions; a zero-length segment makes
        // it NaN, and the test then fails.
        cos = p1p2q1q2 / length1;
        double minCosVal1 = Math.Cos(Properties.Settings.Default.RoughlyOrthogonalAngleMinimum * Math.PI / 180.0);
        double minCosVal2 = Math.Cos(Properties.Settings.Default.RoughlyOrthogonalAngleMaximum * Math.PI / 180.0);

        // Accepts cos between 0 and the cosine of either bound. With bounds of 85 and 95 degrees,
        // that accepts angles from 85 to 95.
        bool good = false;
        if (checkRange(cos, minCosVal1) || checkRange(cos, minCosVal2))
        {
            good = true;
        }

        return good;
        }

        public static bool HasIntersection(Vector2D p1, Vector2D p2, Vector2D q1, Vector2D q2)
        {
            // Parallel segments intersect only if an endpoint of one lies on the other.
            if ((p2 - p1).Cross(q2 - q1) == 0)
            {
                return OnSegment(p1, p2, q1) || OnSegment(p1, p2, q2) || OnSegment(q1, q2, p1) || OnSegment(q1, q2, p2);
            }

            var intersection = Intersection(p1, p2, q1, q2);

            return OnSegment(p1, p2, intersection) && OnSegment(q1, q2, intersection);
        }

        public static Vector2D Average(List<Vector2D> vecList)
        {
            Vector2D sum = new Vector2D();

            foreach(var vec in vecList)
            {
                sum.X += vec.X;
                sum.Y += vec.Y;
            }

            // An empty list gives 0 / 0, so both coordinates are NaN.
            return new Vector2D(sum.X / vecList.Count, sum.Y / vecList.Count);
        }

        public static Vector2D RoundOff(Vector2D vec)
        {
            // Midpoints round away from zero, so 2.5 becomes 3 and -2.5 becomes -3.
            return new Vector2D()
            {
                X = Math.Round(vec.X, MidpointRounding.AwayFromZero),
                Y = Math.Round(vec.Y, MidpointRounding.AwayFromZero)
            };
        }
    }
}
