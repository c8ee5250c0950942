using System;

namespace OBSCURAS.Utilities
{
    public static class DoubleUtility
    {
        /// <summary>
        /// Sum of two values; a sum that is only rounding noise against its terms is 0, so exact
        /// zero tests on cross products hold.
        /// </summary>
        public static double Add(double a, double b)
        {
            double r = a + b;
            return Math.Abs(r) <= 1e-9 * Math.Max(Math.Abs(a), Math.Abs(b)) ? 0 : r;
        }
    }
}
