/*
 * Merges terms of an expression string that share the same non-numeric factors, and changes the
 * trailing integer of an expression. sGroupMembers runs sOpenBrackets and then sGroupMultipliers.
 * sGroupMultipliers splits each '+'/'-' term into three groups: numeric factors (those pIsArPow
 * accepts), other factors without stringX, and factors containing stringX. It rebuilds every term
 * in that order. sGroupMembers then repeatedly takes the first term, sums the coefficients of the
 * later terms whose factor key bProductGroupsAreEqual reports as equal, and starts a new pass on
 * the unmatched terms. sMinusRightOne and sAddRightNumber share one backward scan that splits off
 * a signed trailing integer and pass the arithmetic to pArithmeticsCalculate.
 */
using System;
using System.Windows.Forms;

namespace QuadrupleIntegralCalculatorReal15Module1b
{
    public partial class Form1 : Form
    {
        // ************************************************************
        // * Group multipliers if the higher power exists separately  *
        // ************************************************************
        private string sGroupMultipliers(string sInput, string stringX)
        {
            // Splits the input into '+'/'-' terms and each term into '*' factors at bracket depth
            // zero. It returns the terms joined by '+', each reordered as evaluated coefficient,
            // then factors without stringX, then factors with it. s1 gathers factors pIsArPow
            // accepts, s2 gathers other factors without stringX, and sGroupedpardexpr gathers
            // those containing stringX. n marks where the current factor starts. For the term
            // "2*x*3", pIsArPow decides whether "2" and "3" go to s1 or s2, while "x" always lands
            // in sGroupedpardexpr.
            string c, d, s;
            string sGroupedpardexpr = string.Empty, sOtherProds = string.Empty, sTemp = string.Empty, s1 = string.Empty, s2 = string.Empty;
            sGroupedpardexpr = sOtherProds = sTemp = s1 = s2 = string.Empty;
            c = sInput;
            int n, len = c.Length;
            // Strings shorter than three characters cannot hold two factors and an operator, so
            // they come back unchanged before sOpenAllPowers is applied.
            if (len < 3)
                return c;
            // len is read again because sOpenAllPowers may return text of a different length, and
            // every index below works on that returned text.
            c = sOpenAllPowers(c);
            len = c.Length;
            char ch, ch1; int i, j;
            n = i = j = 0;
            // A leading sign is consumed so it is not taken for the end of an empty first term. A
            // minus becomes the factor "(-1)" in the coefficient, and a plus is dropped.
            ch = c[i];
            if (ch == '+' || ch == '-')
            {
                if (ch == '-')
                    s1 = "(-1)";
                i++;
                n = i;
            }
            for (; i < len; i++)
            {
                ch = c[i];
                // After an exponent marker the next character, and a sign right after it, are
                // stepped over so that "1E-5" is not split at its minus. ch then holds the
                // character after the exponent sign.
                if (ch == 'E')
                {
                    i++;
                    ch = c[i];
                    if (ch == '+' || ch == '-')
                    {
                        i++;
                        ch = c[i];
                    }
                    // E+ or E- or E
                }
                // A bracket is skipped whole by counting depth in j, so signs and '*' inside it
                // never end a factor or term. The loop leaves i on the matching ')' and sets ch to
                // it. Brackets must be balanced, because the depth loop reads on until it finds
                // the match.
                if (ch == '(')
                {
                    j = 1;
                    i++;
                    while (j > 0)
                    {
                        ch1 = c[i];
                        if (ch1 == '(')
                            j++;
                        if (ch1 == ')')
                        {
                            j--;
                            if (j == 0)
                            {
                                ch = ch1;
                                break;
                            }
                        }
                        i++;
                    }
                }
                // A term ends at a top-level sign or at the last character. Before the last
                // character, the sign at i is left out of the final factor d. At the end, the rest
                // of the string, including the last character, is taken.
                if (ch == '+' || ch == '-' || i >= len - 1)
                {
                    if (i < len - 1)
                        d = c.Substring(n, i - n);
                    else
                        d = c.Substring(n);
                    // The last factor of a term is classified like the factors closed by '*'.
                    // Without stringX it goes to s1 if pIsArPow accepts it and otherwise to s2.
                    // With stringX it goes to sGroupedpardexpr.
                    if (d.IndexOf(stringX) < 0)
                    {
                        if (this.pIsArPow(d))
                        {
                            if (s1.Length > 0)
                                s1 = s1 + "*" + d;
                            else
                                s1 = d;
                        }
                        else
                            if (s2.Length > 0)
                            s2 = s2 + "*" + d;
                        else
                            s2 = d;
                        n = i + 1;
                    }
                    else
                        if (sGroupedpardexpr.Length > 0)
                        sGroupedpardexpr = sGroupedpardexpr + "*" + d;
                    else
                        sGroupedpardexpr = d;
                    n = i + 1;

                    // sCombinePowers is applied to both non-coefficient groups of the finished
                    // term, with stringX passed along, before the term is assembled.
                    s2 = sCombinePowers(s2, stringX);
                    sGroupedpardexpr = sCombinePowers(sGroupedpardexpr, stringX);
                    if (s1.Length > 0)
                    {
                        // The collected numeric factors are evaluated as one product. A result
                        // starting with '+' loses that sign, and any other nonzero result is
                        // bracketed so that a leading minus stays attached to the product.
                        s1 = this.procedureCalculate(s1);
                        s = s1.Substring(0, 1);
                        if (s == "+")
                            s1 = s1.Substring(1);
                        else if (s1 != "0")
                            s1 = "(" + s1 + ")";
                        // A coefficient that evaluates to "0" drops the whole term: sTemp stays
                        // empty, and the check below appends nothing.
                        if (s1 != "0")
                        {
                            if (s2.Length > 0)
                            {
                                if (sGroupedpardexpr.Length > 0)
                                    sTemp = sTemp + s1 + "*" + s2 + "*" + sGroupedpardexpr;
                                else
                                    sTemp = sTemp + s1 + "*" + s2;
                            }
                            else
                                if (sGroupedpardexpr.Length > 0)
                                sTemp = sTemp + s1 + "*" + sGroupedpardexpr;
                            else
                                sTemp += s1;
                        }
                    }
                    else
                    {
                        // With no numeric factor (only a term without a leading minus can get
                        // here), the term is just the two factor groups joined by '*'.
                        if (s2.Length > 0)
                        {
                            if (sGroupedpardexpr.Length > 0)
                                sTemp = sTemp + s2 + "*" + sGroupedpardexpr;
                            else
                                sTemp += s2;
                        }
                        else
                            sTemp += sGroupedpardexpr;
                    }
                    // Each kept term is appended behind a '+', so sOtherProds carries one leading
                    // '+' that is removed after the loop. Negative coefficients stay inside their
                    // brackets.
                    if (sTemp != "0" && sTemp.Length != 0)
                        sOtherProds = sOtherProds + "+" + sTemp;
                    // At the last character there is nothing left to scan. Otherwise all per-term
                    // buffers are cleared, and a minus that ended this term seeds the next
                    // coefficient with "(-1)".
                    if (i == len - 1)
                        break;
                    n = i + 1;
                    sGroupedpardexpr = string.Empty;
                    s2 = string.Empty;
                    s1 = string.Empty;
                    sTemp = string.Empty;
                    if (ch == '-')
                        s1 = "(-1)";
                    continue;
                }
                // A top-level '*' closes the factor d that runs from n up to i, which is then
                // classified like the last factor of a term. A factor that is exactly "0" is not
                // stored, and n is not moved past it.
                if (ch == '*')
                {
                    d = c.Substring(n, i - n);
                    if (d != "0")
                    {
                        if (d.IndexOf(stringX) < 0)
                        {
                            if (this.pIsArPow(d))
                            {
                                if (s1.Length > 0)
                                    s1 = s1 + "*" + d;
                                else
                                    s1 = d;
                            }
                            else
                                if (s2.Length > 0)
                                s2 = s2 + "*" + d;
                            else
                                s2 = d;
                            n = i + 1;
                        }
                        else
                            if (sGroupedpardexpr.Length > 0)
                            sGroupedpardexpr = sGroupedpardexpr + "*" + d;
                        else
                            sGroupedpardexpr = d;
                        n = i + 1;
                    }
                }
            }

            // Strips the '+' that came with the first kept term. When every term was dropped, the
            // result is an empty string.
            if (sOtherProds.Length > 0)
            {
                ch = sOtherProds[0];
                if (ch == '+')
                    sOtherProds = sOtherProds.Substring(1);
            }
            return sOtherProds;
        }

