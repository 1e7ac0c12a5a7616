/*
 * Reads seven semicolon-separated expressions from a settings file, turns each into C# expression
 * text with sCompileFunction, and splices them into a generated class. That class has an integrand
 * f, bound functions b21 through b42 and math helpers. The class is compiled to a DLL on disk.
 * Status and error text go to separate files. On success the translated expressions are saved back
 * and a hash derived from the DLL bytes is written, and the process then exits. The remaining
 * methods are string helpers: character-class tests, bracket-argument extraction, bracket balance
 * checks, and two rewriting passes that normalise brackets, insert implicit multiplication signs
 * and collapse repeated signs.
 */
using System;
using System.Windows.Forms;
using System.Text;
using System.IO;

namespace QuadrupleIntegralCalculatorReal15Module1b
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Runs a whole job and ends the process with Environment.Exit, so a caller never regains
        /// control. Results reach the rest of the program only through files: sW2txt for status,
        /// sW3txt for compiler errors, sWtxt for the saved expressions, sWdll for the assembly and
        /// sLocalProtection2 for the hash value.
        /// </summary>
        private void pCalculationStart()
        {
            //load settings
            string sInput;
            string s;
            {
                //read from file
                StreamReader t1 = new StreamReader(sW4txt);
                sInput = t1.ReadToEnd();
                t1.Close();
            }
            // Each field is the text up to the next ";", and the remainder after it is kept for
            // the next field. For the input a;b;c;d;e;g;h; the fields go in order to lower
            // contour, upper contour, lower surface, upper surface, lower hypersurface, upper
            // hypersurface and function. Fewer than seven semicolons make IndexOf return -1, and
            // Substring(0, -1) then throws ArgumentOutOfRangeException.
            s = sInput.Substring(0, sInput.IndexOf(";"));
            sgLowerContour = sCompileFunction(s);
            sInput = sInput.Substring(sInput.IndexOf(";") + 1);
            s = sInput.Substring(0, sInput.IndexOf(";"));
            sgUpperContour = sCompileFunction(s);
            sInput = sInput.Substring(sInput.IndexOf(";") + 1);
            s = sInput.Substring(0, sInput.IndexOf(";"));
            sgLowerSurface = sCompileFunction(s);
            sInput = sInput.Substring(sInput.IndexOf(";") + 1);
            s = sInput.Substring(0, sInput.IndexOf(";"));
            sgUpperSurface = sCompileFunction(s);
            sInput = sInput.Substring(sInput.IndexOf(";") + 1);
            s = sInput.Substring(0, sInput.IndexOf(";"));
            sgLowerHyperSurface = sCompileFunction(s);
            sInput = sInput.Substring(sInput.IndexOf(";") + 1);
            s = sInput.Substring(0, sInput.IndexOf(";"));
            sgUpperHyperSurface = sCompileFunction(s);
            sInput = sInput.Substring(sInput.IndexOf(";") + 1);
            s = sInput.Substring(0, sInput.IndexOf(";"));
            // The seventh field also needs a closing ";". Text after it is ignored.
            sgFunction = sCompileFunction(s);

            // We pick the language provider we want, in this
            // case CSharpcodeProvider. 
            string sourceCode = "\r\nusing System;\r\nnamespace w\r\n{\r\n    public class w\r\n    {\r\n        //start custom functions\r\n        public static double f(double x, double y, double z, double w)\r\n        {\r\n            double f = " + sgFunction +
                ";\r\n            return f;\r\n        }" +
                "\r\n\r\n        public static double b21(double x)\r\n        {\r\n            double f = " + sgLowerContour +
                ";\r\n            return f;\r\n        }\r\n        public static double b22(double x)\r\n        {\r\n            double f = " + sgUpperContour +
                ";\r\n            return f;\r\n        }\r\n        public static double b31(double x, double y)\r\n        {\r\n            double f = " + sgLowerSurface +
                ";\r\n            return f;\r\n        }\r\n        public static double b32(double x, double y)\r\n        {\r\n            double f = " + sgUpperSurface +
                ";\r\n            return f;\r\n        }\r\n" +
                "        public static double b41(double x, double y, double z)\r\n        {\r\n            double f = " + sgLowerHyperSurface +
                ";\r\n            return f;\r\n        }\r\n        public static double b42(double x, double y, double z)\r\n        {\r\n            double f = " + sgUpperHyperSurface +
                ";\r\n            return f;\r\n        }\r\n" +
                "        //end custom functions\r\n\r\n        public static double Sqrt(double x)\r\n        {\r\n            // square root\r\n            return Math.Sqrt(x);\r\n        }\r\n        public static double Ln(double x)\r\n        {\r\n            // natural logarithm\r\n            return Math.Log(x);\r\n        }\r\n        public static double Log(double x)\r\n        {\r\n            // decimal logarithm\r\n            return Math.Log10(x);\r\n        }\r\n        public static double Exp(double x)\r\n        {\r\n            return Math.Exp(x);\r\n        }\r\n        public static double Pow(double x, double y)\r\n        {\r\n            return Math.Pow(x, y);\r\n        }\r\n        public static double Asinh(double x)\r\n        {\r\n            // arcsinh(x)=ln(x+sqrt(x^2+1)), mirrored for x<0, where the sum cancels\r\n            if (x < 0) return -Asinh(-x);\r\n            return Ln(x + Sqrt(x * x + 1.0));\r\n        }\r\n        public static double Acosh(double x)\r\n        {\r\n            // arccosh(x)=ln(x+sqrt(x-1)*sqrt(x+1))\r\n            return Ln(x + Sqrt(x + 1.0) * Sqrt(x - 1.0));\r\n        }\r\n        public static double Atanh(double x)\r\n        {\r\n            // arctanh(x)=1/2(ln(1+x)-ln(1-x))\r\n            return 0.5 * (Ln(1.0 + x) - Ln(1.0 - x));\r\n        }\r\n        public static double Actgh(double x)\r\n        {\r\n            // arcctgh(x)=1/2(ln(1+1/x)-ln(1-1/x))\r\n            return 0.5 * (Ln(1.0 + 1.0 / x) - Ln(1.0 - 1.0 / x));\r\n        }\r\n        public static double Ascnh(double x)\r\n        {\r\n            // arcsech=(ln(sqrt(1/x-1)*sqrt(1/x+1)+1/x))\r\n            return Ln(Sqrt(1.0 / x - 1.0) * Sqrt(1.0 / x + 1.0) + 1.0 / x);\r\n        }\r\n        public static double Acsch(double x)\r\n        {\r\n            // arccsch=(ln(sqrt(1+1/(x*x))+1/x)), mirrored for x<0 \r\n            if (x < 0) return -Acsch(-x);\r\n            return Ln(Sqrt(1.0 + 1.0 / (x * x)) + 1.0 / x);\r\n        }\r\n        public static double Sin(double x)\r\n        {\r\n            return Math.Sin(x);\r\n        }\r\n        public static double Cos(double x)\r\n        {\r\n            return Math.Cos(x);\r\n        }\r\n        public static double Tan(double x)\r\n        {\r\n            return Math.Tan(x);\r\n        }\r\n        public static double Ctg(double x)\r\n        {\r\n            return 1.0 / Math.Tan(x);\r\n        }\r\n        public static double Scn(double x)\r\n        {\r\n            return 1.0 / Math.Cos(x);\r\n        }\r\n        public static double Csc(double x)\r\n        {\r\n            return 1.0 / Math.Sin(x);\r\n        }\r\n        public static double Asin(double x)\r\n        {\r\n            return Math.Asin(x);\r\n        }\r\n        public static double Acos(double x)\r\n        {\r\n            return Math.Acos(x);\r\n        }\r\n        public static double Atan(double x)\r\n        {\r\n            return Math.Atan(x);\r\n        }\r\n        public static double Actg(double x)\r\n        {\r\n            // arcctg(x)=arctan(1/x)\r\n            return Math.Atan(1.0 / x);\r\n        }\r\n        public static double Ascn(double x)\r\n        {\r\n            // arcsec(x)=arccos(1/x)\r\n            return Math.Acos(1.0 / x);\r\n        }\r\n        public static double Acsc(double x)\r\n        {\r\n            // arccsc(x)=arcsin(1/x)\r\n            return Math.Asin(1.0 / x);\r\n        }\r\n        public static double Sinh(double x)\r\n        {\r\n            return Math.Sinh(x);\r\n        }\r\n        public static double Cosh(double x)\r\n        {\r\n            return Math.Cosh(x);\r\n        }\r\n        public static double Tanh(double x)\r\n        {\r\n            return Math.Tanh(x);\r\n        }\r\n        public static double Ctgh(double x)\r\n        {\r\n            return 1.0 / Math.Tanh(x);\r\n        }\r\n        public static double Scnh(double x)\r\n        {\r\n            return 1.0 / Math.Cosh(x);\r\n        }\r\n        public static double Csch(double x)\r\n        {\r\n            return 1.0 / Math.Sinh(x);\r\n        }\r\n        public static double Sa(double x)\r\n        {\r\n            if (x == 0.0) return 1.0;\r\n            return Math.Sin(x) / x;\r\n        }\r\n        public static double NSa(double x)\r\n        {\r\n            if (x == 0.0) return 1.0;\r\n            double xpi = x * Math.PI;\r\n            return Math.Sin(xpi) / xpi;\r\n        }\r\n    }\r\n}\r\n";
            // We create a new instance of the compiler.
            Microsoft.CSharp.CSharpCodeProvider provider = new Microsoft.CSharp.CSharpCodeProvider();

            // We define the compiler parameters used as needed: a library
            // written to disk, without debug information.
            System.CodeDom.Compiler.CompilerParameters cp = new System.CodeDom.Compiler.CompilerParameters();
            // A class library is requested rather than an executable. It is written to sWdll, not
            // kept in memory, because the success branch reopens that file to hash its bytes.
            cp.GenerateExecutable = false;
            cp.OutputAssembly = sWdll;
            cp.GenerateInMemory = false;
            // Warnings do not fail the build. Only entries in cr.Errors send control to the error
            // branch.
            cp.TreatWarningsAsErrors = false;

            // Invokes compilation.
            System.CodeDom.Compiler.CompilerResults cr = provider.CompileAssemblyFromSource(cp, sourceCode);

            // Gets the compilation errors, if any             
            if (cr.Errors.Count > 0)
            {
                // Builds a report for sW3txt. The generated source is copied up to the "//end
                // custom functions" marker, so the reported line numbers can be matched against
                // the user-derived part. The source starts with "\r\n", so its first line is
                // blank. If the marker text were removed from the template, IndexOf would return
                // -1 and this Substring would throw.
                string lsError = string.Empty;
                lsError = lsError + cNewline + "Errors during compilation:" + cNewline;
                lsError = lsError + sourceCode.Substring(0, sourceCode.IndexOf("//end custom functions")) + cNewline;
                // One entry is added per compiler error, each followed by two blank lines. The
                // line number counts lines of sourceCode, not of the user's original text.
                foreach (System.CodeDom.Compiler.CompilerError error in cr.Errors)
                {
                    lsError = lsError + "Line number " + error.Line +
                    ", Error Number: " + error.ErrorNumber +
                    ", '" + error.ErrorText + ";" +
                     System.Environment.NewLine + System.Environment.NewLine;
                }
                // sW2txt gets only a short status line on both paths, while the full detail goes
                // to sW3txt. Each StreamWriter overwrites any earlier content of its file.
                StreamWriter tA1 = new StreamWriter(sW2txt);
                s = "Errors during compilation. Look at Compilation.";
                tA1.Write(s);
                tA1.Close();
                StreamWriter tA2 = new StreamWriter(sW3txt);
                s = lsError;
                tA2.Write(s);
                tA2.Close();
            }
            else
            {// there aren't errors
                StreamWriter tA1 = new StreamWriter(sW2txt);
                s = "Successful compilation.";
                tA1.Write(s);
                tA1.Close();
                // The seven translated expressions are written in the same order they were read,
                // each ending in ";". This is the same layout the parsing steps above expect from
                // the settings file.
                StreamWriter tA2 = new StreamWriter(sWtxt);
                s = sgLowerContour + ";" + sgUpperContour + ";" + sgLowerSurface
        + ";" + sgUpperSurface + ";" + sgLowerHyperSurface + ";" + sgUpperHyperSurface
        + ";" + sgFunction + ";";
                tA2.Write(s);
                tA2.Close();
                //protect against changing of dll file
                //compute hash of dll
                using (System.Security.Cryptography.SHA1CryptoServiceProvider hasher = new System.Security.Cryptography.SHA1CryptoServiceProvider())
                using (Stream rr = new FileStream(sWdll, FileMode.Open, FileAccess.Read))
                {
                    // The hash covers the DLL exactly as the compiler wrote it. Any later change
                    // to that file produces a different digest.
                    byte[] hashByteArray = hasher.ComputeHash(rr);
                    rr.Close();
                    StringBuilder sbHash2 = new StringBuilder();
                    for (int i = 0; i < hashByteArray.Length; i++)
                    {
                        // The "x2" format gives two lowercase hex digits per byte, so byte 10
                        // becomes "0a", and the 20-byte SHA-1 digest becomes 40 characters.
                        sbHash2.Append(hashByteArray[i].ToString("x2"));
                    }
                    string sHyperHash = sbHash2.ToString();
                    //write hash to *flag
                    StreamWriter sw2 = new StreamWriter(sLocalProtection2);
                    // The hex digest, Application.ProductName and a fixed string are joined in
                    // that order and passed to getSha1Hash, and its result is written to
                    // sLocalProtection2. Whatever later compares against this value must use the
                    // same concatenation order and the same parts.
                    sw2.Write(getSha1Hash(sHyperHash + Application.ProductName + "YOUR_PROTECTION_SALT"));
                    sw2.Close();
                }
            }
            // The exit code is 0 on both the success and the error path. Success or failure is
            // told apart only by the text in sW2txt.
            System.Environment.Exit(0);
        }

        /// <summary>
        /// Returns true only if every single character of sIn equals one of the listed constants,
        /// including sExp. An empty string returns true. Because each test compares a one-character
        /// Substring, a constant longer than one character can never match. The check covers the
        /// character set only, not whether the expression is well formed.
        /// </summary>
        private bool pIsArithmetic(string sIn)
        {
            string s;
            for (int i = 0; i < sIn.Length; i++)
            {
                s = sIn.Substring(i, 1);
                if (s != cZero && s != cOne && s != cTwo && s != cThree && s != cFour && s != cFive && s != cSix && s != cSeven && s != cEight && s != cNine && s != cBlank && s != cPlus && s != cMinus && s != cDivide && s != cMultiply && s != cDot && s != cLeftBracket && s != cRightBracket && s != sExp) return false;
            }
            return true;
        }
        /// <summary>
        /// Same test as pIsArithmetic, except that sPow is also allowed, so a string containing the
        /// power marker passes here but fails there.
        /// </summary>
        private bool pIsArPow(string sIn)
        {
            string s;
            for (int i = 0; i < sIn.Length; i++)
            {
                s = sIn.Substring(i, 1);
                if (s != cZero && s != cOne && s != cTwo && s != cThree && s != cFour && s != cFive && s != cSix && s != cSeven && s != cEight && s != cNine && s != cBlank && s != cPlus && s != cMinus && s != cDivide && s != cMultiply && s != cDot && s != cLeftBracket && s != cRightBracket && s != sExp && s != sPow) return false;
            }
            return true;
        }

        /// <summary>
        /// A narrower set than pIsArithmetic: blanks, brackets, cDivide and cMultiply are rejected,
        /// while signs, cDot and sExp are allowed. Only characters are checked, so a run such as
        /// "+-." or an empty string returns true.
        /// </summary>
        private bool pIsNumeric(string sIn)
        {
            string s;
            for (int i = 0; i < sIn.Length; i++)
            {
                s = sIn.Substring(i, 1);
                if (s != cZero && s != cOne && s != cTwo && s != cThree && s != cFour && s != cFive && s != cSix && s != cSeven && s != cEight && s != cNine && s != cDot && s != sExp && s != cPlus && s != cMinus) return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the text inside the first bracket pair found at or after position nIn, tracking
        /// depth in k until it drops to 0. With sIn = "3*sin(x+(y))" and nIn = 2, subsubin is
        /// "sin(x+(y))" and nClose is 3. Depth goes to 2 at index 6, to 1 at 8 and to 0 at 9, so
        /// the result is Substring(4, 5), which is "x+(y)".
        /// </summary>
        private string pGetArg(string sIn, int nIn) // extract contents of the brackets of a function sIn-string, nIn-start position
        {
            string subsubin = sIn.Substring(nIn);
            int nClose;
            int k = 1;
            int n = subsubin.Length;
            nClose = subsubin.IndexOf(cLeftBracket);
            if (nClose < 0) return "";
            int m;
            for (m = (nClose + 1); (m < n); m++)
            {
                if (subsubin.Substring(m, 1) == cLeftBracket) k = k + 1;// if left bracket, add one level
                if (subsubin.Substring(m, 1) == cRightBracket) k = k - 1;// if right bracket, remove one level
                if (k == 0) return subsubin.Substring((nClose + 1), (m - nClose - 1));//check if matching right bracket
            }
            return "";
        }

        /// <summary>
        /// Rewrites a user expression into a form with explicit operators. The parameter stringX is
        /// the variable name to treat specially. The steps are order-dependent: brackets are
        /// normalised first, then constants and the variable are wrapped in brackets, then "*" is
        /// inserted around brackets and before function names. Only after that are the constants
        /// swapped for sE and sPi, and blanks and repeated signs cleaned up.
        /// </summary>
        private string pFirstPass(string sIn, string stringX)
        {
            //preparations
            //hardcoded strings
            string stmp = sIn;
            // These single letters stand for the first letter of function names. A "*" is inserted
            // between a digit, a dot or stringX and any of these letters, so every identifier
            // starting with them is affected, for example "2sin(" and "2sinh(" alike.
            string logStart = "l";//i.e. ln(, lg( and log(
            string arcStart = "a";
            string sinStart = "s";
            string cosStart = "c"; //i.e. cos(
            string tanStart = "t";
            //translate braquets
            stmp = stmp.Replace("[", cLeftBracket);
            stmp = stmp.Replace("]", cRightBracket);
            stmp = stmp.Replace("{", cLeftBracket);
            stmp = stmp.Replace("}", cRightBracket);
            //add brackets around "e" to avoid confusion with x
            stmp = stmp.Replace(stringE, cLeftBracket + stringE + cRightBracket);
            stmp = stmp.Replace((cLeftBracket + cLeftBracket + stringE + cRightBracket + cRightBracket), (cLeftBracket + stringE + cRightBracket));
            stmp = stmp.Replace(stringPi, (cLeftBracket + stringPi + cRightBracket));
            stmp = stmp.Replace((cLeftBracket + cLeftBracket + stringPi + cRightBracket + cRightBracket), (cLeftBracket + stringPi + cRightBracket));
            //same for N and x **optional
            stmp = stmp.Replace(stringN, (cLeftBracket + stringN + cRightBracket));
            stmp = stmp.Replace((cLeftBracket + cLeftBracket + stringN + cRightBracket + cRightBracket), (cLeftBracket + stringN + cRightBracket));
            stmp = stmp.Replace(stringX, (cLeftBracket + stringX + cRightBracket));
            stmp = stmp.Replace((cLeftBracket + cLeftBracket + stringX + cRightBracket + cRightBracket), (cLeftBracket + stringX + cRightBracket));
            //add multiply signs before left brackets
            stmp = stmp.Replace(cRightBracket + cLeftBracket, cRightBracket + cMultiply + cLeftBracket);
            // A number or a dot directly before a left bracket means multiplication: "2(" becomes
            // "2*(". The last rule in this group does the same for stringX.
            stmp = stmp.Replace(cZero + cLeftBracket, cZero + cMultiply + cLeftBracket);
            stmp = stmp.Replace(cOne + cLeftBracket, cOne + cMultiply + cLeftBracket);
            stmp = stmp.Replace(cTwo + cLeftBracket, cTwo + cMultiply + cLeftBracket);
            stmp = stmp.Replace(cThree + cLeftBracket, cThree + cMultiply + cLeftBracket);
            stmp = stmp.Replace(cFour + cLeftBracket, cFour + cMultiply + cLeftBracket);
            stmp = stmp.Replace(cFive + cLeftBracket, cFive + cMultiply + cLeftBracket);
            stmp = stmp.Replace(cSix + cLeftBracket, cSix + cMultiply + cLeftBracket);
            stmp = stmp.Replace(cSeven + cLeftBracket, cSeven + cMultiply + cLeftBracket);
            stmp = stmp.Replace(cEight + cLeftBracket, cEight + cMultiply + cLeftBracket);
            stmp = stmp.Replace(cNine + cLeftBracket, cNine + cMultiply + cLeftBracket);
            stmp = stmp.Replace(cDot + cLeftBracket, cDot + cMultiply + cLeftBracket);
            stmp = stmp.Replace((stringX + cLeftBracket), stringX + cMultiply + cLeftBracket);
            //now comes multiplying by numbers/x/functions/constants before brackets
            stmp = stmp.Replace(cRightBracket + cZero, cRightBracket + cMultiply + cZero);
            stmp = stmp.Replace(cRightBracket + cOne, cRightBracket + cMultiply + cOne);
            stmp = stmp.Replace(cRightBracket + cTwo, cRightBracket + cMultiply + cTwo);
            stmp = stmp.Replace(cRightBracket + cThree, cRightBracket + cMultiply + cThree);
            stmp = stmp.Replace(cRightBracket + cFour, cRightBracket + cMultiply + cFour);
            stmp = stmp.Replace(cRightBracket + cFive, cRightBracket + cMultiply + cFive);
            stmp = stmp.Replace(cRightBracket + cSix, cRightBracket + cMultiply + cSix);
            stmp = stmp.Replace(cRightBracket + cSeven, cRightBracket + cMultiply + cSeven);
            stmp = stmp.Replace(cRightBracket + cEight, cRightBracket + cMultiply + cEight);
            stmp = stmp.Replace(cRightBracket + cNine, cRightBracket + cMultiply + cNine);
            stmp = stmp.Replace(cRightBracket + cDot, cRightBracket + cMultiply + cDot);
            stmp = stmp.Replace((cRightBracket + stringX), (cRightBracket + cMultiply + stringX));
            //now comes multiplying by functions before brackets
            stmp = stmp.Replace((cZero + logStart), (cZero + cMultiply + logStart));
            stmp = stmp.Replace((cOne + logStart), (cOne + cMultiply + logStart));
            stmp = stmp.Replace((cTwo + logStart), (cTwo + cMultiply + logStart));
            stmp = stmp.Replace((cThree + logStart), (cThree + cMultiply + logStart));
            stmp = stmp.Replace((cFour + logStart), (cFour + cMultiply + logStart));
            stmp = stmp.Replace((cFive + logStart), (cFive + cMultiply + logStart));
            stmp = stmp.Replace((cSix + logStart), (cSix + cMultiply + logStart));
            stmp = stmp.Replace((cSeven + logStart), (cSeven + cMultiply + logStart));
            stmp = stmp.Replace((cEight + logStart), (cEight + cMultiply + logStart));
            stmp = stmp.Replace((cNine + logStart), (cNine + cMultiply + logStart));
            stmp = stmp.Replace((cDot + logStart), (cDot + cMultiply + logStart));

            stmp = stmp.Replace((stringX + logStart), (stringX + cMultiply + logStart));
            stmp = stmp.Replace((cZero + arcStart), (cZero + cMultiply + arcStart));
            stmp = stmp.Replace((cOne + arcStart), (cOne + cMultiply + arcStart));
            stmp = stmp.Replace((cTwo + arcStart), (cTwo + cMultiply + arcStart));
            stmp = stmp.Replace((cThree + arcStart), (cThree + cMultiply + arcStart));
            stmp = stmp.Replace((cFour + arcStart), (cFour + cMultiply + arcStart));
            stmp = stmp.Replace((cFive + arcStart), (cFive + cMultiply + arcStart));
            stmp = stmp.Replace((cSix + arcStart), (cSix + cMultiply + arcStart));
            stmp = stmp.Replace((cSeven + arcStart), (cSeven + cMultiply + arcStart));
            stmp = stmp.Replace((cEight + arcStart), (cEight + cMultiply + arcStart));
            stmp = stmp.Replace((cNine + arcStart), (cNine + cMultiply + arcStart));
            stmp = stmp.Replace((cDot + arcStart), (cDot + cMultiply + arcStart));
            stmp = stmp.Replace((stringX + arcStart), (stringX + cMultiply + arcStart));
            stmp = stmp.Replace((cZero + sinStart), (cZero + cMultiply + sinStart));
            stmp = stmp.Replace((cOne + sinStart), (cOne + cMultiply + sinStart));
            stmp = stmp.Replace((cTwo + sinStart), (cTwo + cMultiply + sinStart));
            stmp = stmp.Replace((cThree + sinStart), (cThree + cMultiply + sinStart));
            stmp = stmp.Replace((cFour + sinStart), (cFour + cMultiply + sinStart));
            stmp = stmp.Replace((cFive + sinStart), (cFive + cMultiply + sinStart));
            stmp = stmp.Replace((cSix + sinStart), (cSix + cMultiply + sinStart));
            stmp = stmp.Replace((cSeven + sinStart), (cSeven + cMultiply + sinStart));
            stmp = stmp.Replace((cEight + sinStart), (cEight + cMultiply + sinStart));
            stmp = stmp.Replace((cNine + sinStart), (cNine + cMultiply + sinStart));
            stmp = stmp.Replace((cDot + sinStart), (cDot + cMultiply + sinStart));
            stmp = stmp.Replace((stringX + sinStart), (stringX + cMultiply + sinStart));
            stmp = stmp.Replace((cZero + cosStart), (cZero + cMultiply + cosStart));
            stmp = stmp.Replace((cOne + cosStart), (cOne + cMultiply + cosStart));
            stmp = stmp.Replace((cTwo + cosStart), (cTwo + cMultiply + cosStart));
            stmp = stmp.Replace((cThree + cosStart), (cThree + cMultiply + cosStart));
            stmp = stmp.Replace((cFour + cosStart), (cFour + cMultiply + cosStart));
            stmp = stmp.Replace((cFive + cosStart), (cFive + cMultiply + cosStart));
            stmp = stmp.Replace((cSix + cosStart), (cSix + cMultiply + cosStart));
            stmp = stmp.Replace((cSeven + cosStart), (cSeven + cMultiply + cosStart));
            stmp = stmp.Replace((cEight + cosStart), (cEight + cMultiply + cosStart));
            stmp = stmp.Replace((cNine + cosStart), (cNine + cMultiply + cosStart));
            stmp = stmp.Replace((cDot + cosStart), (cDot + cMultiply + cosStart));
            stmp = stmp.Replace((stringX + cosStart), (stringX + cMultiply + cosStart));
            stmp = stmp.Replace((cZero + tanStart), (cZero + cMultiply + tanStart));
            stmp = stmp.Replace((cOne + tanStart), (cOne + cMultiply + tanStart));
            stmp = stmp.Replace((cTwo + tanStart), (cTwo + cMultiply + tanStart));
            stmp = stmp.Replace((cThree + tanStart), (cThree + cMultiply + tanStart));
            stmp = stmp.Replace((cFour + tanStart), (cFour + cMultiply + tanStart));
            stmp = stmp.Replace((cFive + tanStart), (cFive + cMultiply + tanStart));
            stmp = stmp.Replace((cSix + tanStart), (cSix + cMultiply + tanStart));
            stmp = stmp.Replace((cSeven + tanStart), (cSeven + cMultiply + tanStart));
            stmp = stmp.Replace((cEight + tanStart), (cEight + cMultiply + tanStart));
            stmp = stmp.Replace((cNine + tanStart), (cNine + cMultiply + tanStart));
            stmp = stmp.Replace((cDot + tanStart), (cDot + cMultiply + tanStart));
            stmp = stmp.Replace((stringX + tanStart), (stringX + cMultiply + tanStart));
            // now give back "e" to sumbul
            stmp = stmp.Replace(stringE, sE);
            stmp = stmp.Replace(stringPi, sPi);

            //eliminate blanks
            while (stmp.Contains(cBlank))
            {
                // Replace removes all blanks in one pass. The loop only re-checks that none
                // remain.
                stmp = stmp.Replace(cBlank, cEmpty);
            }
            //replace --
            while (stmp.Contains(cMinus + cMinus))
            {
                // "--" becomes "+". For "x---y", the first pair becomes "+" and leaves "x+-y". The
                // "+-" step below then gives "x-y", which matches three negations.
                stmp = stmp.Replace(cMinus + cMinus, cPlus);
            }
            //replace ++ 
            while (stmp.Contains(cPlus + cPlus))
            {
                // The loop is needed here: Replace on "+++" gives "++" in one pass, and a second
                // pass reduces it to "+".
                stmp = stmp.Replace(cPlus + cPlus, cPlus);
            }
            //replace +-
            while (stmp.Contains(cPlus + cMinus))
            {
                // "+-" becomes "-" and "-+" becomes "-". These run after the "--" and "++" steps,
                // so their results depend on this order.
                stmp = stmp.Replace(cPlus + cMinus, cMinus);
            }
            //replace -+
            while (stmp.Contains(cMinus + cPlus))
            {
                stmp = stmp.Replace(cMinus + cPlus, cMinus);
            }

            return stmp;
        }

        /// <summary>
        /// Checks balance by counting only the literal characters "(" and ")" from left to right.
        /// It fails as soon as the running count drops below zero, so "x)(" is rejected at the
        /// second character even though its counts are equal. "(x))" reports position 4, because
        /// the message adds one to the zero-based index. On failure it writes the message to
        /// textBoxDialog and throws a plain Exception for the caller to catch. An empty string is
        /// accepted.
        /// </summary>
        private void pCheckBrackets(string sInput)
        {
            string s = sInput;
            string m;
            int i, n;
            int l = s.Length;
            if (l == 0) return;
            i = 0;
            n = 0;
            for (; (i < l); i++)
            {
                // check balanced brackets
                m = s.Substring(i, 1);
                if (m == "(") n = n + 1;
                if (m == ")") n = n - 1;
                if (n < 0)
                {
                    textBoxDialog.Text = "Brackets are not balanced. Extra right bracket on position " + System.Convert.ToString(i + 1) + ". ";
                    throw new System.Exception();
                }
            }
            // A positive count after the scan means a left bracket was never closed. No position
            // is given, since the scan cannot tell which bracket is unmatched.
            if (n > 0)
            {
                textBoxDialog.Text = "Brackets are not balanced. Extra left bracket. ";
                throw new System.Exception();
            }
        }
        /// <summary>
        /// Returns the net count of "(" minus ")": positive means extra left brackets and negative
        /// means extra right ones. Order is not checked, so ")(" returns 0. An empty string returns
        /// 0.
        /// </summary>
        private int nCheckBrackets(string sInput)
        {
            string s = sInput;
            string m;
            int i, n;
            int l = s.Length;
            if (l == 0) return 0;
            i = 0;
            n = 0;
            for (; (i < l); i++)
            {
                m = s.Substring(i, 1);
                if (m == "(") n = n + 1;
                if (m == ")") n = n - 1;
            }
            return n;
        }

        /// <summary>
        /// A variant of pFirstPass with no variable parameter. It does not wrap stringN or stringX
        /// in brackets; it only collapses an existing "((x))" form of stringX. It also does not
        /// swap stringE or stringPi for sE and sPi. Instead it turns the literal "(e)^" back into
        /// "e^", and its result is passed through sReplaceDivide before being returned.
        /// </summary>
        private string pDerFirstPass(string sIn)
        {
            //preparations
            //hardcoded strings
            string stmp = sIn;
            string logStart = "l";//i.e. ln(, lg( and log(
            string arcStart = "a";
            string sinStart = "s";
            string cosStart = "c"; //i.e. cos(
            string tanStart = "t";
            //translate braquets
            stmp = stmp.Replace("[", cLeftBracket);
            stmp = stmp.Replace("]", cRightBracket);
            stmp = stmp.Replace("{", cLeftBracket);
            stmp = stmp.Replace("}", cRightBracket);
            //add brackets around "e" to avoid confusion with x
            stmp = stmp.Replace(stringE, cLeftBracket + stringE + cRightBracket);
            stmp = stmp.Replace((cLeftBracket + cLeftBracket + stringE + cRightBracket + cRightBracket), (cLeftBracket + stringE + cRightBracket));
            stmp = stmp.Replace(stringPi, (cLeftBracket + stringPi + cRightBracket));
            stmp = stmp.Replace((cLeftBracket + cLeftBracket + stringPi + cRightBracket + cRightBracket), (cLeftBracket + stringPi + cRightBracket));
            // stringX is not wrapped here first, so the later stringX rules insert "*" only where
            // stringX already touches a bracket, a digit, a dot or a function letter.
            stmp = stmp.Replace((cLeftBracket + cLeftBracket + stringX + cRightBracket + cRightBracket), (cLeftBracket + stringX + cRightBracket));
            //add multiply signs before left brackets
            stmp = stmp.Replace(cRightBracket + cLeftBracket, cRightBracket + cMultiply + cLeftBracket);
            stmp = stmp.Replace(cZero + cLeftBracket, cZero + cMultiply + cLeftBracket);
            stmp = stmp.Replace(cOne + cLeftBracket, cOne + cMultiply + cLeftBracket);
            stmp = stmp.Replace(cTwo + cLeftBracket, cTwo + cMultiply + cLeftBracket);
            stmp = stmp.Replace(cThree + cLeftBracket, cThree + cMultiply + cLeftBracket);
            stmp = stmp.Replace(cFour + cLeftBracket, cFour + cMultiply + cLeftBracket);
            stmp = stmp.Replace(cFive + cLeftBracket, cFive + cMultiply + cLeftBracket);
            stmp = stmp.Replace(cSix + cLeftBracket, cSix + cMultiply + cLeftBracket);
            stmp = stmp.Replace(cSeven + cLeftBracket, cSeven + cMultiply + cLeftBracket);
            stmp = stmp.Replace(cEight + cLeftBracket, cEight + cMultiply + cLeftBracket);
            stmp = stmp.Replace(cNine + cLeftBracket, cNine + cMultiply + cLeftBracket);
            stmp = stmp.Replace(cDot + cLeftBracket, cDot + cMultiply + cLeftBracket);
            stmp = stmp.Replace((stringX + cLeftBracket), stringX + cMultiply + cLeftBracket);
            //now comes multiplying by numbers/x/functions/constants before brackets
            stmp = stmp.Replace(cRightBracket + cZero, cRightBracket + cMultiply + cZero);
            stmp = stmp.Replace(cRightBracket + cOne, cRightBracket + cMultiply + cOne);
            stmp = stmp.Replace(cRightBracket + cTwo, cRightBracket + cMultiply + cTwo);
            stmp = stmp.Replace(cRightBracket + cThree, cRightBracket + cMultiply + cThree);
            stmp = stmp.Replace(cRightBracket + cFour, cRightBracket + cMultiply + cFour);
            stmp = stmp.Replace(cRightBracket + cFive, cRightBracket + cMultiply + cFive);
            stmp = stmp.Replace(cRightBracket + cSix, cRightBracket + cMultiply + cSix);
            stmp = stmp.Replace(cRightBracket + cSeven, cRightBracket + cMultiply + cSeven);
            stmp = stmp.Replace(cRightBracket + cEight, cRightBracket + cMultiply + cEight);
            stmp = stmp.Replace(cRightBracket + cNine, cRightBracket + cMultiply + cNine);
            stmp = stmp.Replace(cRightBracket + cDot, cRightBracket + cMultiply + cDot);
            stmp = stmp.Replace((cRightBracket + stringX), (cRightBracket + cMultiply + stringX));
            //now comes multiplying by functions before brackets
            stmp = stmp.Replace((cZero + logStart), (cZero + cMultiply + logStart));
            stmp = stmp.Replace((cOne + logStart), (cOne + cMultiply + logStart));
            stmp = stmp.Replace((cTwo + logStart), (cTwo + cMultiply + logStart));
            stmp = stmp.Replace((cThree + logStart), (cThree + cMultiply + logStart));
            stmp = stmp.Replace((cFour + logStart), (cFour + cMultiply + logStart));
            stmp = stmp.Replace((cFive + logStart), (cFive + cMultiply + logStart));
            stmp = stmp.Replace((cSix + logStart), (cSix + cMultiply + logStart));
            stmp = stmp.Replace((cSeven + logStart), (cSeven + cMultiply + logStart));
            stmp = stmp.Replace((cEight + logStart), (cEight + cMultiply + logStart));
            stmp = stmp.Replace((cNine + logStart), (cNine + cMultiply + logStart));
            stmp = stmp.Replace((cDot + logStart), (cDot + cMultiply + logStart));

            stmp = stmp.Replace((stringX + logStart), (stringX + cMultiply + logStart));
            stmp = stmp.Replace((cZero + arcStart), (cZero + cMultiply + arcStart));
            stmp = stmp.Replace((cOne + arcStart), (cOne + cMultiply + arcStart));
            stmp = stmp.Replace((cTwo + arcStart), (cTwo + cMultiply + arcStart));
            stmp = stmp.Replace((cThree + arcStart), (cThree + cMultiply + arcStart));
            stmp = stmp.Replace((cFour + arcStart), (cFour + cMultiply + arcStart));
            stmp = stmp.Replace((cFive + arcStart), (cFive + cMultiply + arcStart));
            stmp = stmp.Replace((cSix + arcStart), (cSix + cMultiply + arcStart));
            stmp = stmp.Replace((cSeven + arcStart), (cSeven + cMultiply + arcStart));
            stmp = stmp.Replace((cEight + arcStart), (cEight + cMultiply + arcStart));
            stmp = stmp.Replace((cNine + arcStart), (cNine + cMultiply + arcStart));
            stmp = stmp.Replace((cDot + arcStart), (cDot + cMultiply + arcStart));
            stmp = stmp.Replace((stringX + arcStart), (stringX + cMultiply + arcStart));
            stmp = stmp.Replace((cZero + sinStart), (cZero + cMultiply + sinStart));
            stmp = stmp.Replace((cOne + sinStart), (cOne + cMultiply + sinStart));
            stmp = stmp.Replace((cTwo + sinStart), (cTwo + cMultiply + sinStart));
            stmp = stmp.Replace((cThree + sinStart), (cThree + cMultiply + sinStart));
            stmp = stmp.Replace((cFour + sinStart), (cFour + cMultiply + sinStart));
            stmp = stmp.Replace((cFive + sinStart), (cFive + cMultiply + sinStart));
            stmp = stmp.Replace((cSix + sinStart), (cSix + cMultiply + sinStart));
            stmp = stmp.Replace((cSeven + sinStart), (cSeven + cMultiply + sinStart));
            stmp = stmp.Replace((cEight + sinStart), (cEight + cMultiply + sinStart));
            stmp = stmp.Replace((cNine + sinStart), (cNine + cMultiply + sinStart));
            stmp = stmp.Replace((cDot + sinStart), (cDot + cMultiply + sinStart));
            stmp = stmp.Replace((stringX + sinStart), (stringX + cMultiply + sinStart));
            stmp = stmp.Replace((cZero + cosStart), (cZero + cMultiply + cosStart));
            stmp = stmp.Replace((cOne + cosStart), (cOne + cMultiply + cosStart));
            stmp = stmp.Replace((cTwo + cosStart), (cTwo + cMultiply + cosStart));
            stmp = stmp.Replace((cThree + cosStart), (cThree + cMultiply + cosStart));
            stmp = stmp.Replace((cFour + cosStart), (cFour + cMultiply + cosStart));
            stmp = stmp.Replace((cFive + cosStart), (cFive + cMultiply + cosStart));
            stmp = stmp.Replace((cSix + cosStart), (cSix + cMultiply + cosStart));
            stmp = stmp.Replace((cSeven + cosStart), (cSeven + cMultiply + cosStart));
            stmp = stmp.Replace((cEight + cosStart), (cEight + cMultiply + cosStart));
            stmp = stmp.Replace((cNine + cosStart), (cNine + cMultiply + cosStart));
            stmp = stmp.Replace((cDot + cosStart), (cDot + cMultiply + cosStart));
            stmp = stmp.Replace((stringX + cosStart), (stringX + cMultiply + cosStart));
            stmp = stmp.Replace((cZero + tanStart), (cZero + cMultiply + tanStart));
            stmp = stmp.Replace((cOne + tanStart), (cOne + cMultiply + tanStart));
            stmp = stmp.Replace((cTwo + tanStart), (cTwo + cMultiply + tanStart));
            stmp = stmp.Replace((cThree + tanStart), (cThree + cMultiply + tanStart));
            stmp = stmp.Replace((cFour + tanStart), (cFour + cMultiply + tanStart));
            stmp = stmp.Replace((cFive + tanStart), (cFive + cMultiply + tanStart));
            stmp = stmp.Replace((cSix + tanStart), (cSix + cMultiply + tanStart));
            stmp = stmp.Replace((cSeven + tanStart), (cSeven + cMultiply + tanStart));
            stmp = stmp.Replace((cEight + tanStart), (cEight + cMultiply + tanStart));
            stmp = stmp.Replace((cNine + tanStart), (cNine + cMultiply + tanStart));
            stmp = stmp.Replace((cDot + tanStart), (cDot + cMultiply + tanStart));
            stmp = stmp.Replace((stringX + tanStart), (stringX + cMultiply + tanStart));
            stmp = stmp.Replace("(e)^", "e^");
            //eliminate blanks
            while (stmp.Contains(cBlank))
            {
                stmp = stmp.Replace(cBlank, cEmpty);
            }
            //replace --
            while (stmp.Contains(cMinus + cMinus))
            {
                stmp = stmp.Replace(cMinus + cMinus, cPlus);
            }
            //replace ++ 
            while (stmp.Contains(cPlus + cPlus))
            {
                stmp = stmp.Replace(cPlus + cPlus, cPlus);
            }
            //replace +-
            while (stmp.Contains(cPlus + cMinus))
            {
                stmp = stmp.Replace(cPlus + cMinus, cMinus);
            }
            //replace -+
            while (stmp.Contains(cMinus + cPlus))
            {
                stmp = stmp.Replace(cMinus + cPlus, cMinus);
            }
            // Unlike pFirstPass, the cleaned text here also goes through sReplaceDivide after the
            // sign collapsing. The division rewrite therefore sees an expression with no blanks
            // and with repeated signs already reduced.
            stmp = sReplaceDivide(stmp);
            return stmp;
        }
    }
}
