using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using QuadrupleIntegralCalculatorReal15Module1b;

namespace Tests
{
    // The tests run this assembly as a child process for the steps that end the process with
    // Environment.Exit: "compile" calls pCalculationStart, "exit" clicks Exit, each after
    // Form1's constructor has failed the licence check. It prints the step before taking it,
    // and "returned" if the step did not end the process.
    static class Child
    {
        static void Main(string[] args)
        {
            Form1 form = new Form1();
            Console.WriteLine(args[0]);
            if (args[0] == "compile")
                typeof(Form1).GetMethod("pCalculationStart", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null);
            else
                Module1bTests.ButtonOf(Application.OpenForms.Cast<Form>().Single(f => f.Text == "Choose action"), "Exit").PerformClick();
            Console.WriteLine("returned");
        }
    }
}