        // ************************************************************
        // * Group members with the same product in brackets          *
        // *      ======== Only as the first 3 chars ========         *
        // ************************************************************
        private string sGroupMembers(string sInput, string stringX)
        {
            // Collects like terms. Each pass of the outer loop takes the first term, adds the
            // coefficients of every later term whose factor key matches its own, and emits one
            // merged term into sOtherProds. Terms that do not match are rebuilt into s1p, which
            // becomes the input of the next pass, so there is one pass per distinct key. In the
            // first term, s1 is the signed coefficient and s2 with sGroupedpardexpr form the key.
            // In later terms these roles are held by s2x, s1x and sGroupedpardexprx.
            string c, d, s;
            string sGroupedpardexpr = string.Empty, s2 = string.Empty, s1 = string.Empty, sTemp = string.Empty;
            string s1x, s2x, sRest;
            string sGroupedpardexprx = string.Empty, s1x2 = string.Empty, s1p = string.Empty;
            string sOtherProds = string.Empty;

            c = sInput;
            // Empty input is treated as the value zero, while one or two characters are returned
            // as they stand, without any normalising.
            if (c.Length == 0)
                return "0";
            if (c.Length < 3)
                return c;
            // sOpenBrackets and sGroupMultipliers run only once here. Later passes work on s1p,
            // which this method builds itself.
            c = sOpenBrackets(c);
            c = sGroupMultipliers(c, stringX);

            while (true)
            {
                // Every pass starts with fresh buffers. sRest stays null when the first term is
                // also the last, and that is how the outer loop learns there is nothing left to
                // merge.
                sGroupedpardexpr = string.Empty; s2 = string.Empty; s1 = string.Empty; sTemp = string.Empty;
                s1p = string.Empty;
                sRest = null;
                int n, len = c.Length;
                char ch, ch1; int i, j;
                n = i = j = 0;
                ch = c[i];
                // Unlike in sGroupMultipliers, the first coefficient always starts with an
                // explicit "(+1)" or "(-1)". So s1 is never empty, and matching coefficients can
                // be appended to it as a sum.
                if (ch == '+' || ch == '-')
                {
                    if (ch == '-')
                        s1 = "(-1)";
                    if (ch == '+')
                        s1 = "(+1)";
                    i++;
                    n = i;
                }
                else
                    s1 = "(+1)";
                for (; i < len; i++)
                {
                    ch = c[i];
                    if (ch == 'E')
                    {
                        i++;
                        ch = c[i];
                        if (ch == '+' || ch == '-')
                        {
                            i++;
                            ch = c[i];
                        }
                        // E+ or E- or E
                    }
                    // Brackets are stepped over with the same depth count as in sGroupMultipliers,
                    // so only top-level signs and '*' separate terms and factors.
                    if (ch == '(')
                    {
                        j = 1;
                        i++;
                        while (j > 0)
                        {
                            ch1 = c[i];
                            if (ch1 == '(')
                                j++;
                            if (ch1 == ')')
                            {
                                j--;
                                if (j == 0)
                                {
                                    ch = ch1;
                                    break;
                                }
                            }
                            i++;
                        }
                    }
                    if (ch == '+' || ch == '-' || i >= len - 1)
                    {
                        if (i < len - 1)
                            d = c.Substring(n, i - n);
                        else
                            d = c.Substring(n);
                        // The last factor of the first term is classified into coefficient,
                        // non-stringX factors or stringX factors before the key is formed.
                        if (d.IndexOf(stringX) < 0)
                        {
                            if (this.pIsArPow(d))
                            {
                                if (s1.Length > 0)
                                    s1 = s1 + "*" + d;
                                else
                                    s1 = d;
                            }
                            else
                                if (s2.Length > 0)
                                s2 = s2 + "*" + d;
                            else
                                s2 = d;
                        }
                        else
                            if (sGroupedpardexpr.Length > 0)
                            sGroupedpardexpr = sGroupedpardexpr + "*" + d;
                        else
                            sGroupedpardexpr = d;
                        n = i + 1;

                        // sTemp is the key of the first term: s2 and sGroupedpardexpr joined by
                        // '*', without the coefficient. Every later term is compared against it.
                        if (s2.Length > 0)
                        {
                            if (sGroupedpardexpr.Length > 0)
                                sTemp = s2 + "*" + sGroupedpardexpr;
                            else
                                sTemp = s2;
                        }
                        else
                            sTemp = sGroupedpardexpr;
                        // If the first term is also the last, there is nothing to compare it with.
                        // The evaluated coefficient is put back in front of the key, and the term
                        // is added to sOtherProds without a '+' when it already starts with a
                        // sign.
                        if (i == len - 1)
                        {
                            if (s1.Length > 0)
                            {
                                s1 = this.procedureCalculate(s1);
                                if (s2.Length > 0)
                                {
                                    if (sGroupedpardexpr.Length > 0)
                                        sTemp = s1 + "*" + s2 + "*" + sGroupedpardexpr;
                                    else
                                        sTemp = s1 + "*" + s2;
                                }
                                else
                                    if (sGroupedpardexpr.Length > 0)
                                    sTemp = s1 + "*" + sGroupedpardexpr;
                                else
                                    sTemp = s1;
                            }
                            else
                                if (s2.Length > 0)
                            {
                                if (sGroupedpardexpr.Length > 0)
                                    sTemp = s2 + "*" + sGroupedpardexpr;
                                else
                                    sTemp = s2;
                            }
                            else
                                sTemp = sGroupedpardexpr;
                            // sOtherProds is still empty, or holds the "+0" left by a group that
                            // cancelled, so the term replaces it instead of being appended.
                            if (sOtherProds == "+0" || sOtherProds == string.Empty)
                                sOtherProds = sTemp;
                            else
                            {
                                s = sTemp.Substring(0, 1);
                                if (s == "+" || s == "-")
                                    sOtherProds += sTemp;
                                else
                                    sOtherProds = sOtherProds + "+" + sTemp;
                            }
                            break;
                        }
                        // Otherwise the rest of the string, starting at the sign that closed the
                        // first term, goes to the comparison scan below.
                        sRest = c.Substring(i);
                        break;
                    }
                    if (ch == '*')
                    {
                        d = c.Substring(n, i - n);
                        if (d != "0")
                        {
                            if (d.IndexOf(stringX) < 0)
                            {
                                if (this.pIsArPow(d))
                                {
                                    if (s1.Length > 0)
                                        s1 = s1 + "*" + d;
                                    else
                                        s1 = d;
                                }
                                else
                                    if (s2.Length > 0)
                                    s2 = s2 + "*" + d;
                                else
                                    s2 = d;
                                n = i + 1;
                            }
                            else
                                if (sGroupedpardexpr.Length > 0)
                                sGroupedpardexpr = sGroupedpardexpr + "*" + d;
                            else
                                sGroupedpardexpr = d;
                            n = i + 1;
                        }
                    }
                }
                // With only a single term left, the pass is complete and the outer loop ends.
                if (sRest == null)
                    break;

                // ********** Check the other members  **********
                s1x = string.Empty; s2x = string.Format(string.Empty); sGroupedpardexprx = string.Empty;
                s1x2 = string.Empty;

                bool bRepeat = false;
                int k, l, lenx = sRest.Length;
                k = l = 0;
                // sRest always starts at a sign here, so s2x is seeded with "(+1)" or "(-1)", just
                // as s1 was for the first term.
                ch = sRest[k];
                if (ch == '+' || ch == '-')
                {
                    if (ch == '-')
                        s2x = "(-1)";
                    if (ch == '+')
                        s2x = "(+1)";
                    k++;
                    l = k;
                }

                for (; k < lenx; k++)
                {
                    ch = sRest[k];
                    if (ch == 'E')
                    {
                        k++;
                        ch = sRest[k];
                        if (ch == '+' || ch == '-')
                        {
                            k++;
                            ch = sRest[k];
                        }
                    }
                    if (ch == '(')
                    {
                        j = 1;
                        k++;
                        while (j > 0)
                        // **********  get the closing bracket  **********
                        {
                            ch1 = sRest[k];
                            if (ch1 == '(')
                                j++;
                            if (ch1 == ')')
                            {
                                j--;
                                if (j == 0)
                                {
                                    ch = ch1;
                                    break;
                                }
                            }
                            k++;
                        }
                    }

                    if (ch == '+' || ch == '-' || k >= lenx - 1)
                    {
                        if (k < lenx - 1)
                            d = sRest.Substring(l, k - l);
                        else
                            d = sRest.Substring(l);

                        if (d.IndexOf(stringX) < 0)
                        {
                            if (this.pIsArPow(d))
                            {
                                if (s2x.Length > 0)
                                    s2x = s2x + "*" + d;
                                else
                                    s2x = d;
                            }
                            else
                                if (s1x.Length > 0)
                                s1x = s1x + "*" + d;
                            else
                                s1x = d;

                            l = k + 1;
                        }
                        else
                            if (sGroupedpardexprx.Length > 0)
                            sGroupedpardexprx = sGroupedpardexprx + "*" + d;
                        else
                            sGroupedpardexprx = d;
                        l = k + 1;

                        // The later term's key s1x2 is built from s1x and sGroupedpardexprx in the
                        // same order as sTemp, so terms with the same factors give comparable
                        // strings.
                        if (s1x.Length > 0)
                        {
                            if (sGroupedpardexprx.Length > 0)
                                s1x2 = s1x + "*" + sGroupedpardexprx;
                            else
                                s1x2 = s1x;
                        }
                        else
                            s1x2 = sGroupedpardexprx;

                        // A term with the same key only contributes its coefficient, and s1 grows
                        // into a sum. For example, if the scan reaches "2*y+3*y" with stringX "x"
                        // and pIsArPow accepts 2 and 3, s1 becomes "(+1)*2+(+1)*3" and the key "y"
                        // is kept once.
                        if (this.bProductGroupsAreEqual(sTemp, s1x2))
                        {
                            if (s2x.Length > 0)
                                s1 = s1 + "+" + s2x;
                            else
                                s1 = s1 + "+" + "1";
                        }
                        else
                        {
                            // A term with a different key is rebuilt with its evaluated
                            // coefficient in front, using the same sign and bracket handling as
                            // sGroupMultipliers. It is then appended to s1p behind a '+' for the
                            // next pass.
                            if (s2x.Length > 0)
                            {
                                s2x = this.procedureCalculate(s2x);
                                s = s2x.Substring(0, 1);
                                if (s == "+")
                                    s2x = s2x.Substring(1);
                                else
                                    s2x = "(" + s2x + ")";
                                if (s1x.Length > 0)
                                {
                                    if (sGroupedpardexprx.Length > 0)
                                        s1x2 = s2x + "*" + s1x + "*" + sGroupedpardexprx;
                                    else
                                        s1x2 = s2x + "*" + s1x;
                                }
                                else
                                    if (sGroupedpardexprx.Length > 0)
                                    s1x2 = s2x + "*" + sGroupedpardexprx;
                                else
                                    s1x2 = s2x;
                            }
                            else
                                if (s1x.Length > 0)
                            {
                                if (sGroupedpardexprx.Length > 0)
                                    s1x2 = s1x + "*" + sGroupedpardexprx;
                                else
                                    s1x2 = s1x;
                            }
                            else
                                s1x2 = sGroupedpardexprx;
                            s1p = s1p + "+" + s1x2;
                        }
                        // At the last term the merged group is closed off. If pIsArPow does not
                        // accept the coefficient sum, the sum is placed in front of the key as it
                        // stands, without being evaluated.
                        if (k == lenx - 1)
                        {
                            if (s1.Length > 0)
                            {
                                // The sum is evaluated only when pIsArPow accepts it. A zero
                                // result means the matched terms cancel and nothing is added, but
                                // an empty sOtherProds becomes "+0", which a later term replaces
                                // and the clean-up turns into "0" if the input cancels completely.
                                if (pIsArPow(s1))
                                {
                                    s1 = this.procedureCalculate(s1);
                                    if (s1 == "0" || s1 == "+0")
                                    {
                                        if (sOtherProds.Length == 0)
                                            sOtherProds = "+0";
                                        // Even when the group cancels, the unmatched terms
                                        // collected in s1p still need a pass of their own.
                                        bRepeat = s1p.Length > 0;
                                        break;
                                    }
                                    else
                                        if (s2.Length > 0)
                                    {
                                        if (sGroupedpardexpr.Length > 0)
                                            sTemp = s1 + "*" + s2 + "*" + sGroupedpardexpr;
                                        else
                                            sTemp = s1 + "*" + s2;
                                    }
                                    else
                                        if (sGroupedpardexpr.Length > 0)
                                        sTemp = s1 + "*" + sGroupedpardexpr;
                                    else
                                        sTemp = s1;
                                }
                                else
                                    if (s2.Length > 0)
                                {
                                    if (sGroupedpardexpr.Length > 0)
                                        sTemp = s1 + "*" + s2 + "*" + sGroupedpardexpr;
                                    else
                                        sTemp = s1 + "*" + s2;
                                }
                                else
                                    if (sGroupedpardexpr.Length > 0)
                                    sTemp = s1 + "*" + sGroupedpardexpr;
                                else
                                    sTemp = s1;
                            }
                            else
                                if (s2.Length > 0)
                            {
                                if (sGroupedpardexpr.Length > 0)
                                    sTemp = s2 + "*" + sGroupedpardexpr;
                                else
                                    sTemp = s2;
                            }
                            else
                                sTemp = sGroupedpardexpr;
                            // The merged term joins the earlier results in the same way as in the
                            // single-term case above.
                            if (sOtherProds == "+0" || sOtherProds == string.Empty)
                                sOtherProds = sTemp;
                            else
                            {
                                s = sTemp.Substring(0, 1);
                                if (s == "+" || s == "-")
                                    sOtherProds = sOtherProds + sTemp;
                                else
                                    sOtherProds = sOtherProds + "+" + sTemp;
                            }
                            // Another pass is needed only if at least one later term had a
                            // different key.
                            bRepeat = s1p.Length > 0;
                            break;
                        }
                        // Buffers for the next later term are cleared, l moves past the sign that
                        // ended this term, and that sign seeds the new coefficient s2x.
                        l = k + 1;
                        s1x = string.Empty; s2x = string.Empty; sGroupedpardexprx = string.Empty;
                        s1x2 = string.Empty;
                        if (ch == '-')
                            s2x = "(-1)";
                        if (ch == '+')
                            s2x = "(+1)";
                        continue;
                    }
                    else
                        if (ch == '*')
                    {
                        // A top-level '*' in a later term closes a factor, which is classified
                        // with the swapped roles: numeric factors join the coefficient s2x, and
                        // other factors without stringX go to s1x.
                        d = sRest.Substring(l, k - l);
                        if (d != "0")
                        {
                            if (d.IndexOf(stringX) < 0)
                            {
                                if (this.pIsArPow(d))
                                {
                                    if (s2x.Length > 0)
                                        s2x = s2x + "*" + d;
                                    else
                                        s2x = d;
                                }
                                else
                                    if (s1x.Length > 0)
                                    s1x = s1x + "*" + d;
                                else
                                    s1x = d;
                                l = k + 1;
                            }
                            else
                                if (sGroupedpardexprx.Length > 0)
                                sGroupedpardexprx = sGroupedpardexprx + "*" + d;
                            else
                                sGroupedpardexprx = d;
                            l = k + 1;
                        }
                    }
                }
                // The unmatched terms become the new input. Each is prefixed with '+', so the next
                // pass sees a leading '+' and seeds its coefficient with "(+1)".
                if (!bRepeat)
                    break;
                c = s1p;
            }
            // A result that cancelled completely is reported as "0". A leading unit coefficient is
            // shortened, so "-1*y" becomes "-y" and "+1*y" becomes "y".
            if (sOtherProds == "+0")
                sOtherProds = "0";
            if (sOtherProds.Length > 3)
            {
                s = sOtherProds.Substring(0, 3);
                if (s == "-1*")
                    sOtherProds = "-" + sOtherProds.Substring(3);
                if (s == "+1*")
                    sOtherProds = sOtherProds.Substring(3);
            }
            return sOtherProds;
        }

