/*
 * Runs Form1 as the main window on an STA thread until it closes.
 */
using System;
using System.Windows.Forms;
namespace QuadrupleIntegralCalculatorReal15Module1b {
  static class Program {
    [STAThread]
    static void Main() {
      Application.Run( new Form1() );
    }
  }
}
