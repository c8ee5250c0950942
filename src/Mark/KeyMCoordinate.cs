/*
 * Locates the key mark's reference points M1 to M6 on a contour and derives the key origin from
 * them. The M1 to M5 getters split pattern ids into the groups 7 and 2, 8 and 1, 5 and 4, and all
 * other ids, and within a group pick a Contour helper by the angle sign, some also by the bounding
 * rectangle or by M3's place on it. M3 comes from the raw coordinates alone and has to be found
 * first, because M2 and M4 take an M3Position, which is built from an M3 point. GetM6 intersects a
 * line through M5 with a line through M1, and CalculateKeyOriginWithAngel moves from M3 halfway
 * toward M6.
 */
using OBSCURAS.Log;
using OBSCURAS.Calibration;
using OBSCURAS.Common;
using OBSCURAS.ImageProcessing;
using OpenCvSharp;
using OpenCvSharp.Extensions;
using System;
using System.Collections.Generic;

namespace OBSCURAS.Mark
{
    class KeyMCoordinate
    {
        /// <summary>
        /// Picks M1; the rectangle bounds the area-restricted helpers used for some pattern and
        /// sign pairs. For ids in the three named groups a sign that is neither Positive nor
        /// Negative falls through to (0, 0), while for every other id any non-Positive sign takes
        /// the else branch.
        /// </summary>
        internal static Point GetM1Coordinate(int patternId, AngleSign keyAngle, List<Point> contourList, Rect rect)
        {
            if (patternId == (int)KeyPattern.Pattern7 || patternId == (int)KeyPattern.Pattern2)
            {
                if (keyAngle == AngleSign.Positive)
                {
                    return Contour.MaxXInMaxYRightArea(contourList, rect);
                }
                else if (keyAngle == AngleSign.Negative)
                {
                    return Contour.MaxYInMaxXRightArea(contourList, rect);
                }
            }
            else if (patternId == (int)KeyPattern.Pattern8 || patternId == (int)KeyPattern.Pattern1)
            {
                if (keyAngle == AngleSign.Positive)
                {
                    return Contour.MinXInMaxYInLeftArea(contourList, rect);
                }
                else if (keyAngle == AngleSign.Negative)
                {
                    return Contour.MaxYInMinXCooordinates(contourList);
                }
            }
            else if (patternId == (int)KeyPattern.Pattern5 || patternId == (int)KeyPattern.Pattern4)
            {
                if (keyAngle == AngleSign.Positive)
                {
                    return Contour.MinYInMaxXCoordinates(contourList);
                }
                else if (keyAngle == AngleSign.Negative)
                {
                    return Contour.MaxXInMinYRightArea(contourList, rect);
                }
            }
            else
            {
                if (keyAngle == AngleSign.Positive)
                {
                    return Contour.MinYInMinXCoordinates(contourList);
                }
                else
                {
                    return Contour.MaxXInMinYInLeftArea(contourList, rect);
                }
            }

            // Reached only for an id in one of the named groups whose sign is neither Positive nor
            // Negative.
            return new Point();
        }

