/*
 * Rewrites expression strings for symbolic differentiation inside Form1. sFunctionDerivative
 * differentiates one term: it returns "0" when the variable text is absent, hands sums to
 * sDerivative, and splits a power at its first top-level "^" to apply the exponential, power or
 * general rule. Otherwise it matches a function name and applies the chain rule, using sDerivative
 * and sCheckIfProduct for the inner part. sChangeSign negates a sum, sOrderProdGroup regroups a
 * product's factors, and sLeftCoefProdSum and sRightCoefProdSum spread a coefficient over every
 * term of a sum. Each method walks the string one character at a time and skips whole bracketed
 * groups by counting depth.
 */
using System;
using System.Windows.Forms;

namespace QuadrupleIntegralCalculatorReal15Module1b
{
	public partial class Form1 : Form
	{
		/// <summary>
		/// Differentiates the single term sInput with respect to stringX and returns the result as
		/// a new expression string. Whether stringX occurs is tested by substring search, so any
		/// occurrence of its text counts as the variable.
		/// </summary>
		string sFunctionDerivative(string sInput,string stringX)
		{
			
			string sReturn = string.Empty;
			
			string sUnknown;
			string sUnknownInside;
			string sLeftPart = string.Empty;
			string sRightPart = string.Empty;
			
			int intCicleCounter = 0;
			int j;
			int intSLength = sInput.Length;
			
			string s = sInput;
			
			// A term without the variable is a constant, so its derivative is "0", and no further
			// parsing is needed.
			if (s.IndexOf(stringX) < 0)
			{
				return "0";
			}
			
			// Outer brackets are stripped before the sum test and the power scan, so "(x^2)" is
			// analysed as "x^2".
			s = sRemoveExternalBrackets(s);
			
			// Sums are passed back to sDerivative, so from here on s is treated as one term.
			if (bIsSum(s))
			{
				return sDerivative(s, stringX);
			}
			
			intCicleCounter = 0;
			j = intCicleCounter;
			intSLength = s.Length;
			
			// Finds the first "^" outside any brackets, skipping each bracket group up to its
			// matching ")". The base is everything before the "^", and j points just past it. For
			// "sin(x^2)^3" the base is "sin(x^2)" and j points at "3". With no top-level "^" the
			// loop runs to the end, the next loop never starts, and sRightPart stays empty.
			while (intCicleCounter < intSLength)
			{
				sUnknown = s.Substring(intCicleCounter, 1);
				if (sUnknown == "(")
				{
					int i = 1;
					intCicleCounter++;
					while (i > 0)
					{
						string sCharacter = s.Substring(intCicleCounter, 1);
						if (sCharacter == "(")
						{
							i++;
						}
						if (sCharacter == ")")
						{
							i--;
							if (i == 0)
							{
								break;
							}
						}
						intCicleCounter++;
					}
				}
				if (sUnknown == "^")
				{
					sLeftPart = s.Substring(0, intCicleCounter);
					j = intCicleCounter + 1;
					break;
				}
				intCicleCounter++;
				
			}
			
			// Reads the exponent, which starts at j and ends at the first top-level "+", "-" or
			// "*", or at the end of the string. For "x^2*sin(x)" the exponent is "2".
			while (intCicleCounter < intSLength)
			{
				
				sUnknown = s.Substring(intCicleCounter, 1);
				
				// In number notation such as "2E-3", a sign right after "E" belongs to the number,
				// so it is stepped over and does not end the exponent.
				if (sUnknown == "E")
				{
					intCicleCounter++;
					sUnknown = s.Substring(intCicleCounter, 1);
					if (sUnknown == "+" || sUnknown == "-")
					{
						intCicleCounter++;
						sUnknown = s.Substring(intCicleCounter, 1);
					}
				}
				
				if (sUnknown == "(")
				{
					int i = 1;
					intCicleCounter++;
					while (i > 0)
					{
						string sCharacter = s.Substring(intCicleCounter, 1);
						if (sCharacter == "(")
						{
							i++;
						}
						if (sCharacter == ")")
						{
							i--;
							if (i == 0)
							{
								break;
							}
						}
						intCicleCounter++;
					}
				}
				
				if (sUnknown == "+" || sUnknown == "-" || sUnknown == "*")
				{
					sRightPart = s.Substring(j, intCicleCounter - j);
					break;
				}
				
				intCicleCounter++;
				// If the end is reached with no operator, the rest of the string from j is the
				// exponent.
				if (intCicleCounter >= intSLength)
				{
					sRightPart = s.Substring(j);
					break;
				}
				
			}
			
			// A non-empty exponent means a power was found, and the rule is chosen by where
			// stringX occurs: in the exponent only, in the base only, as both, or in general.
			if (sRightPart.Length > 0)
			{
				// When the base is exactly stringE and the exponent is exactly stringX, the result
				// is the term itself. With any other exponent, the term is multiplied by the
				// derivative of that exponent.
				if (sLeftPart == stringE && sRightPart == stringX)
				{
					sReturn = string.Concat(sLeftPart, "^", sRightPart);
					return sReturn;
				}
				if (sLeftPart == stringE) {
					sReturn = string.Concat(sLeftPart, "^", sRightPart, "*(", sDerivative(sRightPart, stringX), ")");
					return sReturn;
				}
				// For a base free of the variable, a^u gives a^u*(u')*ln(a). For a bare variable
				// exponent the derivative factor is left out, so "2^x" gives "2^x*ln(2)".
				if (sLeftPart.IndexOf(stringX) < 0)
				{
					if (sRightPart == stringX)
					{
						sReturn = string.Concat(sLeftPart, "^", sRightPart, "*ln(", sLeftPart, ")");
					}
					else
					{
						sReturn = string.Concat(sLeftPart, "^", sRightPart, "*(", sDerivative(sRightPart, stringX), ")*ln(", sLeftPart, ")");
					}
					return sReturn;
				}
				// For an exponent free of the variable, the power rule c*u^(c-1)*(u') applies.
				if (sRightPart.IndexOf(stringX) < 0)
				{

                    // An exponent written as zero, with or without a sign or brackets, makes the
                    // term constant.
                    if (sRightPart == "0" || sRightPart == "+0" || sRightPart == "-0" || sRightPart == "(0)" || sRightPart == "(+0)" || sRightPart == "(-0)")
                    {
                        return "0";
                    }

					if (sLeftPart == stringX)
					{
						// A numeric exponent is lowered by evaluating "c-1". A leading "+" is
						// stripped, and a negative value is bracketed so that "^" applies to the
						// whole number. If "3-1" comes back as "2", "x^3" becomes "3*x^2". A
						// difference of 0 leaves just the exponent, and a difference of 1 drops
						// the "^".
						if (pIsArithmetic(sRightPart))
						{
							string sTmp = pArithmeticsCalculate(string.Concat(sRightPart, "-1"));
							sUnknown = sTmp.Substring(0, 1);
							if (sUnknown == "+")
							{
								sTmp = sTmp.Substring(1);
							}
							if (sUnknown == "-")
							{
								sTmp = string.Concat("(", sTmp, ")");
							}
							
							if (sTmp == "0" || sTmp == "+0" || sTmp == "-0")
							{
								sReturn = sRightPart;
							}
							else if (sTmp == "1" || sTmp == "+1")
							{
								sReturn = string.Concat(sRightPart, "*", sLeftPart);
							}
							else
							{
								sReturn = string.Concat(sRightPart, "*", sLeftPart, "^", sTmp);
							}
						}
						else
						{
							// A symbolic exponent cannot be evaluated. Only the literal forms of 1
							// and 2 get short answers, and any other exponent gets "^(" plus
							// sMinusRightOne of the bracket-free exponent plus ")".
							string sTmp = sRightPart;
							if (sTmp == "1" || sTmp == "+1" || sTmp == "(1)" || sTmp == "(+1)")
							{
								sReturn = sRightPart;
							}
							else if (sTmp == "2" || sTmp == "+2" || sTmp == "(2)" || sTmp == "(+2)")
							{
								sReturn = string.Concat(sRightPart, "*", stringX);
							}
							else
							{
								sReturn = string.Concat(sRightPart, "*", sLeftPart, "^(", sMinusRightOne(sRemoveExternalBrackets(sRightPart)), ")");
							}
						}
					}
					else
					{
						// The base contains the variable but is not the bare variable, so the
						// power rule is followed by the chain rule. The base's derivative passes
						// through sCheckIfProduct before it is multiplied in.
						if (pIsArithmetic(sRightPart))
						{
							string sTmp = pArithmeticsCalculate(string.Concat(sRightPart, "-1"));
							sUnknown = sTmp.Substring(0, 1);
							if (sUnknown == "+")
							{
								sTmp = sTmp.Substring(1);
							}
							if (sUnknown == "-")
							{
								sTmp = string.Concat("(", sTmp, ")");
							}
							string sTmpRight = sDerivative(sLeftPart, stringX);
							sTmpRight = sCheckIfProduct(sTmpRight);
							if (sTmp == "1" || sTmp == "+1")
							{
								sReturn = string.Concat(sRightPart, "*", sLeftPart, "*", sTmpRight);
							}
							else
							{
								sReturn = string.Concat(sRightPart, "*", sLeftPart, "^", sTmp, "*(", sTmpRight, ")");
							}
						}
						else
						{
							// The lowered symbolic exponent is kept in brackets so that "^"
							// applies to the whole expression.
							string sTmp = string.Concat("(", sMinusRightOne(sRightPart), ")");
							string sTmpRight = sDerivative(sLeftPart, stringX);
							sTmpRight = sCheckIfProduct(sTmpRight);
							if (sTmp == "1" || sTmp == "+1")
							{
								sReturn = string.Concat(sRightPart, "*", sLeftPart, "*", sTmpRight);
							}
							else
							{
								sReturn = string.Concat(sRightPart, "*", sLeftPart, "^", sTmp, "*(", sTmpRight, ")");
							}
						}
					}
					return sReturn;
				}
				// For x^x the result is x^x*(ln(x)+1).
				if (sLeftPart == stringX && sRightPart == stringX)
				{
					sReturn = string.Concat(sLeftPart, "^", sRightPart, "*(ln(", sLeftPart, ")+1)");
					return sReturn;
				}
				// For x^v the result is x^v*(v'*ln(x)+v*x^(-1)), with the derivative of the
				// exponent computed recursively.
				if (sLeftPart == stringX)
				{
					sReturn = string.Concat(sLeftPart, "^", sRightPart, "*((", sDerivative(sRightPart, stringX), ")*ln(", sLeftPart, ")+", sRightPart, "*", sLeftPart, "^(-1))");
					return sReturn;
				}
				// For u^x the result is u^x*(ln(u)+x*u'*u^(-1)).
				if (sRightPart == stringX)
				{
					sReturn = string.Concat(sLeftPart, "^", sRightPart, "*(ln(", sLeftPart, ")+", sRightPart, "*(", sDerivative(sLeftPart, stringX), ")*", sLeftPart, "^(-1))");
					return sReturn;
				}
				
				// In the general case both parts contain the variable. The result is u^v*ln(u)*v'
				// + u^(v-1)*v*u', bracketed as a whole, and each derivative passes through
				// sCheckIfProduct first.
				string sTmpRightLeft = string.Concat("(", sMinusRightOne(sRightPart), ")");
				string sTmpRightRight = sDerivative(sLeftPart, stringX);
				sTmpRightRight = sCheckIfProduct(sTmpRightRight);
				string sTmpRightRight1 = sDerivative(sRightPart, stringX);
				sTmpRightRight1 = sCheckIfProduct(sTmpRightRight1);
				
				sReturn = string.Concat("(", sLeftPart, "^", sRightPart, "*ln(", sOpenBrackets(sLeftPart), ")*", sTmpRightRight1, "+", sLeftPart, "^", sTmpRightLeft, "*", sRightPart, "*", sTmpRightRight, ")");
				return sReturn;
				
			}
			
			// With no power, the bare variable differentiates to "1".
			if (s == stringX)
			{
				return "1";
			}
			
			// Functions applied directly to stringX are looked up here and get their derivative
			// with no chain factor. A nested argument falls through to the general case below.
			if (s == "ln(" + stringX + ")")
			{
				return string.Concat(stringX, "^(-1)");
			}
			
			if (s == "log(" + stringX + ")")
			{
				return string.Concat(stringX, "^(-1)*ln(10)^(-1)");
			}
			
			if (s == "sin(" + stringX + ")")
			{
				return string.Concat("cos(", stringX, ")");
			}
			
			if (s == "cos(" + stringX + ")")
			{
				return string.Concat("(-1)*sin(", stringX, ")");
			}
			
			if (s == "tan(" + stringX + ")")
			{
				return string.Concat("scn(", stringX, ")^2");
			}
			
			if (s == "ctg(" + stringX + ")")
			{
				return string.Concat("(-1)*csc(", stringX, ")^2");
			}
			
			if (s == "scn(" + stringX + ")")
			{
				return string.Concat("scn(", stringX, ")*tan(", stringX, ")");
			}
			
			if (s == "csc(" + stringX + ")")
			{
				return string.Concat("(-1)*csc(", stringX, ")*ctg(", stringX, ")");
			}
			
			if (s == "asin(" + stringX + ")")
			{
				return string.Concat("(1-", stringX, "^2)^(-0.5)");
			}
			
			if (s == "acos(" + stringX + ")")
			{
				return string.Concat("(-1)*(1-", stringX, "^2)^(-0.5)");
			}
			
			if (s == "atan(" + stringX + ")")
			{
				return string.Concat("(1+", stringX, "^2)^(-1)");
			}
			
			if (s == "actg(" + stringX + ")")
			{
				return string.Concat("(-1)*(1+", stringX, "^2)^(-1)");
			}
			
			if (s == "ascn(" + stringX + ")")
			{
				return string.Concat("(", stringX, "^4-", stringX, "^2)^(-0.5)");
			}
			
			if (s == "acsc(" + stringX + ")")
			{
				return string.Concat("(-1)*(", stringX, "^4-", stringX, "^2)^(-0.5)");
			}
			
			if (s == "sinh(" + stringX + ")")
			{
				return string.Concat("cosh(", stringX, ")");
			}
			
			if (s == "cosh(" + stringX + ")")
			{
				return string.Concat("sinh(", stringX, ")");
			}
			
			if (s == "tanh(" + stringX + ")")
			{
				return string.Concat("scnh(", stringX, ")^2");
			}
			
			if (s == "ctgh(" + stringX + ")")
			{
				return string.Concat("(-1)*csch(", stringX, ")^2");
			}
			
			if (s == "scnh(" + stringX + ")")
			{
				return string.Concat("(-1)*scnh(", stringX, ")*tanh(", stringX, ")");
			}
			
			if (s == "csch(" + stringX + ")")
			{
				return string.Concat("(-1)*csch(", stringX, ")*ctgh(", stringX, ")");
			}
			
			if (s == "asinh(" + stringX + ")")
			{
				return string.Concat("(", stringX, "^2+1)^(-0.5)");
			}
			
			if (s == "acosh(" + stringX + ")")
			{
				return string.Concat("(", stringX, "^2-1)^(-0.5)");
			}
			
			if (s == "atanh(" + stringX + ")")
			{
				return string.Concat("(1-", stringX, "^2)^(-1)");
			}
			
			if (s == "actgh(" + stringX + ")")
			{
				return string.Concat("(1-", stringX, "^2)^(-1)");
			}
			
			if (s == "ascnh(" + stringX + ")")
			{
				return string.Concat("(-1)*", stringX, "^(-1)*(1-", stringX, "^2)^(-0.5)");
			}
			
			if (s == "acsch(" + stringX + ")")
			{
				return string.Concat("(-1)*", stringX, "^(-1)*(1+", stringX, "^2)^(-0.5)");
			}
			
			// A term starting with sSigma is treated as a sum of this form: the first two
			// characters and the last one are dropped, then two fields, each ending in sSemicolon,
			// are copied unchanged. Only the remainder is differentiated, and the result is
			// rebuilt as "Σ(" plus the two fields plus the differentiated body plus ")".
			sUnknown = s.Substring(0, 1);
			
			if (sUnknown == sSigma)
			{
				sReturn = s.Substring(2, s.Length - 3);
				intCicleCounter = sReturn.IndexOf(sSemicolon);
				sUnknown = sReturn.Substring(0, intCicleCounter + 1);
				sReturn = sReturn.Substring(intCicleCounter + 1);
				intCicleCounter = sReturn.IndexOf(sSemicolon);
				sUnknownInside = sReturn.Substring(0, intCicleCounter + 1);
				sReturn = sReturn.Substring(intCicleCounter + 1);
				string sDerTerm = sDerivative(sReturn, stringX);
				sDerTerm = sCheckIfProduct(sDerTerm);
				sReturn = string.Concat("Σ(", sUnknown, sUnknownInside, sDerTerm, ")");
				return sReturn;
			}
			
			// all remaining functions have inside brackets
			{
				// The function name is the text before the first "(", and the argument is the text
				// between that "(" and the last ")". The argument's derivative is computed once
				// and then multiplied onto each case's outer derivative, which is the chain rule.
				intCicleCounter = s.IndexOf("(");
				j = s.LastIndexOf(")");
				
				sLeftPart = s.Substring(0, intCicleCounter);
				sUnknown = s.Substring(intCicleCounter + 1, j - intCicleCounter - 1);
				
				sUnknownInside = sDerivative(sUnknown, stringX);
				string sDerTerm = sCheckIfProduct(sUnknownInside);
				
				switch (sLeftPart)
				{
					case "ln":
						sReturn = string.Concat("(", sUnknown, ")^(-1)*", sDerTerm);
						// Only the ln case passes its product through sGroupMultipliers, using the
						// variable.
						sReturn = sGroupMultipliers(sReturn, stringX);
						break;
					case "log":
                        sReturn = string.Concat("ln(10)^(-1)*(", sUnknown, ")^(-1)*", sDerTerm);
						break;
					case "sin":
						sReturn = string.Concat("cos(", sUnknown, ")*", sDerTerm);
						break;
					case "cos":
						sReturn = string.Concat("(-1)*sin(", sUnknown, ")*", sDerTerm);
						break;
					case "tan":
						sReturn = string.Concat("scn(", sUnknown, ")^2*", sDerTerm);
						break;
					case "ctg":
						sReturn = string.Concat("(-1)*csc(", sUnknown, ")^2*", sDerTerm);
						break;
					case "scn":
						sReturn = string.Concat("scn(", sUnknown, ")*tan(", sUnknown, ")*", sDerTerm);
						break;
					case "csc":
						sReturn = string.Concat("(-1)*csc(", sUnknown, ")*ctg(", sUnknown, ")*", sDerTerm);
						break;
					case "asin":
						sReturn = string.Concat("(1-(", sUnknown, ")^2)^(-0.5)*", sDerTerm);
						break;
					case "acos":
						sReturn = string.Concat("(-1)*(1-(", sUnknown, ")^2)^(-0.5)*", sDerTerm);
						break;
					case "atan":
						sReturn = string.Concat("(1+(", sUnknown, ")^2)^(-1)*", sDerTerm);
						break;
					case "actg":
						sReturn = string.Concat("(-1)*(1+(", sUnknown, ")^2)^(-1)*", sDerTerm);
						break;
					case "ascn":
						sReturn = string.Concat("((", sUnknown, ")^4-(", sUnknown, ")^2)^(-0.5)*", sDerTerm);
						break;
					case "acsc":
						sReturn = string.Concat("(-1)*((", sUnknown, ")^4-(", sUnknown, ")^2)^(-0.5)*", sDerTerm);
						break;
					case "sinh":
						sReturn = string.Concat("cosh(", sUnknown, ")*", sDerTerm);
						break;
					case "cosh":
						sReturn = string.Concat("sinh(", sUnknown, ")*", sDerTerm);
						break;
					case "tanh":
						sReturn = string.Concat("scnh(", sUnknown, ")^2*", sDerTerm);
						break;
					case "ctgh":
						sReturn = string.Concat("(-1)*csch(", sUnknown, ")^2*", sDerTerm);
						break;
					case "scnh":
						sReturn = string.Concat("(-1)*scnh(", sUnknown, ")*tanh(", sUnknown, ")*", sDerTerm);
						break;
					case "csch":
						sReturn = string.Concat("(-1)*csch(", sUnknown, ")*ctgh(", sUnknown, ")*", sDerTerm);
						break;
					case "asinh":
						sReturn = string.Concat("((", sUnknown, ")^2+1)^(-0.5)*", sDerTerm);
						break;
					case "acosh":
						sReturn = string.Concat("((", sUnknown, ")^2-1)^(-0.5)*", sDerTerm);
						break;
					case "atanh":
						sReturn = string.Concat("(1-(", sUnknown, ")^2)^(-1)*", sDerTerm);
						break;
					case "actgh":
						sReturn = string.Concat("(1-(", sUnknown, ")^2)^(-1)*", sDerTerm);
						break;
					case "ascnh":
						sReturn = string.Concat("(-1)*(", sUnknown, ")^(-1)*(1-(", sUnknown, ")^2)^(-0.5)*", sDerTerm);
						break;
					case "acsch":
						sReturn = string.Concat("(-1)*(", sUnknown, ")^(-1)*(1+(", sUnknown, ")^2)^(-0.5)*", sDerTerm);
						break;
					default:
						// An unrecognised function name is returned wrapped as "D(...)" and is not
						// differentiated.
						sReturn = string.Concat("D(", s, ")");
						break;
				}
				
			}
			
			return sReturn;
			
		}
		
