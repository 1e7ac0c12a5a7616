using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using QuadrupleIntegralCalculatorReal15Module1b;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // Starts the licence-server stand-in and points this process's WebRequest at it through
    // http_proxy, as the README's start command does for the program.
    public sealed class LicenceServerFixture : IDisposable
    {
        private readonly Process server;

        public LicenceServerFixture()
        {
            // Binding port 0 lets the system pick a free port, and the listener is stopped so the
            // server can bind that same number.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            server = Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LicenceServer.exe"), port.ToString()) { UseShellExecute = false });
            Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + port);
            // Retries every 100 ms until the server accepts; at tries = 100 the filter is false
            // and the SocketException escapes, failing the fixture after about ten seconds.
            for (int tries = 0; ; tries++)
            {
                try { new TcpClient("127.0.0.1", port).Close(); return; }
                catch (SocketException) when (tries < 100) { Thread.Sleep(100); }
            }
        }

        public void Dispose()
        {
            // The server's accept loop never ends on its own, so killing it is the only way to
            // stop it.
            server.Kill();
        }
    }

    /// <summary>
    /// xUnit makes a new instance for each test, so Dispose runs after every test while the one
    /// server is shared by the whole class.
    /// </summary>
    public class Module1bTests : IClassFixture<LicenceServerFixture>, IDisposable
    {
        /// <summary>
        /// Its constructor fails the licence check and opens the Choose action window that the
        /// tests below start from.
        /// </summary>
        private readonly Form1 form = new Form1();

        public void Dispose()
        {
            // Disposed here, not by finalizers, which crash Mono at exit for an owned form.
            foreach (FieldInfo field in typeof(Form1).GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Where(f => f.FieldType == typeof(Form)))
                ((Form)field.GetValue(form)).Dispose();
            form.Dispose();
        }

        internal static Button ButtonOf(Form owner, string text)
        {
            // First throws if no button has this exact text, so a renamed button fails the test
            // here instead of clicking nothing.
            return owner.Controls.OfType<Button>().First(b => b.Text == text);
        }

        private T Field<T>(string name)
        {
            // A wrong field name makes GetField return null and GetValue throw
            // NullReferenceException; a wrong T gives InvalidCastException.
            return (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        private Form ChooseAction => Field<Form>("chooseAction");

        private void AssertNoLicenceFiles()
        {
            // Both paths come from Form1's own fields, so the check follows wherever Form1 keeps
            // its licence files.
            Assert.False(File.Exists(Field<string>("sLocalProtection1")));
            Assert.False(File.Exists(Field<string>("sLocalProtection3")));
        }

        // Clicks the button and returns the text of each message box that the click shows,
        // closing each one from a timer while the box's modal loop runs.
        private static List<string> MessagesOfClick(Button button)
        {
            List<string> messages = new List<string>();
            // A Windows Forms timer ticks through the message loop that the modal box keeps
            // pumping, so the handler runs while PerformClick has not yet returned.
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                timer.Tick += (sender, e) =>
                {
                    // Found by the type name of Mono's message-box form and read from its private
                    // msgbox_text field, so this relies on Mono's Windows Forms.
                    Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
                    if (box == null) return;
                    messages.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                    // Closing ends the box's modal loop; a box shown next is caught by a later
                    // tick, so the list keeps the order the boxes appeared in.
                    box.Close();
                };
                timer.Start();
                button.PerformClick();
            }
            // An empty list means the click returned without showing any box.
            return messages;
        }

        // Runs this assembly as a child process (see Child) in its own working and
        // application-data folders. The step must end the child: it printed only the step's name.
        private static void RunChild(string mode, string folder)
        {
            ProcessStartInfo start = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Tests.exe"), mode) { UseShellExecute = false, WorkingDirectory = folder, RedirectStandardOutput = true };
            // Under Mono this moves the child's application-data folder into the test folder, so
            // the files one compile writes stay apart from every other run.
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(folder, "config");
            using (Process child = Process.Start(start))
            {
                // Reading all output before waiting keeps the child from blocking on a full pipe
                // while the test waits for it to exit.
                string output = child.StandardOutput.ReadToEnd();
                Assert.True(child.WaitForExit(120000));
                // Exactly the mode and one newline: "returned" or any other text after it fails,
                // since the step must end the process.
                Assert.Equal(mode + Environment.NewLine, output);
            }
        }

        private static string ChildFolder(string root)
        {
            // The product name comes from this tests assembly, which is also the child's entry
            // assembly.
            return Path.Combine(root, "Quasavex", typeof(Child).Assembly.GetCustomAttribute<AssemblyProductAttribute>().Product);
        }

        // Writes w4.txt where the child's Form1 reads it, runs pCalculationStart in the child,
        // and returns the child's application-data folder.
        private static string Compile(string folder, string expressions)
        {
            string appData = ChildFolder(Path.Combine(folder, "config"));
            // The folder must exist before w4.txt can be written into it.
            Directory.CreateDirectory(appData);
            File.WriteAllText(Path.Combine(appData, "w4.txt"), expressions);
            RunChild("compile", folder);
            // The machine-wide folder is not moved by XDG_CONFIG_HOME, so it is checked separately
            // for licence files the compile must not leave.
            string commonAppData = ChildFolder(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
            Assert.False(File.Exists(Path.Combine(commonAppData, "LocalProtection1.txt")));
            Assert.False(File.Exists(Path.Combine(commonAppData, "LocalProtection3.txt")));
            return appData;
        }

        internal static string NewFolder()
        {
            // GetRandomFileName gives a fresh name such as x3k2ab1q.4fz, so each call makes a new
            // empty folder under the temp path.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void WithoutLicenceFilesTheChooseActionWindowShowsAndNothingCompiles()
        {
            Assert.True(ChooseAction.Visible);
            Assert.Equal(new[] { "Activate", "Retrieve", "Try", "Exit" }, ChooseAction.Controls.OfType<Button>().Select(b => b.Text));
            Assert.False(File.Exists("w.dll"));
            Assert.False(File.Exists(Field<string>("sW2txt")));
            AssertNoLicenceFiles();
        }

        [Theory]
        [InlineData("ABCD-1234-EFGH", "Activation refused: this serial number is not valid.")]
        [InlineData("", "Activation refused: no serial number was given.")]
        public void ActivateShowsTheServersRefusalAndWritesNoLicenceFile(string serial, string refusal)
        {
            ButtonOf(ChooseAction, "Activate").PerformClick();
            Field<TextBox>("tb21").Text = serial;
            Assert.Equal(new[] { refusal }, MessagesOfClick(ButtonOf(Field<Form>("activationForm"), "Enter Serial")));
            AssertNoLicenceFiles();
        }

        [Fact]
        public void TryShowsTheServersRefusalAndDoesNotCompile()
        {
            Assert.Equal(new[] { "Trial refused: this licence server grants no trials." }, MessagesOfClick(ButtonOf(ChooseAction, "Try")));
            Assert.False(File.Exists("w.dll"));
            AssertNoLicenceFiles();
        }

        [Fact]
        public void RetrieveShowsTheServersAnswer()
        {
            ButtonOf(ChooseAction, "Retrieve").PerformClick();
            Field<TextBox>("tb31").Text = "user@example.com";
            Assert.Equal(new[] { "No serial number is on record for this email." }, MessagesOfClick(ButtonOf(Field<Form>("retriveForm"), "Enter email")));
        }

        [Fact]
        public void ExitEndsTheProcess()
        {
            RunChild("exit", NewFolder());
        }

        [Fact]
        public void TheSevenExpressionsOfTheUnitFourBallCompileIntoWDll()
        {
            string folder = NewFolder();
            // In order the seven expressions become b21, b22, b31, b32, b41, b42 and f of class
            // w.w: lower and upper bounds for y, z and w, then the integrand.
            string appData = Compile(folder, "-sqrt(1-x^2);sqrt(1-x^2);-(1-x^2-y^2)^0.5;(1-x^2-y^2)^0.5;-sqrt(1-x^2-y^2-z^2);sqrt(1-x^2-y^2-z^2);x^2+e^(y)+π*sin(z)+asin(w)+actg(w);");
            Assert.Equal("Successful compilation.", File.ReadAllText(Path.Combine(appData, "w2.txt")));
            Assert.Equal("-Sqrt(1-Pow(x, 2));Sqrt(1-Pow(x, 2));-Pow(1-Pow(x, 2)-Pow(y, 2), 0.5);Pow(1-Pow(x, 2)-Pow(y, 2), 0.5);-Sqrt(1-Pow(x, 2)-Pow(y, 2)-Pow(z, 2));Sqrt(1-Pow(x, 2)-Pow(y, 2)-Pow(z, 2));Pow(x, 2)+Exp(y)+Math.PI*Sin(z)+Asin(w)+Actg(w);",
                File.ReadAllText(Path.Combine(appData, "w.txt")));
            Assert.Matches("^[0-9a-f]{40}$", File.ReadAllText(Path.Combine(appData, "LocalProtection2.txt")));
            // Loaded from the child's working folder, where the compile wrote w.dll.
            Type w = Assembly.LoadFile(Path.Combine(folder, "w.dll")).GetType("w.w");
            Func<string, object[], double> call = (name, args) => (double)w.GetMethod(name).Invoke(null, args);
            double x = 0.3, y = 0.4, z = 0.5, v = 0.2;
            // At v = 0.2, Actg is checked against atan(1/0.2) = atan 5, about 1.3734, inside the
            // whole integrand, to 12 decimals.
            Assert.Equal(x * x + Math.Exp(y) + Math.PI * Math.Sin(z) + Math.Asin(v) + Math.Atan(1 / v), call("f", new object[] { x, y, z, v }), 12);
            // asinh(−1e8) = −ln(1e8 + √(1e16 + 1)), about −ln(2e8) ≈ −19.114; Acsch(−1e-8) equals
            // asinh(−1e8), so both rows expect the same value.
            Assert.Equal(-Math.Log(2e8), call("Asinh", new object[] { -1e8 }), 12);
            Assert.Equal(-Math.Log(2e8), call("Acsch", new object[] { -1e-8 }), 12);
            // With x = 0.3, 1 − 0.09 = 0.91; with y = 0.4, 0.91 − 0.16 = 0.75; with z = 0.5, 0.75
            // − 0.25 = 0.5; each bound pair is minus and plus the root of these.
            Assert.Equal(-Math.Sqrt(0.91), call("b21", new object[] { x }), 12);
            Assert.Equal(Math.Sqrt(0.91), call("b22", new object[] { x }), 12);
            Assert.Equal(-Math.Sqrt(0.75), call("b31", new object[] { x, y }), 12);
            Assert.Equal(Math.Sqrt(0.75), call("b32", new object[] { x, y }), 12);
            Assert.Equal(-Math.Sqrt(0.5), call("b41", new object[] { x, y, z }), 12);
            Assert.Equal(Math.Sqrt(0.5), call("b42", new object[] { x, y, z }), 12);
        }

        [Fact]
        public void AWrongExpressionIsReportedWithItsLineAndMessage()
        {
            // Six constant bounds compile, so q(x) in the integrand is the only failing
            // expression.
            string appData = Compile(NewFolder(), "-1;1;-1;1;-1;1;q(x);");
            Assert.Equal("Errors during compilation. Look at Compilation.", File.ReadAllText(Path.Combine(appData, "w2.txt")));
            Assert.Contains("Line number 10, Error Number: CS0103, 'The name `q' does not exist in the current context;", File.ReadAllText(Path.Combine(appData, "w3.txt")));
            Assert.False(File.Exists(Path.Combine(appData, "w.txt")));
        }

        [Theory]
        [InlineData("(x+1)^(-2)", "Pow(x+1, -2)")]
        [InlineData("2*x^-1", "2*Pow(x, -1)")]
        [InlineData("e^(x*y)", "Exp(x*y)")]
        [InlineData("π*e", "Math.PI*Math.E")]
        [InlineData("sec(x)+asin(y)+arccos(z)", "Scn(x)+Asin(y)+Acos(z)")]
        public void CompileFunctionRewritesTheExpressionIntoCSharp(string expression, string expected)
        {
            Assert.Equal(expected, typeof(Form1).GetMethod("sCompileFunction", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { expression }));
        }

        /// <summary>
        /// The arguments after the method name go to that private method in order, for example
        /// sOrderProdGroup("-2*3*x", "x") must give "-2*x*3", keeping the minus on -2.
        /// </summary>
        [Theory]
        [InlineData("(-2)", "sProductDerivative", "(-2*x)", "x")]
        [InlineData("-2*3*x", "sOrderProdGroup", "-2*x*3", "x")]
        [InlineData("-b+c", "sGetRightMultiplier", "(a+1)*2-b+c")]
        [InlineData("x^(a+1*b)", "sCombinePowers", "x^a*x^b", "x")]
        public void SymbolicStepsKeepTheSignAndEveryFactor(string expected, string method, params object[] args)
        {
            Assert.Equal(expected, typeof(Form1).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args));
        }
    }
}
