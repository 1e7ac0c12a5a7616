// Stand-in for the second module, the integration engine, which is another program and not in
// this repository. procedure.callModule2() starts it by this name from the working directory.
// It only adds one line to Module2.txt in its working directory, saying that it ran and when.
using System;
using System.IO;

namespace TripleIntegralCalculatorReal15Module2MT
{
    static class Program
    {
        static void Main()
        {
            File.AppendAllText("Module2.txt", "Module 2 stand-in ran at " + DateTime.Now.ToString("o") + Environment.NewLine);
        }
    }
}