		/// <summary>
		/// Negates an expression by flipping every top-level "+" and "-" while copying bracket
		/// groups unchanged. A leading "-" becomes "+", a leading "+" becomes "-", and any other
		/// first character gets "-" in front. "a-b" gives "-a+b", and "-a+(b-c)" gives "+a-(b-c)".
		/// The input must be non-empty, because Substring throws on an empty string.
		/// </summary>
		string sChangeSign(string sInput)
		{
			
			string sReturn = string.Empty;
			string s;
			s = sInput;
			
			int intCicleCounter;
			int intSLength = s.Length;
			
			intCicleCounter = 0;
			
			string sUnknown;
			sUnknown = s.Substring(intCicleCounter, 1);
			
			if (sUnknown == "-")
			{
				sReturn = "+";
			}
			else if (sUnknown == "+")
			{
				sReturn = "-";
			}
			else
			{
				sReturn = string.Concat("-", sUnknown);
			}
			
			// A leading bracket group is copied through its matching ")" after the "-" already
			// added, so signs inside it are not flipped.
			if (sUnknown == "(")
			{
				int i = 1;
				intCicleCounter++;
				while (i > 0)
				{
					sUnknown = s.Substring(intCicleCounter, 1);
					sReturn = string.Concat(sReturn, sUnknown);
					if (sUnknown == "(")
					{
						i++;
					}
					if (sUnknown == ")")
					{
						i--;
						if (i == 0)
						{
							break;
						}
					}
					intCicleCounter++;
				}
			}
			
			// Steps past the first character, or past the closing bracket of a leading group.
			intCicleCounter++;
			
			for (; intCicleCounter < intSLength; intCicleCounter++)
			{
				
				sUnknown = s.Substring(intCicleCounter, 1);
				
				// Inner bracket groups are copied as they are, and continue skips the sign flip
				// for the closing ")".
				if (sUnknown == "(")
				{
					sReturn = string.Concat(sReturn, sUnknown);
					int i = 1;
					intCicleCounter++;
					while (i > 0)
					{
						sUnknown = s.Substring(intCicleCounter, 1);
						sReturn = string.Concat(sReturn, sUnknown);
						if (sUnknown == "(")
						{
							i++;
						}
						if (sUnknown == ")")
						{
							i--;
							if (i == 0)
							{
								break;
							}
						}
						intCicleCounter++;
					}
					continue;
				}
				
				// The "E" and any sign right after it are copied unflipped, because they belong to
				// a number. The character that follows then goes through the checks below.
				if (sUnknown == "E")
				{
					sReturn = string.Concat(sReturn, sUnknown);
					intCicleCounter++;
					sUnknown = s.Substring(intCicleCounter, 1);
					if (sUnknown == "+" || sUnknown == "-")
					{
						sReturn = string.Concat(sReturn, sUnknown);
						intCicleCounter++;
						sUnknown = s.Substring(intCicleCounter, 1);
					}
				}
				
				if (sUnknown == "+")
				{
					sReturn = string.Concat(sReturn, "-");
				}
				else if (sUnknown == "-")
				{
					sReturn = string.Concat(sReturn, "+");
				}
				else
				{
					sReturn = string.Concat(sReturn, sUnknown);
				}
				
			}
			
			return sReturn;
			
		}
		