        private bool bProductGroupsAreEqual(string s1, string s2)
        {
            // Compares two '*'-joined factor lists while ignoring the order of the factors. Both
            // strings must have the same length, and each top-level factor of either string must
            // occur somewhere in the other as a substring. For "a*b" and "b*a", both lengths are 3
            // and "a" and "b" are found in each, so the result is true. Two empty strings also
            // compare equal, because neither loop runs.
            string c, d, e;
            int l1 = s1.Length, l2 = s2.Length;
            int i, j, n;
            i = j = n = 0;
            if (l1 != l2)
                return false;

            for (; i < l1; i++)
            {
                c = s1.Substring(i, 1);
                if (c == "E")
                {
                    i++;
                    c = s1.Substring(i, 1);
                    if (c == "+" || c == "-")
                    {
                        i++;
                        c = s1.Substring(i, 1);
                    }
                    // E+ or E- or E
                }
                // Bracket contents are stepped over with a depth count, so a bracketed factor is
                // checked as one piece, including any '*' inside it.
                if (c == "(")
                {
                    j = 1;
                    i++;
                    while (j > 0)
                    {
                        d = s1.Substring(i, 1);
                        if (d == "(")
                            j++;
                        if (d == ")")
                        {
                            j--;
                            if (j == 0)
                            {
                                c = d;
                                break;
                            }
                        }
                        i++;
                    }
                }
                // A factor ends at a top-level '*' or at the last character. Only the '*' case
                // moves n, because no factor follows the last one.
                if (c == "*" || i == l1 - 1)
                {
                    if (i == l1 - 1)
                        e = s1.Substring(n);
                    else
                    {
                        e = s1.Substring(n, i - n);
                        n = i + 1;
                    }
                    if (s2.IndexOf(e) < 0)
                        return false;
                }
            }

            // The second pass repeats the check from s2's side, so a factor present in only one
            // string is caught whichever string holds it.
            i = n = 0;
            for (; i < l2; i++)
            {
                c = s2.Substring(i, 1);
                if (c == "E")
                {
                    i++;
                    c = s2.Substring(i, 1);
                    if (c == "+" || c == "-")
                    {
                        i++;
                        c = s2.Substring(i, 1);
                    }
                    // E+ or E- or E
                }
                if (c == "(")
                {
                    j = 1;
                    i++;
                    while (j > 0)
                    {
                        d = s2.Substring(i, 1);
                        if (d == "(")
                            j++;
                        if (d == ")")
                        {
                            j--;
                            if (j == 0)
                            {
                                c = d;
                                break;
                            }
                        }
                        i++;
                    }
                }
                if (c == "*" || i == l2 - 1)
                {
                    if (i == l2 - 1)
                        e = s2.Substring(n);
                    else
                    {
                        e = s2.Substring(n, i - n);
                        n = i + 1;
                    }
                    if (s1.IndexOf(e) < 0)
                        return false;
                }
            }
            return true;
        }

