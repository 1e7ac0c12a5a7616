/*
 * Checks SpecialFunctions.MathFunctions at fixed points: the bound functions give 0 on the
 * boundary, a root inside and NaN outside; each inverse hyperbolic function is undone by its
 * forward function, with edge values at ±1; and both sincs give 1 at zero. Comparisons use 12 or
 * 15 decimals except where an exact 0, 1 or infinity is expected.
 */
using System;
using Xunit;
using static SpecialFunctions.MathFunctions;

namespace Tests
{
    public class SpecialFunctionsTests
    {
        [Fact]
        public void BoundsAreZeroOnTheSurfaceTheirValueInsideAndNaNOutside()
        {
            Assert.Equal(0d, UpperSemicircle(1));
            Assert.Equal(-0.8, LowerSemicircle(0.6), 15);
            Assert.True(double.IsNaN(UpperSemicircle(1.5)));
            Assert.Equal(0d, UpperEllipse(0, 2));
            Assert.Equal(-Math.Sqrt(0.39), LowerEllipse(0.6, 1), 15);
            Assert.True(double.IsNaN(LowerEllipse(1, 2)));
            Assert.Equal(0d, LowerEllipsoid(0, 0, 3));
            Assert.Equal(Math.Sqrt(0.5), UpperEllipsoid(0.5, 1, 0), 15);
            Assert.True(double.IsNaN(UpperEllipsoid(0, 0, 3.3)));
            Assert.Equal(0.5, UpperEllipsoid4(0.5, 1, 1.5, 0), 15);
            Assert.True(double.IsNaN(UpperEllipsoid4(1, 2, 0, 0)));
        }

        [Fact]
        public void InverseHyperbolicFunctionsMatchTheirDefinitionsAndEdges()
        {
            foreach (double x in new[] { -2.5, 0.5, 3 })
            {
                Assert.Equal(x, Math.Sinh(Asinh(x)), 12);
                Assert.Equal(x, 1 / Math.Sinh(Acsch(x)), 12);
            }
            // −ln(2e8) ≈ −19.114 is what −ln(2|x|) tends to for x = −1e8; Acsch(−1e-8) must match
            // because acsch(x) = asinh(1/x).
            Assert.Equal(-Math.Log(2e8), Asinh(-1e8), 12);
            Assert.Equal(-Math.Log(2e8), Acsch(-1e-8), 12);
            Assert.Equal(2.5, Math.Cosh(Acosh(2.5)), 12);
            Assert.Equal(0.5, Math.Tanh(Atanh(0.5)), 12);
            Assert.Equal(-3, 1 / Math.Tanh(Actgh(-3)), 12);
            Assert.Equal(0.5, 1 / Math.Cosh(Ascnh(0.5)), 12);
            Assert.Equal(0d, Acosh(1));
            Assert.True(double.IsNaN(Acosh(0.5)));
            // At ±1, the ends of its domain, Atanh must give signed infinity, not NaN.
            Assert.Equal(double.PositiveInfinity, Atanh(1));
            Assert.Equal(double.NegativeInfinity, Atanh(-1));
            Assert.Equal(0d, Ascnh(1));
            // Outside (0, 1], where the real inverse hyperbolic secant has no value, NaN is
            // required; at 1 it is 0.
            Assert.True(double.IsNaN(Ascnh(1.5)));
            Assert.True(double.IsNaN(Ascnh(-0.5)));
        }

        [Fact]
        public void SincsAreOneAtZeroAndSinOverTheirArgumentElsewhere()
        {
            Assert.Equal(1d, UnnormalizedSinc(0));
            Assert.Equal(1d, NormalizedSinc(0));
            Assert.Equal(Math.Sin(2) / 2, UnnormalizedSinc(2), 15);
            // sin(π/2)/(π/2) = 2/π ≈ 0.6366, so the argument is scaled by π before the sine.
            Assert.Equal(2 / Math.PI, NormalizedSinc(0.5), 15);
        }
    }
}
