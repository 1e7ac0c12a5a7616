using System;

namespace OuterProcedures2
{
	public class procedure
	{

		public void callModule2()
		{
			//This procedure starts the second module, ie " TripleIntegralCalculatorReal15Module2"
			//If the number of core processors is greater than 1, then the multithreaded version is called
			//Otherwise the multithreaded version is called as well.

			if (Environment.ProcessorCount > 1)
			{
				// Process.Start with a bare file name resolves relative to the working directory
				// and PATH; WaitForExit blocks this caller until module 2 exits, so its output
				// exists before the next step.
				System.Diagnostics.Process myProcess = System.Diagnostics.Process.Start("TripleIntegralCalculatorReal15Module2MT.exe");
				myProcess.WaitForExit();
			}
			else
			{
				System.Diagnostics.Process myProcess = System.Diagnostics.Process.Start("TripleIntegralCalculatorReal15Module2MT.exe");
				myProcess.WaitForExit();
			}
		}

		public String fileToString(String fileName)
		{
			// Reads the entire file into memory at once.
			System.IO.StreamReader sr = new System.IO.StreamReader(fileName);
			String masterString = sr.ReadToEnd();
			sr.Close();
			return masterString;
		}

	}

}