        /// <summary>
        /// Picks M2 by pattern group and sign; m3Position changes the result only for ids outside
        /// the named groups with a Positive sign, where M3 near the bottom edge selects
        /// MinXInMaxYCoordinates instead of MaxXInMaxYCoordinates.
        /// </summary>
        internal static Point GetM2Coordinate(int patternId, AngleSign keyAngle, List<Point> contourList, M3Position m3Position)
        {
            if (patternId == (int)KeyPattern.Pattern7 || patternId == (int)KeyPattern.Pattern2)
            {
                if (keyAngle == AngleSign.Positive)
                {
                    var minYInMaxXCoordinates = Contour.MinYInMaxXCoordinates(contourList);
                    var maxXInMinYCoordinates = Contour.MaxXInMinYCoordinates(contourList);
                    // Two candidate corners are compared, but the first one (the top-right corner)
                    // is kept either way: once the key is turned, the other one is M3 itself.
                    if (Math.Abs(minYInMaxXCoordinates.X - maxXInMinYCoordinates.X) <= 10)
                    {
                        return minYInMaxXCoordinates;
                    }
                    else
                    {
                        return minYInMaxXCoordinates;
                    }
                }
                else if (keyAngle == AngleSign.Negative)
                {
                    if (m3Position.IsTop)
                    {
                        return Contour.MaxXInMinYCoordinates(contourList);
                    }
                    else
                    {
                        return Contour.MaxXInMinYCoordinates(contourList);
                    }
                }
            }
            else if (patternId == (int)KeyPattern.Pattern8 || patternId == (int)KeyPattern.Pattern1)
            {
                if (keyAngle == AngleSign.Positive)
                {
                    return Contour.MinYInMinXCoordinates(contourList);
                }
                else if (keyAngle == AngleSign.Negative)
                {
                    return Contour.MaxXInMinYCoordinates(contourList);
                }
            }
            else if (patternId == (int)KeyPattern.Pattern5 || patternId == (int)KeyPattern.Pattern4)
            {
                if (keyAngle == AngleSign.Positive)
                {
                    return Contour.MaxXInMaxYCoordinates(contourList);
                }
                else if (keyAngle == AngleSign.Negative)
                {
                    var maxYInMaxXCoordinates = Contour.MaxYInMaxXCoordinates(contourList);
                    var minxInMaxYCoordinates = Contour.MinXInMaxYCoordinates(contourList);
                    // As above, the first candidate (the bottom-right corner) is kept either way;
                    // the other one is M3 itself once the key is turned.
                    if (Math.Abs(maxYInMaxXCoordinates.Y - minxInMaxYCoordinates.Y) <= 10)
                    {
                        return maxYInMaxXCoordinates;
                    }
                    else
                    {
                        return maxYInMaxXCoordinates;
                    }
                }
            }
            else
            {
                if (keyAngle == AngleSign.Positive)
                {
                    //M2が下
                    if (m3Position.IsBottom)
                    {
                        return Contour.MinXInMaxYCoordinates(contourList);
                    }
                    else
                    {
                        return Contour.MaxXInMaxYCoordinates(contourList);
                    }
                }
                else
                {
                    // Ids outside the named groups with any non-Positive sign land here.
                    return Contour.MaxYInMinXCooordinates(contourList);
                }
            }

            return new Point();
        }

        /// <summary>
        /// Unlike the other getters, every id gets a real result here: ids outside the three named
        /// groups use MaxCoordinate, the same helper SquareAngle uses for its M3.
        /// </summary>
        internal static Point GetM3Coordinate(int patternId, Point[] coordinates)
        {
            if (patternId == (int)KeyPattern.Pattern7 || patternId == (int)KeyPattern.Pattern2)
            {
                return Contour.MinCoordinate(coordinates);
            }
            else if (patternId == (int)KeyPattern.Pattern8 || patternId == (int)KeyPattern.Pattern1)
            {
                return Contour.MaxCoordinateInXMinusY(coordinates);
            }
            else if (patternId == (int)KeyPattern.Pattern5 || patternId == (int)KeyPattern.Pattern4)
            {
                return Contour.MaxCoordinateInYMinusX(coordinates);
            }
            else
            {
                return Contour.MaxCoordinate(coordinates);
            }
        }

