// Plays the caller's part: starts module 2 (its stand-in, built beside this program) and
// prints the file it wrote.
using System;
using OuterProcedures2;

static class Program
{
    static void Main()
    {
        Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
        procedure outer = new procedure();
        outer.callModule2();
        Console.Write(outer.fileToString("Module2.txt"));
    }
}
