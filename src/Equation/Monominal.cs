/*
 * Builds the intermediate quantities of the closed-form quartic roots from a TermUnit, each class
 * computing its pieces once in its constructor. Monominal1 derives the resolvent value Q and the
 * cube root U, Monominal2 and Monominal3 reuse them, and Monominal4 also needs Monominal3, so the
 * classes must be built in that order. Each Monominal method returns one square-root term halved,
 * which QuarticEquation combines with the shift b/(4a).
 */
using System.Numerics;

namespace Equation
{
    internal class Monominal1
    {
        public Monominal1(TermUnit termUnit) 
        {
            Monominal1_1 = Complex.Pow(termUnit.Term1, 3) / 108;
            Monominal1_2 = termUnit.Term1 * (-termUnit.TermUnit2 + termUnit.Term4) / 3;
            Monominal1_4 = -termUnit.Term7 + termUnit.Term8;
            // With p = Term1, q = Term5 + Term6 and r = Term4 - TermUnit2, this is Q = -p³/108 +
            // pr/3 - q²/8.
            MonominalUnit1 = -Monominal1_1 + Monominal1_2 - termUnit.TermUnit9_b;
            // Equals -2·Q^(1/3) - 2p/3, the square of W for the branch taken when
            // QuarticEquation's zero test passes.
            MonominalUnit2 = -2 * Complex.Pow(MonominalUnit1, termUnit.POWER) + Monominal1_4;

            var termUnit12 =  termUnit.TermUnit7 - termUnit.TermUnit8 + termUnit.TermUnit9;
            var termUnit13 =  Complex.Sqrt(termUnit.TermUnit11 + Complex.Pow(MonominalUnit1, 2) / 4);
            // TermUnit7 - TermUnit8 + TermUnit9 equals -Q/2 and TermUnit11 is P³/27, so SQT is U =
            // (-Q/2 + sqrt(Q²/4 + P³/27))^(1/3), the principal complex cube root.
            SQT = Complex.Pow(termUnit12 + termUnit13, termUnit.POWER);
        }

        internal Complex Monominal1_1 { get; set; }
        internal Complex Monominal1_2 { get; set; }
        internal Complex Monominal1_4 { get; set; }

        internal Complex MonominalUnit1 { get; set; }
        internal Complex MonominalUnit2 { get; set; }

        internal Complex SQT { get; set; }

        internal Complex Monominal()
        {
            return Complex.Sqrt(MonominalUnit2) / 2;
        }
    }

    internal class Monominal2
    {
        public Monominal2(TermUnit termUnit, Monominal1 monominal1) 
        {
            // Term9 + Term10 is 2q, so this is 2q/W using W from Monominal1.
            Monominal2_1 = (termUnit.Term9 + termUnit.Term10) / Complex.Sqrt(monominal1.MonominalUnit2);
            Monominal2_2 = 2 * Complex.Pow(monominal1.MonominalUnit1, termUnit.POWER) + -termUnit.Term13 + termUnit.Term11;
        }

        internal Complex Monominal2_1 { get; set; }
        internal Complex Monominal2_2 { get; set; }

        internal Complex Monominal()
        {
            return Complex.Sqrt(Monominal2_1 + Monominal2_2) / 2;
        }
    }

    internal class Monominal3
    {
        public Monominal3(TermUnit termUnit, Monominal1 monominal1) 
        {
            Monominal3_1 = 2 * termUnit.TermUnit10;
            Monominal3_2 = 3 * monominal1.SQT;
            Monominal3_3 = 2 * monominal1.SQT;
            // The radicand is -2P/(3U) + 2U - 2p/3, the last part being TermUnit14, which gives W
            // for the general branch.
            Monominal3_4 = Complex.Sqrt(-Monominal3_1 / Monominal3_2 + Monominal3_3 + termUnit.TermUnit14);
        }

        internal Complex Monominal3_1 { get; set; }
        internal Complex Monominal3_2 { get; set; }
        internal Complex Monominal3_3 { get; set; }
        internal Complex Monominal3_4 { get; set; }

        internal Complex Monominal()
        {
            return -(Monominal3_4 / 2);
        }
    }

    internal class Monominal4
    {
        public Monominal4(TermUnit termUnit, Monominal1 monominal1, Monominal3 monominal3) 
        {
            Monominal4Unit = Complex.Pow(-2 * (termUnit.TermUnit7 + -termUnit.TermUnit8 + termUnit.TermUnit9 + Complex.Sqrt(termUnit.TermUnit11 + Complex.Pow(monominal1.MonominalUnit1, 2) / 4)), termUnit.POWER) + termUnit.TermUnit15;
            Monominal4_1 = 2 * (termUnit.Term5 + termUnit.Term6);
            Monominal4_2 = Complex.Sqrt(-(2 * termUnit.TermUnit10 / (monominal3.Monominal3_2 + monominal3.Monominal3_3)));
            Monominal4_3 = Monominal4Unit;
            var term1 = (termUnit.Term9 + termUnit.Term10);
            var term2 = monominal3.Monominal3_4;
            var term3 = 2 * termUnit.TermUnit10 / (3 * monominal1.SQT);
            var term4 = -(2 * monominal1.SQT);
            var term5 = -termUnit.Term13 + termUnit.Term11;
            // term5 is -4p/3, so the radicand is 2q/W + 2P/(3U) - 2U - 4p/3; Monominal4_5 flips
            // the sign of 2q/W, giving the inner roots paired with -W and +W respectively.
            Monominal4_4 = Complex.Sqrt(term1 / term2 + term3 + term4 + term5);
            Monominal4_5 = Complex.Sqrt(-(term1 / term2) + term3 + term4 + term5);
        }

        internal Complex Monominal4Unit { get; set; }
        internal Complex Monominal4_1 { get; set; }
        internal Complex Monominal4_2 { get; set; }
        internal Complex Monominal4_3 { get; set; }
        internal Complex Monominal4_4 { get; set; }
        internal Complex Monominal4_5 { get; set; }

        internal Complex Monominal()
        {
            return Monominal4_4 / 2;
        }

        internal Complex Monominal2()
        {
            return Monominal4_5 / 2;
        }
    }
}