		/// <summary>
		/// Splits a product at its top-level "*" signs and puts the factors in this order: numeric
		/// constants (free of stringX and accepted by pIsArithmetic), then other factors free of
		/// stringX, then factors containing stringX. Any factor that is exactly "0" makes the
		/// result "0".
		/// </summary>
		string sOrderProdGroup(string sInput, string stringX)
		{
			
			string sReturn = string.Empty;
			string sFactorVar = string.Empty;
			string sFactorFun = string.Empty;
			string sConstProduct = string.Empty;
			string s;
			string sFactor;
			
			string sUnknown;
			s = sInput;
			
			int intLengthS;
            int intPreviousNumber = 0;
			int j;
			
			int i = intPreviousNumber;
			sUnknown = s.Substring(i, 1);
			string sSign;
			// A leading sign is skipped here, so it does not join the first factor, and it is not
			// used when groups are joined because the first factor always lands in an empty group.
			if (sUnknown == "+" || sUnknown == "-")
			{
				i++;
				sSign = sUnknown;
				intPreviousNumber = i;
			}
			else
			{
				sSign = string.Empty;
			}
			
			intLengthS = s.Length;
			
			while (i < intLengthS)
			{
				sUnknown = s.Substring(i, 1);
				
				// Number notation such as "1E+5" is stepped over so its sign is read as part of
				// the factor.
				if (sUnknown == "E")
				{
					i++;
					sUnknown = s.Substring(i, 1);
					if (sUnknown == "+" || sUnknown == "-")
					{
						i++;
						sUnknown = s.Substring(i, 1);
					}
				}
				
				if (sUnknown == "(")
				{
					int intDepth = 1;
					i++;
					while (intDepth > 0)
					{
						string sCharacter = s.Substring(i, 1);
						if (sCharacter == "(")
						{
							intDepth++;
						}
						if (sCharacter == ")")
						{
							intDepth--;
							if (intDepth == 0)
							{
								break;
							}
						}
						i++;
					}
				}
				
				j = i;
				
				// A top-level "*" closes the factor that starts at intPreviousNumber. After that,
				// sSign holds "*" and joins later factors of the same group.
				if (sUnknown == "*")
				{
					sFactor = s.Substring(intPreviousNumber, j - intPreviousNumber);
					if (sFactor == "0")
					{
						return "0";
					}
					if (sFactor.IndexOf(stringX) < 0)
					{
						if (pIsArithmetic(sFactor))
						{
							if (sConstProduct.Length > 0)
							{
								sConstProduct = string.Concat(sConstProduct, sSign, sFactor);
							}
							else
							{
								sConstProduct = sFactor;
							}
						}
						else if (sFactorFun.Length > 0)
						{
							sFactorFun = string.Concat(sFactorFun, sSign, sFactor);
						}
						else
						{
							sFactorFun = sFactor;
						}
						intPreviousNumber = j + 1;
						sSign = sUnknown;
					}
					else
					{
						if (sFactorVar.Length > 0)
						{
							sFactorVar = string.Concat(sFactorVar, sSign, sFactor);
						}
						else
						{
							sFactorVar = sFactor;
						}
						intPreviousNumber = j + 1;
						sSign = sUnknown;
					}
				}
				
				i++;
			}
			
			// The text after the last "*" is the final factor and is sorted by the same rules.
			sFactor = s.Substring(intPreviousNumber, i - intPreviousNumber);
			if (sFactor == "0")
			{
				return "0";
			}
			if (sFactor.IndexOf(stringX) < 0)
			{
				if (pIsArithmetic(sFactor))
				{
					if (sConstProduct.Length > 0)
					{
						sConstProduct = string.Concat(sConstProduct, sSign, sFactor);
					}
					else
					{
						sConstProduct = sFactor;
					}
				}
				else if (sFactorFun.Length > 0)
				{
					sFactorFun = string.Concat(sFactorFun, sSign, sFactor);
				}
				else
				{
					sFactorFun = sFactor;
				}
				intPreviousNumber = i + 1;
				sSign = sUnknown;
			}
			else
			{
				if (sFactorVar.Length > 0)
				{
					sFactorVar = string.Concat(sFactorVar, sSign, sFactor);
				}
				else
				{
					sFactorVar = sFactor;
				}
				intPreviousNumber = i + 1;
				sSign = sUnknown;
			}
			
			// Non-empty groups are joined with "*" in the order constants, functions, variable
			// factors. If pIsArithmetic accepts "2" and "3", "-2*x*sin(a)*3" gives "2*3*sin(a)*x",
			// and the minus is restored below.
			if (sConstProduct.Length > 0 && sFactorFun.Length > 0 && sFactorVar.Length > 0)
			{
				sReturn = string.Concat(sConstProduct, "*", sFactorFun, "*", sFactorVar);
			}
			else if (sConstProduct.Length > 0 && sFactorFun.Length > 0)
			{
				sReturn = string.Concat(sConstProduct, "*", sFactorFun);
			}
			else if (sConstProduct.Length > 0 && sFactorVar.Length > 0)
			{
				sReturn = string.Concat(sConstProduct, "*", sFactorVar);
			}
			else if (sFactorFun.Length > 0 && sFactorVar.Length > 0)
			{
				sReturn = string.Concat(sFactorFun, "*", sFactorVar);
			}
			else if (sConstProduct.Length > 0)
			{
				sReturn = sConstProduct;
			}
			else if (sFactorFun.Length > 0)
			{
				sReturn = sFactorFun;
			}
			else if (sFactorVar.Length > 0)
			{
				sReturn = sFactorVar;
			}
			
			// The leading sign is part of no factor above, so a minus is put back in front.
			if (s.Substring(0, 1) == "-")
			{
				sReturn = string.Concat("-", sReturn);
			}
			
			return sReturn;
			
		}
		
