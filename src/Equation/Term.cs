/*
 * Derives the scaled terms the quartic formulas use from ConstNumber's coefficients a to e. Term
 * holds direct ratios of the coefficients, and TermUnit combines them into the depressed quartic's
 * p, q and r and the resolvent's P. Both compute every value once in the constructor, after
 * ConstNumber has set e, so later changes to settings are not seen.
 */
using System.Numerics;

namespace Equation
{
    internal class Term : ConstNumber
    {
        public Term(Complex laplacianVariance) : base(laplacianVariance)
        {
            // Term1 is p = c/a - 3b²/(8a²), Term5 + Term6 is q = b³/(8a³) - bc/(2a²) + d/a, and
            // Term12 is the shift b/(4a) subtracted from every root.
            Term1 = c / a - 3 * Complex.Pow(b, 2) / (8 * Complex.Pow(a, 2));
            Term2 = b * ((-c / (16 * a) + 3 * Complex.Pow(b, 2) / (256 * Complex.Pow(a, 2))) / a);
            Term3 = d / (4 * a);
            Term4 = e / a;
            Term5 = b * (-c / (2 * a) + Complex.Pow(b, 2) / (8 * Complex.Pow(a, 2))) / a;
            Term6 = d / a;
            Term7 = 2 * c / (3 * a);
            Term8 = b * b / (4 * a * a);
            Term9 = 2 * b * (-c / (2 * a) + Complex.Pow(b, 2) / (8 * Complex.Pow(a, 2))) / a;
            Term10 = 2 * d / a;
            Term11 = b * b / (2 * a * a);
            Term12 = 1 * (b / (4 * a));
            Term13 = 4 * c / (3 * a);
            // Term14 is read only by QuarticEquation's branch test.
            Term14 = e * e / (12 * a * a);
        }

        internal Complex Term1 { get; set; }
        internal Complex Term2 { get; set; }
        internal Complex Term3 { get; set; }
        internal Complex Term4 { get; set; }
        internal Complex Term5 { get; set; }
        internal Complex Term6 { get; set; }
        internal Complex Term7 { get; set; }
        internal Complex Term8 { get; set; }
        internal Complex Term9 { get; set; }
        internal Complex Term10 { get; set; }
        internal Complex Term11 { get; set; }
        internal Complex Term12 { get; set; }
        internal Complex Term13 { get; set; }
        internal Complex Term14 { get; set; }
    }

    internal class TermUnit : Term
    {
        public TermUnit(Complex laplacianVariance) : base(laplacianVariance)
        {
            TermUnit1 = Term2 + Term3;
            // TermUnit2 works out to -b²c/(16a³) + 3b⁴/(256a⁴) + bd/(4a²), so Term4 - TermUnit2 is
            // r.
            TermUnit2 = b * TermUnit1 / a;
            TermUnit5 = Term7 + Term8;
            TermUnit6 = Complex.Pow(Term1, 2) / 12;
            TermUnit7 = Complex.Pow(Term1, 3) / 216;
            TermUnit8 = Term1 * (-TermUnit2 + Term4) / 6;
            TermUnit9 = Complex.Pow(Term5 + Term6, 2) / 16;
            TermUnit9_b = Complex.Pow(Term5 + Term6, 2) / 8;
            // TermUnit10 is P = -p²/12 - r and TermUnit11 is P³/27; TermUnit9_b is q²/8, twice
            // TermUnit9.
            TermUnit10 = -TermUnit6 + TermUnit2 - Term4;
            TermUnit11 = Complex.Pow(-TermUnit6 + TermUnit2 - Term4, 3) / 27;
            TermUnit14 = -Term7 + Term8;
            TermUnit15 = -Term13 + Term11;
        }
        
        internal Complex TermUnit1 { get; set; }
        internal Complex TermUnit2 { get; set; }
        internal Complex TermUnit5 { get; set; }
        internal Complex TermUnit6 { get; set; }
        internal Complex TermUnit7 { get; set; }
        internal Complex TermUnit8 { get; set; }
        internal Complex TermUnit9 { get; set; }
        internal Complex TermUnit9_b { get; set; }
        internal Complex TermUnit10 { get; set; }
        internal Complex TermUnit11 { get; set; }
        internal Complex TermUnit14 { get; set; }
        internal Complex TermUnit15 { get; set; }
    }
}
