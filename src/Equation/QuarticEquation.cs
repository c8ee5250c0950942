/*
 * Solves a quartic whose coefficients come from settings and a variance-adjusted constant term.
 * The constructor builds TermUnit and the Monominal pieces once, and the Solution methods combine
 * them. SolveQuarticEquation picks one of two branches with ConditionalExpression, keeps only the
 * real part of each complex root, logs them and returns a list of one or four values.
 */
using System.Collections.Generic;
using System.Numerics;

namespace Equation
{
    internal class QuarticEquation
    {
        public QuarticEquation(Complex laplacianVariance) 
        {
            _TermUnit = new TermUnit(laplacianVariance);
            _Monominal1 = new Monominal1(_TermUnit);
            _Monominal2 = new Monominal2(_TermUnit, _Monominal1);
            _Monominal3 = new Monominal3(_TermUnit, _Monominal1);
            _Monominal4 = new Monominal4(_TermUnit, _Monominal1, _Monominal3);
        }

        private TermUnit _TermUnit { get; set; }

        private Monominal1 _Monominal1 { get; set; }
        private Monominal2 _Monominal2 { get; set; }
        private Monominal3 _Monominal3 { get; set; }
        private Monominal4 _Monominal4 { get; set; }

        internal bool ConditionalExpression()
        {
            // The test is exact Complex equality of e/a - b²/(4a²) + e²/(12a²), so only a sum that
            // is exactly zero takes the single-root branch.
            if (_TermUnit.Term4 + -_TermUnit.Term8 + _TermUnit.Term14 == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        internal Complex Solution1For()
        {
            // Subtracts both halved square-root terms from Monominal1 and Monominal2 and the shift
            // b/(4a), giving the single root of this branch.
            return -_Monominal1.Monominal() - _Monominal2.Monominal() - _TermUnit.Term12;
        }

        /// <summary>
        /// The four roots are ±W/2 with its paired inner root added or subtracted, each shifted by
        /// -b/(4a): Solution1 and 2 use -W/2 with Monominal4_4, and Solution3 and 4 use +W/2 with
        /// Monominal4_5.
        /// </summary>
        internal Complex Solution1Otherwise()
        {
            return _Monominal3.Monominal() 
                                                + (-_Monominal4.Monominal() 
                                                    + -_TermUnit.Term12);
        }

        internal Complex Solution2Otherwise()
        {
            return _Monominal3.Monominal() + (_Monominal4.Monominal() - _TermUnit.Term12);
        }

        internal Complex Solution3Otherwise()
        {
            return -_Monominal3.Monominal() + -_Monominal4.Monominal2() + -_TermUnit.Term12;
        }

        internal Complex Solution4Otherwise()
        {
            return -_Monominal3.Monominal() 
                                                + _Monominal4.Monominal2() 
                                                + -_TermUnit.Term12;
        }
        
        internal List<double> SolveQuarticEquation()
        {
            List<double> solveQuarticEquations = new List<double>();

            if (ConditionalExpression() == true)
            {
                // Taking .Real drops imaginary parts, so a non-real root still appears in the list
                // as its real part.
                solveQuarticEquations.Add(Solution1For().Real);
            }
            else
            {
                solveQuarticEquations.Add(Solution1Otherwise().Real);
                solveQuarticEquations.Add(Solution2Otherwise().Real);
                solveQuarticEquations.Add(Solution3Otherwise().Real);
                solveQuarticEquations.Add(Solution4Otherwise().Real);
            }

            for (var i = 0; i < solveQuarticEquations.Count; i++)
            {
                OBSCURAS.Log.Loggg.Debug($"solution{i + 1}: real = {solveQuarticEquations[i]}");
            }

            return solveQuarticEquations;
        }
    }
}