        /// <summary>
        /// Picks M4; m3Position decides between two helpers for groups 7 and 2 with a Positive
        /// sign, 8 and 1 with a Positive sign, 5 and 4 with either sign, and the other ids with a
        /// non-Positive sign.
        /// </summary>
        internal static Point GetM4Coordinate(int patternId, AngleSign keyAngle, List<Point> contourList, M3Position m3Position)
        {
            if (patternId == (int)KeyPattern.Pattern7 || patternId == (int)KeyPattern.Pattern2)
            {
                if (keyAngle == AngleSign.Positive)
                {
                    if (m3Position.IsLeft)
                    {
                        return Contour.MaxYInMinXCooordinates(contourList);
                    }
                    else
                    {
                        return Contour.MinYInMinXCooordinates(contourList);
                    }
                }
                else if (keyAngle == AngleSign.Negative)
                {
                    var minxInMaxYCoordinates = Contour.MinXInMaxYCoordinates(contourList);
                    var maxYInMinXCoordinates = Contour.MaxYInMinXCoordinates(contourList);
                    // The first candidate (the bottom-left corner) is chosen either way; the other
                    // one lies next to M3.
                    if (Math.Abs(minxInMaxYCoordinates.X - maxYInMinXCoordinates.X) <= 10)
                    {
                        return minxInMaxYCoordinates;
                    }
                    else
                    {
                        return minxInMaxYCoordinates;
                    }
                }
            }
            else if (patternId == (int)KeyPattern.Pattern8 || patternId == (int)KeyPattern.Pattern1)
            {
                if (keyAngle == AngleSign.Positive)
                {
                    //M2が右
                    if (m3Position.IsRight)
                    {
                        return Contour.MaxYInMaxXCoordinates(contourList);
                    }
                    else
                    {
                        return Contour.MinYInMaxXCoordinates(contourList);
                    }
                }
                else if (keyAngle == AngleSign.Negative)
                {
                    return Contour.MaxXInMaxYCoordinates(contourList);
                }
            }
            else if (patternId == (int)KeyPattern.Pattern5 || patternId == (int)KeyPattern.Pattern4)
            {
                if (keyAngle == AngleSign.Positive)
                {
                    //M2が左
                    if (m3Position.IsLeft)
                    {
                        return Contour.MinXInMinYCoordinates(contourList);
                    }
                    else
                    {
                        var minYInMinXCoordinates = Contour.MinYInMinXCoordinates(contourList);
                        var maxYInMinXCoordinates = Contour.MaxYInMinXCoordinates(contourList);
                        // Chooses by how close the two candidates' X values are: X 100 and 108
                        // differ by 8, within 10, so the min-Y candidate is returned, while 100
                        // and 115 return the max-Y candidate.
                        if (Math.Abs(minYInMinXCoordinates.X - maxYInMinXCoordinates.X) <= 10)
                        {
                            return minYInMinXCoordinates;
                        }
                        else
                        {
                            return maxYInMinXCoordinates;
                        }
                    }
                }
                else if (keyAngle == AngleSign.Negative)
                {
                    //M2が左
                    if (m3Position.IsLeft)
                    {
                        return Contour.MinYInMinXCoordinates(contourList);
                    }
                    else
                    {
                        return Contour.MaxYInMinXCoordinates(contourList);
                    }
                }
            }
            else
            {
                if (keyAngle == AngleSign.Positive)
                {
                    return Contour.MaxXInMinYCoordinates(contourList);
                }
                else
                {
                    if (m3Position.IsRight)
                    {
                        return Contour.MinYInMaxXCoordinates(contourList);
                    }
                    else
                    {
                        return Contour.MaxYInMaxXCoordinates(contourList);
                    }

                }
            }

            // Fallback (0, 0) for a named-group id whose sign is neither Positive nor Negative.
            return new Point();
        }

        /// <summary>
        /// Picks M5; every case except groups 5 and 4 with a Negative sign passes the rectangle to
        /// its helper.
        /// </summary>
        internal static Point GetM5Coordinate(int patternId, AngleSign keyAngle, List<Point> contourList, Rect rect)
        {
            if (patternId == (int)KeyPattern.Pattern7 || patternId == (int)KeyPattern.Pattern2)
            {
                if (keyAngle == AngleSign.Positive)
                {
                    return Contour.MaxXInMaxYInBelowArea(contourList, rect);
                }
                else if (keyAngle == AngleSign.Negative)
                {
                    return Contour.MaxYInMaxXInBelowArea(contourList, rect);
                }
            }
            else if (patternId == (int)KeyPattern.Pattern8 || patternId == (int)KeyPattern.Pattern1)
            {
                if (keyAngle == AngleSign.Positive)
                {
                    return Contour.MinXInMaxYInBelowArea(contourList, rect);
                }
                else if (keyAngle == AngleSign.Negative)
                {
                    return Contour.MaxYInMinXInBelowArea(contourList, rect);
                }
            }
            else if (patternId == (int)KeyPattern.Pattern5 || patternId == (int)KeyPattern.Pattern4)
            {
                if (keyAngle == AngleSign.Positive)
                {
                    return Contour.MinYInMaxXInAboveMidPoint(contourList, rect);
                }
                else if (keyAngle == AngleSign.Negative)
                {
                    return Contour.MaxXInMinYCoordinates(contourList);
                }
            }
            else
            {
                if (keyAngle == AngleSign.Positive)
                {
                    return Contour.MinXMinYInAboveMidPoint(contourList, rect);
                }
                else
                {
                    return Contour.MinXMinYInLeftMidPoint(contourList, rect);
                }
            }

            return new Point();
        }

