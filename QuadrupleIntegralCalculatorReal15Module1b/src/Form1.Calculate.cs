/*
 * Evaluates one calculator expression held as text and returns its value as text, by rewriting the
 * expression until only plain arithmetic is left. Input that pIsArithmetic accepts goes straight
 * to pArithmeticsCalculate. Otherwise each named function is located, its bracketed arguments are
 * evaluated, either through pArithmeticsCalculate or through a recursive call of
 * procedureCalculate, and the call text is replaced by its bracketed numeric result. The loops run
 * in a fixed order: counting functions, products and sums, logarithms, inverse hyperbolic,
 * hyperbolic, inverse circular and circular functions, floor and absolute value, then the postfix
 * factorial, power and remainder operators. Some out-of-domain arguments make the whole call
 * return sNaN at once, and whatever text survives all loops is finally handed to
 * pArithmeticsCalculate.
 */
using System;
using System.Windows.Forms;

namespace QuadrupleIntegralCalculatorReal15Module1b
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Gets its result in two stages. First, a chain of while loops each removes every
        /// occurrence of one function name or operator from sOut. Then pArithmeticsCalculate is
        /// called once on the remaining text. An argument that still holds functions is evaluated
        /// by calling this method again on the argument text, so an inner call is resolved while
        /// its enclosing call's argument is being evaluated.
        /// </summary>
        private string procedureCalculate(string sIn)
        {
            string sOut, sArgument, sReplaced, sReplacement, sCharacter;
            // Initialised because some scanning branches below can finish without assigning sRow1
            // or sRow2, and C# requires a definite value before they are read.
            string sRow1 = string.Empty;
            string sRow2 = string.Empty;
            // lngFactorial also holds the operator position in the power and remainder loops,
            // where lngStepBack and lngStepForward mark the first and last index of the text being
            // replaced. In the product and summation loops the two step values instead hold the
            // integer bounds.
            int lngFactorial, lngStepBack, lngStepForward, lngBracketIndex;
            // dFirstArgument and dSecondArgument carry the operands of the logarithm, factorial,
            // power and remainder steps. dCoefficient carries a single evaluated argument or each
            // evaluated body term, and dThirdArgument is reused as the root test value in the
            // power step.
            double dResult, dFirstArgument, dSecondArgument, dThirdArgument, dCoefficient, dZero;
            // dZero is never changed: it serves as a loop start, an empty sum, the factorial
            // marker, and a domain bound.
            dZero = 0.0;
            double dOne = 1.0;
            double dTwo = 2.0;
            // Read only by the negative-base root test in the power step.
            double dTolerance = 1e-13;
            // Input that pIsArithmetic accepts skips every rewriting loop below and is evaluated
            // in one call.
            if (pIsArithmetic(sIn))
            {
                sOut = pArithmeticsCalculate(sIn);
                return sOut;
            }
            else
            {
                // sOut is the working copy. Every loop below replaces text in it, and the text
                // left after the last loop is what gets evaluated at the end.
                sOut = sIn;
                // Start by working only with the Permutation.
                while (sOut.Contains(sPermutation))
                {
                    // IndexOf picks the leftmost remaining occurrence, and nfb is handed to
                    // pGetArg. pGetArg's result is used as the text between the call's brackets.
                    nfb = sOut.IndexOf(sPermutation);
                    sArgument = pGetArg(sOut, nfb);
                    // The full call text, name plus bracketed argument, is rebuilt so that Replace
                    // below can remove the whole call as one piece.
                    sReplaced = sPermutation + cLeftBracket + sArgument + cRightBracket;
                    // The argument is split at its first semicolon: text before it is the first
                    // argument and text after it the second. Without a semicolon, IndexOf gives -1
                    // and Substring throws ArgumentOutOfRangeException.
                    lngBracketIndex = sArgument.IndexOf(sSemicolon);
                    sFirstArg = sArgument.Substring(0, lngBracketIndex);
                    sSecondArg = sArgument.Substring(lngBracketIndex + 1);

                    if (pIsArithmetic(sFirstArg))
                    {
                        dFirstArg = System.Convert.ToDouble(pArithmeticsCalculate(sFirstArg));
                        // Both arguments are floored, so 5.9 counts as 5 and -0.5 as -1.
                        dFirstArg = System.Math.Floor(dFirstArg);
                    }
                    else
                    {
                        dFirstArg = System.Convert.ToDouble(procedureCalculate(sFirstArg));
                        dFirstArg = System.Math.Floor(dFirstArg);
                    }
                    if (pIsArithmetic(sSecondArg))
                    {
                        dSecondArg = System.Convert.ToDouble(pArithmeticsCalculate(sSecondArg));
                        dSecondArg = System.Math.Floor(dSecondArg);
                    }
                    else
                    {
                        dSecondArg = System.Convert.ToDouble(procedureCalculate(sSecondArg));
                        dSecondArg = System.Math.Floor(dSecondArg);
                    }
                    // A count below 1, after flooring, gives the empty product 1.
                    if (dSecondArg < dOne)
                    {
                        dResult = dOne;
                    }
                    else
                    {
                        dResult = dOne;
                        // Multiplies the falling factors n, n−1 and so on, as many as the count.
                        // For 5 and 2 this is 1·5·4 = 20. A first argument smaller than the count
                        // brings in zero, so 3 and 5 give 3·2·1·0·(−1) = 0.
                        for (double i = dZero; i < dSecondArg; i += dOne)
                        {
                            dResult = dResult * (dFirstArg - i);
                        }
                    }
                    // The value goes back wrapped in brackets so that a negative result such as -3
                    // stays one operand next to whatever operator surrounds it.
                    sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    // String.Replace swaps every identical copy of this call at once, and the loop
                    // ends only when sOut no longer contains the name.
                    sOut = sOut.Replace(sReplaced, sReplacement);
                }
                // Continue by working only with the Combination.
                while (sOut.Contains(sCombination))
                {
                    // Parses the argument the same way as the permutation step: leftmost
                    // occurrence, split at the first semicolon, each part evaluated and floored.
                    nfb = sOut.IndexOf(sCombination);
                    sArgument = pGetArg(sOut, nfb);
                    sReplaced = sCombination + cLeftBracket + sArgument + cRightBracket;
                    lngBracketIndex = sArgument.IndexOf(sSemicolon);
                    sFirstArg = sArgument.Substring(0, lngBracketIndex);
                    sSecondArg = sArgument.Substring(lngBracketIndex + 1);

                    // Floored like the permutation arguments, so a fractional first argument is
                    // cut down to its whole part before the product starts.
                    if (pIsArithmetic(sFirstArg))
                    {
                        dFirstArg = System.Convert.ToDouble(pArithmeticsCalculate(sFirstArg));
                        dFirstArg = System.Math.Floor(dFirstArg);
                    }
                    else
                    {
                        dFirstArg = System.Convert.ToDouble(procedureCalculate(sFirstArg));
                        dFirstArg = System.Math.Floor(dFirstArg);
                    }
                    if (pIsArithmetic(sSecondArg))
                    {
                        dSecondArg = System.Convert.ToDouble(pArithmeticsCalculate(sSecondArg));
                        dSecondArg = System.Math.Floor(dSecondArg);
                    }
                    else
                    {
                        dSecondArg = System.Convert.ToDouble(procedureCalculate(sSecondArg));
                        dSecondArg = System.Math.Floor(dSecondArg);
                    }
                    // A count below 1 gives 1.
                    if (dSecondArg < dOne)
                    {
                        dResult = dOne;
                    }
                    else
                    {
                        dResult = dOne;
                        for (double i = dZero; i < dSecondArg; i += dOne)
                        {
                            // After step i the running value equals the binomial coefficient of n
                            // over i+1, so multiplying and dividing in the same step keeps each
                            // intermediate value whole when n is whole. For 5 and 2: 1·5/1 = 5,
                            // then 5·4/2 = 10.
                            dResult = dResult * (dFirstArg - i) / (i + dOne);
                        }
                    }
                    sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    sOut = sOut.Replace(sReplaced, sReplacement);
                }
                // Continue by working only with the operator Newtonian().
                while (sOut.Contains(sNewtonian + cLeftBracket))
                {
                    // Same two-argument parsing as the combination step, applied to the leftmost
                    // occurrence of sNewtonian.
                    nfb = sOut.IndexOf(sNewtonian);
                    sArgument = pGetArg(sOut, nfb);
                    sReplaced = sNewtonian + cLeftBracket + sArgument + cRightBracket;
                    lngBracketIndex = sArgument.IndexOf(sSemicolon);
                    sFirstArg = sArgument.Substring(0, lngBracketIndex);
                    sSecondArg = sArgument.Substring(lngBracketIndex + 1);

                    // Unlike the combination step, the first argument keeps its fraction and only
                    // the count is floored. For 2.5 and 2 the product is 2.5/1 = 2.5, then
                    // 2.5·1.5/2 = 1.875.
                    if (pIsArithmetic(sFirstArg))
                    {
                        dFirstArg = System.Convert.ToDouble(pArithmeticsCalculate(sFirstArg));
                    }
                    else
                    {
                        dFirstArg = System.Convert.ToDouble(procedureCalculate(sFirstArg));
                    }
                    if (pIsArithmetic(sSecondArg))
                    {
                        dSecondArg = System.Convert.ToDouble(pArithmeticsCalculate(sSecondArg));
                        dSecondArg = System.Math.Floor(dSecondArg);
                    }
                    else
                    {
                        dSecondArg = System.Convert.ToDouble(procedureCalculate(sSecondArg));
                        dSecondArg = System.Math.Floor(dSecondArg);
                    }
                    // A count below 1 gives 1.
                    if (dSecondArg < dOne)
                    {
                        dResult = dOne;
                    }
                    else
                    {
                        dResult = dOne;
                        for (double i = dZero; i < dSecondArg; i += dOne)
                        {
                            // Same recurrence as the combination. A negative first argument is
                            // accepted, so -1 with count 3 gives -1, then 1, then -1.
                            dResult = dResult * (dFirstArg - i) / (i + dOne);
                        }
                    }
                    sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    sOut = sOut.Replace(sReplaced, sReplacement);
                }
                // Continue by working only with the operator Gaussian().
                while (sOut.Contains(sGaussian))
                {
                    // Takes three arguments. The text is split at its first semicolon, and the
                    // rest is split again at its first semicolon, so the third argument is
                    // everything after the second semicolon.
                    nfb = sOut.IndexOf(sGaussian);
                    sArgument = pGetArg(sOut, nfb);
                    sReplaced = sGaussian + cLeftBracket + sArgument + cRightBracket;
                    lngBracketIndex = sArgument.IndexOf(sSemicolon);
                    sFirstArg = sArgument.Substring(0, lngBracketIndex);
                    sRow2 = sArgument.Substring(lngBracketIndex + 1);
                    lngBracketIndex = sRow2.IndexOf(sSemicolon);
                    sSecondArg = sRow2.Substring(0, lngBracketIndex);
                    sThirdArg = sRow2.Substring(lngBracketIndex + 1);

                    // The first and third arguments keep their fractions; only the second, the
                    // count, is floored.
                    if (pIsArithmetic(sFirstArg))
                    {
                        dFirstArg = System.Convert.ToDouble(pArithmeticsCalculate(sFirstArg));
                    }
                    else
                    {
                        dFirstArg = System.Convert.ToDouble(procedureCalculate(sFirstArg));
                    }
                    if (pIsArithmetic(sSecondArg))
                    {
                        dSecondArg = System.Convert.ToDouble(pArithmeticsCalculate(sSecondArg));
                        dSecondArg = System.Math.Floor(dSecondArg);
                    }
                    else
                    {
                        dSecondArg = System.Convert.ToDouble(procedureCalculate(sSecondArg));
                        dSecondArg = System.Math.Floor(dSecondArg);
                    }
                    if (pIsArithmetic(sThirdArg))
                    {
                        dThirdArg = System.Convert.ToDouble(pArithmeticsCalculate(sThirdArg));
                    }
                    else
                    {
                        dThirdArg = System.Convert.ToDouble(procedureCalculate(sThirdArg));
                    }
                    // A count below 1 gives 1.
                    if (dSecondArg < dOne)
                    {
                        dResult = dOne;
                    }
                    else
                    {
                        dResult = dOne;
                        for (double i = dZero; i < dSecondArg; i += dOne)
                        {
                            // Each step multiplies by (1 − q^(n−i)) / (1 − q^(i+1)), with q the
                            // third argument and n the first. For n 4, count 2 and q 2:
                            // (1−16)/(1−2) = 15, then 15·(1−8)/(1−4) = 35. With q equal to 1 both
                            // brackets are 0 and the factor is NaN.
                            dResult = dResult * (dOne - System.Math.Pow(dThirdArg, dFirstArg - i)) / (dOne - System.Math.Pow(dThirdArg, i + dOne));
                        }
                    }
                    sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    sOut = sOut.Replace(sReplaced, sReplacement);
                }
                // Continue by working only with the Product.
                while (sOut.Contains(sProduct))
                {
                    // Three arguments as in the Gaussian step: lower bound, upper bound, and a
                    // body expression in which stringN stands for the running integer.
                    nfb = sOut.IndexOf(sProduct);
                    sArgument = pGetArg(sOut, nfb);
                    sReplaced = sProduct + cLeftBracket + sArgument + cRightBracket;
                    lngBracketIndex = sArgument.IndexOf(sSemicolon);
                    sFirstArg = sArgument.Substring(0, lngBracketIndex);
                    sRow2 = sArgument.Substring(lngBracketIndex + 1);
                    lngBracketIndex = sRow2.IndexOf(sSemicolon);
                    sSecondArg = sRow2.Substring(0, lngBracketIndex);
                    sThirdArg = sRow2.Substring(lngBracketIndex + 1);
                    // Both bounds are floored, so bounds 1.5 and 3.9 run over 1, 2 and 3.
                    if (pIsArithmetic(sFirstArg))
                    {
                        dFirstArg = System.Convert.ToDouble(pArithmeticsCalculate(sFirstArg));
                        dFirstArg = System.Math.Floor(dFirstArg);
                    }
                    else
                    {
                        dFirstArg = System.Convert.ToDouble(procedureCalculate(sFirstArg));
                        dFirstArg = System.Math.Floor(dFirstArg);
                    }
                    if (pIsArithmetic(sSecondArg))
                    {
                        dSecondArg = System.Convert.ToDouble(pArithmeticsCalculate(sSecondArg));
                        dSecondArg = System.Math.Floor(dSecondArg);
                    }
                    else
                    {
                        dSecondArg = System.Convert.ToDouble(procedureCalculate(sSecondArg));
                        dSecondArg = System.Math.Floor(dSecondArg);
                    }
                    // A lower bound above the upper gives the empty product 1.
                    if (dFirstArg > dSecondArg)
                    {
                        dResult = dOne;
                    }
                    else
                    {
                        dResult = dOne;
                        // Convert.ToInt32 rounds to the nearest whole number, but the bounds are
                        // already whole after Floor. A value outside the Int32 range throws
                        // OverflowException.
                        lngStepBack = System.Convert.ToInt32(dFirstArg);
                        lngStepForward = System.Convert.ToInt32(dSecondArg);
                        for (int i = lngStepBack; i <= lngStepForward; i++)
                        {
                            sRow1 = System.Convert.ToString(i);
                            // Each pass copies the body with every stringN replaced by the current
                            // integer's text and evaluates that copy. Bounds 1 and 3 evaluate
                            // three copies and multiply their three values, since both bounds are
                            // included.
                            sArgument = sThirdArg.Replace(stringN, sRow1);
                            if (pIsArithmetic(sArgument))
                            {
                                dCoefficient = System.Convert.ToDouble(pArithmeticsCalculate(sArgument));
                                dResult = dResult * dCoefficient;
                            }
                            else
                            {
                                dCoefficient = System.Convert.ToDouble(procedureCalculate(sArgument));
                                dResult = dResult * dCoefficient;
                            }
                        }
                    }
                    sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    sOut = sOut.Replace(sReplaced, sReplacement);
                }
                // Continue by working only with the Summation.
                while (sOut.Contains(sSigma))
                {
                    // Same three-part argument as the product step, but the body values are added
                    // instead of multiplied.
                    nfb = sOut.IndexOf(sSigma);
                    sArgument = pGetArg(sOut, nfb);
                    sReplaced = sSigma + cLeftBracket + sArgument + cRightBracket;
                    lngBracketIndex = sArgument.IndexOf(sSemicolon);
                    sFirstArg = sArgument.Substring(0, lngBracketIndex);
                    sRow2 = sArgument.Substring(lngBracketIndex + 1);
                    lngBracketIndex = sRow2.IndexOf(sSemicolon);
                    sSecondArg = sRow2.Substring(0, lngBracketIndex);
                    sThirdArg = sRow2.Substring(lngBracketIndex + 1);
                    // Bounds are floored exactly as in the product step.
                    if (pIsArithmetic(sFirstArg))
                    {
                        dFirstArg = System.Convert.ToDouble(pArithmeticsCalculate(sFirstArg));
                        dFirstArg = System.Math.Floor(dFirstArg);
                    }
                    else
                    {
                        dFirstArg = System.Convert.ToDouble(procedureCalculate(sFirstArg));
                        dFirstArg = System.Math.Floor(dFirstArg);
                    }
                    if (pIsArithmetic(sSecondArg))
                    {
                        dSecondArg = System.Convert.ToDouble(pArithmeticsCalculate(sSecondArg));
                        dSecondArg = System.Math.Floor(dSecondArg);
                    }
                    else
                    {
                        dSecondArg = System.Convert.ToDouble(procedureCalculate(sSecondArg));
                        dSecondArg = System.Math.Floor(dSecondArg);
                    }
                    // A lower bound above the upper gives the empty sum 0.
                    if (dFirstArg > dSecondArg)
                    {
                        dResult = dZero;
                    }
                    else
                    {
                        dResult = dZero;
                        lngStepBack = System.Convert.ToInt32(dFirstArg);
                        lngStepForward = System.Convert.ToInt32(dSecondArg);
                        for (int i = lngStepBack; i <= lngStepForward; i++)
                        {
                            sRow1 = System.Convert.ToString(i);
                            // Bounds 1 and 4 evaluate four copies of the body, with 1, 2, 3 and 4
                            // in place of stringN, and add their values to a running total that
                            // starts at 0.
                            sArgument = sThirdArg.Replace(stringN, sRow1);
                            if (pIsArithmetic(sArgument))
                            {
                                dCoefficient = System.Convert.ToDouble(pArithmeticsCalculate(sArgument));
                                dResult = dResult + dCoefficient;
                            }
                            else
                            {
                                dCoefficient = System.Convert.ToDouble(procedureCalculate(sArgument));
                                dResult = dResult + dCoefficient;
                            }
                        }
                    }
                    sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    sOut = sOut.Replace(sReplaced, sReplacement);
                }
                // Continue by working only with the Decimal Logarithm.
                while (sOut.Contains(sLogTen))
                {
                    // Each single-argument function from here on follows one pattern: find the
                    // leftmost call, evaluate its whole bracketed argument, apply one formula, and
                    // replace every identical call with the bracketed value.
                    nfb = sOut.IndexOf(sLogTen);
                    sArgument = pGetArg(sOut, nfb);
                    sReplaced = sLogTen + cLeftBracket + sArgument + cRightBracket;
                    if (pIsArithmetic(sArgument))
                    {
                        dCoefficient = System.Convert.ToDouble(pArithmeticsCalculate(sArgument));
                        // Math.Log10 gives negative infinity for 0 and NaN for negative input.
                        // That value is written back as text rather than becoming sNaN.
                        dResult = System.Math.Log10(dCoefficient);
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    else
                    {
                        dCoefficient = System.Convert.ToDouble(procedureCalculate(sArgument));
                        dResult = System.Math.Log10(dCoefficient);
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    sOut = sOut.Replace(sReplaced, sReplacement);
                }
                // Continue by working only with the Natural Logarithm.
                while (sOut.Contains(sNaturalLog))
                {
                    nfb = sOut.IndexOf(sNaturalLog);
                    sArgument = pGetArg(sOut, nfb);
                    sReplaced = sNaturalLog + cLeftBracket + sArgument + cRightBracket;
                    if (pIsArithmetic(sArgument))
                    {
                        dCoefficient = System.Convert.ToDouble(pArithmeticsCalculate(sArgument));
                        // Logarithm to base dE, through the two-argument Math.Log overload.
                        dResult = System.Math.Log(dCoefficient, dE);
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    else
                    {
                        dCoefficient = System.Convert.ToDouble(procedureCalculate(sArgument));
                        dResult = System.Math.Log(dCoefficient, dE);
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    sOut = sOut.Replace(sReplaced, sReplacement);
                }
                // Continue by working only with the Logarithm to an arbitrary base.
                while (sOut.Contains(sLogA))
                {
                    // The first argument is the base and the second the number whose logarithm is
                    // taken, split at the first semicolon.
                    nfb = sOut.IndexOf(sLogA);
                    sArgument = pGetArg(sOut, nfb);
                    sReplaced = sLogA + cLeftBracket + sArgument + cRightBracket;
                    lngBracketIndex = sArgument.IndexOf(sSemicolon);
                    sRow1 = sArgument.Substring(0, lngBracketIndex);
                    sRow2 = sArgument.Substring(lngBracketIndex + 1);
                    if (pIsArithmetic(sRow1))
                    {
                        dFirstArgument = System.Convert.ToDouble(pArithmeticsCalculate(sRow1));
                    }
                    else
                    {
                        dFirstArgument = System.Convert.ToDouble(procedureCalculate(sRow1));
                    }
                    if (pIsArithmetic(sRow2))
                    {
                        dSecondArgument = System.Convert.ToDouble(pArithmeticsCalculate(sRow2));
                    }
                    else
                    {
                        dSecondArgument = System.Convert.ToDouble(procedureCalculate(sRow2));
                    }
                    // Math.Log takes the value first and the base second, so base 2 and value 8
                    // give 3. A base of 1 gives NaN.
                    dResult = System.Math.Log(dSecondArgument, dFirstArgument);
                    sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    sOut = sOut.Replace(sReplaced, sReplacement);

                }
                // Continue by working only with the Argumented Hyperbolic Sine.
                while (sOut.Contains(sArcsinh))
                {
                    nfb = sOut.IndexOf(sArcsinh);
                    sArgument = pGetArg(sOut, nfb);
                    sReplaced = sArcsinh + cLeftBracket + sArgument + cRightBracket;
                    if (pIsArithmetic(sArgument))
                    {
                        dCoefficient = System.Convert.ToDouble(pArithmeticsCalculate(sArgument));
                        // Computes ln(x + √(x²+1)), defined for every real x: 0 gives ln 1 = 0,
                        // and 1 gives about 0.8814.
                        dResult = System.Math.Log(dCoefficient + System.Math.Sqrt(dCoefficient * dCoefficient + dOne), dE);
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    else
                    {
                        dCoefficient = System.Convert.ToDouble(procedureCalculate(sArgument));
                        dResult = System.Math.Log(dCoefficient + System.Math.Sqrt(dCoefficient * dCoefficient + dOne), dE);
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    sOut = sOut.Replace(sReplaced, sReplacement);
                }
                // Continue by working only with the Argumented Hyperbolic Cosine.
                while (sOut.Contains(sArccosh))
                {
                    nfb = sOut.IndexOf(sArccosh);
                    sArgument = pGetArg(sOut, nfb);
                    sReplaced = sArccosh + cLeftBracket + sArgument + cRightBracket;
                    if (pIsArithmetic(sArgument))
                    {
                        dCoefficient = System.Convert.ToDouble(pArithmeticsCalculate(sArgument));
                        // The domain is x ≥ 1. Below it, the whole call returns sNaN at once,
                        // and the rest of sOut is not evaluated.
                        if (dCoefficient < dOne)
                        {
                            return sNaN;
                        }
                        // Writes √(x²−1) as √(x−1)·√(x+1), both real once x ≥ 1. At x = 1 the
                        // result is ln 1 = 0, and at x = 2 about 1.3170.
                        dResult = System.Math.Log(dCoefficient + System.Math.Sqrt(dCoefficient - dOne) * System.Math.Sqrt(dCoefficient + dOne), dE);
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    else
                    {
                        dCoefficient = System.Convert.ToDouble(procedureCalculate(sArgument));
                        if (dCoefficient < dOne)
                        {
                            return sNaN;
                        }
                        dResult = System.Math.Log(dCoefficient + System.Math.Sqrt(dCoefficient - dOne) * System.Math.Sqrt(dCoefficient + dOne), dE);
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    sOut = sOut.Replace(sReplaced, sReplacement);
                }
                // Continue by working only with the Argumented Hyperbolic Tangent.
                while (sOut.Contains(sArctanh))
                {
                    nfb = sOut.IndexOf(sArctanh);
                    sArgument = pGetArg(sOut, nfb);
                    sReplaced = sArctanh + cLeftBracket + sArgument + cRightBracket;
                    if (pIsArithmetic(sArgument))
                    {
                        dCoefficient = System.Convert.ToDouble(pArithmeticsCalculate(sArgument));
                        // Like arccosh, an argument at or beyond ±1 returns sNaN for the whole
                        // call. Both ends are excluded because one of the logarithms below would
                        // reach ln 0.
                        if (dCoefficient <= -dOne || dCoefficient >= dOne)
                        {
                            return sNaN;
                        }
                        // Half the difference of ln(1+x) and ln(1−x): for 0.5 this is 0.5·(ln 1.5
                        // − ln 0.5) = 0.5·ln 3 ≈ 0.5493.
                        dResult = dOne / dTwo * (System.Math.Log(dOne + dCoefficient, dE) - System.Math.Log(dOne - dCoefficient, dE));
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    else
                    {
                        dCoefficient = System.Convert.ToDouble(procedureCalculate(sArgument));
                        if (dCoefficient <= -dOne || dCoefficient >= dOne)
                        {
                            return sNaN;
                        }
                        dResult = dOne / dTwo * (System.Math.Log(dOne + dCoefficient, dE) - System.Math.Log(dOne - dCoefficient, dE));
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    sOut = sOut.Replace(sReplaced, sReplacement);
                }
                // Continue by working only with the Argumented Hyperbolic Cotangent.
                while (sOut.Contains(sArcctgh))
                {
                    nfb = sOut.IndexOf(sArcctgh);
                    sArgument = pGetArg(sOut, nfb);
                    sReplaced = sArcctgh + cLeftBracket + sArgument + cRightBracket;
                    if (pIsArithmetic(sArgument))
                    {
                        dCoefficient = System.Convert.ToDouble(pArithmeticsCalculate(sArgument));
                        // The accepted range is |x| > 1. Any argument from -1 to 1 inclusive, 0
                        // among them, returns sNaN, which also keeps the 1/x below from dividing
                        // by zero.
                        if (dCoefficient >= -dOne && dCoefficient <= dOne)
                        {
                            return sNaN;
                        }
                        // The arctanh formula applied to 1/x. For 2 this is 0.5·(ln 1.5 − ln 0.5)
                        // ≈ 0.5493, the same value arctanh gives for 0.5.
                        dResult = dOne / dTwo * (System.Math.Log(dOne + dOne / dCoefficient, dE) - System.Math.Log(dOne - dOne / dCoefficient, dE));
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    else
                    {
                        dCoefficient = System.Convert.ToDouble(procedureCalculate(sArgument));
                        if (dCoefficient >= -dOne && dCoefficient <= dOne)
                        {
                            return sNaN;
                        }
                        dResult = dOne / dTwo * (System.Math.Log(dOne + dOne / dCoefficient, dE) - System.Math.Log(dOne - dOne / dCoefficient, dE));
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    sOut = sOut.Replace(sReplaced, sReplacement);
                }
                // Continue by working only with the Argumented Hyperbolic Secant.
                while (sOut.Contains(sArcsech))
                {
                    nfb = sOut.IndexOf(sArcsech);
                    sArgument = pGetArg(sOut, nfb);
                    sReplaced = sArcsech + cLeftBracket + sArgument + cRightBracket;
                    if (pIsArithmetic(sArgument))
                    {
                        dCoefficient = System.Convert.ToDouble(pArithmeticsCalculate(sArgument));
                        // Only 0 < x ≤ 1 passes. 0 is excluded because 1/x follows, and values
                        // above 1 would make √(1/x − 1) the root of a negative number.
                        if (dCoefficient <= dZero || dCoefficient > dOne)
                        {
                            return sNaN;
                        }
                        // Computes ln(√(1/x−1)·√(1/x+1) + 1/x). At x = 1 the root part is 0 and
                        // the result is ln 1 = 0; at x = 0.5 it is ln(1·√3 + 2) ≈ 1.3170.
                        dResult = System.Math.Log(System.Math.Sqrt(dOne / dCoefficient - dOne) * System.Math.Sqrt(dOne / dCoefficient + dOne) + dOne / dCoefficient, dE);
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    else
                    {
                        dCoefficient = System.Convert.ToDouble(procedureCalculate(sArgument));
                        if (dCoefficient <= dZero || dCoefficient > dOne)
                        {
                            return sNaN;
                        }
                        dResult = System.Math.Log(System.Math.Sqrt(dOne / dCoefficient - dOne) * System.Math.Sqrt(dOne / dCoefficient + dOne) + dOne / dCoefficient, dE);
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    sOut = sOut.Replace(sReplaced, sReplacement);
                }
                // Continue by working only with the Argumented Hyperbolic Cosecant.
                while (sOut.Contains(sArccsch))
                {
                    nfb = sOut.IndexOf(sArccsch);
                    sArgument = pGetArg(sOut, nfb);
                    sReplaced = sArccsch + cLeftBracket + sArgument + cRightBracket;
                    if (pIsArithmetic(sArgument))
                    {
                        dCoefficient = System.Convert.ToDouble(pArithmeticsCalculate(sArgument));
                        // No domain check here. It computes ln(√(1+1/x²) + 1/x): 1 gives ln(√2 +
                        // 1) ≈ 0.8814, and -1 gives ln(√2 − 1) ≈ -0.8814.
                        dResult = System.Math.Log(System.Math.Sqrt(dOne + dOne / (dCoefficient * dCoefficient)) + dOne / dCoefficient, dE);
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    else
                    {
                        dCoefficient = System.Convert.ToDouble(procedureCalculate(sArgument));
                        dResult = System.Math.Log(System.Math.Sqrt(dOne + dOne / (dCoefficient * dCoefficient)) + dOne / dCoefficient, dE);
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    sOut = sOut.Replace(sReplaced, sReplacement);
                }
                // Continue by working only with the Hyperbolic Sine.

                while (sOut.Contains(sSinh))
                {
                    nfb = sOut.IndexOf(sSinh);
                    sArgument = pGetArg(sOut, nfb);
                    sReplaced = sSinh + cLeftBracket + sArgument + cRightBracket;
                    if (pIsArithmetic(sArgument))
                    {
                        dCoefficient = System.Convert.ToDouble(pArithmeticsCalculate(sArgument));
                        // Math.Sinh accepts any real argument.
                        dResult = System.Math.Sinh(dCoefficient);
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    else
                    {
                        dCoefficient = System.Convert.ToDouble(procedureCalculate(sArgument));
                        dResult = System.Math.Sinh(dCoefficient);
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    sOut = sOut.Replace(sReplaced, sReplacement);
                }
                // Continue by working only with the Hyperbolic Cosine.
                while (sOut.Contains(sCosh))
                {
                    nfb = sOut.IndexOf(sCosh);
                    sArgument = pGetArg(sOut, nfb);
                    sReplaced = sCosh + cLeftBracket + sArgument + cRightBracket;
                    if (pIsArithmetic(sArgument))
                    {
                        dCoefficient = System.Convert.ToDouble(pArithmeticsCalculate(sArgument));
                        // Math.Cosh accepts any real argument and returns at least 1 for real
                        // input.
                        dResult = System.Math.Cosh(dCoefficient);
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    else
                    {
                        dCoefficient = System.Convert.ToDouble(procedureCalculate(sArgument));
                        dResult = System.Math.Cosh(dCoefficient);
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    sOut = sOut.Replace(sReplaced, sReplacement);
                }
                // Continue by working only with the Hyperbolic Tangent.
                while (sOut.Contains(sTanh))
                {
                    nfb = sOut.IndexOf(sTanh);
                    sArgument = pGetArg(sOut, nfb);
                    sReplaced = sTanh + cLeftBracket + sArgument + cRightBracket;
                    if (pIsArithmetic(sArgument))
                    {
                        dCoefficient = System.Convert.ToDouble(pArithmeticsCalculate(sArgument));
                        // Math.Tanh accepts any real argument and returns a value between -1 and
                        // 1.
                        dResult = System.Math.Tanh(dCoefficient);
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    else
                    {
                        dCoefficient = System.Convert.ToDouble(procedureCalculate(sArgument));
                        dResult = System.Math.Tanh(dCoefficient);
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    sOut = sOut.Replace(sReplaced, sReplacement);
                }
                // Continue by working only with the Hyperbolical Cotangent.
                while (sOut.Contains(sCtgh))
                {
                    nfb = sOut.IndexOf(sCtgh);
                    sArgument = pGetArg(sOut, nfb);
                    sReplaced = sCtgh + cLeftBracket + sArgument + cRightBracket;
                    if (pIsArithmetic(sArgument))
                    {
                        dCoefficient = System.Convert.ToDouble(pArithmeticsCalculate(sArgument));
                        // Reciprocal of Math.Tanh. At 0 the division gives infinity, which is
                        // written back as text rather than becoming sNaN.
                        dResult = dOne / System.Math.Tanh(dCoefficient);
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    else
                    {
                        dCoefficient = System.Convert.ToDouble(procedureCalculate(sArgument));
                        dResult = dOne / System.Math.Tanh(dCoefficient);
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    sOut = sOut.Replace(sReplaced, sReplacement);
                }
                // Continue by working only with the Hyperbolical Secant.
                while (sOut.Contains(sSech))
                {
                    nfb = sOut.IndexOf(sSech);
                    sArgument = pGetArg(sOut, nfb);
                    sReplaced = sSech + cLeftBracket + sArgument + cRightBracket;
                    if (pIsArithmetic(sArgument))
                    {
                        dCoefficient = System.Convert.ToDouble(pArithmeticsCalculate(sArgument));
                        // Math.Cosh is at least 1 for real input, so this reciprocal never has a
                        // zero divisor and lies in (0, 1].
                        dResult = dOne / System.Math.Cosh(dCoefficient);
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    else
                    {
                        dCoefficient = System.Convert.ToDouble(procedureCalculate(sArgument));
                        dResult = dOne / System.Math.Cosh(dCoefficient);
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    sOut = sOut.Replace(sReplaced, sReplacement);
                }
                // Continue by working only with the Hyperbolical Cosecant.
                while (sOut.Contains(sCsch))
                {
                    nfb = sOut.IndexOf(sCsch);
                    sArgument = pGetArg(sOut, nfb);
                    sReplaced = sCsch + cLeftBracket + sArgument + cRightBracket;
                    if (pIsArithmetic(sArgument))
                    {
                        dCoefficient = System.Convert.ToDouble(pArithmeticsCalculate(sArgument));
                        // Reciprocal of Math.Sinh, which is 0 at 0, so that argument gives
                        // infinity.
                        dResult = dOne / System.Math.Sinh(dCoefficient);
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    else
                    {
                        dCoefficient = System.Convert.ToDouble(procedureCalculate(sArgument));
                        dResult = dOne / System.Math.Sinh(dCoefficient);
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    sOut = sOut.Replace(sReplaced, sReplacement);
                }
                // Continue by working only with the Argumented Sine.
                while (sOut.Contains(sArcsin))
                {
                    nfb = sOut.IndexOf(sArcsin);
                    sArgument = pGetArg(sOut, nfb);
                    sReplaced = sArcsin + cLeftBracket + sArgument + cRightBracket;
                    if (pIsArithmetic(sArgument))
                    {
                        dCoefficient = System.Convert.ToDouble(pArithmeticsCalculate(sArgument));
                        // Math.Asin returns NaN outside [-1, 1]. Unlike the inverse hyperbolic
                        // steps there is no sNaN return here, so that NaN is written into the
                        // text.
                        dResult = System.Math.Asin(dCoefficient);
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    else
                    {
                        dCoefficient = System.Convert.ToDouble(procedureCalculate(sArgument));
                        dResult = System.Math.Asin(dCoefficient);
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    sOut = sOut.Replace(sReplaced, sReplacement);
                }
                // Continue by working only with the Argumented Cosine.
                while (sOut.Contains(sArccos))
                {
                    nfb = sOut.IndexOf(sArccos);
                    sArgument = pGetArg(sOut, nfb);
                    sReplaced = sArccos + cLeftBracket + sArgument + cRightBracket;
                    if (pIsArithmetic(sArgument))
                    {
                        dCoefficient = System.Convert.ToDouble(pArithmeticsCalculate(sArgument));
                        // Math.Acos gives a result in [0, π], and NaN outside [-1, 1].
                        dResult = System.Math.Acos(dCoefficient);
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    else
                    {
                        dCoefficient = System.Convert.ToDouble(procedureCalculate(sArgument));
                        dResult = System.Math.Acos(dCoefficient);
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    sOut = sOut.Replace(sReplaced, sReplacement);
                }
                // Continue by working only with the Argumented Tangent.
                while (sOut.Contains(sArctan))
                {
                    nfb = sOut.IndexOf(sArctan);
                    sArgument = pGetArg(sOut, nfb);
                    sReplaced = sArctan + cLeftBracket + sArgument + cRightBracket;
                    if (pIsArithmetic(sArgument))
                    {
                        dCoefficient = System.Convert.ToDouble(pArithmeticsCalculate(sArgument));
                        // Math.Atan accepts any real argument and returns a value strictly between
                        // −π/2 and π/2.
                        dResult = System.Math.Atan(dCoefficient);
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    else
                    {
                        dCoefficient = System.Convert.ToDouble(procedureCalculate(sArgument));
                        dResult = System.Math.Atan(dCoefficient);
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    sOut = sOut.Replace(sReplaced, sReplacement);
                }
                // Continue by working only with the Argumented Cotangent.
                while (sOut.Contains(sArcctg))
                {
                    nfb = sOut.IndexOf(sArcctg);
                    sArgument = pGetArg(sOut, nfb);
                    sReplaced = sArcctg + cLeftBracket + sArgument + cRightBracket;
                    if (pIsArithmetic(sArgument))
                    {
                        dCoefficient = System.Convert.ToDouble(pArithmeticsCalculate(sArgument));
                        // Computed as atan(1/x): 1 gives π/4, -1 gives −π/4, and 0 gives atan(+∞)
                        // = π/2. So a negative argument yields a negative angle.
                        dResult = System.Math.Atan(dOne / dCoefficient);
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    else
                    {
                        dCoefficient = System.Convert.ToDouble(procedureCalculate(sArgument));
                        dResult = System.Math.Atan(dOne / dCoefficient);
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    sOut = sOut.Replace(sReplaced, sReplacement);
                }
                // Continue by working only with the Argumented Secant.
                while (sOut.Contains(sArcsec))
                {
                    nfb = sOut.IndexOf(sArcsec);
                    sArgument = pGetArg(sOut, nfb);
                    sReplaced = sArcsec + cLeftBracket + sArgument + cRightBracket;
                    if (pIsArithmetic(sArgument))
                    {
                        dCoefficient = System.Convert.ToDouble(pArithmeticsCalculate(sArgument));
                        // Computed as acos(1/x), defined for |x| ≥ 1. 2 gives acos 0.5 = π/3, and
                        // |x| < 1 gives NaN.
                        dResult = System.Math.Acos(dOne / dCoefficient);
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    else
                    {
                        dCoefficient = System.Convert.ToDouble(procedureCalculate(sArgument));
                        dResult = System.Math.Acos(dOne / dCoefficient);
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    sOut = sOut.Replace(sReplaced, sReplacement);
                }
                // Continue by working only with the Argumented Cosecant.
                while (sOut.Contains(sArccsc))
                {
                    nfb = sOut.IndexOf(sArccsc);
                    sArgument = pGetArg(sOut, nfb);
                    sReplaced = sArccsc + cLeftBracket + sArgument + cRightBracket;
                    if (pIsArithmetic(sArgument))
                    {
                        dCoefficient = System.Convert.ToDouble(pArithmeticsCalculate(sArgument));
                        // Computed as asin(1/x): 2 gives π/6, and |x| < 1 gives NaN.
                        dResult = System.Math.Asin(dOne / dCoefficient);
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    else
                    {
                        dCoefficient = System.Convert.ToDouble(procedureCalculate(sArgument));
                        dResult = System.Math.Asin(dOne / dCoefficient);
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    sOut = sOut.Replace(sReplaced, sReplacement);
                }
                // Continue by working only with the Sine.
                while (sOut.Contains(sSin))
                {
                    nfb = sOut.IndexOf(sSin);
                    sArgument = pGetArg(sOut, nfb);
                    sReplaced = sSin + cLeftBracket + sArgument + cRightBracket;
                    if (pIsArithmetic(sArgument))
                    {
                        dCoefficient = System.Convert.ToDouble(pArithmeticsCalculate(sArgument));
                        // Math.Sin takes its argument in radians.
                        dResult = System.Math.Sin(dCoefficient);
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    else
                    {
                        dCoefficient = System.Convert.ToDouble(procedureCalculate(sArgument));
                        dResult = System.Math.Sin(dCoefficient);
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    sOut = sOut.Replace(sReplaced, sReplacement);
                }
                // Continue by working only with the Cosine.
                while (sOut.Contains(sCos))
                {
                    nfb = sOut.IndexOf(sCos);
                    sArgument = pGetArg(sOut, nfb);
                    sReplaced = sCos + cLeftBracket + sArgument + cRightBracket;
                    if (pIsArithmetic(sArgument))
                    {
                        dCoefficient = System.Convert.ToDouble(pArithmeticsCalculate(sArgument));
                        // Math.Cos takes radians.
                        dResult = System.Math.Cos(dCoefficient);
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    else
                    {
                        dCoefficient = System.Convert.ToDouble(procedureCalculate(sArgument));
                        dResult = System.Math.Cos(dCoefficient);
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    sOut = sOut.Replace(sReplaced, sReplacement);
                }
                // Continue by working only with the Tangent.
                while (sOut.Contains(sTan))
                {
                    nfb = sOut.IndexOf(sTan);
                    sArgument = pGetArg(sOut, nfb);
                    sReplaced = sTan + cLeftBracket + sArgument + cRightBracket;
                    if (pIsArithmetic(sArgument))
                    {
                        dCoefficient = System.Convert.ToDouble(pArithmeticsCalculate(sArgument));
                        // Math.Tan takes radians. Near π/2 the floating-point result is very large
                        // rather than infinite, because π/2 is not exactly representable.
                        dResult = System.Math.Tan(dCoefficient);
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    else
                    {
                        dCoefficient = System.Convert.ToDouble(procedureCalculate(sArgument));
                        dResult = System.Math.Tan(dCoefficient);
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    sOut = sOut.Replace(sReplaced, sReplacement);
                }
                // Continue by working only with the Cotangent.
                while (sOut.Contains(sCtg))
                {
                    nfb = sOut.IndexOf(sCtg);
                    sArgument = pGetArg(sOut, nfb);
                    sReplaced = sCtg + cLeftBracket + sArgument + cRightBracket;
                    if (pIsArithmetic(sArgument))
                    {
                        dCoefficient = System.Convert.ToDouble(pArithmeticsCalculate(sArgument));
                        // Cotangent as the reciprocal of Math.Tan, which gives infinity at 0.
                        dResult = dOne / System.Math.Tan(dCoefficient);
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    else
                    {
                        dCoefficient = System.Convert.ToDouble(procedureCalculate(sArgument));
                        dResult = dOne / System.Math.Tan(dCoefficient);
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    sOut = sOut.Replace(sReplaced, sReplacement);
                }
                // Continue by working only with the Secant.
                while (sOut.Contains(sSec))
                {
                    nfb = sOut.IndexOf(sSec);
                    sArgument = pGetArg(sOut, nfb);
                    sReplaced = sSec + cLeftBracket + sArgument + cRightBracket;
                    if (pIsArithmetic(sArgument))
                    {
                        dCoefficient = System.Convert.ToDouble(pArithmeticsCalculate(sArgument));
                        // Secant as the reciprocal of Math.Cos.
                        dResult = dOne / System.Math.Cos(dCoefficient);
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    else
                    {
                        dCoefficient = System.Convert.ToDouble(procedureCalculate(sArgument));
                        dResult = dOne / System.Math.Cos(dCoefficient);
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    sOut = sOut.Replace(sReplaced, sReplacement);
                }
                // Continue by working only with the Cosecant.
                while (sOut.Contains(sCsc))
                {
                    nfb = sOut.IndexOf(sCsc);
                    sArgument = pGetArg(sOut, nfb);
                    sReplaced = sCsc + cLeftBracket + sArgument + cRightBracket;
                    if (pIsArithmetic(sArgument))
                    {
                        dCoefficient = System.Convert.ToDouble(pArithmeticsCalculate(sArgument));
                        // Cosecant as the reciprocal of Math.Sin, which gives infinity at 0.
                        dResult = dOne / System.Math.Sin(dCoefficient);
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    else
                    {
                        dCoefficient = System.Convert.ToDouble(procedureCalculate(sArgument));
                        dResult = dOne / System.Math.Sin(dCoefficient);
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    sOut = sOut.Replace(sReplaced, sReplacement);
                }
                // Continue by working only with the Floor Number.
                while (sOut.Contains(sFloor))
                {
                    nfb = sOut.IndexOf(sFloor);
                    sArgument = pGetArg(sOut, nfb);
                    sReplaced = sFloor + cLeftBracket + sArgument + cRightBracket;
                    if (pIsArithmetic(sArgument))
                    {
                        dCoefficient = System.Convert.ToDouble(pArithmeticsCalculate(sArgument));
                        // Math.Floor rounds toward negative infinity: 2.7 gives 2, and -2.5 gives
                        // -3.
                        dResult = System.Math.Floor(dCoefficient);
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    else
                    {
                        dCoefficient = System.Convert.ToDouble(procedureCalculate(sArgument));
                        dResult = System.Math.Floor(dCoefficient);
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    sOut = sOut.Replace(sReplaced, sReplacement);
                }
                // Continue by working only with the Absolut Number.
                while (sOut.Contains(sAbs))
                {
                    nfb = sOut.IndexOf(sAbs);
                    sArgument = pGetArg(sOut, nfb);
                    sReplaced = sAbs + cLeftBracket + sArgument + cRightBracket;
                    if (pIsArithmetic(sArgument))
                    {
                        dCoefficient = System.Convert.ToDouble(pArithmeticsCalculate(sArgument));
                        // Math.Abs drops the sign, so -4.5 gives 4.5.
                        dResult = System.Math.Abs(dCoefficient);
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    else
                    {
                        dCoefficient = System.Convert.ToDouble(procedureCalculate(sArgument));
                        dResult = System.Math.Abs(dCoefficient);
                        sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    }
                    sOut = sOut.Replace(sReplaced, sReplacement);
                }
                // Continue by working only with the Factorial.
                while (sOut.Contains(sFactorial))
                {
                    // LastIndexOf takes the rightmost factorial sign. Its operand is the text just
                    // before it, found by scanning leftwards from lngStepBack.
                    lngFactorial = sOut.LastIndexOf(sFactorial);
                    lngStepBack = lngFactorial - 1;
                    // A right bracket before the sign means the operand is a bracketed group,
                    // including the brackets produced by earlier replacements.
                    sCharacter = sOut.Substring(lngStepBack, 1);
                    if (sCharacter == cRightBracket)
                    {
                        // The counter starts at -1 for the closing bracket already seen, goes down
                        // for each further right bracket and up for each left one, and reaches 0
                        // at the matching left bracket. The operand then runs from that bracket up
                        // to the sign.
                        lngBracketIndex = -1;
                        while (lngStepBack > 0)
                        {
                            lngStepBack += -1;
                            sCharacter = sOut.Substring(lngStepBack, 1);
                            if (sCharacter == cLeftBracket)
                            {
                                lngBracketIndex += 1;
                            }
                            if (sCharacter == cRightBracket)
                            {
                                lngBracketIndex += -1;
                            }
                            if (lngBracketIndex == 0)
                            {
                                sRow1 = sOut.Substring(lngStepBack, lngFactorial - lngStepBack);
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Otherwise the scan moves left until an operator ends the operand.
                        // Reaching index 0 without one makes everything before the sign the
                        // operand.
                        while (lngStepBack >= 0)
                        {
                            if (lngStepBack == 0)
                            {
                                sRow1 = sOut.Substring(0, lngFactorial);
                                break;
                            }
                            lngStepBack += -1;
                            sCharacter = sOut.Substring(lngStepBack, 1);
                            // Multiply, divide, remainder, semicolon and left bracket each close
                            // the operand, which then starts one character to their right.
                            if (sCharacter == cMultiply || sCharacter == cDivide || sCharacter == sRemainder || sCharacter == sSemicolon || sCharacter == cLeftBracket)
                            {
                                lngStepBack += 1;
                                sRow1 = sOut.Substring(lngStepBack, lngFactorial - lngStepBack);
                                break;
                            }
                            // For plus or minus the code looks one character further left. If that
                            // character is sExp, the sign belongs to a number in exponent form and
                            // the scan continues. Otherwise the operand starts just after the
                            // sign, and the sign stays outside it.
                            if (sCharacter == cPlus || sCharacter == cMinus)
                            {
                                // A sign at index 0 is left out, and the operand starts at 1.
                                if (lngStepBack == 0)
                                {
                                    lngStepBack = 1;
                                    sRow1 = sOut.Substring(1, lngFactorial - 1);
                                    break;
                                }
                                lngStepBack += -1;
                                // A sign at index 1 leaves one character before it, and the
                                // operand starts at 2 without that character being tested.
                                if (lngStepBack == 0)
                                {
                                    lngStepBack = 2;
                                    sRow1 = sOut.Substring(2, lngFactorial - 2);
                                    break;
                                }
                                sCharacter = sOut.Substring(lngStepBack, 1);
                                if (sCharacter != sExp)
                                {
                                    // lngStepBack points one before the sign here, so adding 2
                                    // lands on the first character after the sign.
                                    lngStepBack += 2;
                                    sRow1 = sOut.Substring(lngStepBack, lngFactorial - lngStepBack);
                                    break;
                                }
                            }
                        }
                    }
                    sReplaced = sRow1 + sFactorial;
                    // The operand is evaluated like any argument: in one step when pIsArithmetic
                    // accepts it, otherwise recursively.
                    if (pIsArithmetic(sRow1))
                    {
                        dFirstArgument = System.Convert.ToDouble(pArithmeticsCalculate(sRow1));
                    }
                    else
                    {
                        dFirstArgument = System.Convert.ToDouble(procedureCalculate(sRow1));
                    }
                    // The operand is floored, so 3.7 counts as 3.
                    dCoefficient = System.Math.Floor(dFirstArgument);
                    dResult = dOne;
                    // A negative operand sets the result to 0, which the loop cannot change
                    // because the count is already below 1. The test below then turns that 0 into
                    // sNaN. Positive input never yields 0: 171! overflows to infinity rather
                    // than to zero.
                    if (dCoefficient < dZero)
                    {
                        dResult = dZero;
                    }
                    // Multiplies n, n−1 and so on down to 2: 5 gives 5·4·3·2 = 120, while 0 and 1
                    // skip the loop and give 1.
                    while (dCoefficient > dOne)
                    {
                        dResult = dResult * dCoefficient;
                        dCoefficient += -dOne;
                    }
                    if (dResult == dZero)
                    {
                        return sNaN;
                    }
                    sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    // The result is spliced in by index, which replaces only this occurrence. s1
                    // holds everything before the operand's first character, and s2 everything
                    // after the sign's position.
                    s1 = sOut.Substring(0, lngStepBack);
                    s2 = sOut.Substring(lngFactorial + 1);
                    sOut = s1 + sReplacement + s2;
                }

                // Start by working only with the Power.
                while (sOut.Contains(sPow))
                {
                    // LastIndexOf takes the rightmost power sign, so a chain is grouped from the
                    // right. In 2 to the 3 to the 2, the right-hand power becomes 9 first and then
                    // 2 to the 9 gives 512. Because this loop finishes before the remainder loop,
                    // powers are resolved before remainders.
                    lngFactorial = sOut.LastIndexOf(sPow);
                    lngStepForward = lngFactorial + 1;
                    // The exponent is read to the right of the sign. It is a bracketed group when
                    // the next character is a left bracket, and otherwise runs up to the next
                    // operator.
                    sCharacter = sOut.Substring(lngStepForward, 1);
                    if (sCharacter == cLeftBracket)
                    {
                        // The counter starts at 1 for the opening bracket and ends the scan at 0,
                        // on the matching right bracket. sRow2 then includes both brackets, and
                        // lngStepForward points at the closing one.
                        lngBracketIndex = 1;
                        while (lngStepForward < sOut.Length - 1)
                        {
                            lngStepForward += 1;
                            sCharacter = sOut.Substring(lngStepForward, 1);
                            if (sCharacter == cLeftBracket)
                            {
                                lngBracketIndex += 1;
                            }
                            if (sCharacter == cRightBracket)
                            {
                                lngBracketIndex += -1;
                            }
                            if (lngBracketIndex == 0)
                            {
                                sRow2 = sOut.Substring(lngFactorial + 1, lngStepForward - lngFactorial);
                                break;
                            }
                        }
                    }
                    else
                    {
                        // The scan steps past the character right after the sign before testing
                        // anything, so that first character is never tested and a leading minus
                        // stays in the exponent.
                        while (lngStepForward <= sOut.Length - 1)
                        {
                            if (lngStepForward == sOut.Length - 1)
                            {
                                // Reaching the last character makes the rest of the text the
                                // exponent, and lngStepForward stays on that last index, so s2
                                // becomes empty.
                                sRow2 = sOut.Substring(lngFactorial + 1);
                                break;
                            }
                            lngStepForward += 1;
                            sCharacter = sOut.Substring(lngStepForward, 1);
                            // The character after sExp is skipped, so a number in exponent form,
                            // which Convert.ToString may produce for large or small values, is not
                            // cut at its exponent sign.
                            if (sCharacter == sExp)
                            {
                                lngStepForward += 1;
                            }
                            else if (sCharacter == cPlus || sCharacter == cMinus || sCharacter == cMultiply || sCharacter == cDivide || sCharacter == sRemainder || sCharacter == sSemicolon || sCharacter == cRightBracket)
                            {
                                // Any of the listed characters ends the exponent. Stepping back
                                // leaves lngStepForward on the exponent's last character, which
                                // the splice below relies on.
                                lngStepForward += -1;
                                sRow2 = sOut.Substring(lngFactorial + 1, lngStepForward - lngFactorial);
                                break;
                            }
                        }
                    }
                    // The base is found by the same backward scan as the factorial operand,
                    // including the bracket-matching branch.
                    lngStepBack = lngFactorial - 1;
                    sCharacter = sOut.Substring(lngStepBack, 1);
                    if (sCharacter == cRightBracket)
                    {
                        lngBracketIndex = -1;
                        while (lngStepBack > 0)
                        {
                            lngStepBack += -1;
                            sCharacter = sOut.Substring(lngStepBack, 1);
                            if (sCharacter == cLeftBracket)
                            {
                                lngBracketIndex += 1;
                            }
                            if (sCharacter == cRightBracket)
                            {
                                lngBracketIndex += -1;
                            }
                            if (lngBracketIndex == 0)
                            {
                                sRow1 = sOut.Substring(lngStepBack, lngFactorial - lngStepBack);
                                break;
                            }
                        }
                    }
                    else
                    {
                        while (lngStepBack >= 0)
                        {
                            if (lngStepBack == 0)
                            {
                                sRow1 = sOut.Substring(0, lngFactorial);
                                break;
                            }
                            lngStepBack += -1;
                            sCharacter = sOut.Substring(lngStepBack, 1);
                            // The same stopping characters as in the factorial scan, so the base
                            // begins right after any of them.
                            if (sCharacter == cMultiply || sCharacter == cDivide || sCharacter == sRemainder || sCharacter == sSemicolon || sCharacter == cLeftBracket)
                            {
                                lngStepBack += 1;
                                sRow1 = sOut.Substring(lngStepBack, lngFactorial - lngStepBack);
                                break;
                            }
                            // A plus or minus normally ends the left operand and stays outside it.
                            // So -2^2 keeps the "-" in s1 and becomes -(4), and 5-2^2
                            // becomes 5-(4).
                            if (sCharacter == cPlus || sCharacter == cMinus)
                            {
                                // A sign at index 0 is left out of the operand and kept in
                                // s1.
                                if (lngStepBack == 0)
                                {
                                    lngStepBack = 1;
                                    sRow1 = sOut.Substring(1, lngFactorial - 1);
                                    break;
                                }
                                lngStepBack += -1;
                                if (lngStepBack == 0)
                                {
                                    lngStepBack = 2;
                                    sRow1 = sOut.Substring(2, lngFactorial - 2);
                                    break;
                                }
                                sCharacter = sOut.Substring(lngStepBack, 1);
                                if (sCharacter != sExp)
                                {
                                    lngStepBack += 2;
                                    sRow1 = sOut.Substring(lngStepBack, lngFactorial - lngStepBack);
                                    break;
                                }
                            }
                        }
                    }
                    sReplaced = sRow1 + sPow + sRow2;
                    // The base and the exponent are each evaluated in one step or recursively, and
                    // then combined by the cases below.
                    if (pIsArithmetic(sRow1))
                    {
                        dFirstArgument = System.Convert.ToDouble(pArithmeticsCalculate(sRow1));
                    }
                    else
                    {
                        dFirstArgument = System.Convert.ToDouble(procedureCalculate(sRow1));
                    }
                    if (pIsArithmetic(sRow2))
                    {
                        dSecondArgument = System.Convert.ToDouble(pArithmeticsCalculate(sRow2));
                    }
                    else
                    {
                        dSecondArgument = System.Convert.ToDouble(procedureCalculate(sRow2));
                    }

                    // A zero exponent gives 1 for any base. Testing it first also keeps the
                    // 1/dSecondArgument in the next branch from dividing by zero.
                    if (dSecondArgument == dZero)
                    {
                        dResult = dOne;
                    }
                    else if (System.Math.Abs(dSecondArgument) < dOne && dFirstArgument < dZero)
                    {
                        // Math.Pow returns NaN for a negative base with a fractional exponent, so
                        // the exponent is treated as a root here. It passes only when |1/exponent|
                        // modulo 2 lies within dTolerance of 1, and the sign is then moved outside.
                        // For exponent 1/3: 1/(1/3) is 3, 3 % 2 is 1, and |1 − 1| is 0, so
                        // (−8)^(1/3) becomes −(8^(1/3)) = −2, and (−8)^(−1/3) likewise −0.5. For
                        // exponent 0.5: 1/0.5 is 2, 2 % 2 is 0, and |0 − 1| is 1, so the call
                        // returns sNaN.
                        dThirdArgument = System.Math.Abs(System.Math.Abs(dOne / dSecondArgument) % dTwo - dOne);
                        // A reciprocal computed from a typed decimal need not land exactly on an
                        // odd integer, so the test allows a dTolerance margin instead of demanding
                        // equality.
                        if (dThirdArgument < dTolerance)
                        {
                            dResult = -System.Math.Pow(-dFirstArgument, dSecondArgument);
                        }
                        else
                        {
                            return sNaN;
                        }
                    }
                    else
                    {
                        // All other cases go to Math.Pow. A negative base with a whole exponent
                        // works, so −2 to the 3 gives −8. A negative base with a fractional
                        // exponent of magnitude 1 or more, such as 1.5, gives NaN, which is
                        // written back as text.
                        dResult = System.Math.Pow(dFirstArgument, dSecondArgument);
                    }

                    sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    // Spliced by index like the factorial: s1 ends before the base, and s2 starts
                    // after the exponent's last character.
                    s1 = sOut.Substring(0, lngStepBack);
                    s2 = sOut.Substring(lngStepForward + 1);
                    sOut = s1 + sReplacement + s2;
                }
                // Start by working only with the Remainder.
                while (sOut.Contains(sRemainder))
                {
                    // Runs after the power loop, so a power next to a remainder sign is already a
                    // bracketed number here. The rightmost remainder sign is taken first.
                    lngFactorial = sOut.LastIndexOf(sRemainder);
                    lngStepForward = lngFactorial + 1;
                    sCharacter = sOut.Substring(lngStepForward, 1);
                    if (sCharacter == cLeftBracket)
                    {
                        lngBracketIndex = 1;
                        while (lngStepForward < sOut.Length - 1)
                        {
                            lngStepForward += 1;
                            sCharacter = sOut.Substring(lngStepForward, 1);
                            if (sCharacter == cLeftBracket)
                            {
                                lngBracketIndex += 1;
                            }
                            if (sCharacter == cRightBracket)
                            {
                                lngBracketIndex += -1;
                            }
                            if (lngBracketIndex == 0)
                            {
                                sRow2 = sOut.Substring(lngFactorial + 1, lngStepForward - lngFactorial);
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Unlike the power scan, this forward scan does not stop at a remainder
                        // sign. Since the rightmost sign was taken, none can follow it anyway.
                        while (lngStepForward <= sOut.Length - 1)
                        {
                            if (lngStepForward == sOut.Length - 1)
                            {
                                sRow2 = sOut.Substring(lngFactorial + 1);
                                break;
                            }
                            lngStepForward += 1;
                            sCharacter = sOut.Substring(lngStepForward, 1);
                            if (sCharacter == sExp)
                            {
                                lngStepForward += 1;
                            }
                            else if (sCharacter == cPlus || sCharacter == cMinus || sCharacter == cMultiply || sCharacter == cDivide || sCharacter == sSemicolon || sCharacter == cRightBracket)
                            {
                                lngStepForward += -1;
                                sRow2 = sOut.Substring(lngFactorial + 1, lngStepForward - lngFactorial);
                                break;
                            }
                        }
                    }
                    // The left operand is found by the same backward scan as in the power step,
                    // which does stop at an earlier remainder sign.
                    lngStepBack = lngFactorial - 1;
                    sCharacter = sOut.Substring(lngStepBack, 1);
                    if (sCharacter == cRightBracket)
                    {
                        lngBracketIndex = -1;
                        while (lngStepBack > 0)
                        {
                            lngStepBack += -1;
                            sCharacter = sOut.Substring(lngStepBack, 1);
                            if (sCharacter == cLeftBracket)
                            {
                                lngBracketIndex += 1;
                            }
                            if (sCharacter == cRightBracket)
                            {
                                lngBracketIndex += -1;
                            }
                            if (lngBracketIndex == 0)
                            {
                                sRow1 = sOut.Substring(lngStepBack, lngFactorial - lngStepBack);
                                break;
                            }
                        }
                    }
                    else
                    {
                        while (lngStepBack >= 0)
                        {
                            if (lngStepBack == 0)
                            {
                                sRow1 = sOut.Substring(0, lngFactorial);
                                break;
                            }
                            lngStepBack += -1;
                            sCharacter = sOut.Substring(lngStepBack, 1);
                            if (sCharacter == cMultiply || sCharacter == cDivide || sCharacter == sRemainder || sCharacter == sSemicolon || sCharacter == cLeftBracket)
                            {
                                lngStepBack += 1;
                                sRow1 = sOut.Substring(lngStepBack, lngFactorial - lngStepBack);
                                break;
                            }
                            if (sCharacter == cPlus || sCharacter == cMinus)
                            {
                                if (lngStepBack == 0)
                                {
                                    lngStepBack = 1;
                                    sRow1 = sOut.Substring(1, lngFactorial - 1);
                                    break;
                                }
                                lngStepBack += -1;
                                if (lngStepBack == 0)
                                {
                                    lngStepBack = 2;
                                    sRow1 = sOut.Substring(2, lngFactorial - 2);
                                    break;
                                }
                                sCharacter = sOut.Substring(lngStepBack, 1);
                                if (sCharacter != sExp)
                                {
                                    lngStepBack += 2;
                                    sRow1 = sOut.Substring(lngStepBack, lngFactorial - lngStepBack);
                                    break;
                                }
                            }
                        }
                    }
                    sReplaced = sRow1 + sRemainder + sRow2;
                    // Both operands are evaluated in one step or recursively, as elsewhere.
                    if (pIsArithmetic(sRow1))
                    {
                        dFirstArgument = System.Convert.ToDouble(pArithmeticsCalculate(sRow1));
                    }
                    else
                    {
                        dFirstArgument = System.Convert.ToDouble(procedureCalculate(sRow1));
                    }
                    if (pIsArithmetic(sRow2))
                    {
                        dSecondArgument = System.Convert.ToDouble(pArithmeticsCalculate(sRow2));
                    }
                    else
                    {
                        dSecondArgument = System.Convert.ToDouble(procedureCalculate(sRow2));
                    }
                    // The C# % operator on doubles keeps the sign of the dividend: 7 and 3 give 1,
                    // -7 and 3 give -1, 7.5 and 2 give 1.5, and a divisor of 0 gives NaN.
                    dResult = dFirstArgument % dSecondArgument;
                    sReplacement = cLeftBracket + System.Convert.ToString(dResult) + cRightBracket;
                    // Spliced by index, so only this occurrence is replaced, and the loop repeats
                    // while any remainder sign is left.
                    s1 = sOut.Substring(0, lngStepBack);
                    s2 = sOut.Substring(lngStepForward + 1);
                    sOut = s1 + sReplacement + s2;
                }
                // Whatever text remains after all rewriting is evaluated by pArithmeticsCalculate,
                // and its text result is returned unchanged.
                return pArithmeticsCalculate(sOut);
            }
        }
    }
}
