// Prints a few values from each group of SpecialFunctions.MathFunctions.
using System;
using static SpecialFunctions.MathFunctions;

static class Program
{
    static void Main()
    {
        Console.WriteLine("UpperSemicircle(0.6) = " + UpperSemicircle(0.6));
        // Prints −√0.39, about −0.6245, the value the tests check for these same arguments.
        Console.WriteLine("LowerEllipse(0.6, 1) = " + LowerEllipse(0.6, 1));
        Console.WriteLine("UpperEllipsoid(0, 0, 3) = " + UpperEllipsoid(0, 0, 3));
        Console.WriteLine("UpperEllipsoid4(0.5, 1, 1.5, 2) = " + UpperEllipsoid4(0.5, 1, 1.5, 2));
        Console.WriteLine("Sqrt(2) = " + Sqrt(2) + ", Ln(e) = " + Ln(Math.E) + ", Log(1000) = " + Log(1000));
        Console.WriteLine("Exp(1) = " + Exp(1) + ", Pow(2, 10) = " + Pow(2, 10));
        Console.WriteLine("Asinh(1) = " + Asinh(1) + ", Acosh(2) = " + Acosh(2) + ", Atanh(0.5) = " + Atanh(0.5));
        // The tests check that 1/cosh(Ascnh(0.5)) is 0.5, so Ascnh(0.5) prints a number whose
        // hyperbolic cosine is 2, about 1.317 in size; Actgh inverts the hyperbolic cotangent in
        // the same way.
        Console.WriteLine("Actgh(2) = " + Actgh(2) + ", Ascnh(0.5) = " + Ascnh(0.5) + ", Acsch(1) = " + Acsch(1));
        Console.WriteLine("Sin(1) = " + Sin(1) + ", Ctg(1) = " + Ctg(1) + ", Scn(1) = " + Scn(1));
        Console.WriteLine("Cosh(1) = " + Cosh(1) + ", Csch(1) = " + Csch(1));
        // The first call prints 1, the value the tests require at zero, where sin(x)/x itself
        // would be 0/0; the second, following sin(x)/x as the tests check at 2, prints sin 1,
        // about 0.8415.
        Console.WriteLine("UnnormalizedSinc(0) = " + UnnormalizedSinc(0) + ", UnnormalizedSinc(1) = " + UnnormalizedSinc(1));
        // Prints 2/π, about 0.6366, that is sin(π/2)/(π/2), as the tests check.
        Console.WriteLine("NormalizedSinc(0.5) = " + NormalizedSinc(0.5));
    }
}