        /// <summary>
        /// Intersects a line through M5 parallel to M3–M4 with a line through M1 parallel to M3–M2.
        /// With M3 (10,10), M4 (0,0), M2 (20,0), M5 (0,2) and M1 (10,0): km1 = 1, km3 = -1, c1 = 2,
        /// c2 = 10, so x = 8 / 2 = 4 and y = -4 + 10 = 6, the point where y = x + 2 meets y = -x +
        /// 10.
        /// </summary>
        internal static Point GetM6Coordinate(Point m1, Point m2, Point m3, Point m4, Point m5)
        {
            try
            {
                var m3M2X = m3.X - m2.X;
                var m3M2Y = m3.Y - m2.Y;
                // These two difference vectors set the slopes of the two lines below.
                Loggg.Debug($"M3 - M2 = ({m3.X} - {m2.X} = {m3M2X}, {m3.Y} - {m2.Y}= {m3M2Y})");

                var m3M4X = m3.X - m4.X;
                var m3M4Y = m3.Y - m4.Y;
                Loggg.Debug($"M3 - M4 = ({m3.X} - {m4.X} = {m3M4X}, {m3.Y} - {m4.Y}= {m3M4Y})");


                // When the X difference is 0 the Y difference itself is used as the slope, which
                // avoids a division by zero; e.g. M3 (5,9) and M4 (5,1) give km1 = 8.
                var km1 = (m3M4X != 0) ? (double)m3M4Y / m3M4X : m3M4Y;
                var km3 = (m3M2X != 0) ? (double)m3M2Y / m3M2X : m3M2Y;
                // c1 and c2 are the y-intercepts that put each line through M5 and M1
                // respectively.
                var c1 = -km1 * m5.X + m5.Y;
                Loggg.Debug($"y = {km1}x + {c1}");

                var c2 = -km3 * m1.X + m1.Y;
                Loggg.Debug($"y = {km3}x + {c2}");

                var kmDelta = km1 - km3;
                var cDelta = c1 - c2;
                Loggg.Debug($"a1 -a2 = {kmDelta}, b1 - b2 ={cDelta}");

                // Equal slopes make kmDelta 0, and double division then gives an infinite or NaN x
                // rather than an exception, so that case does not reach the catch.
                var x = -cDelta / (kmDelta);
                var y = km3 * x + c2;

                // The double coordinates are truncated toward zero into the integer Point, e.g.
                // 4.9 becomes 4.
                return new Point(x, y);
            }
            catch (Exception ex)
            {
                // Any exception is logged and (0, 0) is returned.
                Loggg.Error(ex.Message);
                return new Point();
            }
        }

        /// <summary>
        /// Returns a point halfway from M3 toward M6 using integer halves: M3 (100,50) and M6
        /// (41,10) give halves 29 and 20, so (71,30); because integer division truncates toward
        /// zero, an odd difference always leaves the result half a pixel nearer M3 than the exact
        /// midpoint (70.5,30).
        /// </summary>
        internal static Point CalculateKeyOriginWithAngel(Point m3, Point m6)
        {

            var pixelSize = PixelData.GetInstance().OnePixelSize_um;

            var oneHalfPixel = (int)((500 / pixelSize) + 1.5);

            var xHalf = (m3.X - m6.X) / 2;

            var yHalf = (m3.Y - m6.Y) / 2;

            var diffX = m3.X - xHalf;
            var diffY = m3.Y - yHalf;

            return new Point(diffX, diffY);
        }
    }
}
