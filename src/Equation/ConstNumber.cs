/*
 * Holds the quartic's coefficients a to d, read from application settings when an instance is
 * created, and e, which is CoefficientE minus the real part of the given variance, so the variance
 * shifts only the constant term.
 */
using System.Numerics;

namespace Equation
{
    internal class ConstNumber
    {
        /// <summary>
        /// One third as a Complex, used as the exponent for principal complex cube roots.
        /// </summary>
        internal Complex POWER { get; } = 1d / 3d;
        protected Complex a { get; } = OBSCURAS.Properties.Settings.Default.CoefficientA;
        protected Complex b { get; } = OBSCURAS.Properties.Settings.Default.CoefficientB;
        protected Complex c { get; } = OBSCURAS.Properties.Settings.Default.CoefficientC;
        protected Complex d { get; } = OBSCURAS.Properties.Settings.Default.CoefficientD;

        public ConstNumber(Complex laplacianVariance) 
        {
            e = OBSCURAS.Properties.Settings.Default.CoefficientE - laplacianVariance.Real;
            OBSCURAS.Log.Loggg.Debug($"Coeffient E = {e.Real}({OBSCURAS.Properties.Settings.Default.CoefficientE} - {laplacianVariance.Real})");
        }

        protected Complex e { get; set; }
    }
}
