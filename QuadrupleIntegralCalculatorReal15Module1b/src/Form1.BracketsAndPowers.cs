/*
 * Rewrites algebraic expressions held as strings, scanning them character by character with no
 * parse tree. sOpenBrackets repeats four passes until a whole round changes nothing: open a
 * bracket after '+' or at the start, open one after '-' through sChangeSign, and hand a bracketed
 * sum with a factor on its left or right to sLeftCoefProdSum or sRightCoefProdSum. sOpenAllPowers
 * splits a product at top-level '*' and sends each base and exponent to sOpenPower, which spreads
 * an exponent over a product's factors. sCombinePowers merges repeated factors by adding their
 * exponents, and the other methods classify or split strings. Most scans read a sign right after
 * 'E' as part of a number and jump over bracket groups by counting depth.
 */
using System;
using System.Windows.Forms;

namespace QuadrupleIntegralCalculatorReal15Module1b
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Rewrites sInput until none of the four passes in the outer loop changes sResult. Each
        /// pass makes at most one rewrite per round and then breaks out of its scan, so later
        /// passes in the same round see the changed string. A left or right product is put back
        /// inside new brackets, and a later round's pass one or two opens those brackets when they
        /// follow '+', '-' or the start and are followed by a sign or the end.
        /// </summary>
        private string sOpenBrackets(string sInput) 
        {
            string sResult = string.Empty, sMemberPower = string.Empty, sRemember = string.Empty, sSymbol = string.Empty;

            string sSum, sCoef, sStringRightMemberSum, sChunk, sBeforChunk, sAfterChunk;
            int nSumBracket, nSumBracketLength, nCount, nCountLength, nNumberBracketsONsum, nCountChunk, nPositionMultiplication;

            // All four flags start true so that the outer loop runs at least once. Each pass
            // clears its own flag and sets it again only when it rewrote sResult.
            bool bOpenedAfterPlus = true, bOpenedAfterMinus = true, bMultipliedFromLeft = true, bMultipliedFromRight = true;

            sResult = sInput;
            //Kill brackets outside the input expression sequence:

            nSumBracketLength = sResult.Length;

            // Enclosing brackets are stripped once, before any pass; the loop does not call
            // sRemoveExternalBrackets again.
            sResult = sRemoveExternalBrackets(sResult);


            while (bOpenedAfterPlus || bOpenedAfterMinus || bMultipliedFromLeft || bMultipliedFromRight)
            {
                // to open brackets
                bOpenedAfterPlus = false;

                //verify that the brackets are balanced in the expression
                nCheckBrackets(sResult);

                // The length is read again because the previous round may have changed sResult.
                nSumBracketLength = sResult.Length;




                nCount = 0;

                // sRemember holds the previous character. Empty means the scan is at the start, so
                // a leading '(' is treated like one that follows '+'.
                sRemember = string.Empty;

                while (nCount < nSumBracketLength)
                {
                    sMemberPower = sResult.Substring(nCount, 1);

                    // After 'E' the scan also steps over a following sign, so in 2E-3 the '-' is
                    // not taken as an operator; each scan below repeats this step.
                    if (sMemberPower == "E") { nCount += 1; sMemberPower = sResult.Substring(nCount, 1); if (sMemberPower == "+" || sMemberPower == "-") {nCount += 1;sMemberPower = sResult.Substring(nCount, 1);} }

                    if (sMemberPower == "("){
                        //'start sum          
                        if (sRemember == "+" || sRemember == string.Empty){ //The first sum item should still be considered)

                            //First sum element:) (+or - or the first sum item)

                            nSumBracket = nCount;

                            // Depth counter for the group: each '(' adds one and each ')' takes
                            // one away, and the loop stops on the ')' that brings it to zero,
                            // leaving nCount on the matching bracket.
                            nNumberBracketsONsum = 1;      // Create a counter if another bracket is found

                            nCount += 1;

                            while (nNumberBracketsONsum > 0)

                            {
                                sMemberPower = sResult.Substring(nCount, 1);

                                if (sMemberPower  == "(") { nNumberBracketsONsum  += 1;}

                                if (sMemberPower  == ")") {

                                    nNumberBracketsONsum  -= 1;

                                    if (nNumberBracketsONsum  == 0) { break; }}

                                nCount += 1;
                            }

                          
                            // When the matching ')' is the last character, the flag is set early
                            // and also marks the end-of-string case below. Otherwise the character
                            // after ')' is read to see whether the bracket is a whole term.
                            if (nCount >= nSumBracketLength - 1){ bOpenedAfterPlus = true;}
                            
                            else {nCount += 1;sMemberPower = sResult.Substring(nCount, 1);}

                            //' nCount+1 was because of one more prev. operation

                            if (sMemberPower  == "+" || sMemberPower  == "-" || bOpenedAfterPlus){

                                // nNumberBracketsONsum is reused as the index one past ')': nCount
                                // + 1 at the end of the string, or the position of the sign that
                                // follows.
                                if (bOpenedAfterPlus) { nNumberBracketsONsum = nCount + 1; } 

                                else { nNumberBracketsONsum = nCount; }


                                //The length of the sum item, ideal brackets and the rest of the expression
                                if (nSumBracket == 0) { sBeforChunk = string.Empty; }
                                
                                else {sBeforChunk = sResult.Substring(0, nSumBracket - 1);}
                                
                                // sBeforChunk stops before the '+' in front of '(' because it ends
                                // at nSumBracket - 1. For a+(b-c)-d the '(' is at 2 and the next
                                // '-' at 7, so sChunk is Substring(3, 3) = "b-c", sBeforChunk is
                                // "a", sAfterChunk is "-d", and the result is a+b-c-d.
                                sChunk = sResult.Substring(nSumBracket + 1, nNumberBracketsONsum - nSumBracket - 2);

                                sMemberPower = sChunk.Substring(0, 1);

                                // Contents that do not start with a sign get '+', which takes the
                                // place of the sign dropped from sBeforChunk. At the start of the
                                // string, (b)+c becomes +b+c.
                                if (sMemberPower  != "+" && sMemberPower  != "-"){
                                    sChunk = "+" + sChunk;
                                }


                                if (bOpenedAfterPlus){ sAfterChunk = string.Empty; }else { sAfterChunk = sResult.Substring(nNumberBracketsONsum); }

                                sResult = sBeforChunk + sChunk + sAfterChunk;


                                // The flag is set even when the bracket was not at the end, so the
                                // outer loop runs another round. The break leaves this scan after
                                // this single rewrite.
                                bOpenedAfterPlus = true;

                                break;
                            }


                        }
                    }


                    // When a bracket after '+' was not opened, nCount already points at the
                    // character after ')'. This step moves past that character, and sRemember
                    // takes it, such as '*'.
                    nCount += 1;
                    sRemember = sMemberPower;
                }


                // Pass two opens a bracket that follows '-': the '-' and both brackets are
                // dropped, and the contents are replaced by what sChangeSign returns for them.
                bOpenedAfterMinus = false;

                //' 'First member of the sum is (),adn it would pass + and -Check Sum ,But the first is actually . In this case, delete"-"and()

                nCount = 0;
                sSymbol = string.Empty;
                nSumBracketLength = sResult.Length;

                while (nCount < nSumBracketLength)
                {


                    sMemberPower = sResult.Substring(nCount, 1);

                    // Same stepping over an exponent sign as in pass one, so a '(' after E- is not
                    // mistaken for a bracket after '-'.
                    if (sMemberPower == "E") { nCount += 1; sMemberPower = sResult.Substring(nCount, 1); if (sMemberPower == "+" || sMemberPower == "-") {nCount += 1; sMemberPower = sResult.Substring(nCount, 1);}}

                    if (sMemberPower  == "(" && sSymbol  == "-"){ //If a negative sign is followed by a new brackets item item, the current item falls

                        nSumBracket = nCount;

                        nNumberBracketsONsum = 1; // Create a counter if another bracket is found

                        nCount += 1;

                        while (nNumberBracketsONsum > 0)
                        {
                            sMemberPower = sResult.Substring(nCount, 1);

                            if (sMemberPower == "(") {nNumberBracketsONsum += 1;}

                            if (sMemberPower == ")")
                            {
                                nNumberBracketsONsum -= 1;

                                if (nNumberBracketsONsum == 0){ break; }
                            }

                            nCount += 1;
                        }

                     

                        // In this pass nNumberBracketsONsum is the index of the matching ')'
                        // itself, not one past it. At the end of the string nCount is already on
                        // ')'; otherwise nCount has moved one place further, hence the minus one.
                        if (nCount >= nSumBracketLength - 1) {bOpenedAfterMinus = true;}
                        else {nCount += 1;sMemberPower = sResult.Substring(nCount, 1);}
                        //' nCount+1 was because of one more prev. operation

                        if (sMemberPower == "+" || sMemberPower == "-" || bOpenedAfterMinus){

                            if (bOpenedAfterMinus) { nNumberBracketsONsum = nCount; }  else { nNumberBracketsONsum = nCount - 1; }


                            // For a-(b-c)+d the '(' is at 2 and ')' at 6, so sBeforChunk is "a"
                            // because the '-' at 1 is dropped. The inner text is "b-c" and
                            // sAfterChunk is "+d", giving "a" + sChangeSign("b-c") + "+d".
                            // nSumBracket is at least 1 here because a '-' comes before it.
                            sBeforChunk = sResult.Substring(0, nSumBracket - 1); //The length of the sum item brackets and the rest of the expression
                            sChunk = sResult.Substring(nSumBracket + 1, nNumberBracketsONsum - nSumBracket - 1);
                            sChunk = sChangeSign(sChunk);
                            sAfterChunk = sResult.Substring(nNumberBracketsONsum + 1);

                            sResult = sBeforChunk + sChunk + sAfterChunk;

                            bOpenedAfterMinus = true;

                            break;
                        }

                    }


                    nCount += 1;

                    // sSymbol is the previous character for the '-' test. After a bracket that was
                    // not opened, it holds the character that followed ')'.
                    sSymbol = sMemberPower;

                }



                //''''''''''''''''''''' sMemberPower   (.)with*(.) Expand
                bMultipliedFromLeft = false;
                // Pass three handles a bracket with a factor on its left. nCountChunk marks where
                // the current additive term starts and moves after each top-level '+' or '-'.
                nCountChunk = 0;

                nCount = 0;

                sRemember = string.Empty;

                nSumBracketLength = sResult.Length;

                while (nCount < nSumBracketLength)
                {
                    sMemberPower = sResult.Substring(nCount, 1);

                    if (sMemberPower == "E") { nCount += 1;sMemberPower = sResult.Substring(nCount, 1); if (sMemberPower == "+" || sMemberPower == "-") { nCount += 1; sMemberPower = sResult.Substring(nCount, 1);}}

                    if (sMemberPower  == "(") //First sum element:(* Brackets must be passed)
                    {
                        // Only a '(' directly after '*' has a left factor. That factor is the text
                        // from nCountChunk up to and including the '*'.
                        if (sRemember == "*"){

                            nSumBracket = nCount;

                            nNumberBracketsONsum = 1; // Create a counter if another bracket is found

                            nCount += 1;

                            while (nNumberBracketsONsum > 0)
                            {
                                sMemberPower = sResult.Substring(nCount, 1);

                                if (sMemberPower == "(") { nNumberBracketsONsum += 1; }

                                if (sMemberPower == ")"){
                                    nNumberBracketsONsum -= 1;

                                    if (nNumberBracketsONsum == 0) { break; }
                                }

                                nCount += 1;
                            }

                            //' Handle EPowers separately
                            if (sMemberPower == "E")

                            {
                                nCount += 1; sMemberPower = sResult.Substring(nCount, 1); if (sMemberPower == "+" || sMemberPower == "-") { nCount += 1; sMemberPower = sResult.Substring(nCount, 1); }

                            }

                            // nPositionMultiplication is the index of the matching ')'.
                            nPositionMultiplication = nCount; // nCount showing ")" ,nCount + 1 shows"*",

                            //'' Multiply brackets.
                            if (nCount < nSumBracketLength - 1) { sSymbol = sResult.Substring(nCount + 1, 1); }
                            
                            else { sSymbol = string.Empty; }

                            // The rewrite happens only when ')' is followed by '*', '+', '-' or
                            // the end. A following '^' or any other character leaves the bracket
                            // as it is.
                            if (sSymbol == "*" || sSymbol == "+" || sSymbol == "-" || sSymbol == string.Empty)
                            {
                                sBeforChunk = sResult.Substring(0, nCountChunk);

                                // sSum is the text strictly between the brackets.
                                sSum = sResult.Substring(nSumBracket + 1, nPositionMultiplication - nSumBracket - 1);

                                sAfterChunk = sResult.Substring(nPositionMultiplication + 1);

                                // For a+2*(b+c)-d: nCountChunk=2 and nSumBracket=4, so
                                // sCoef is "2*" (the left factor, trailing '*' included).
                                // sSum is "b+c", sBeforChunk is "a+" and sAfterChunk is
                                // "-d".
                                sCoef = sResult.Substring(nCountChunk, nSumBracket - nCountChunk);

                                // sLeftCoefProdSum gets the factor, with its trailing '*', and the
                                // sum. Its result replaces both the factor and the bracketed sum.
                                sStringRightMemberSum = sLeftCoefProdSum(sCoef, sSum);

                                // When text remains on either side, the result goes inside new
                                // brackets so it stays one term. For a+2*(b+c)-d this gives
                                // a+(...)-d, which pass one opens in the next round because the
                                // bracket follows '+' and comes before '-'. When nothing remains,
                                // the result becomes the whole expression with no brackets.
                                if (sBeforChunk.Length > 0 || sAfterChunk.Length > 0)
                                {

                                    sResult = sBeforChunk + "(" + sStringRightMemberSum + ")" + sAfterChunk;

                                }

                                else { sResult = sStringRightMemberSum; }

                                bMultipliedFromLeft = true;

                                break;
                            }
                        }
                        else
                        {
                            //' 'the length of the sum term..
                            nSumBracket = nCount;

                            // A '(' that is not after '*' is jumped over as one unit. Signs inside
                            // it do not move nCountChunk, and its inner brackets are not rewritten
                            // by this pass.
                            nNumberBracketsONsum = 1; //  Create a counter if another bracket is found

                            nCount++;
                            while (nNumberBracketsONsum > 0)
                            {
                                sMemberPower = sResult.Substring(nCount, 1);

                                if (sMemberPower == "(") { nNumberBracketsONsum += 1; }
                        
                                if (sMemberPower == ")"){
                                    nNumberBracketsONsum -= 1;
                                    if (nNumberBracketsONsum == 0) { break; }
                                }

                                nCount += 1;
                            }
                        }

                    }


                    if (sMemberPower  == "E")
                    {
                        nCount += 1;
                        sMemberPower = sResult.Substring(nCount, 1);
                        if (sMemberPower == "+" || sMemberPower == "-") { nCount += 1; sMemberPower = sResult.Substring(nCount, 1);}
                    }


                    // After a top-level sign the next term starts one place further. A sign after
                    // 'E' was already stepped over, so it never moves nCountChunk.
                    if (sMemberPower == "+" || sMemberPower == "-") { nCountChunk = nCount + 1; }

                    nCount += 1;

                    sRemember = sMemberPower;
                }


                //''''''''''''''''''''( .)with  '  the last sequential try             sResult += "*"  
                bMultipliedFromRight = false;

                // Pass four handles a bracket that starts a term, after '+', '-' or at the start,
                // and is followed by '*' and more factors. nCountChunk is reused here as the last
                // index of that term.
                nCountChunk = 0;  // It is necessary to select the items separated by other signs from the left and from the right
                nCount = 0;
                sRemember = string.Empty;
                nSumBracketLength = sResult.Length;




                while (nCount < nSumBracketLength)
                {

                    sMemberPower = sResult.Substring(nCount, 1);

                    if (sMemberPower == "E") { nCount += 1; sMemberPower = sResult.Substring(nCount, 1); if (sMemberPower == "+" || sMemberPower == "-") {nCount += 1;sMemberPower = sResult.Substring(nCount, 1);}}

                    // Only brackets at the start of a term are taken; a bracket after '*' is not
                    // jumped over, so the scan continues inside it.
                    if (sMemberPower  == "(") //the first sum.element:(+or - ) Should pass*

                    {

                        if (sRemember  == "+" || sRemember  == "-" || sRemember  == string.Empty)
                        {

                            nSumBracket = nCount;

                            nNumberBracketsONsum = 1; // Create another counter for the bracket

                            nCount += 1;

                            while (nNumberBracketsONsum > 0)
                            {
                                sMemberPower = sResult.Substring(nCount, 1);

                                if (sMemberPower == "(") { nNumberBracketsONsum += 1; }
                            
                                if (sMemberPower == ")")
                                {
                                    nNumberBracketsONsum -= 1;

                                    if (nNumberBracketsONsum == 0) { break; }
                                }

                                nCount += 1;
                            }

                            //'Power
                            if (sMemberPower == "E")
                            {
                                nCount += 1;
                                sMemberPower = sResult.Substring(nCount, 1);
                            
                                if (sMemberPower == "+" || sMemberPower == "-") {nCount += 1;sMemberPower = sResult.Substring(nCount, 1);}
                            }

                            // sSymbol is the character after ')', or empty when ')' is the last
                            // character.
                            if (nCount < nSumBracketLength - 1) { sSymbol = sResult.Substring(nCount + 1, 1);} 
                            else { sSymbol = string.Empty; }

                            if (sSymbol  == "*" || sSymbol  == "+" || sSymbol  == "-" || sSymbol  == string.Empty)
                            {
                                // nNumberBracketsONsum now holds the index of ')'. sBeforChunk
                                // keeps everything up to '(', including the sign in front of it,
                                // so a bracket after '-' comes back as -(...), which pass two
                                // opens in a later round.
                                nNumberBracketsONsum = nCount;

                                sBeforChunk = sResult.Substring(0, nSumBracket);

                                sChunk = sResult.Substring(nSumBracket + 1, nNumberBracketsONsum - nSumBracket - 1);

                                // Starting on ')', this loop walks right to the end of the term,
                                // jumping over bracket groups and exponent signs. nCountChunk
                                // becomes the term's last index: the character before the next
                                // top-level '+' or '-', or the final index.
                                for (; nCount < nSumBracketLength; nCount++){
                                    sMemberPower = sResult.Substring(nCount, 1);// significant,because of power

                                    if (sMemberPower == "(") {
                                        nCountLength = 1;nCount += 1;
                                        while (nCountLength > 0){
                                            sMemberPower = sResult.Substring(nCount, 1);
                                            if (sMemberPower  == "(") { nCountLength += 1; }
                                            if (sMemberPower  == ")"){
                                                nCountLength -= 1;
                                                if (nCountLength == 0) { break; }
                                            }

                                            nCount += 1;
                                        }
                                    }


                                    if (sMemberPower  == "E")
                                    {
                                        nCount += 1; sMemberPower = sResult.Substring(nCount, 1);

                                        if (sMemberPower  == "+" || sMemberPower == "-"){
                                            nCount += 1;
                                            sMemberPower = sResult.Substring(nCount, 1);
                                        
                                        }
                                    }

                                    //'' means"-"or , the last string memebr
                                    if (sMemberPower  == "+" || sMemberPower  == "-" || nCount == nSumBracketLength - 1)
                                    {
                                        // At the final index the term includes the last character,
                                        // while at a sign it stops one place before it.
                                        if (nCount == nSumBracketLength - 1)
                                        {
                                            nCountChunk = nCount;

                                            break; }

                                        nCountChunk = nCount-1;

                                        break;
                                    }

                                }



                                //'M, the current item
                                sAfterChunk = sResult.Substring(nCountChunk + 1);

                                // For (a+b)*c+d: ')' is at 4 and the term ends at 6, so
                                // sCoef is Substring(5, 2)="*c", sChunk is "a+b" and
                                // sAfterChunk is "+d".
                                sCoef = sResult.Substring(nNumberBracketsONsum + 1, nCountChunk - nNumberBracketsONsum);

                                // When ')' is followed directly by '+', '-' or the end,
                                // nCountChunk equals the index of ')' and sCoef is empty. The
                                // break then ends this pass with no rewrite and leaves its flag
                                // false.
                                if (sCoef.Length <= 0) { break; }

                                // sRightCoefProdSum gets the bracket contents and the factor text,
                                // which starts with '*', as in the example above.
                                sStringRightMemberSum = sRightCoefProdSum(sChunk, sCoef);

                                if (sBeforChunk.Length > 0 || sAfterChunk.Length > 0)
                                {

                                    // As in pass three, the result goes inside brackets when text
                                    // is left on either side, so the term stays whole for later
                                    // rounds.
                                    sResult = sBeforChunk + "(" + sStringRightMemberSum + ")" + sAfterChunk;
                                }

                                else {sResult = sStringRightMemberSum;}



                                bMultipliedFromRight = true; 

                                break;

                            }
                        }

                    }


                    nCount += 1;

                    sRemember = sMemberPower;
                }



            }
            return sResult;
        }



        /// <summary>
        /// Returns the last additive term of sInput with its leading sign. It scans right to left
        /// for a '+' or '-' that does not follow 'E' and is not inside brackets, so a+b*(c-d)-e
        /// gives "-e". When no such sign is found after index 0, the whole input comes back, so
        /// a*(b-c) and -x are returned unchanged.
        /// </summary>
        private string sGetLeftMultiplier(string sInput){



            string sLeftMultiplier = string.Empty, c3 = string.Empty, c4 = string.Empty, sWithoutLastMemb, sSymbol;

            int nCount1, nLenInput, nNumberBracketsONsum;

            

            sWithoutLastMemb = sInput;

            nLenInput = sWithoutLastMemb.Length;

            // Index 0 is never tested, so a leading sign is never a split point.
            for (nCount1 = nLenInput - 1; nCount1 > 0; nCount1--){


                if (nCount1 == 0) { return sWithoutLastMemb; }

                // c4 is the character before the candidate sign; a sign after 'E' belongs to a
                // number such as 1E-5 and is passed over.
                c3 = sWithoutLastMemb.Substring(nCount1, 1);//current,possible "+"       c4 = previous, possible power E

                c4 = sWithoutLastMemb.Substring(nCount1 - 1, 1);

                if (c3 == "+" || c3 == "-"){

                    if (c4 != "E"){

                        sLeftMultiplier = sWithoutLastMemb.Substring(nCount1); //with '+'

                        return sLeftMultiplier; } }
                

                else if (c3 == ")"){

                    // On ')' the scan walks left to the matching '(' with a depth counter. The
                    // loop's decrement then moves past that '(', so signs inside the group are
                    // never tested.
                    nNumberBracketsONsum = 1;nCount1 -= 1;
                    
                    while (nNumberBracketsONsum > 0){
                        sSymbol = sWithoutLastMemb.Substring(nCount1, 1);
                        if (sSymbol == ")") { nNumberBracketsONsum += 1; }
                        
                        if (sSymbol == "(") {
                            nNumberBracketsONsum -= 1;

                            if (nNumberBracketsONsum == 0) { break; }
                        }

                        nCount1 -= 1;
                    }
                }
            }

            return sWithoutLastMemb;
        }


        /// <summary>
        /// Returns the tail of sInput from its first top-level '+' or '-', sign included, stepping
        /// over exponent signs and whole bracket groups, so a*(b-c)+d gives "+d". A sign at index 0
        /// is found at once, so -a+b comes back whole. When no sign is found before the last
        /// character, the whole input is returned.
        /// </summary>
        private string sGetRightMultiplier(string sInput){


            string sRightMultiplier, c3, sSymbol, sWithoutFirst;

            sWithoutFirst = sInput;
            
            int nCount, nLenInput, nNumberBracketsONsum;
            
            nLenInput = sWithoutFirst.Length;
            
            for (nCount = 0; nCount < nLenInput; nCount++)
            
            {
                // The last character is never tested, so a sign at the very end is not a split
                // point.
                if (nCount == nLenInput - 1) { return sWithoutFirst; }

                c3 = sWithoutFirst.Substring(nCount, 1);

                
                if(c3 == "E") {
                    
                    nCount += 1; c3 = sWithoutFirst.Substring(nCount, 1);
                    // A sign after 'E' is skipped, so 2E-3*x has no split.
                    if (c3 == "+" || c3 == "-") {nCount += 1;c3 = sWithoutFirst.Substring(nCount, 1);}}

                if(c3 == "+" || c3 == "-")
                {
                    sRightMultiplier = sWithoutFirst.Substring(nCount);

                    return sRightMultiplier;
                }

                else if (c3 == "(")
                {
                    nNumberBracketsONsum = 1;
                    nCount += 1;
                    
                    while (nNumberBracketsONsum > 0)
                    {
                        sSymbol = sWithoutFirst.Substring(nCount, 1);

                        if (sSymbol == "(") { nNumberBracketsONsum += 1; }

                        if (sSymbol == ")")
                        {
                            nNumberBracketsONsum -= 1;

                            if (nNumberBracketsONsum == 0) { break; }
                        }

                        nCount += 1;
                    }

                }
            }

            return sWithoutFirst;
        }


        /// <summary>
        /// Rewrites a product so that each factor written as base^exponent goes through sOpenPower,
        /// while other factors are copied. Factors are cut at top-level '*', and the pieces are
        /// joined back with the operator that ended them. For a^2*b the '^' at 1 gives base "a" and
        /// exponent "2", ended by '*' at 3. The result is sOpenPower("a","2") followed by '*', then
        /// "b" when the last index is reached.
        /// </summary>
        private string sOpenAllPowers(string sInput) 
        {
            string sChunk, sSubchunk, sResult = string.Empty, sMemberPower = string.Empty, sRemember = string.Empty, sStringToBracket = string.Empty, sChunk1 = string.Empty;
            string sExponent;
            int nSumBracketLength, nCount, nPositionSymbol, nNumberBracketsONsum, nCurrentPosition;

            sResult = sInput;
            sResult = sRemoveExternalBrackets(sResult);
            nSumBracketLength = sResult.Length;

           
            nCount = 0;
            
            // nCurrentPosition is the index of the last operator used, so each factor starts at
            // nCurrentPosition + 1. The value -1 makes the first factor start at 0.
            nCurrentPosition = -1;

            while (nCount < nSumBracketLength)
            {
                sMemberPower = sResult.Substring(nCount, 1);// significant,because of power

                if (sMemberPower == "E") {nCount += 1;sMemberPower = sResult.Substring(nCount, 1);if (sMemberPower == "+" || sMemberPower == "-"){nCount += 1;sMemberPower = sResult.Substring(nCount, 1);}}

                // After a bracket group, nCount rests on its ')' while sMemberPower stays '('. A
                // group that ends the string still meets the last-index test below.
                if (sMemberPower == "(")

                {
                    nNumberBracketsONsum = 1;nCount += 1;

                    while (nNumberBracketsONsum > 0){
                        sExponent = sResult.Substring(nCount, 1);
                        if (sExponent == "(") { nNumberBracketsONsum += 1; }
                        if (sExponent ==  ")"){
                            nNumberBracketsONsum -= 1;
                            if (nNumberBracketsONsum == 0){ break; }
                        }
                        nCount += 1;
                    }
                }


                // A factor ends at a top-level '*' or at the final index. At the final index the
                // chunk runs to the end and no operator is appended.
                if (sMemberPower == "*" || nCount == nSumBracketLength - 1){

                    sRemember = sMemberPower; // * = that memory

                    if (nCount == nSumBracketLength - 1) { sChunk = sResult.Substring(nCurrentPosition + 1); }

                    else { sChunk = sResult.Substring(nCurrentPosition + 1, nCount - nCurrentPosition - 1); }

                    if (nCount == nSumBracketLength - 1) {

                        if (sStringToBracket.Length > 0) { sStringToBracket += sChunk; }               else { sStringToBracket = sChunk; }

                    }

                    else if (sStringToBracket.Length > 0) { sStringToBracket = sStringToBracket + sChunk + sRemember; }           else { sStringToBracket = sChunk + sRemember; }

                    //On the left is the multiplication sign, and then the power

                    nCurrentPosition = nCount;
                }

                else if (sMemberPower == "^") //"^"=nCount,nCount - nCurrentPosition - 1)is the"^"left sign
                {
                    // sChunk1 is the base: the text between the previous operator and '^'.
                    nPositionSymbol = nCount;

                    sChunk1 = sResult.Substring(nCurrentPosition + 1, nPositionSymbol - nCurrentPosition - 1);

                    nCount += 1;

                    // The exponent runs until a top-level '*', '+' or '-', or the final index. A
                    // '+' or '-' that ends it is kept in sRemember and appended after the
                    // rewritten factor, so the sign stays between terms.
                    while (nCount < nSumBracketLength)
                    {
                        sMemberPower = sResult.Substring(nCount, 1);

                        // Only the 'E' is stepped over here. A sign after it is then passed by the
                        // increment at the bottom of this loop before it can be tested.
                        if (sMemberPower == "E") { nCount += 1; }

                        if (sMemberPower == "(")
                        {
                            nNumberBracketsONsum = 1;

                            nCount += 1;

                            while (nNumberBracketsONsum > 0)
                            {
                                sExponent = sResult.Substring(nCount, 1);

                                if (sExponent == "(") { nNumberBracketsONsum += 1; }

                                if (sExponent == ")")
                                {
                                    nNumberBracketsONsum -= 1;

                                    if (nNumberBracketsONsum == 0){break; }
                                }

                                nCount += 1;
                            }
                        }


                        if (nCount == nSumBracketLength - 1 || sMemberPower == "*" || sMemberPower == "+" || sMemberPower == "-"){

                            sRemember = sMemberPower; // memory symbol

                            // The operator that ended the exponent becomes the new boundary, so
                            // the next factor starts just after it.
                            nCurrentPosition = nCount;

                            //Get the symbol+ or -The current expression to the right

                            if (nCount == nSumBracketLength - 1) { sChunk = sResult.Substring(nPositionSymbol + 1); }

                            else
                            {
                                sChunk = sResult.Substring(nPositionSymbol + 1, nCount - nPositionSymbol - 1);

                            }

                            // sOpenPower gets the base and the exponent text. The break leaves the
                            // exponent loop, and the outer increment moves past the operator.
                            sSubchunk = sOpenPower(sChunk1, sChunk); //Start the open operation of expir.BASE process

                            if (nCount == nSumBracketLength - 1)
                            {
                                if (sStringToBracket.Length > 0)

                                {

                                    sStringToBracket += sSubchunk;
                                    break;
                                }
                                sStringToBracket = sSubchunk;

                                break;

                            }

                            else if (sStringToBracket.Length > 0)

                            {
                                sStringToBracket = sStringToBracket + sSubchunk + sRemember;

                                break;

                            }

                            sStringToBracket = sSubchunk + sRemember;

                            break;
                        }

                        nCount += 1;
                    }
                }

                nCount += 1;
            }


            // If the scan ended before the last boundary reached the final index, the text from
            // nCurrentPosition onward is appended after a '*'.
            if (nCurrentPosition < nSumBracketLength - 1){ 

                if (nCount == nSumBracketLength - 1){ sChunk = sResult.Substring(nCurrentPosition); }

                else { sChunk = sResult.Substring(nCurrentPosition, nCount - nCurrentPosition - 1); }

                if (sStringToBracket.Length > 0){ sStringToBracket = sStringToBracket + "*" + sChunk; }

                else { sStringToBracket = sChunk; }

                nCurrentPosition = nCount;
            }

            return sStringToBracket;
        }




        /// <summary>
        /// Returns true when sInput has a '+' or '-' outside every bracket group, not counting a
        /// sign right after 'E'. A leading sign counts, so "-a" is a sum, while a*(b+c) and 2E-3
        /// are not.
        /// </summary>
        private bool bIsSum(string sInput) {

            string sChunk, sMemberPower, sExponent;

            bool bResult = false;



            int nSumBracket = sInput.Length, nCount;
            int nNumberBracketsONsum;

            sChunk = sInput;

            for (nCount = 0; nCount < nSumBracket; nCount++){ 

                sMemberPower = sChunk.Substring(nCount, 1);


                if (sMemberPower == "E")
                {
                    nCount += 1;
                    sMemberPower = sChunk.Substring(nCount, 1);

                    if (sMemberPower == "+" || sMemberPower == "-") { nCount += 1; sMemberPower = sChunk.Substring(nCount, 1); };

                }


                if (sMemberPower == "(")
                {
                    nNumberBracketsONsum = 1;
                    

                    nCount += 1;

                    while (nNumberBracketsONsum > 0)
                    {
                        sExponent = sChunk.Substring(nCount, 1);

                        if (sExponent == "(") { nNumberBracketsONsum += 1; }

                        if (sExponent == ")")
                        {
                            nNumberBracketsONsum -= 1;

                            // After the group, nCount rests on its ')' and sMemberPower holds ')',
                            // so nothing inside the group reaches the sign tests.
                            if (nNumberBracketsONsum == 0) { sMemberPower = sExponent; break; }
                        }

                        nCount += 1;
                    }

                }

                if (sMemberPower == "+") { bResult = true; return bResult;}

                if (sMemberPower == "-") { bResult = true; return bResult;}
            }

            return bResult;
        }


        /// <summary>
        /// Raises sBase to sExponent as text. An empty exponent returns the base without enclosing
        /// brackets. An empty or one-character base, or a base that bIsSum calls a sum, is returned
        /// as base^exponent. Otherwise the base is a product: each top-level factor gets ^sExponent
        /// and the factors are joined with '*'. A factor that already has an exponent gets the
        /// product of the two exponents instead.
        /// </summary>
        private string sOpenPower(string sBase, string sExponent){

            string sLeftPower, sMemberPower, sSubchunk, sResult = string.Empty, sChunk1 = string.Empty, sExponentt = string.Empty, sStringRightFactor = string.Empty;
            string sFirstMember; bool bIsArithm;
            int nSumBracketLength, nCount, nPositionSymbol, nNumberBracketsONsum, nCurrentPosition;

            // pIsArithmetic is asked once about the outer exponent. Its answer decides below
            // whether a nested exponent may be combined through pArithmeticsCalculate.
            bIsArithm = pIsArithmetic(sExponent);

            sLeftPower = sRemoveExternalBrackets(sBase);

            if (sExponent == string.Empty) { return sLeftPower; }


            if (sLeftPower.Length == 0) { return sBase + "^" + sExponent; }


            if (sLeftPower.Length == 1) { return sLeftPower + "^" + sExponent; }


            // A sum base keeps sBase as passed, with its own brackets, so (a+b)^2 is not expanded
            // here.
            if (bIsSum(sLeftPower)) { return sBase + "^" + sExponent; }


            nCount = 0;
            
            // nCurrentPosition is the index of the last '*' handled, or -1 before the first, so
            // each factor starts one place after it.
            nCurrentPosition = -1;
            
            nPositionSymbol = -1;
            
            nSumBracketLength = sLeftPower.Length;

            while (nCount < nSumBracketLength)
            {
                //' mean"^"
                sMemberPower = sLeftPower.Substring(nCount, 1);

                // Exponent signs are stepped over, so 2E-3*x is cut only at '*'.
                if (sMemberPower == "E") { nCount += 1;sMemberPower = sLeftPower.Substring(nCount, 1); if (sMemberPower ==  "+" || sMemberPower == "-") { nCount += 1;sMemberPower = sLeftPower.Substring(nCount, 1); }}

                if (sMemberPower == "(")
                {
                    nNumberBracketsONsum = 1;nCount += 1;

                    while (nNumberBracketsONsum > 0)
                    {
                        sExponentt = sLeftPower.Substring(nCount, 1);

                        if (sExponentt == "(") { nNumberBracketsONsum += 1; }

                        if (sExponentt == ")")
                        {

                            nNumberBracketsONsum -= 1;

                            if (nNumberBracketsONsum == 0){ sMemberPower = sExponentt; break; }
                        }

                        nCount += 1;
                    }
                }

                // At the final index the remaining factor, which has no '^' of its own, gets the
                // outer exponent.
                if (nCount == nSumBracketLength - 1)
                {
                    sChunk1 = sLeftPower.Substring(nCurrentPosition + 1);


                    nCurrentPosition = nCount;



                    if (sResult.Length > 0){ sResult = sResult + "*" + sChunk1 + "^" + sExponent;}
                    
                    else { sResult = sChunk1 + "^" + sExponent; }
                }
                //OTHER CASE
                if (sMemberPower == "*")
                {
                    // A factor ended by '*' gets the outer exponent and is joined to the earlier
                    // factors with '*'.
                    sChunk1 = sLeftPower.Substring(nCurrentPosition + 1, nCount - nCurrentPosition - 1);


                    nCurrentPosition = nCount;



                    if (sResult.Length > 0){ sResult = sResult + "*" + sChunk1 + "^" + sExponent;}

                    else { sResult = sChunk1 + "^" + sExponent; }

                }
                //"^"=nCount,    sChunk1 is the left sign        nCurrentPosition = nCount
                else if (sMemberPower == "^")
                {
                    // With sLeftPower a*b^2 and exponent 3, the '*' at 1 first gives a^3. The '^'
                    // at 3 then gives base "b", and the inner loop reaches the last index 4 and
                    // takes "2" as the inner exponent. The factor becomes b^ followed by the
                    // combined exponent of 2 and 3.
                    sChunk1 = sLeftPower.Substring(nCurrentPosition + 1, nCount - nCurrentPosition - 1);

                    nPositionSymbol = nCount;

                    // The inner loop starts on the '^' itself and moves right to the next
                    // top-level '*' or the final index. At the final index sMemberPower is set
                    // empty so that the last character is not read as an operator.
                    while (nCount < nSumBracketLength)
                    {
                        if (nCount == nSumBracketLength - 1) { sMemberPower = string.Empty; }

                        else { sMemberPower = sLeftPower.Substring(nCount, 1); }

                        //' Without processing, the subsequent brackets can only be plus or any other character

                        if (sMemberPower == "E") { nCount += 1;sMemberPower = sLeftPower.Substring(nCount, 1); if (sMemberPower ==  "+" || sMemberPower == "-") { nCount += 1; sMemberPower = sLeftPower.Substring(nCount, 1); }}

                        if (sMemberPower == "(")
                        {
                            nNumberBracketsONsum = 1; nCount += 1;

                            while (nNumberBracketsONsum > 0)
                            {
                                sExponentt = sLeftPower.Substring(nCount, 1);

                                if (sExponentt == "(") { nNumberBracketsONsum += 1; }

                                if (sExponentt == ")")
                                {
                                    nNumberBracketsONsum -= 1;

                                    if (nNumberBracketsONsum == 0) { sMemberPower = sExponentt; break; }
                                }

                                nCount += 1;
                            }
                        }

                        //'If the current sum member is the left expression
                        if (nCount == nSumBracketLength - 1 || sMemberPower == "*")
                        {
                            nCurrentPosition = nCount;

                            if (nCount == nSumBracketLength - 1) { sSubchunk = sLeftPower.Substring(nPositionSymbol + 1); }

                            else { sSubchunk = sLeftPower.Substring(nPositionSymbol + 1, nCount - nPositionSymbol - 1); }

                            // When pIsArithmetic accepts both exponents, inner*outer goes to
                            // pArithmeticsCalculate. A result starting with '+' loses that sign,
                            // and any other result is put in brackets. Otherwise the exponent is
                            // written out as (inner*outer); in the example above that is (2*3).
                            if ((pIsArithmetic(sSubchunk)) && (bIsArithm != false))
                            {
                                sStringRightFactor = pArithmeticsCalculate(sSubchunk + "*" + sExponent);
                                sFirstMember = sStringRightFactor.Substring(0, 1);
                                if (sFirstMember == "+") { sStringRightFactor = sStringRightFactor.Substring(1); }

                                else { sStringRightFactor = "(" + sStringRightFactor + ")"; }
                            }

                            else {sStringRightFactor = "(" + sSubchunk + "*" + sExponent + ")";}
                            // The factor is joined to the earlier ones with '*'. The break leaves
                            // the inner loop, and the outer increment moves past the '*' that
                            // ended the exponent.
                            if (sResult.Length > 0){

                                sResult = sResult + "*" + sChunk1 + "^" + sStringRightFactor;
                                break;}

                            sResult = sChunk1 + "^" + sStringRightFactor;
                            break;
                        }

                        nCount += 1;
                    }
                }

                nCount += 1;
            }
            return sResult;
        }

        /// <summary>
        /// Prepares one term for use as a factor. A string with a top-level '+' or '-' after its
        /// first character is wrapped in brackets, so a-b becomes (a-b). Otherwise a leading '-'
        /// becomes (-1)* and a leading '+' is dropped, so -a*b becomes (-1)*a*b and +x becomes x.
        /// Strings shorter than two characters are returned as they are.
        /// </summary>
        private string sCheckIfProduct(string sInput){

            string c2, c3, c4, sChunk = string.Empty;


            c2 = sInput;


            


            int nSumBracket, nSumBracketLength, nNumberBracketsONsum;

            nSumBracketLength = c2.Length;



            // A single character is returned as it is, so "-" or "x" never reaches the sign
            // rewriting below.
            if (nSumBracketLength < 2) { return c2; }



            c3 = c2.Substring(0, 1);



            // The scan starts after a leading sign so that a single signed term is not taken for a
            // sum.
            if (c3 == "+" || c3 == "-") { nSumBracket = 1; }

            else { nSumBracket = 0; }

            while (nSumBracket < nSumBracketLength)
            {
                c3 = c2.Substring(nSumBracket,1);


                if (c3 == "E"){

                    nSumBracket += 1;
                    c3 = c2.Substring(nSumBracket, 1);

                    if (c3 == "+" || c3 == "-") {nSumBracket += 1;c3 = c2.Substring(nSumBracket, 1);}
                }


                if (c3 == "(")
                {
                    nNumberBracketsONsum = 1;
                    
                    nSumBracket += 1;

                    while (nNumberBracketsONsum > 0)
                    {
                        c4 = c2.Substring(nSumBracket, 1);

                        if (c4 == "(") { nNumberBracketsONsum += 1; }
                    
                        if (c4 == ")"){

                            nNumberBracketsONsum -= 1;

                            // c3 takes ')' so that the sign test after the group sees nothing from
                            // inside it.
                            if (nNumberBracketsONsum == 0) { c3 = c4; break; }
                        }

                        nSumBracket += 1;
                    }
                }


                nSumBracket += 1;

                // Brackets are added at the first top-level sign; the rest of the string is not
                // scanned.
                if (c3 == "+" || c3 == "-")
                {
                    sChunk = "(" + c2 + ")";


                    return sChunk;
                }
            }



            c3 = c2.Substring(0, 1);



            // Only strings with no top-level sign after their first character reach this point;
            // for -5 the result is (-1)*5.
            if (c3 == "-") { c2 = "(-1)*" + c2.Substring(1); }


            if (c3 == "+") { c2 = c2.Substring(1); }


            sChunk = c2;

            return sChunk;

        }


        /// <summary>
        /// Merges repeated factors of a product into one power by adding exponents, working in
        /// rounds. The first factor of c2 fixes the base sFirstFactor, each later factor with the
        /// same base adds its exponent to sLeftMultiplier, and every other factor is saved in
        /// sConstantMember. At the end of c2 the base with its summed exponent is appended to
        /// sSumOld. If anything was saved, c2 becomes sConstantMember and a new round starts; an
        /// empty result gives "1".
        /// </summary>
        private string sCombinePowers(string sInput, string stringX){

            string sFirstFactor = string.Empty, c2, sMember = string.Empty;

            string sMemberPower = string.Empty, sRemember = string.Empty, sConstantMember = string.Empty, sLeftMultiplier = string.Empty;

            string sChunk = string.Empty; string sSumOld = string.Empty; string sXPower = string.Empty;
            string sMemberSum, sExponentt;
            
            int nSumBracket, nCount, nPositionSymbol, nNumberBracketsONsum, nCurrentPosition;

            // bIsFirst stays true until the first factor of the current round has been read. While
            // it is true, the text being read is the base that the round collects.
            bool bIsFirst = true;

            c2 = sInput;

            nSumBracket = c2.Length;



            // A product of two factors needs at least three characters, such as a*b, so shorter
            // strings are returned unchanged.
            if (nSumBracket < 3) { return c2; }



            nCount = 0;

            // nPositionSymbol is the start of the current factor, and nCurrentPosition is the
            // start of the current exponent.
            nPositionSymbol = nCount;
            
            nCurrentPosition = nCount;




            while (nCount < nSumBracket)
            {


                sMemberPower = c2.Substring(nCount, 1);


                if (sMemberPower == "E") {

                    nCount += 1;

                    sMemberPower = c2.Substring(nCount, 1);
                    if (sMemberPower == "+" || sMemberPower == "-") {nCount += 1;sMemberPower = c2.Substring(nCount, 1);}}




                if (sMemberPower == "(")
                {
                    nNumberBracketsONsum = 1;
                    
                    nCount += 1;

                    while (nNumberBracketsONsum > 0)
                    {
                        sXPower = c2.Substring(nCount, 1);

                        if (sXPower == "(") { nNumberBracketsONsum += 1; }

                        if (sXPower == ")"){

                            nNumberBracketsONsum -= 1;

                            if (nNumberBracketsONsum == 0) { sMemberPower = sXPower; break; }
                        }

                        nCount += 1;
                    }
                }


                // Reaching the final index ends the current factor and closes the round.
                if (nCount == nSumBracket - 1){

                    // With bIsFirst still set, c2 had no top-level '*' this round and is one
                    // factor, appended to sSumOld as it is.
                    if (bIsFirst){
                        
                        if (sSumOld.Length == 0){ sSumOld = c2; break; }
                        
                        sSumOld = sSumOld + "*" + c2; break;
                    }

                    // This last factor has no '^', because a '^' is handled by the inner loop
                    // below, so its exponent counts as 1.
                    sChunk = c2.Substring(nPositionSymbol); // substring from nPositionSymbol right



                    if (sFirstFactor == sChunk){ //is the member the factor
                        
                        // A matching last factor adds 1 to the collected exponent. An arithmetic
                        // sum goes to pArithmeticsCalculate: a zero result drops the base
                        // entirely, a leading '+' is removed, any other sign leads to brackets,
                        // and a result of "1" leaves the bare base.
                        if (pIsArithmetic(sLeftMultiplier)) {
                            
                            sLeftMultiplier = sLeftMultiplier + "+" + "1";

                            sLeftMultiplier = pArithmeticsCalculate(sLeftMultiplier);
                            
                            if (sLeftMultiplier != "0" && sLeftMultiplier != "+0"){
                                
                                sMemberPower = sLeftMultiplier.Substring(0, 1);
                                
                                if (sMemberPower == "+") { sLeftMultiplier = sLeftMultiplier.Substring(1); }
                                
                                else { sLeftMultiplier = "(" + sLeftMultiplier + ")"; }
                                if (sLeftMultiplier == "1") { sMemberSum = sFirstFactor; }
                                
                                else { sMemberSum = sFirstFactor + "^" + sLeftMultiplier; }
                                
                                if (sSumOld.Length == 0){sSumOld = sMemberSum;}
                                
                                else { sSumOld = sSumOld + "*" + sMemberSum; }
                            }
                        }

                        else {

                            // A non-arithmetic exponent gets +1 through sAddRightNumber and is
                            // bracketed when bIsSum calls the result a sum.
                            sLeftMultiplier = sAddRightNumber(sLeftMultiplier, "+1");

                            if (bIsSum(sLeftMultiplier)) { sLeftMultiplier = "(" + sLeftMultiplier + ")"; }

                            if (sSumOld.Length == 0) {sSumOld = sFirstFactor + "^" + sLeftMultiplier;}
                            
                            else {

                                sSumOld = sSumOld + "*" + sFirstFactor + "^" + sLeftMultiplier;
                            }
                        }

                        // With nothing saved the work is done. Otherwise the state is reset, and
                        // nCount = -1 makes the loop's increment restart at index 0 of
                        // sConstantMember.
                        if (sConstantMember.Length == 0) { break; }

                        bIsFirst = true;

                        c2 = sConstantMember;

                        nSumBracket = c2.Length;

                        nCount = -1;nPositionSymbol = 0;nCurrentPosition = 0;sFirstFactor = string.Empty; sRemember = string.Empty; sMember = string.Empty; sChunk = string.Empty; sConstantMember = string.Empty; sLeftMultiplier = string.Empty;}

                    else {


                        // A last factor with a different base is saved, and the base's collected
                        // exponent is then closed.
                        if (sConstantMember.Length == 0){ sConstantMember = sChunk;}

                        else { sConstantMember = sConstantMember + "*" + sChunk;}



                        if (pIsArithmetic(sLeftMultiplier)){

                            sLeftMultiplier = pArithmeticsCalculate(sLeftMultiplier);

                            // An exponent that comes back as zero is kept as "0". As the first
                            // piece of sSumOld it turns into "1"; after that the base is left out.
                            if (sLeftMultiplier == "0" || sLeftMultiplier == "+0"){ sLeftMultiplier = "0";}

                            else {

                                sMemberPower = sLeftMultiplier.Substring(0, 1);

                                if (sMemberPower == "+") { sLeftMultiplier = sLeftMultiplier.Substring(1); }

                                else { sLeftMultiplier = "(" + sLeftMultiplier + ")"; }
                            }
                        }

                        else {

                            // A non-arithmetic exponent sum goes with stringX to sGroupMembers,
                            // and the result is bracketed when it is a sum.
                            sLeftMultiplier = sGroupMembers(sLeftMultiplier, stringX);

                            if (bIsSum(sLeftMultiplier)) { sLeftMultiplier = "(" + sLeftMultiplier + ")"; }
                        }

                        if (sSumOld.Length == 0){

                            if (sLeftMultiplier == "0"){
                                    
                                sSumOld = "1";}

                            else if (sLeftMultiplier.Length == 0 || sLeftMultiplier == "1") {
                                
                                // An empty exponent or one of "1" leaves the bare base, with no
                                // ^1.
                                sSumOld = sFirstFactor;
                            }

                            else { sSumOld = sFirstFactor + "^" + sLeftMultiplier; }
                        }

                        else if (sFirstFactor.Length > 0  &&  sLeftMultiplier != "0"){

                            if(sLeftMultiplier.Length == 0 || sLeftMultiplier == "1" )
                            {
                                sSumOld = sSumOld + "*" + sFirstFactor;
                            }
                            
                            else { sSumOld = sSumOld + "*" + sFirstFactor + "^" + sLeftMultiplier; }
                        }

                        if (sConstantMember.Length == 0){ break; }

                        bIsFirst = true;

                        c2 = sConstantMember;

                        nSumBracket = c2.Length;

                        nCount = -1; nPositionSymbol = 0; nCurrentPosition = 0; sFirstFactor = string.Empty;  sRemember = string.Empty; sMember = string.Empty; sChunk = string.Empty; sConstantMember = string.Empty; sLeftMultiplier = string.Empty;
                    }

                }


                   else {
                        // At a top-level '*' where the factor has no '^': the first factor fixes
                        // the base with exponent "1". A later factor equal to the base adds 1
                        // through sAddRightNumber, and any other factor is saved.
                        if (sMemberPower == "*"){

                        if (bIsFirst){
                            
                            sFirstFactor = c2.Substring(nPositionSymbol, nCount - nPositionSymbol);

                            sLeftMultiplier = "1"; bIsFirst = false;}

                        else {

                            sMember =  c2.Substring(nPositionSymbol, nCount - nPositionSymbol);

                            if (sFirstFactor == sMember) { sLeftMultiplier = sAddRightNumber(sLeftMultiplier, "+1"); }

                            else if (sConstantMember.Length == 0) { sConstantMember = sMember; }

                            else {sConstantMember = sConstantMember + "*" + sMember;}
                        }

                        nPositionSymbol = nCount + 1;
                    }

                    else if (sMemberPower == "^"){

                            // On '^' the text before it is the base, either of the round or of the
                            // current member, and the exponent starts just after it.
                            nCurrentPosition = nCount + 1;

                            if (bIsFirst) { sFirstFactor = c2.Substring(nPositionSymbol, nCount - nPositionSymbol); }
                            
                            else { sMember = c2.Substring(nPositionSymbol, nCount - nPositionSymbol);}

                        nCurrentPosition = nCount + 1;
                        nCount += 1;

                        // The exponent runs until a top-level '*' or the final index, stepping
                        // over exponent signs and bracket groups.
                        while (nCount < nSumBracket)
                        {
                            sMemberPower = c2.Substring(nCount, 1);


                            if (sMemberPower == "E"){ nCount += 1;sMemberPower = c2.Substring(nCount, 1);if (sMemberPower == "+" || sMemberPower == "-") { nCount += 1;sMemberPower = c2.Substring(nCount, 1); }}


                            if (sMemberPower == "(")
                            {
                                nNumberBracketsONsum = 1;

                                nCount += 1;

                                while (nNumberBracketsONsum > 0)
                                {
                                    sExponentt = c2.Substring(nCount, 1);
                                    if (sExponentt == "(") { nNumberBracketsONsum += 1; }
                                    
                                    if (sExponentt == ")")
                                    {
                                        nNumberBracketsONsum -= 1;
                                        if (nNumberBracketsONsum == 0) { sMemberPower = sExponentt; break; }
                                    }

                                    nCount += 1;
                                }
                            }

                            if (nCount == nSumBracket - 1)
                            {
                                if (bIsFirst){
                                    
                                    // A lone factor with an exponent ends the round as it is; when
                                    // nothing has been collected yet, c2 is returned directly.
                                    if (sSumOld.Length == 0) { return c2; }
                                    
                                    sSumOld = sSumOld + "*" + c2; break;
                                }

                                
                                // sChunk is the exponent of the last factor and runs to the end of
                                // c2.
                                sChunk = c2.Substring(nCurrentPosition);



                                if (sFirstFactor == sMember) {

                                    if (sLeftMultiplier.Length == 0) {sLeftMultiplier = sChunk; }
                                    
                                    else { sLeftMultiplier = sLeftMultiplier + "+" + sChunk; }

                                    // For a matching last factor whose summed exponent comes back
                                    // non-zero, the factor is appended and the round ends or
                                    // restarts here. A zero result, like a non-arithmetic one,
                                    // goes on to the closing steps below.
                                    if (pIsArithmetic(sLeftMultiplier))
                                    {

                                        sLeftMultiplier = pArithmeticsCalculate(sLeftMultiplier);

                                        if (sLeftMultiplier != "0" && sLeftMultiplier != "+0")
                                        {

                                            sMemberPower = sLeftMultiplier.Substring(0, 1);

                                            if (sMemberPower == "+"){ sLeftMultiplier = sLeftMultiplier.Substring(1);} 

                                            else { sLeftMultiplier = "(" + sLeftMultiplier + ")"; }

                                            if (sLeftMultiplier == "1") { sMemberSum = sFirstFactor; } 

                                            else { sMemberSum = sFirstFactor + "^" + sLeftMultiplier; }



                                            if (sSumOld.Length == 0) { sSumOld = sMemberSum; }

                                            else { sSumOld = sSumOld + "*" + sMemberSum; }



                                            if (sConstantMember.Length == 0) { break; }

                                            bIsFirst = true;

                                            c2 = sConstantMember;

                                            nSumBracket = c2.Length;

                                            nCount = -1; nPositionSymbol = 0; nCurrentPosition = 0; sFirstFactor = string.Empty; sRemember = string.Empty; sMember = string.Empty; sChunk = string.Empty; sConstantMember = string.Empty; sLeftMultiplier = string.Empty;
                                            break;

                                        }

                                    }


                                    else {


                                        sLeftMultiplier = sGroupMembers(sLeftMultiplier, stringX);

                                        if (bIsSum(sLeftMultiplier)) { sLeftMultiplier = "(" + sLeftMultiplier + ")"; }

                                    }
                                }

                                else {

                                    // A last factor with a different base is saved with its
                                    // exponent, or bare when the exponent is "1".
                                    if (sConstantMember.Length == 0) {
                                        
                                        if (sChunk == "1"){ sConstantMember = sMember; }
                                        
                                        else { sConstantMember = sMember + "^" + sChunk; }
                                    }

                                    else if (sChunk == "1"){ sConstantMember = sConstantMember + "*" + sMember; }

                                    else {
                                            sConstantMember = sConstantMember + "*" + sMember + "^" + sChunk; }

                                }



                                // Closes the base's collected exponent as in the branch without
                                // '^' and appends the base to sSumOld. An arithmetic zero appends
                                // nothing.
                                if (pIsArithmetic(sLeftMultiplier))
                                {
                                    sLeftMultiplier = pArithmeticsCalculate(sLeftMultiplier);

                                    if (sLeftMultiplier != "0" && sLeftMultiplier != "+0")
                                    {

                                        sMemberPower = sLeftMultiplier.Substring(0, 1);

                                        if (sMemberPower == "+") { sLeftMultiplier = sLeftMultiplier.Substring(1); }

                                        else { sLeftMultiplier = "(" + sLeftMultiplier + ")"; }

                                        if (sLeftMultiplier == "1") { sMemberSum = sFirstFactor; }

                                        else { sMemberSum = sFirstFactor + "^" + sLeftMultiplier; }



                                        if (sSumOld.Length == 0) { sSumOld = sMemberSum; }

                                        else { sSumOld = sSumOld + "*" + sMemberSum; }

                                    }

                                }


                                else {

                                    sLeftMultiplier = sGroupMembers(sLeftMultiplier, stringX);

                                    if (bIsSum(sLeftMultiplier)) { sLeftMultiplier = "(" + sLeftMultiplier + ")"; }



                                    // As before, a zero exponent as the first piece gives "1", and
                                    // a base with an empty exponent or one of "1" is written bare.
                                    if (sSumOld.Length == 0) {

                                        if (sLeftMultiplier == "0")

                                        {

                                            sSumOld = "1";

                                        }

                                        else if (sLeftMultiplier.Length == 0 || sLeftMultiplier == "1"){ sSumOld = sFirstFactor; }

                                        else { sSumOld = sFirstFactor + "^" + sLeftMultiplier; }
                                    }

                                    else if (sFirstFactor.Length > 0 && sLeftMultiplier != "0")
                                    {
                                        if (sLeftMultiplier.Length == 0 || sLeftMultiplier == "1") { sSumOld = sSumOld + "*" + sFirstFactor; }

                                        else { sSumOld = sSumOld + "*" + sFirstFactor + "^" + sLeftMultiplier; }
                                    }
                                }



                                if (sConstantMember.Length == 0) { break; }



                                bIsFirst = true;

                                c2 = sConstantMember;

                                nSumBracket = c2.Length;

                                nCount = -1; nPositionSymbol = 0; nCurrentPosition = 0; sFirstFactor = string.Empty; sRemember = string.Empty; sMember = string.Empty; sChunk = string.Empty; sConstantMember = string.Empty; sLeftMultiplier = string.Empty;
                                break;
                            }

                            if (sMemberPower == "*")
                            {
                                // The next factor starts after this '*'. Each case below ends with
                                // break, which returns to the outer loop on the '*'.
                                nPositionSymbol = nCount + 1;

                                if (bIsFirst) {

                                    // For the round's first factor, the exponent text becomes the
                                    // starting exponent sum.
                                    sLeftMultiplier = c2.Substring(nCurrentPosition, nCount - nCurrentPosition);

                                    bIsFirst = false;
                                    break;
                                }
                                
                                

                                sChunk = c2.Substring(nCurrentPosition, nCount - nCurrentPosition);

                                // For x*x^2*y, the first '*' sets base x with exponent "1", and
                                // here the member x^2 adds "2", giving "1+2". Then y is saved, and
                                // at the end pArithmeticsCalculate("1+2") decides the exponent. If
                                // it returns "+3", the '+' is dropped, sSumOld becomes x^3, and a
                                // round on "y" makes it x^3*y.
                                if (sFirstFactor == sMember){ sLeftMultiplier = sLeftMultiplier + "+" + sChunk;break;}



                                if (sConstantMember.Length == 0){

                                    // An empty exponent saves the member bare; otherwise it is
                                    // saved with its own exponent.
                                    if (sChunk.Length == 0){ sConstantMember = sMember;break;}
                                    
                                    sConstantMember = sMember + "^" + sChunk;
                                    break;
                                }

                                else if (sChunk.Length == 0) {sConstantMember = sConstantMember + "*" + sMember;break;}

                                sConstantMember = sConstantMember + "*" + sMember + "^" + sChunk;
                                break;
                            }

                            nCount += 1;
                        }
                    }
                }

                nCount += 1;
        }



            // "1" is returned when nothing was collected or every collected base got a zero
            // exponent.
            if (sSumOld.Length == 0){ return "1"; }


            return sSumOld;
        }
    }
}
