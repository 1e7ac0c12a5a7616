using System;
using System.IO;
using OuterProcedures2;
using Xunit;

namespace Tests
{
    public class OuterProceduresTests
    {
        [Fact]
        public void CallModule2ReturnsAfterTheModuleWroteItsFileAndFileToStringReadsItWhole()
        {
            string folder = Module1bTests.NewFolder();
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TripleIntegralCalculatorReal15Module2MT.exe"), Path.Combine(folder, "TripleIntegralCalculatorReal15Module2MT.exe"));
            string previous = Environment.CurrentDirectory;
            Environment.CurrentDirectory = folder;
            try
            {
                procedure outer = new procedure();
                outer.callModule2();
                Assert.Single(File.ReadAllLines("Module2.txt"));
                outer.callModule2();
                string[] lines = outer.fileToString("Module2.txt").Split(new[] { Environment.NewLine }, StringSplitOptions.None);
                // Each appended line ends in a newline, so two lines split into three parts, the
                // last empty.
                Assert.Equal(3, lines.Length);
                Assert.All(new[] { lines[0], lines[1] }, line => Assert.StartsWith("Module 2 stand-in ran at ", line));
                Assert.Equal("", lines[2]);
            }
            finally
            {
                // Restored in finally, because the current directory is shared by the whole
                // process.
                Environment.CurrentDirectory = previous;
            }
        }
    }
}
