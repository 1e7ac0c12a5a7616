/*
 * Differentiates expression strings with respect to a variable name and evaluates purely numeric
 * strings, all by scanning characters against the form's single-symbol constants such as cPlus,
 * cMultiply, cLeftBracket and sExp. sDerivative splits a sum at top-level signs,
 * sProductDerivative splits each term at top-level * and groups its factors, and
 * sProperProdDerivative applies the product rule, handing each factor to sFunctionDerivative.
 * pArithmeticsCalculate folds numeric groups and numeric sums: it resolves brackets, then * and /,
 * then + and -, and otherwise returns a number with an explicit sign. All three derivative methods
 * first call sRemoveExternalBrackets, and every scanner steps over a sign that follows sExp and
 * over whole bracket groups by counting depth. sReplaceDivide and sFinishDerivative are
 * stand-alone string rewrites.
 */
using System;
using System.Windows.Forms;

namespace QuadrupleIntegralCalculatorReal15Module1b
{
    public partial class Form1 : Form
    {
        // computes a purely arithmetic expression, innermost brackets first, and returns the result with its sign
        string pArithmeticsCalculate(string sIn)
        {
            // Works in stages on one string: brackets, sign pairs, * and /, sign pairs again, then
            // + and -, and finally a leading sign. Every operand is cut out together with its own
            // sign, and every partial result is written back with an explicit sign, so replacing a
            // span never leaves two numbers touching. For example, 2*(1+(3-1)) becomes 2*(1++2),
            // then 2*+3, then +6.
            double result, leftValue, rightValue;
            string inner, right, left, piece;
            string expression = sIn; // assign the string which is being processed to an internal variable in order to simplify syntax
            int position, start, end;
            //
            if (expression.Contains(sNaN))
            {
                // Text already holding sNaN or sInfinity gives sNaN without being parsed.
                return sNaN;
            }
            if (expression.Contains(sInfinity))
            {
                return sNaN;
            }

            // Taking the last ( means no other ( lies between it and the next ), so that ) is its
            // match. The bracket content is evaluated by a recursive call and spliced back as a
            // signed number.
            while (expression.Contains(cLeftBracket))
            {
                //find the index of the last left bracket
                position = expression.LastIndexOf(cLeftBracket);
                //truncate the expression, the last left bracket is now at the beginning of the string
                inner = expression.Substring(position);
                //find the matching right bracket
                end = position + inner.IndexOf(cRightBracket);
                //compute the subexpression inside brackets
                inner = pArithmeticsCalculate(expression.Substring(position + 1, end - position - 1));
                //convert the computed string to a double
                result = Convert.ToDouble(inner);
                //replace the subexpression with its computed string
                expression = expression.Substring(0, position) + inner + expression.Substring(end + 1);
            }

            //remove double minuses
            while (expression.Contains(cMinus + cMinus))
            {
                // Substitution can put two signs side by side; for example, 1-(-2) became 1--2
                // above and is turned into 1+2 here.
                expression = expression.Replace(cMinus + cMinus, cPlus);
            }
            while (expression.Contains(cPlus + cPlus))
            {
                expression = expression.Replace(cPlus + cPlus, cPlus);
            }
            while (expression.Contains(cPlus + cMinus))
            {
                expression = expression.Replace(cPlus + cMinus, cMinus);
            }
            while (expression.Contains(cMinus + cPlus))
            {
                expression = expression.Replace(cMinus + cPlus, cMinus);
            }

            //loop while there are multiplications and divisions remaining unprocessed
            while (expression.Contains(cMultiply) || expression.Contains(cDivide))
            {
                //initialize temporary variables
                result = 0; leftValue = 0; rightValue = 0;
                // The temporaries are reset on each pass because every pass handles exactly one *
                // or / and then rewrites the whole string.
                inner = string.Empty; right = string.Empty; left = string.Empty; piece = string.Empty;
                position = 0; end = 0;
                int multiplyIndex;
                int divideIndex;
                //find the index of the first occurrence of * or / symbol
                multiplyIndex = expression.IndexOf(cMultiply);
                divideIndex = expression.IndexOf(cDivide);
                // This chooses the leftmost of * and / so that both are applied left to right. For
                // example, in 8/2*2 the / at index 1 wins over the * at index 3, giving 4*2 and
                // then 8. If the * index is -1 or 0, the / index is used.
                if (multiplyIndex > 0)
                {
                    if (divideIndex > 0)
                    {
                        if (multiplyIndex < divideIndex)
                        {
                            position = multiplyIndex;
                        }
                        else
                        {
                            position = divideIndex;
                        }
                    }
                    else
                    {
                        position = multiplyIndex;
                    }
                }
                else
                {
                    position = divideIndex;
                }
                //create variable to store highest index of corresponding operand
                end = position + 1;
                // end finishes on the last character of the right operand. The first character
                // after the operator is never tested, so a sign there stays in the operand. The
                // scan stops before the next operator or at the last character of the string.
                while (end < expression.Length - 1)
                {
                    end++;
                    piece = expression.Substring(end, 1);
                    if (piece == sExp)
                    {
                        // Here the character after sExp is stepped over, so the exponent's own
                        // sign does not end the operand. In 2*1E-5 the right operand is 1E-5.
                        end++;
                        while (end < expression.Length - 1)
                        {
                            end++;
                            piece = expression.Substring(end, 1);
                            if (piece==cPlus || piece==cMinus || piece==cMultiply || piece==cDivide)
                            {
                                end--;
                                break;
                            }
                        }
                        break;
                    }
                    else if (piece == cPlus || piece == cMinus || piece == cMultiply || piece == cDivide)
                    {
                        end--;
                        break;
                    }
                }
                // store the second operand including the sign as string
                piece = expression.Substring(position + 1, end-position);
                // assign computed double
                rightValue = (Convert.ToDouble(piece)); // example: in 3*2 the second operand is 2
                // start walks back to the first character of the left operand. It stops just after
                // a * or /, and at a + or - it keeps that sign in the operand. For example, in
                // +1+2*3 the left operand is +2, and the text becomes +1+6.
                start = position;
                while (start > 0)
                {
                    start--;
                    left = expression.Substring(start, 1);
                    if (left == cMultiply || left == cDivide)
                    {
                        start++;
                        break;
                    }
                    else if (left == cPlus || left == cMinus)
                    {
                        // A + or - at index 0 is the operand's own sign. No break happens there,
                        // and the loop ends with start at 0.
                        if (start > 0)
                        {
                            start--;
                            left = expression.Substring(start, 1);
                            // This sign belongs to an exponent such as the - in 1E-5, so the walk
                            // continues left past the mantissa. A preceding + or - is kept in the
                            // operand; a preceding * or / is not.
                            if (left==sExp)
                            {
                                start--;
                                while (start > 0)
                                {
                                    start--;
                                    left = expression.Substring(start, 1);
                                    if (left == cPlus || left == cMinus || left == cMultiply || left == cDivide)
                                    {
                                        if (left==cMultiply || left==cDivide)
                                        {
                                            start++;
                                        }
                                        break;
                                    }
                                   
                                }
                            }
                            else
                            {
                                start++;
                            }
                            break;
                        }
                    }
                }
                //store the first operand including the sign as string
                piece = expression.Substring(start, position-start);
                //assign computed double
                leftValue = Convert.ToDouble(piece); //example: in 3*2 the first operand is 3
                //compute multiplication or division, assign back the result as string
                if (position == multiplyIndex)
                {
                    result = leftValue * rightValue;
                }
                else
                {
                    result = leftValue / rightValue;
                }
                // The left operand's sign was consumed with it, so the result needs its own. In
                // 2-3*4 the left operand is -3 and the product is -12, and the text becomes 2-12.
                if (result < 0)
                {
                    // Convert.ToString uses the current culture and writes very large or very
                    // small magnitudes in exponent notation, which the scans here handle through
                    // sExp.
                    piece = Convert.ToString(result);
                }
                else
                {
                    piece = cPlus + Convert.ToString(result);
                }
                // This rebuilds the string with the product in place of the span from start to
                // end.
                if (start>0)
                {
                    piece = expression.Substring(0, start) + piece;
                }
                if (end + 1 < expression.Length-1)
                {
                    piece = piece + expression.Substring(end + 1);
                }
                expression = piece;
            }
            // Signed results inserted by the loop above can meet another sign, so the sign pairs
            // are collapsed again before the additions.
            while (expression.Contains(cMinus + cMinus))
            {
                expression = expression.Replace(cMinus + cMinus, cPlus);
            }
            while (expression.Contains(cPlus + cPlus))
            {
                expression = expression.Replace(cPlus + cPlus, cPlus);
            }
            while (expression.Contains(cPlus + cMinus))
            {
                expression = expression.Replace(cPlus + cMinus, cMinus);
            }
            while (expression.Contains(cMinus + cPlus))
            {
                expression = expression.Replace(cMinus + cPlus, cMinus);
            }
            // A digit or a dot followed by a sign marks a binary + or -. A leading sign and a sign
            // after sExp are not matched, so the condition is false for a single signed number
            // such as -1E-5.
            while (
                expression.Contains(cZero + cPlus) ||
                expression.Contains(cZero + cMinus) ||
                expression.Contains(cOne + cPlus) ||
                expression.Contains(cOne + cMinus) ||
                expression.Contains(cTwo + cPlus) ||
                expression.Contains(cTwo + cMinus) ||
                expression.Contains(cThree + cPlus) ||
                expression.Contains(cThree + cMinus) ||
                expression.Contains(cFour + cPlus) ||
                expression.Contains(cFour + cMinus) ||
                expression.Contains(cFive + cPlus) ||
                expression.Contains(cFive + cMinus) ||
                expression.Contains(cSix + cPlus) ||
                expression.Contains(cSix + cMinus) ||
                expression.Contains(cSeven + cPlus) ||
                expression.Contains(cSeven + cMinus) ||
                expression.Contains(cEight + cPlus) ||
                expression.Contains(cEight + cMinus) ||
                expression.Contains(cNine + cPlus) ||
                expression.Contains(cNine + cMinus) ||
                expression.Contains(cDot + cPlus) ||
                expression.Contains(cDot + cMinus))
            {
                result = 0;
                leftValue = 0;
                rightValue = 0;
                inner = string.Empty;
                right = string.Empty;
                left = string.Empty;
                piece = string.Empty;
                position = 0;
                start = 0;
                int plusIndex = -1;
                int minusIndex = -1;
                // Each pattern that is found overwrites plusIndex. The chosen + is therefore the
                // first occurrence of the last-listed pattern present, not necessarily the
                // leftmost. Because each operand carries its own sign, any adjacent pair may be
                // added first: +1+2+3 becomes +1+5 and then +6.
                int found = expression.IndexOf(cZero + cPlus);
                if (found >= 0)
                {
                    plusIndex = found + 1;
                }
                found = expression.IndexOf(cOne + cPlus);
                if (found >= 0)
                {
                    plusIndex = found + 1;
                }
                found = expression.IndexOf(cTwo + cPlus);
                if (found >= 0)
                {
                    plusIndex = found + 1;
                }
                found = expression.IndexOf(cThree + cPlus);
                if (found >= 0)
                {
                    plusIndex = found + 1;
                }
                found = expression.IndexOf(cFour + cPlus);
                if (found >= 0)
                {
                    plusIndex = found + 1;
                }
                found = expression.IndexOf(cFive + cPlus);
                if (found >= 0)
                {
                    plusIndex = found + 1;
                }
                found = expression.IndexOf(cSix + cPlus);
                if (found >= 0)
                {
                    plusIndex = found + 1;
                }
                found = expression.IndexOf(cSeven + cPlus);
                if (found >= 0)
                {
                    plusIndex = found + 1;
                }
                found = expression.IndexOf(cEight + cPlus);
                if (found >= 0)
                {
                    plusIndex = found + 1;
                }
                found = expression.IndexOf(cNine + cPlus);
                if (found >= 0)
                {
                    plusIndex = found + 1;
                }
                found = expression.IndexOf(cDot + cPlus);
                if (found >= 0)
                {
                    plusIndex = found + 1;
                }
                int foundMinus = expression.IndexOf(cZero + cMinus);
                if (foundMinus >= 0)
                {
                    minusIndex = foundMinus + 1;
                }
                foundMinus = expression.IndexOf(cOne + cMinus);
                if (foundMinus >= 0)
                {
                    minusIndex = foundMinus + 1;
                }
                foundMinus = expression.IndexOf(cTwo + cMinus);
                if (foundMinus >= 0)
                {
                    minusIndex = foundMinus + 1;
                }
                foundMinus = expression.IndexOf(cThree + cMinus);
                if (foundMinus >= 0)
                {
                    minusIndex = foundMinus + 1;
                }
                foundMinus = expression.IndexOf(cFour + cMinus);
                if (foundMinus >= 0)
                {
                    minusIndex = foundMinus + 1;
                }
                foundMinus = expression.IndexOf(cFive + cMinus);
                if (foundMinus >= 0)
                {
                    minusIndex = foundMinus + 1;
                }
                foundMinus = expression.IndexOf(cSix + cMinus);
                if (foundMinus >= 0)
                {
                    minusIndex = foundMinus + 1;
                }
                foundMinus = expression.IndexOf(cSeven + cMinus);
                if (foundMinus >= 0)
                {
                    minusIndex = foundMinus + 1;
                }
                foundMinus = expression.IndexOf(cEight + cMinus);
                if (foundMinus >= 0)
                {
                    minusIndex = foundMinus + 1;
                }
                foundMinus = expression.IndexOf(cNine + cMinus);
                if (foundMinus >= 0)
                {
                    minusIndex = foundMinus + 1;
                }
                foundMinus = expression.IndexOf(cDot + cMinus);
                if (foundMinus >= 0)
                {
                    minusIndex = foundMinus + 1;
                }
                int signIndex;
                // A + is taken before a -. signIndex points at the operator, which also starts the
                // right operand.
                if (plusIndex > 0)
                {
                    signIndex = plusIndex;
                }
                else
                {
                    signIndex = minusIndex;
                }
                //find where the first operand starts
                position = signIndex;
                // This walks back to the start of the left operand and keeps its sign. If the sign
                // before a digit follows sExp, the walk continues to the previous + or - or to
                // index 0. For example, in 1E-5+2 the left operand is 1E-5.
                start = position;
                while (start > 0)
                {
                    start--;
                    left = expression.Substring(start, 1);
                    if (left == cMultiply || left == cDivide)
                    {
                        start++;
                        break;
                    }
                    else if (left == cPlus || left == cMinus)
                    {
                        if (start > 0)
                        {
                            start--;
                            left = expression.Substring(start, 1);
                            if (left == sExp)
                            {
                                start--;
                                if(start==0)
                                {
                                    break;
                                }
                                while (start>0)
                                {
                                    start--;
                                    left = expression.Substring(start, 1);
                                    if (left==cPlus || left == cMinus)
                                    {
                                        break;
                                    }
                                    if (start==0)
                                    {
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                start++;
                            }
                            break;
                        }

                    }
                }
                //store first operand including its sign as string
                piece = expression.Substring(start, position-start);
                leftValue = Convert.ToDouble(piece);
                //find where second operand ends
                position = signIndex;
                end = position + 1;
                // This scans to the last character before the next + or -, stepping over an
                // exponent's sign. For example, in 1-2 the right operand is -2 and the sum is -1.
                while (end < expression.Length - 1)
                {
                    end++;
                    right = expression.Substring(end, 1);
                    if (right == sExp)
                    {
                        end++;
                        while (end < expression.Length - 1)
                        {
                            end++;
                            right = expression.Substring(end, 1);
                            if (right == cPlus || right == cMinus)
                            {
                                end--;
                                break;
                            }
                        }
                        break;
                    }
                    else if (right == cPlus || right == cMinus)
                    {
                        end--;
                        break;
                    }
                }
                //store second operand with its sign as string
                right = expression.Substring(position, end - position + 1);
                //assign value of second operand as double
                rightValue = Convert.ToDouble(right);
                //compute the sum
                result = leftValue + rightValue;
                //reformat the sum as string
                if (result < 0)
                {
                    right = Convert.ToString(result);
                }
                else
                {
                    right = cPlus + Convert.ToString(result);
                }
                //recreate the resulting string
                if (start>0)
                {
                    right = expression.Substring(0, start) + right;
                }
                if (end + 1 < expression.Length - 1)
                {
                    right = right + expression.Substring(end + 1);
                }
                expression = right;
            }

            // The result always starts with a sign, so 6 is returned as +6. An empty string
            // reaching here makes Substring throw ArgumentOutOfRangeException.
            piece = expression.Substring(0, 1);
            if (piece == cMinus)
            {
                return expression;
            }else if (piece == cPlus)
            {
                return expression;
            }
            else
            {
                expression = cPlus + expression;
                return expression;
            }
        }

        #region
        #region
        /// <summary>
        /// Strips bracket pairs that enclose the whole string, repeating while one does. ((a+b))
        /// gives a+b, while (a)*(b) is returned unchanged because its first ( closes at index 2,
        /// before the end. The input must be non-empty and balanced, or Substring throws.
        /// </summary>
        private string sRemoveExternalBrackets(string sInput)
        {
            string sReturn = string.Empty;
            string text = sInput;
            string symbol;

            int position = 0;
            int length = text.Length;
            int depth;
            while (true)
            {
                symbol = text.Substring(position, 1);
                if (symbol != cLeftBracket)
                {
                    break;
                }
                // The depth count finds the ) matching the opening one, so nested pairs such as
                // (a*(b)) are skipped correctly.
                depth = 1;
                position++;
                while (depth > 0)
                {
                    symbol = text.Substring(position, 1);
                    if (symbol == cLeftBracket)
                    {
                        depth++;
                    }

                    if (symbol == cRightBracket)
                    {
                        depth--;
                        if (depth == 0)
                        {
                            break;
                        }
                    }
                    position++;
                }
                // position is the index of the matching ); only a match in the last place makes
                // the pair external.
                if (position < length - 1)
                {
                    // the first bracket closes before the end, so the brackets are not external
                    break;
                }

                // This drops the first and last characters, the matched pair, and checks the
                // shorter text again.
                text = text.Substring(1, length - 2);

                position = 0;
                length = text.Length;
            }

            sReturn = text;

            return sReturn;
        }

        /// <summary>
        /// Rewrites each division as multiplication by the divisor raised through sPow to (-1). For
        /// example, a/b becomes a*b followed by sPow and (-1), and a/(b+c)*d becomes a*(b+c) with
        /// sPow and (-1), then *d. The divisor runs from the character after the / to the next
        /// top-level + - * / or ), or to the end. Bracket groups and exponent signs are stepped
        /// over, and the text before the / is kept as it is.
        /// </summary>
        private string sReplaceDivide(string sInput)
        {
            string sReturn = string.Empty;
            string text;
            text = sInput;
            string before = string.Empty;
            string divisor = string.Empty;
            string after = string.Empty;

            int position;
            int length = text.Length;
            position = 0;
            //
            int divideAt;
            string symbol;
            for (; position < length; position++)
            {
                symbol = text.Substring(position, 1);
                if (symbol == cDivide)
                {
                    divideAt = position;
                    position++;
                    // A sign right after the slash belongs to the divisor and does not end it.
                    symbol = text.Substring(position, 1);
                    if (symbol == cPlus || symbol == cMinus)
                    {
                        position++;
                    }
                    for (; position < length; position++)
                    {
                        symbol = text.Substring(position, 1);
                        // After sExp, an exponent sign must not be taken as the end of the
                        // divisor.
                        if (symbol == sExp)
                        {
                            position++;
                            symbol = text.Substring(position, 1);
                            if (symbol == cPlus || symbol == cMinus)
                            {
                                position++;
                                symbol = text.Substring(position, 1);
                            }
                        }
                        int end;
                        // For a bracket group, position ends one past the matching ) and symbol is
                        // set to ), so the test below ends the divisor right after the group.
                        if (symbol == cLeftBracket)
                        {
                            int depth = 1;
                            position++;
                            while (depth > 0)
                            {
                                string inside = text.Substring(position, 1);
                                if (inside == cLeftBracket)
                                {
                                    depth++;
                                }
                                if (inside == cRightBracket)
                                {
                                    depth--;
                                    if (depth==0)
                                    {
                                        symbol = inside;
                                        position++;
                                        break;
                                    }
                                }
                                position++;
                            }
                        }
                        // A ) is left out of the divisor and kept in after; this covers both a
                        // divisor group and the ) that closes an enclosing bracket, as in (a/b).
                        // When the last character of the text is reached, it belongs to the
                        // divisor and after is empty.
                        if (symbol==cPlus || symbol == cMinus || symbol==cMultiply || symbol==cDivide ||symbol==cRightBracket ||position >= length - 1)
                        {
                            end = position;
                            before= text.Substring(0,divideAt );
                            if (symbol==cRightBracket)
                            {
                                divisor = text.Substring(divideAt + 1, end-divideAt - 1);
                                after = text.Substring(end);
                            }
                            else if (position == length-1)
                            {
                                divisor = text.Substring(divideAt + 1, end - divideAt);
                                after = string.Empty;
                            }
                            else
                            {
                                divisor = text.Substring(divideAt + 1, end - divideAt - 1);
                                after = text.Substring(end);
                            }
                            // A divisor with sPow after its first character is bracketed so the -1
                            // applies to the whole power. A divisor that starts with ( is already
                            // a group.
                            if (divisor.IndexOf(sPow)>0 && divisor.Substring(0,1)!=cLeftBracket)
                            {
                                divisor = cLeftBracket + divisor + cRightBracket + sPow + cLeftBracket + cMinus + cOne + cRightBracket;
                            }
                            else
                            {
                                divisor = divisor + sPow + cLeftBracket + cMinus + cOne + cRightBracket;
                            }
                            text = before + cMultiply + divisor + after;
                            // The new text adds one * before the divisor, so position lands on the
                            // divisor's last character. The outer loop's increment then resumes
                            // just after it, and the divisor just written is not rescanned.
                            position = before.Length + divisor.Length;
                            length = text.Length;
                            // Leaving the inner loop lets the outer loop look for the next / in
                            // the rewritten text.
                            break;
                        }
                    }
                }

            }
            sReturn = text;
            return sReturn;
        }

        /// <summary>
        /// Tidies a derivative string: each *1* becomes *, and a leading +, a trailing *1 and a
        /// leading 1* are dropped. For example, +1*x*1*y*1 becomes x*y.
        /// </summary>
        private string sFinishDerivative(string sInput)
        {
            string sReturn = sInput;
            // The loop body returns on its first pass, so a string shorter than two characters
            // comes back unchanged.
            while (sReturn.Length < 2)
            {
                return sReturn;
            }
            // Replace handles non-overlapping matches, so *1*1* needs a second pass to reach *.
            // The loop repeats until no *1* is left.
            while (sReturn.IndexOf(cMultiply+cOne+cMultiply)>=0)
            {
                sReturn = sReturn.Replace(cMultiply + cOne + cMultiply, cMultiply);
            }
            string part;
            part = sReturn.Substring(0, 1);
            if (part==cPlus)
            {
                sReturn = sReturn.Substring(1);
            }
            // The length checks keep at least one character; x*1 becomes x, but a bare *1 stays.
            if (sReturn.Length>2)
            {
                part = sReturn.Substring(sReturn.Length - 2);
                if (part == cMultiply + cOne)
                {
                    sReturn = sReturn.Substring(0, sReturn.Length - 2);
                }
            }
            if (sReturn.Length > 2)
            {
                part = sReturn.Substring(0, 2);
                if (part == cOne + cMultiply )
                {
                    sReturn = sReturn.Substring(2);
                }
            }
            return sReturn;
        }

        /// <summary>
        /// Differentiates a sum term by term with respect to stringX. It returns cZero when stringX
        /// does not occur, splits at + and - outside brackets, sends each term to
        /// sProductDerivative, and drops terms whose derivative is cZero. For x*x+3*x the terms are
        /// x*x and 3*x. If pIsArithmetic accepts 3, the second term gives +3, and the joined ++3
        /// pieces are reduced by the clean-up at the end.
        /// </summary>
        private string sDerivative(string sInput, string stringX)
        {
            string sReturn = string.Empty;
            string expression;
            string termDerivative; 
            string term; 
            string sum = string.Empty; 
            string result = string.Empty;
            string sign = string.Empty; 
            string symbol = string.Empty; 
            //
            expression = sInput;
            if (expression.IndexOf(stringX) < 0)
            {
                result = cZero;
                return result;
            }

            expression = sRemoveExternalBrackets(expression);

            // A leading sign is not a separator; it is kept as the first term's sign.
            int start = 0;
            symbol = expression.Substring(start, 1);
            if (symbol == cPlus || symbol == cMinus)
            {
                start++;
                sign = symbol;
            }
            else
            {
                sign = string.Empty;
            }
            int termStart = start;

            int position; 
            int length; 
            int depth;
            for (position = start, length = expression.Length; position <= length - 1; position++)
            {
                symbol = expression.Substring(position, 1);
                // Stepping over the sign after sExp keeps 1E-5 inside one term.
                if (symbol == sExp)
                {
                    position++;
                    symbol = expression.Substring(position, 1);
                    if (symbol == cPlus || symbol == cMinus)
                    {
                        position++;
                        symbol = expression.Substring(position, 1);
                    }
                }
                // The whole bracket group is skipped, and position is left on its matching ), so
                // signs inside brackets do not split terms.
                if (symbol == cLeftBracket)
                {
                    depth = 1;
                    position++;
                    while (depth > 0)
                    {
                        symbol = expression.Substring(position, 1);
                        if (symbol == cLeftBracket)
                        {
                            depth++;
                        }

                        if (symbol == cRightBracket)
                        {
                            depth--;
                            if (depth == 0)
                            {
                                break;
                            }
                        }
                        position++;
                    }
                }
                // A top-level sign ends the current term and becomes the sign of the next one.
                if (symbol == cPlus || symbol == cMinus)
                {
                    term = expression.Substring(termStart, position - termStart);
                    termDerivative = sProductDerivative(term, stringX);
                    // A term whose derivative is cZero is left out together with its sign.
                    if (termDerivative != cZero)
                    {
                        sum = sum + sign + termDerivative;
                    }
                    termStart = position + 1;
                    sign = symbol;
                }
            }

            // After the loop, position normally equals the length, so this takes the text after
            // the last top-level sign.
            term = expression.Substring(termStart, position - termStart);
            termDerivative = sProductDerivative(term, stringX);

            // If the last term contributes nothing, the result is the accumulated sum, which is
            // empty when no earlier term contributed either.
            if (termDerivative == cZero)
            {
                result = sum;
            }
            else
            {
                // The last term's sign is placed in front here, so joining with + below can
                // produce ++ or +-.
                termDerivative = sign + termDerivative;
                if (sum.Length==0)
                {
                    result = termDerivative;
                }
                else
                {
                    result = sum + cPlus + termDerivative;
                    if (result.Length ==0)
                    {
                        result = cZero;
                    }
                    else if(pIsArithmetic(result))
                    {
                        result = pArithmeticsCalculate(result);
                    }
                    else
                    {
                        while (result.IndexOf(cPlus+cPlus)>=0)
                        {
                            result = result.Replace(cPlus + cPlus, cPlus);
                        }
                        while (result.IndexOf(cPlus+cMinus) >= 0)
                        {
                            result = result.Replace(cPlus + cMinus, cMinus);
                        }
                    }
                }
            }

            sReturn = result;
            return sReturn;
        }

        /// <summary>
        /// Differentiates one product term. Factors split at top-level * are sorted into three
        /// groups: numericFactors (no stringX and accepted by pIsArithmetic), symbolicFactors
        /// (other factors without stringX) and variableFactors (factors containing stringX). The
        /// constant groups are then multiplied by the product-rule derivative of the variable
        /// group, and any factor equal to cZero makes the whole result cZero.
        /// </summary>
        private string sProductDerivative(string sInput, string stringX)
        {
            string sReturn = string.Empty;

            string expression = string.Empty;
            string variableFactors = string.Empty;
            string factor = string.Empty;
            string symbolicFactors = string.Empty;
            string numericFactors = string.Empty;
            string constantPart = string.Empty;
            string joiner = string.Empty;
            string product;
            expression = sInput;
            if (expression.IndexOf(stringX) < 0)
            {
                constantPart = cZero;
                return constantPart;
            }
            expression = sRemoveExternalBrackets(expression);

            int start = 0;
            string symbol;
            symbol = expression.Substring(start, 1);

            // The leading sign is not a factor separator; it is applied to the numeric group after
            // the scan.
            if (symbol == cPlus || symbol == cMinus)
            {
                start++;
                joiner = symbol;
            }
            else
            {
                joiner = string.Empty;
            }

            int factorStart = start;

            int position;
            int length;
            // This uses the same stepping over exponent signs and bracket groups as sDerivative,
            // so only top-level * splits factors.
            for (position = start, length = expression.Length; position <= length - 1; position++)
            {
                symbol = expression.Substring(position, 1);
                if (symbol == sExp)
                {
                    position++;
                    symbol = expression.Substring(position, 1);
                    if (symbol == cPlus || symbol == cMinus)
                    {
                        position++;
                        symbol = expression.Substring(position, 1);
                    }
                }
                if (symbol == cLeftBracket)
                {
                    int depth = 1;
                    position++;
                    while (depth > 0)
                    {
                        symbol = expression.Substring(position, 1);

                        if (symbol == cLeftBracket)
                        {
                            depth++;
                        }
                        if (symbol == cRightBracket)
                        {
                            depth--;
                            if (depth == 0)
                            {
                                break;
                            }
                        }
                        position++;
                    }
                }
                // Each group joins its factors with joiner, which is * from the second factor on,
                // so every group stays a product.
                if (symbol == cMultiply)
                {
                    // store the factor
                    factor = expression.Substring(factorStart, position - factorStart);
                    // A literal zero factor makes the whole term's derivative zero.
                    if (factor==cZero)
                    {
                        return cZero;
                    }
                    if (factor.IndexOf(stringX) < 0)
                    {
                        if (pIsArithmetic(factor))
                        {
                            if (numericFactors.Length > 0)
                            {
                                numericFactors = numericFactors + joiner + factor;
                            }
                            else
                            {
                                numericFactors = factor;
                            }
                        }
                        else if (symbolicFactors.Length>0)
                        {
                            symbolicFactors = symbolicFactors + joiner + factor;
                        }
                        else
                        {
                            symbolicFactors = factor;
                        }
                        factorStart = position + 1;
                        joiner = symbol;
                    }
                    else
                    {
                        if (variableFactors.Length > 0)
                        {
                            variableFactors = variableFactors + joiner + factor;
                        }
                        else
                        {
                            variableFactors = factor;
                        }
                        factorStart = position + 1;
                        joiner = symbol;
                    }
                }
            }

            // The text after the last top-level * is the final factor and is sorted the same way.
            factor = expression.Substring(factorStart, position - factorStart);
            if (factor == cZero)
            {
                return cZero;
            }
            if (factor.IndexOf(stringX)<0)
            {
                if (pIsArithmetic(factor))
                {
                    if(numericFactors.Length>0)
                    {
                        numericFactors = numericFactors + joiner + factor;
                    }
                    else
                    {
                        numericFactors = factor;
                    }
                }
                else if (symbolicFactors.Length > 0)
                {
                    symbolicFactors = symbolicFactors + joiner + factor;
                }
                else
                {
                    symbolicFactors = factor;
                }
                factorStart = position + 1;
                joiner = symbol;
            }
            else
            {
                if (variableFactors.Length > 0)
                {
                    variableFactors = variableFactors + joiner + factor;
                }
                else
                {
                    variableFactors = factor;
                }
                factorStart = position + 1;
                joiner = symbol;
            }
            // The leading sign is part of no factor above, so a minus joins the numeric factors.
            if (expression.Substring(0, 1) == cMinus)
            {
                if (numericFactors.Length > 0)
                {
                    numericFactors = cMinus + numericFactors;
                }
                else
                {
                    numericFactors = cMinus + cOne;
                }
            }
            // The numeric group is folded into one signed number; for example, -2*3 gives -6. A
            // result of +0 means the term vanishes.
            if (numericFactors.Length>0)
            {
                numericFactors = pArithmeticsCalculate(numericFactors);
                if(numericFactors == cPlus+cZero)
                {
                    return cZero;
                }
                else
                {
                    product = numericFactors + cMultiply;
                }
                if (symbolicFactors.Length > 0)
                {
                    if (symbolicFactors == cZero)
                    {
                        return cZero;
                    }
                    else
                    {
                        constantPart = numericFactors + cMultiply + symbolicFactors;
                    }

                    // When the variable group is exactly stringX its derivative is 1, so only the
                    // constant part is kept. With -2*x*y, if pIsArithmetic accepts 2 and rejects
                    // y, the result is -2*y.
                    if (variableFactors==stringX)
                    {
                        product = constantPart;
                    }
                    else
                    {
                        product = constantPart + cMultiply + sProperProdDerivative(variableFactors, stringX);
                    }
                }
                else if (variableFactors == stringX)
                {
                    product = numericFactors;
                }
                else
                {
                    product = numericFactors + cMultiply + sProperProdDerivative (variableFactors, stringX);
                }
            }
            else if (symbolicFactors.Length >0)
            {
                if(symbolicFactors==cZero)
                {
                    return cZero;
                }
                else if (variableFactors==stringX)
                {
                    product = symbolicFactors;
                }
                else
                {
                    product = symbolicFactors + cMultiply + sProperProdDerivative(variableFactors, stringX);
                }
            }
            else
            {
                product = sProperProdDerivative(variableFactors, stringX);
            }
            // A result that bIsSum reports as a sum is bracketed, so callers can place it next to
            // other factors or signs as one unit.
            if (bIsSum(product))
            {
                product = cLeftBracket + product + cRightBracket;
            }
            sReturn = product;
            return sReturn;
        }
        /// <summary>
        /// Applies the product rule to a *-separated product. Each top-level factor is replaced in
        /// turn by its derivative from sFunctionDerivative, passed through sCheckIfProduct, and the
        /// resulting products are joined with +. For x*y*z with D for that derivative, the result
        /// is D(x)*y*z+x*D(y)*z+x*y*D(z), bracketed if bIsSum reports a sum.
        /// </summary>
        private string sProperProdDerivative(string sInput, string stringX)
        {
            string sReturn = string.Empty;
            string expression = string.Empty;
            string factorDerivative = string.Empty;
            string before = string.Empty;
            string factor = string.Empty;
            string after = string.Empty;
            string sum = string.Empty;
            string symbol;
            expression = sInput;
            expression = sRemoveExternalBrackets(expression);
            if (expression.IndexOf(stringX) < 0)
            {
                sum = cZero;
                return sum;
            }
            int position;
            int length;
            position = 0;
            length = expression.Length;
            int previousStar;
            // currentStar holds the index of the last top-level * seen; 0 means none has been seen
            // yet.
            int currentStar = 0;
            int depth;
            for (; position < length; position++)
            {
                symbol = expression.Substring(position, 1);
                if (symbol == sExp)
                {
                    position++;
                    symbol = expression.Substring(position, 1);
                    if (symbol == cPlus || symbol == cMinus)
                    {
                        position++;
                        symbol = expression.Substring(position, 1);
                    }
                }
                if (symbol == cLeftBracket)
                {
                    depth = 1;
                    position++;
                    while (depth > 0)
                    {
                        string inside;
                        inside = expression.Substring(position, 1);
                        if (inside == cLeftBracket)
                        {
                            depth++;
                        }
                        if (inside == cRightBracket)
                        {
                            depth--;
                            if (depth == 0)
                            {
                                break;
                            }
                        }
                        position++;
                    }
                }

                if (symbol==cMultiply)
                {
                    previousStar = currentStar;
                    currentStar = position;
                    // before is everything left of the previous *, and after starts at the current
                    // *, so it begins with * and holds all later factors.
                    before = expression.Substring(0, previousStar);
                    after = expression.Substring(currentStar);
                    // With no earlier *, the factor runs from index 0 and there is nothing before
                    // it.
                    if (previousStar == 0)
                    {
                        factor = expression.Substring(previousStar, currentStar - previousStar);
                        factorDerivative = sFunctionDerivative(factor, stringX);

                        factorDerivative = sCheckIfProduct(factorDerivative);
                        sum = sum + cPlus + factorDerivative + after;
                    }
                    else
                    {
                        factor = expression.Substring(previousStar + 1, currentStar - (previousStar + 1));
                        factorDerivative = sFunctionDerivative(factor, stringX);

                        factorDerivative = sCheckIfProduct(factorDerivative);
                        sum = sum + cPlus + before + cMultiply + factorDerivative + after;
                    }
                }
            }
            // If no * was found, currentStar is still 0, so before is empty and the whole
            // expression is the single factor.
            before = expression.Substring(0, currentStar);

            symbol = expression.Substring(currentStar, 1);

            if (symbol == cMultiply)
            {
                factor = expression.Substring(currentStar + 1);
            }
            else
            {
                factor = expression.Substring(currentStar);
            }
            factorDerivative = sFunctionDerivative(factor, stringX);

            factorDerivative = sCheckIfProduct(factorDerivative);

            // No * is written between an empty before and the derivative, so a one-factor product
            // yields just its derivative.
            if (before.Length > 0)
            {
                sum = sum + cPlus + before + cMultiply + factorDerivative;
            }
            else
            {
                sum = sum + cPlus + before + factorDerivative;
            }
            // Each term was appended with a leading +, so the first one is removed here.
            symbol = sum.Substring(0, 1);

            if (symbol == cPlus)
            {
                sum = sum.Substring (1);
            }
            position = 0;
            length = sum.Length;
            for (; position < length; position++)
            {
                symbol = sum.Substring(position, 1);

                if (symbol == sExp)
                {
                    position++;
                    symbol = sum.Substring(position, 1);
                    if (symbol == cPlus || symbol == cMinus)
                    {
                        position++;
                        symbol = sum.Substring(position, 1);
                    }
                }
                if (symbol == cLeftBracket)
                {
                    depth = 1;
                    position++;
                    while (depth > 0)
                    {
                        string inside;
                        inside = sum.Substring(position, 1);
                        if (inside == cLeftBracket)
                        {
                            depth++;
                        }
                        if (inside == cRightBracket)
                        {
                            depth--;
                            if (depth == 0)
                            {
                                break;
                            }
                        }
                        position++;
                    }
                }
                if (symbol == cPlus || symbol == cMinus)
                {
                    break;
                }
            }
            // The sum is bracketed so a caller that multiplies it by constant factors, as
            // sProductDerivative does, keeps it as one factor.
            if (bIsSum(sum))
            {
                sum = cLeftBracket + sum + cRightBracket;

            }
            sReturn = sum;
            return sReturn;
        }
        #endregion
        #endregion
    }
}
