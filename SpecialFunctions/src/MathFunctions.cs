/*
 * Static wrappers over System.Math plus functions built on them: reciprocal trigonometric and
 * hyperbolic functions, inverse hyperbolics composed from Ln and Sqrt, sinc, and upper or lower
 * halves of a circle, an ellipse and ellipsoids with semi-axes 1, 2, 3 and 4. No state is kept, so
 * calls can come in any order.
 */
using System;

namespace SpecialFunctions
{
    public class MathFunctions
    {
        /// <summary>
        /// Returns the root of 1 - x² - (y/2)² - (z/3)² - (w/4)², for example y=1 with the others 0
        /// gives √0.75 ≈ 0.866; points outside the shape make the base negative, and Pow with 0.5
        /// then yields NaN.
        /// </summary>
        public static Double UpperEllipsoid4(Double x, Double y, Double z, Double w) {
	        return Pow(1d - Pow(x,2d) - Pow(y / 2d,2d) - Pow(z / 3d,2d) - Pow(w / 4d,2d),0.5);
        }
        
        /// <summary>
        /// The lower half is the negated upper half, so |x| &gt; 1 gives NaN here as well.
        /// </summary>
        public static Double LowerSemicircle(Double x) {
	        return -Pow(1d - Pow(x,2d),0.5);
        }
        
        public static Double UpperSemicircle(Double x) {
	        return Pow(1d - Pow(x,2d),0.5);
        }
        public static Double LowerEllipse(Double x, Double y) {
	        return -Pow(1d - Pow(x,2d) - Pow(y / 2d,2d),0.5);
        }
        public static Double UpperEllipse(Double x, Double y) {
	        return Pow(1d - Pow(x,2d) - Pow(y / 2d,2d),0.5);
        }
        public static Double LowerEllipsoid(Double x, Double y, Double z) {
	        return -Pow(1d - Pow(x,2d) - Pow(y / 2d,2d) - Pow(z / 3d,2d),0.5);
        }
        public static Double UpperEllipsoid(Double x, Double y, Double z) {
	        return Pow(1d - Pow(x,2d) - Pow(y / 2d,2d) - Pow(z / 3d,2d),0.5);
        }

        public static Double Sqrt(Double x) {
            return Math.Sqrt(x);
        }

        public static Double Ln(Double x) {
            return Math.Log(x);
        }

        /// <summary>
        /// Base 10, unlike Ln, which is the natural logarithm.
        /// </summary>
        public static Double Log(Double x) {
            return Math.Log10(x);
        }
        


        public static Double Exp(Double x) {
            return Math.Exp(x);
        }

        public static Double Pow(Double x, Double y) {
            return Math.Pow(x,y);

        }


        public static Double Asinh(Double x) {
            // Odd: a negative x is mirrored, since x + Sqrt(x * x + 1) cancels to 0 for large -x.
            if (x < 0) return -Asinh(-x);
            return Ln(x + Sqrt(x * x + 1d));

        }

        public static Double Acosh(Double x) {
            // The root is split into two factors, so any x < 1 gives NaN through Sqrt(x - 1); x =
            // 1 gives Ln(1) = 0.
            return Ln(x + Sqrt(x + 1d) * Sqrt(x - 1d));
        }
        public static Double Atanh(Double x) {
            // Valid for |x| < 1; x = 0.5 gives 0.5·(ln 1.5 − ln 0.5) = 0.5·ln 3 ≈ 0.549, and x = 1
            // makes Ln(0) infinite.
            return 0.5 * (Ln(1d + x) - Ln(1d - x));
        }
        public static Double Actgh(Double x) {
            // The same formula as Atanh applied to 1/x, so it needs |x| > 1.
            return 0.5*(Ln(1d+1d/x)-Ln(1d-1d/x));
        }
        public static Double Ascnh(Double x) {
            // Needs 0 < x ≤ 1 for real roots; x = 1 gives Ln(0 + 1) = 0.
            return Ln(Sqrt(1d/x-1d)*Sqrt(1d/x+1d)+1d/x);
        }
        public static Double Acsch(Double x) {
            // Odd: a negative x is mirrored, since the root and 1/x cancel to 0 for small -x.
            if (x < 0) return -Acsch(-x);
            return Ln(Sqrt(1d+1d/(x*x))+1d/x);
        }
        public static Double Sin(Double x) {
            return Math.Sin(x);
        }
        public static Double Cos(Double x) {
            return Math.Cos(x);
        }
        public static Double Tan(Double x) {
            return Math.Tan(x);
        }
        public static Double Ctg(Double x) {
            // At x = 0 this divides by zero and gives infinity rather than throwing.
            return 1d / Math.Tan(x);
        }
        public static Double Scn(Double x) {
            return 1d / Math.Cos(x);
        }
        public static Double Csc(Double x) {
            return 1d / Math.Sin(x);
        }
        public static Double Sinh(Double x) {
            return Math.Sinh(x);
        }
        public static Double Cosh(Double x) {
            return Math.Cosh(x);
        }
        public static Double Tanh(Double x) {
            return Math.Tanh(x);
        }
        public static Double Ctgh(Double x) {
            // Tanh(0) is 0, so x = 0 yields infinity.
            return 1d / Math.Tanh(x);
        }
        public static Double Scnh(Double x) {
            return 1d / Math.Cosh(x);
        }
        public static Double Csch(Double x) {
            return 1d / Math.Sinh(x);
        }
        public static Double UnnormalizedSinc(Double x) {
            // The limit of sin(x)/x at 0 is 1; without this guard 0/0 would return NaN.
            if (x == 0) return 1d;
            return Math.Sin(x) / x;
        }
        public static Double NormalizedSinc(Double x) {
            if (x == 0) return 1d;
            // Scaling by π puts the zeros on the nonzero integers: x = 1 gives sin(π)/π, which is
            // near 0 but not exact because of rounding.
            x *= Math.PI;
            return Math.Sin(x) / x;
        }

    }
}