		/// <summary>
		/// Writes sCoef in front of every term of sSum and puts each term's sign before it. sCoef
		/// is expected to end with "*". With "2*" and "a-b" the result is "+2*a-2*b", which always
		/// starts with a sign.
		/// </summary>
		string sLeftCoefProdSum(string sCoef, string sSum)
		{
			
			string sReturn = string.Empty;
			string sElement;
			string sTerm;
			
			// An empty sum gives an empty result, an empty coefficient leaves the sum unchanged,
			// and a zero coefficient gives "0".
			if (sSum.Length == 0)
			{
				return string.Empty;
			}
			
            if (sCoef.Length == 0)
            {
                return sSum;
            }

			if (sCoef == "0*")
			{
				return "0";
			}
			
			string s;
			string sUnknown = sSum.Substring(0, 1);
			string sSign;
			
			// A "+" is added to an unsigned sum so that every term, the first one included,
			// follows a sign. k holds the index of the sign before the current term.
			if (sUnknown == "+" || sUnknown == "-")
			{
				s = sSum;
				sSign = sUnknown;
			}
			else
			{
			    sSign = "+";
				s = string.Concat(sSign, sSum);
			}
			
			int intSLength = s.Length;
			int i = 1;
			int k = 0;
			
			while (i < intSLength)
			{
				
				sUnknown = s.Substring(i, 1);
				
				if (sUnknown == "E")
				{
					i++;
					sUnknown = s.Substring(i, 1);
					if (sUnknown == "+" || sUnknown == "-")
					{
						i++;
						sUnknown = s.Substring(i, 1);
					}
				}
				
				// A term ends at a top-level sign or at the last character. At the last character
				// one more character is taken, so that character is included.
				if (sUnknown == "+" || sUnknown == "-" || i == intSLength - 1)
				{
					if (i == intSLength - 1)
					{
						sElement = s.Substring(k + 1, i - k);
					}
					else
					{
						sElement = s.Substring(k + 1, i - k - 1);
					}
					sTerm = string.Concat(sSign, sCoef, sElement);
					sReturn = string.Concat(sReturn, sTerm);
					k = i;
					sSign = sUnknown;
				}
				
				// Skips a bracket group. If its ")" is the last character, i steps back one so the
				// next pass sees i at the end and closes the final term. For "a+(b)" this is how
				// the last term "(b)" gets its coefficient.
				if (sUnknown == "(")
				{
					int count = 1;
					i++;
					while (count > 0)
					{
						sUnknown = s.Substring(i, 1);
						if (sUnknown == "(")
						{
							count++;
						}
						if (sUnknown == ")")
						{
							count--;
							if (count == 0)
							{
								if (i != intSLength - 1)
								{
									break;
								}
								i--;
								break;
							}
						}
						i++;
					}
				}
				
				i++;
			}
			
			return sReturn;
			
		}
        /// <summary>
        /// Mirrors sLeftCoefProdSum but writes sCoef after each term, so sCoef is expected to start
        /// with "*". "a-b" with "*2" gives "+a*2-b*2".
        /// </summary>
        string sRightCoefProdSum(string sSum, string sCoef)
		{
			
			string sReturn = string.Empty;
			string sElement;
			string sTerm;
			
			if (sSum.Length == 0)
			{
				return string.Empty;
			}
			
            if (sCoef.Length == 0)
            {
                return sSum;
            }

			// A zero coefficient on the right makes every term zero, so "0" is returned at once.
			if (sCoef == "*0")
			{
				return "0";
			}
			
			string s;
            string sUnknown = sSum.Substring(0, 1);
			string sSign;
			
			if (sUnknown == "+" || sUnknown == "-")
			{
				s = sSum;
                sSign = sUnknown;
			}
			else
			{
                sSign = "+";
                s = string.Concat(sSign, sSum);
			}
			
			int intSLength = s.Length;
			int i = 1;
			int k = 0;
			
			while (i < intSLength)
			{
				
				sUnknown = s.Substring(i, 1);
				
				if (sUnknown == "E")
				{
					i++;
					sUnknown = s.Substring(i, 1);
					if (sUnknown == "+" || sUnknown == "-")
					{
						i++;
						sUnknown = s.Substring(i, 1);
					}
				}
				
				if (sUnknown == "+" || sUnknown == "-" || i == intSLength - 1)
				{
					if (i == intSLength - 1)
					{
						sElement = s.Substring(k + 1, i - k);
					}
					else
					{
						sElement = s.Substring(k + 1, i - k - 1);
					}
					sTerm = string.Concat(sSign, sElement, sCoef);
					sReturn = string.Concat(sReturn, sTerm);
					k = i;
					sSign = sUnknown;
				}
				
				// The step back at a final ")" closes the last term, just as in sLeftCoefProdSum.
				if (sUnknown == "(")
				{
					int count = 1;
					i++;
					while (count > 0)
					{
						sUnknown = s.Substring(i, 1);
						if (sUnknown == "(")
						{
							count++;
						}
						if (sUnknown == ")")
						{
							count--;
							if (count == 0)
							{
								if (i != intSLength - 1)
								{
									break;
								}
								i--;
								break;
							}
						}
						i++;
					}
				}
				
				i++;
			}
			
			return sReturn;
			
		}
	
	}
}