        // ************************************************************
        // *   Minus 1 from the rightmost integer number if it        *
        // *   exists, append -1 otherwise.                           *
        // ************************************************************
        private string sMinusRightOne(string sInput)
        {
            // Removes outer brackets with sRemoveExternalBrackets, then walks back from the end,
            // collecting trailing digits into sTemp. If a sign that is not part of an exponent
            // comes before them, that signed integer is split off from the prefix s and decreased
            // by one. Otherwise the digits stay inside s, and "-1" alone is evaluated and
            // appended. For "x+3" the parts are "x" and "+3", and "+3-1" is evaluated. For "x3" or
            // "x*3" the whole text is kept, and the evaluated "-1" is appended.
            string c;
            string sTemp = string.Empty;
            string s, s1, s2;
            int i;

            c = this.sRemoveExternalBrackets(sInput);
            int len = c.Length;
            for (i = len - 1; i >= 0; i--)
            {
                s1 = c.Substring(i, 1);
                if (s1 != "0" && s1 != "1" && s1 != "2" && s1 != "3" && s1 != "4" && s1 != "5" && s1 != "6" && s1 != "7" && s1 != "8" && s1 != "9")
                    break;
                sTemp = s1 + sTemp;
            }
            // If every character is a digit, i ends at -1: the whole string is the integer and the
            // prefix is empty. An empty string also lands here, so only "-1" is evaluated.
            if (i >= 0)
            {
                s1 = c.Substring(i, 1);
                // The character before the sign is looked at only when i > 1, so a sign at index 1
                // is always treated as a sign.
                if (i > 1)
                    s = c.Substring(i - 1, 1);
                else
                    s = string.Empty;
                if (s1 == "+" || s1 == "-")
                {
                    // A sign right after 'E' belongs to an exponent, as in "2E-3". In that case
                    // the digits stay with the number, and the whole text becomes the prefix.
                    if (s != "E")
                    {
                        sTemp = s1 + sTemp;
                        s = c.Substring(0, i);
                    }
                    else
                    {
                        sTemp = string.Empty;
                        s = c;
                    }
                }
                else
                {
                    sTemp = string.Empty;
                    s = c;
                }
            }
            else
                s = string.Empty;

            sTemp = this.pArithmeticsCalculate(sTemp + "-1");
            // A result of zero means the integer is used up, so "x+1" leaves just "x" with no
            // trailing term.
            if (sTemp == "0" || sTemp == "+0")
                s2 = s;
            else
                s2 = s + sTemp;
            return s2;
        }
        // ************************************************************
        // *   Add a number to the rightmost integer number if it     *
        // *   exists, append the number otherwise.                   *
        // ************************************************************
        private string sAddRightNumber(string sInput, string sNumber)
        {
            // Uses the same split as sMinusRightOne, but adds sNumber to the signed trailing
            // integer instead of subtracting one. sNumber is concatenated directly, so it needs
            // its own leading sign. For example, "x+3" with "+2" evaluates "+3+2" and appends the
            // result to "x", while "2" would turn the text into "+32".
            string c;
            string sTemp = string.Empty;
            string s, s1, s2;
            int i;
            // An empty number returns the input untouched, without even removing its external
            // brackets.
            if (sNumber.Length == 0)
                return sInput;
            c = this.sRemoveExternalBrackets(sInput);
            int len = c.Length;
            for (i = len - 1; i >= 0; i--)
            {
                s1 = c.Substring(i, 1);
                if (s1 != "0" && s1 != "1" && s1 != "2" && s1 != "3" && s1 != "4" && s1 != "5" && s1 != "6" && s1 != "7" && s1 != "8" && s1 != "9")
                    break;
                sTemp = s1 + sTemp;
            }
            if (i >= 0)
            {
                s1 = c.Substring(i, 1);
                if (i > 1)
                    s = c.Substring(i - 1, 1);
                else
                    s = string.Empty;
                if (s1 == "+" || s1 == "-")
                {
                    if (s != "E")
                    {
                        sTemp = s1 + sTemp;
                        s = c.Substring(0, i);
                    }
                    else
                    {
                        sTemp = string.Empty;
                        s = c;
                    }
                }
                else
                {
                    sTemp = string.Empty;
                    s = c;
                }
            }
            else
                s = string.Empty;

            // If no signed integer was split off, sTemp is empty here and sNumber alone is
            // evaluated and appended to the whole text.
            sTemp = pArithmeticsCalculate(sTemp + sNumber);
            // When the sum evaluates to zero only the prefix remains, so adding "-3" to "x+3"
            // gives "x".
            if (sTemp == "0" || sTemp == "+0")
                s2 = s;
            else
                s2 = s + sTemp;
            return s2;
        }
    }
}
