/*
 * Gates a calculator window behind a machine-bound licence check, and separately rewrites a
 * formula string into C#-style math calls. On construction it creates data folders for all users
 * and for the current user. It reads board, disk and network-adapter identifiers through WMI and
 * hashes them into a local fingerprint. If the stored fingerprint file matches, the stored expiry
 * record is valid and the session is not a terminal-server one, calculation starts at once.
 * Otherwise it adds the CPU identifier to build a general fingerprint and opens a chooser whose
 * buttons post that fingerprint to a licensing server for activation, a trial or serial retrieval.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Management;
using System.IO;
using System.Net;
using System.Web;
using System.ComponentModel;
namespace QuadrupleIntegralCalculatorReal15Module1b {
  public partial class Form1: Form {
    private IContainer components;
    private TextBox textBoxDialog;
    private String sFirstArg;
    private String sSecondArg;
    private String sThirdArg;
    private String s1;
    private String s2;
    private int nfb;
    private Double dFirstArg;
    private Double dSecondArg;
    private Double dThirdArg;
    private String sgFunction;
    private String sgLowerContour;
    private String sgUpperContour;
    private String sgLowerSurface;
    private String sgUpperSurface;
    private String sgLowerHyperSurface;
    private String sgUpperHyperSurface;
    /// <summary>
    /// Releases designer components only on an explicit dispose, when disposing is true; on the
    /// finalizer path only the base class cleanup runs.
    /// </summary>
    protected override void Dispose( bool disposing ) {
      if ( disposing && ( components != null ) ) {
        components.Dispose();
      }
      base.Dispose( disposing );
    }
    /// <summary>
    /// Lays out the main window as one text box plus the icon loaded from the form's resources.
    /// Layout is suspended while properties are set, so it is computed once at the end.
    /// </summary>
    private void InitializeComponent() {
      ComponentResourceManager resources = new ComponentResourceManager( typeof ( Form1 ) );
      this.textBoxDialog = new TextBox();
      this.SuspendLayout();
      this.textBoxDialog.Location = new Point( 23, 36 );
      this.textBoxDialog.Name = "textBoxDialog";
      this.textBoxDialog.Size = new Size( 454, 20 );
      this.textBoxDialog.TabIndex = 0;
      this.AutoScaleDimensions = new SizeF( 6F, 13F );
      this.AutoScaleMode = AutoScaleMode.Font;
      this.ClientSize = new Size( 506, 115 );
      this.Controls.Add( this.textBoxDialog );
      this.Icon = ( ( Icon )( resources.GetObject( "$this.Icon" ) ) );
      this.Name = "Form1";
      this.Text = "QuadrupleIntegralCalculatorReal15Module1b";
      this.ResumeLayout( false );
      this.PerformLayout();
    }
    /// <summary>
    /// Single-character tokens that the power rewriter in sCompileFunction compares against the
    /// one-character Substring results it takes while scanning operands.
    /// </summary>
    private String cOne = "1";
    private String cTwo = "2";
    private String cThree = "3";
    private String cFour = "4";
    private String cFive = "5";
    private String cSix = "6";
    private String cSeven = "7";
    private String cEight = "8";
    private String cNine = "9";
    private String cZero = "0";
    private String cBlank = " ";
    private String cEmpty = "";
    private String cPlus = "+";
    private String cMinus = "-";
    private String cMultiply = "*";
    private String cDivide = "/";
    private String cEqual = "=";
    private String cLeftBracket = "(";
    private String cRightBracket = ")";
    private String cDot = ".";
    private String cNewline = "\n";
    private String sResult = "0";
    /// <summary>
    /// Uppercase E marks a decimal exponent such as 1E-5; both operand scanners use it so that the
    /// sign after it stays inside the operand.
    /// </summary>
    private String sExp = "E";
    private String sNaN = "NaN";
    private String sInfinity = "Infinity";
    /// <summary>
    /// The constructor fills this and sPi with Math.E and Math.PI formatted in the invariant
    /// culture, so the decimal separator is always a dot.
    /// </summary>
    private String sE = "";
    private String stringE = "e";
    private String stringX = "x";
    private String stringY = "y";
    private String stringZ = "z";
    private String stringTau = "τ";
    private String stringTheta = "θ";
    private String stringAlfa = "α";
    private String stringN = "k";
    private String sPi = "";
    private String stringPi = "π";
    private String sSigma = "Σ";
    private String sProduct = "Π";
    private String sPermutation = "P";
    private String sCombination = "C";
    private String sNewtonian = "N";
    private String sGaussian = "G";
    private String sSemicolon = ";";
    private String sComma = ",";
    private String sRemainder = "%";
    private String sPow = "^";
    private String sFactorial = "!";
    private String sSa = "Sa";
    private String sNSa = "NSa";
    private String sFloor = "flr";
    private String sAbs = "abs";
    private String sSin = "sin";
    private String sCos = "cos";
    private String sTan = "tan";
    private String sCtg = "ctg";
    private String sSec = "scn";
    private String sCsc = "csc";
    private String sArcsin = "asin";
    private String sArccos = "acos";
    private String sArctan = "atan";
    private String sArcctg = "actg";
    private String sArcsec = "ascn";
    private String sArccsc = "acsc";
    private String sSinh = "sinh";
    private String sCosh = "cosh";
    private String sTanh = "tanh";
    private String sCtgh = "ctgh";
    private String sSech = "scnh";
    private String sCsch = "csch";
    private String sArcsinh = "asinh";
    private String sArccosh = "acosh";
    private String sArctanh = "atanh";
    private String sArcctgh = "actgh";
    private String sArcsech = "ascnh";
    private String sArccsch = "acsch";
    private String sLogTen = "log";
    private String sLogA = "lg";
    private String sNaturalLog = "ln";
    private Double dE = Math.E;
    private Double dPi = Math.PI;
    private CultureInfo invariantCulture = CultureInfo.InvariantCulture;
    /// <summary>
    /// These auxiliary windows are created once with the form and reused by the click handlers;
    /// chooseAction and activationForm are closed when activation or a trial succeeds.
    /// </summary>
    private Form chooseAction = new Form();
    private Form activationForm = new Form();
    private TextBox tb21 = new TextBox();
    private Form retriveForm = new Form();
    private TextBox tb31 = new TextBox();
    private Form trialForm = new Form();
    /// <summary>
    /// The constructor fills the board, disk and MAC values and the local profile on every run. It
    /// fills the CPU value, general profile and general fingerprint only when the local checks
    /// fail, which is the path that shows the chooser whose handlers post them.
    /// </summary>
    private String sGeneralFingerprint = String.Empty;
    private String sGeneralProfile = String.Empty;
    private String sLocalFingerprint = String.Empty;
    private String sLocalProfile = String.Empty;
    private String sLisense = String.Empty;
    private String sCpu = String.Empty;
    private String sBoard = String.Empty;
    private String sDisk = String.Empty;
    private String sMac = String.Empty;
    private String sEmail = String.Empty;
    /// <summary>
    /// These start as bare file names. The constructor replaces each with its full path under the
    /// common or per-user data folder before any file is read, so nothing may use them before that.
    /// </summary>
    private String sLocalProtection1 = "LocalProtection1.txt";
    private String sLocalProtection2 = "LocalProtection2.txt";
    private String sLocalProtection3 = "LocalProtection3.txt";
    private String sWdll = "w.dll";
    private String sWtxt = "w.txt";
    private String sW1rtf = "w1.rtf";
    private String sW2txt = "w2.txt";
    private String sW3txt = "w3.txt";
    private String sW4txt = "w4.txt";
    private String dirAppDat = String.Empty;
    private String dirComAppDat = String.Empty;
    /// <summary>
    /// Resolved at construction to the current user's documents folder.
    /// </summary>
    private String dirDocuments = Environment.GetFolderPath( Environment.SpecialFolder.Personal );
    public Form1() {
      InitializeComponent();
      sE = Convert.ToString( Math.E, invariantCulture );
      sPi = Convert.ToString( Math.PI, invariantCulture );
      // A fixed-named folder is created under both the all-users and the current-user application
      // data roots, then a folder named after the product inside each.
      String dirCommAppDat = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.CommonApplicationData ), "Quasavex" );
      DirectoryInfo dirCommAppDatInfo = new DirectoryInfo( dirCommAppDat );
      String dirUserAppDat = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData ), "Quasavex" );
      DirectoryInfo dirUserAppDatInfo = new DirectoryInfo( dirUserAppDat );
      if ( !dirCommAppDatInfo.Exists ) {
        dirCommAppDatInfo.Create();
      }
      if ( !dirUserAppDatInfo.Exists ) {
        dirUserAppDatInfo.Create();
      }
      String dirAppNameCommAppDat = Path.Combine( dirCommAppDatInfo.FullName, Application.ProductName );
      String dirAppNameUserAppDat = Path.Combine( dirUserAppDatInfo.FullName, Application.ProductName );
      DirectoryInfo dirAppNameCommAppDatInfo = new DirectoryInfo( dirAppNameCommAppDat );
      DirectoryInfo dirAppNameUserAppDatInfo = new DirectoryInfo( dirAppNameUserAppDat );
      if ( !dirAppNameCommAppDatInfo.Exists ) {
        dirAppNameCommAppDatInfo.Create();
      }
      if ( !dirAppNameUserAppDatInfo.Exists ) {
        dirAppNameUserAppDatInfo.Create();
      }
      dirComAppDat = dirAppNameCommAppDatInfo.FullName;
      dirAppDat = dirAppNameUserAppDatInfo.FullName;
      // Files 1 and 3 live in the all-users folder, so every account on the machine shares them;
      // file 2 and the w files live in the per-user folder.
      String sLocalProtection1Pathname = Path.Combine( dirComAppDat, sLocalProtection1 );
      sLocalProtection1 = sLocalProtection1Pathname.ToString();
      String sLocalProtection2Pathname = Path.Combine( dirAppDat, sLocalProtection2 );
      sLocalProtection2 = sLocalProtection2Pathname.ToString();
      String sLocalProtection3Pathname = Path.Combine( dirComAppDat, sLocalProtection3 );
      sLocalProtection3 = sLocalProtection3Pathname.ToString();
      String sWtxtPathname = Path.Combine( dirAppDat, sWtxt );
      sWtxt = sWtxtPathname.ToString();
      String sW1rtfPathname = Path.Combine( dirAppDat, sW1rtf );
      sW1rtf = sW1rtfPathname.ToString();
      String sW2txtPathname = Path.Combine( dirAppDat, sW2txt );
      sW2txt = sW2txtPathname.ToString();
      String sW3txtPathname = Path.Combine( dirAppDat, sW3txt );
      sW3txt = sW3txtPathname.ToString();
      String sW4txtPathname = Path.Combine( dirAppDat, sW4txt );
      sW4txt = sW4txtPathname.ToString();
      // The local profile is plain concatenation without separators. sLocalFingerprint must be
      // computed before bLocalProtection1 compares the stored line against it.
      sBoard = baseId();
      sDisk = diskId();
      sMac = macId();
      sLocalProfile = sBoard + sDisk + sMac;
      sLocalFingerprint = localFingerprint();
      // The && operator short-circuits: the expiry file is read only if the fingerprint file
      // matches, and the terminal-session message can appear only after both of those checks pass.
      if ( bLocalProtection1() && bLocalProtection3() && bLocalProtection4() ) {
        pCalculationStart();
      } else {
        // CPU identity and the general fingerprint are computed here, before pChooseAction,
        // because the activation and trial handlers post sGeneralFingerprint.
        sCpu = cpuId();
        sGeneralProfile = sCpu + sLocalProfile;
        sGeneralFingerprint = generalFingerprint();
        pChooseAction();
      }
    }
    /// <summary>
    /// Sends Parameters as a UTF-8 form-urlencoded POST body and returns the whole response text
    /// with surrounding whitespace trimmed. Callers URL-encode values themselves; network and HTTP
    /// errors surface as exceptions from GetRequestStream or GetResponse.
    /// </summary>
    String sHttpPost( String URI, String Parameters ) {
      WebRequest req = WebRequest.Create( URI );
      req.ContentType = "application/x-www-form-urlencoded";
      req.Method = "POST";
      byte[] bytes = System.Text.Encoding.UTF8.GetBytes( Parameters );
      req.ContentLength = bytes.Length;
      System.IO.Stream os = req.GetRequestStream();
      os.Write( bytes, 0, bytes.Length );
      os.Close();
      WebResponse resp = req.GetResponse();
      if ( resp == null ) return null;
      StreamReader sr = new StreamReader( resp.GetResponseStream() );
      // The using block disposes the reader, and with it the response stream, once the body has
      // been read.
      using ( sr ) return sr.ReadToEnd().Trim();
    }
    /// <summary>
    /// Builds and shows the serial-entry window; tb21 is a field so that clickActivationEnter can
    /// read the typed serial.
    /// </summary>
    private void clickActivation( object sender, EventArgs e ) {
      activationForm.Size = new Size( 400, 200 );
      activationForm.Text = "Activation";
      tb21.Location = new Point( 10, 40 );
      tb21.Size = new Size( 370, 20 );
      activationForm.Controls.Add( tb21 );
      Button button2 = new Button();
      button2.Text = "Enter Serial";
      button2.Location = new Point( 10, 100 );
      button2.Click += new EventHandler( this.clickActivationEnter );
      activationForm.Controls.Add( button2 );
      activationForm.Show();
    }
    private void clickActivationEnter( object sender, EventArgs e ) {
      sLisense = ( tb21.Text ).Trim();
      String sResult = String.Empty;
      try {
        String datacommon = "YOUR_REQUEST_SALT";
        // The fingerprint and the serial are each sent alongside an MD5 of themselves joined with
        // the same request constant.
        String md5hash1 = getMd5Hash( sGeneralFingerprint + datacommon );
        String md5hash2 = getMd5Hash( sLisense + datacommon );
        String address2 = "http://licensing.example/program/Rentals.php";
        // The hardware strings and the product name go through UrlEncode; the fingerprint is 40
        // lowercase hex characters and is inserted as is.
        String postData2 =
          "usercode=" + sGeneralFingerprint
          + "&md5hash1=" + md5hash1
          + "&license=" + sLisense
          + "&md5hash2=" + md5hash2
          + "&program=" + HttpUtility.UrlEncode( Application.ProductName )
          + "&cpu=" + HttpUtility.UrlEncode( sCpu )
          + "&board=" + HttpUtility.UrlEncode( sBoard )
          + "&disk=" + HttpUtility.UrlEncode( sDisk )
          + "&mac=" + HttpUtility.UrlEncode( sMac );
        sResult = sHttpPost( address2, postData2 );
      } catch ( Exception err ) {
        MessageBox.Show( err.ToString() );
      }
      // The expected reply holds the activation phrase, then Code= with a 32-character MD5 hex
      // string, then End= followed by the expiry date running to the end of the text.
      if ( sResult.IndexOf( "program was activated" ) >= 0 ) {
        if ( sResult.IndexOf( "Code=" ) >= 0 ) {
          String sResultUserClient = "YOUR_ACTIVATION_CODE_SALT";
          // The returned code must equal the MD5 of the general fingerprint plus the activation
          // constant, so a reply whose code was made for another fingerprint is refused.
          String ActualCode = getMd5Hash( sGeneralFingerprint + sResultUserClient );
          String sResultCode = sResult.Substring( sResult.IndexOf( "Code=" ) + 5, 32 );
          String sResultDate = sResult.Substring( sResult.IndexOf( "End=" ) + 4 );
          // Code3 ties the expiry date to the same constant that bLocalProtection3 later uses to
          // re-hash the first 19 characters of the saved line. The saved date must therefore be
          // exactly 19 characters for the next start-up check to pass.
          String Code3 = getMd5Hash( sResultDate + sResultUserClient );
          if ( ActualCode == sResultCode ) {
            // The local fingerprint, not the general one, is written here, because
            // bLocalProtection1 compares against it on the next start-up. FileMode.Create
            // overwrites any earlier file.
            FileStream file1 = new FileStream( sLocalProtection1, FileMode.Create );
            StreamWriter w1 = new StreamWriter( file1 );
            String sLocalWrite = localFingerprint();
            w1.WriteLine( sLocalWrite );
            w1.Close();
            FileStream wfile3 = new FileStream( sLocalProtection3, FileMode.Create );
            StreamWriter wfile3writer = new StreamWriter( wfile3 );
            String lstr = sResultDate + " code=" + Code3;
            wfile3writer.WriteLine( lstr );
            wfile3writer.Close();
            // Starts the calculator, then closes the chooser and serial windows; the message box
            // shows the server text with the code and date part cut off.
            this.Enabled = true;
            pCalculationStart();
            chooseAction.Close();
            activationForm.Close();
            sResult = sResult.Substring( 0, sResult.IndexOf( "Code=" ) );
          } else {
            sResult = "The program cannot be activated.";
          }
        } else {
          sResult = "The program cannot be activated.";
        }
      }
      MessageBox.Show( sResult );
    }
    private void clickTrial( object sender, EventArgs e ) {
      String sResult = String.Empty;
      try {
        String datacommon = "YOUR_REQUEST_SALT";
        String md5hash1 = getMd5Hash( sGeneralFingerprint + datacommon );
        String address = "http://licensing.example/program/TrialsB.php";
        String postData =
            "usercode=" + sGeneralFingerprint
            + "&md5hash1=" + md5hash1
            + "&program=" + HttpUtility.UrlEncode( Application.ProductName )
            + "&trialprofile=" + HttpUtility.UrlEncode( sGeneralProfile );
        // Posts the general fingerprint with its hash and the encoded general profile. Unlike
        // activation, the trial writes no local file, so the chooser appears again on the next
        // start-up.
        sResult = sHttpPost( address, postData );
      } catch ( Exception err ) {
        MessageBox.Show( err.ToString() );
      }
      if ( sResult.IndexOf( "Trial is allowed" ) >= 0 ) {
        // Here the code is everything after Code= to the end of the reply. It must equal the MD5
        // of the general fingerprint plus the local-code constant, which differs from activation's
        // constant. A reply that allows the trial but has no Code= part is shown, and the
        // calculator does not start.
        if ( sResult.IndexOf( "Code=" ) >= 0 ) {
          String sResultUserClient = "YOUR_LOCAL_CODE_SALT";
          String ActualCode = getMd5Hash( sGeneralFingerprint + sResultUserClient );
          String sResultCode = sResult.Substring( sResult.IndexOf( "Code=" ) + 5 );
          if ( ActualCode == sResultCode ) {
            sResult = sResult.Substring( 0, sResult.IndexOf( "Code=" ) );
            pCalculationStart();
            chooseAction.Close();
          } else {
            sResult = "The program cannot start.";
          }
        }
      }
      MessageBox.Show( sResult );
    }
    /// <summary>
    /// Builds the email window; clickRetriveEnter reads the address from the tb31 field.
    /// </summary>
    private void clickRetrive( object sender, EventArgs e ) {
      retriveForm.Size = new Size( 400, 200 );
      retriveForm.Text = "Enter your email";
      tb31.Location = new Point( 10, 40 );
      tb31.Size = new Size( 370, 20 );
      retriveForm.Controls.Add( tb31 );
      Button button3 = new Button();
      button3.Text = "Enter email";
      button3.Location = new Point( 10, 100 );
      button3.Click += new EventHandler( this.clickRetriveEnter );
      retriveForm.Controls.Add( button3 );
      retriveForm.Show();
    }
    /// <summary>
    /// Posts only the product name and the trimmed email, with no hash or fingerprint, and shows
    /// whatever text the server returns.
    /// </summary>
    private void clickRetriveEnter( object sender, EventArgs e ) {
      sEmail = ( tb31.Text ).Trim();
      String address3 = "http://licensing.example/program/RetrieveRental.php";
      String postData3 =
        "program=" + HttpUtility.UrlEncode( Application.ProductName )
        + "&email=" + HttpUtility.UrlEncode( sEmail );
      String sResult = sHttpPost( address3, postData3 );
      MessageBox.Show( sResult );
    }
    /// <summary>
    /// Ends the process at once with exit code 0, without closing the forms first.
    /// </summary>
    private void clickExit( object sender, EventArgs e ) {
      Environment.Exit( 0 );
    }
    /// <summary>
    /// Refuses to run inside a terminal-server (Remote Desktop) session: it shows a message and
    /// returns false, so the constructor falls through to the chooser.
    /// </summary>
    private Boolean bLocalProtection4() {
      if ( SystemInformation.TerminalServerSession ) {
        MessageBox.Show( "Terminal server session is not allowed for this program" );
        return false;
      }
      return true;
    }
    /// <summary>
    /// Validates the expiry record written at activation. The first 19 characters are the date;
    /// they are re-hashed with the activation constant and compared, ignoring case, with the text
    /// after code=. The record fails if the hashes differ, if the current local time is past the
    /// date, or on any read or parse error, including a date that DateTime.Parse cannot read in the
    /// current culture.
    /// </summary>
    private Boolean bLocalProtection3() {
      if ( !File.Exists( sLocalProtection3 ) ) {
        return false;
      }
      try {
        String Client = "YOUR_ACTIVATION_CODE_SALT";
        FileStream rfile3 = new FileStream( sLocalProtection3, FileMode.Open, FileAccess.Read );
        StreamReader r3 = new StreamReader( rfile3 );
        String lstr = r3.ReadLine();
        r3.Close();
        String lstr1 = lstr.Substring( 0, 19 );
        String Code3 = getMd5Hash( lstr1 + Client );
        String Code4 = lstr.Substring( lstr.IndexOf( "code=" ) + 5 );
        int myStrcmp = string.Compare( Code4, Code3, true );
        if ( myStrcmp != 0 ) {
          return false;
        }
        DateTime gDateTime;
        gDateTime = default( DateTime );
        gDateTime = DateTime.Parse( lstr1 );
        if ( DateTime.Now > gDateTime ) {
          return false;
        }
        return true;
      } catch {
        return false;
      }
    }
    /// <summary>
    /// Passes only when the first line of the activation file equals the current local fingerprint,
    /// ignoring case. That fingerprint includes the product version, so a new version or a changed
    /// board, disk or adapter makes this fail and the chooser appears.
    /// </summary>
    private Boolean bLocalProtection1() {
      if ( !File.Exists( sLocalProtection1 ) ) {
        return false;
      }
      try {
        FileStream rfile1 = new FileStream( sLocalProtection1, FileMode.Open, FileAccess.Read );
        StreamReader r1 = new StreamReader( rfile1 );
        String tempstr = r1.ReadLine();
        r1.Close();
        int myStrcmp = string.Compare( tempstr, sLocalFingerprint, true );
        if ( myStrcmp == 0 ) {
          return true;
        }
        return false;
      } catch {
        return false;
      }
    }
    /// <summary>
    /// Builds the chooser with four buttons whose handlers do the network work. Setting Owner keeps
    /// it above the main form and minimises it along with that form.
    /// </summary>
    private void pChooseAction() {
      chooseAction.Size = new Size( 400, 300 );
      chooseAction.Text = "Choose action";
      chooseAction.MaximizeBox = false;
      RichTextBox rtb11 = new RichTextBox();
      rtb11.ReadOnly = true;
      rtb11.Location = new Point( 5, 5 );
      rtb11.Size = new Size( 380, 150 );
      rtb11.Text = "The program requires activation. If you have serial number, click button Activate. If you want to retrive serial number, click Retrive. If you want to try the program, click button Try. If you want to close the program, click button Exit. Note that Activate, Retrive and Try require internet connection (be patient while the program connects to server).";
      chooseAction.Controls.Add( rtb11 );
      Button button1 = new Button();
      button1.Text = "Activate";
      button1.Location = new Point( 10, 200 );
      button1.Click += new EventHandler( this.clickActivation );
      chooseAction.Controls.Add( button1 );
      Button button3 = new Button();
      button3.Text = "Retrieve";
      button3.Location = new Point( 100, 200 );
      button3.Click += new EventHandler( this.clickRetrive );
      chooseAction.Controls.Add( button3 );
      Button button4 = new Button();
      button4.Text = "Try";
      button4.Location = new Point( 190, 200 );
      button4.Click += new EventHandler( this.clickTrial );
      chooseAction.Controls.Add( button4 );
      Button button5 = new Button();
      button5.Text = "Exit";
      button5.Location = new Point( 280, 200 );
      button5.Click += new EventHandler( this.clickExit );
      chooseAction.Controls.Add( button5 );
      chooseAction.Owner = this;
      chooseAction.Show();
    }
    /// <summary>
    /// Hashes the ASCII bytes of input and returns 32 lowercase hex characters, two per byte via
    /// the x2 format. Characters outside ASCII become '?' before hashing, so different non-ASCII
    /// strings can hash alike.
    /// </summary>
    private static String getMd5Hash( String input ) {
      MD5CryptoServiceProvider md5Hasher = new MD5CryptoServiceProvider();
      byte[] data = md5Hasher.ComputeHash( Encoding.ASCII.GetBytes( input ) );
      StringBuilder sBuilder = new StringBuilder();
      for ( int i = 0; i < data.Length; i++ ) {
        sBuilder.Append( data[i].ToString( "x2" ) );
      }
      return sBuilder.ToString();
    }
    /// <summary>
    /// Uses the same scheme with SHA-1, giving 20 bytes and so 40 lowercase hex characters.
    /// </summary>
    private static String getSha1Hash( string input ) {
      SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
      byte[] data = sha1.ComputeHash( Encoding.ASCII.GetBytes( input ) );
      StringBuilder sBuilder = new StringBuilder();
      for ( int i = 0; i < data.Length; i++ ) {
        sBuilder.Append( data[i].ToString( "x2" ) );
      }
      return sBuilder.ToString();
    }
    /// <summary>
    /// Compares ordinally and ignores case, so uppercase hex still matches the lowercase output of
    /// getSha1Hash.
    /// </summary>
    private static bool verifySha1Hash( string input, string hash ) {
      string hashOfInput = getSha1Hash( input );
      StringComparer comparer = StringComparer.OrdinalIgnoreCase;
      if ( 0 == comparer.Compare( hashOfInput, hash ) ) {
        return true;
      } else {
        return false;
      }
    }
    /// <summary>
    /// Reads sGeneralProfile, so it must run after the constructor builds that profile from the CPU
    /// and local values; the result is posted as usercode.
    /// </summary>
    public String generalFingerprint() {
      string generalFingerprint = getSha1Hash( sGeneralProfile + Application.ProductName + "YOUR_FINGERPRINT_SALT" );
      return generalFingerprint;
    }
    /// <summary>
    /// Unlike the general fingerprint, this leaves out the CPU but adds the product version, so its
    /// value changes with every version.
    /// </summary>
    public String localFingerprint() {
      string tempstr;
      tempstr = getSha1Hash( sLocalProfile + Application.ProductName + " v" + Application.ProductVersion + "YOUR_LOCAL_CODE_SALT" );
      return tempstr;
    }
    /// <summary>
    /// Returns the chosen property of the first WMI instance whose flag property reads "True", for
    /// example the MAC address of the first IP-enabled adapter. Instances whose property throws
    /// when read are skipped; an empty string means no instance qualified.
    /// </summary>
    private String identifier( string wmiClass, string wmiProperty, string wmiMustBeTrue ) {
      string result = string.Empty;
      System.Management.ManagementClass mc = new System.Management.ManagementClass( wmiClass );
      System.Management.ManagementObjectCollection moc = mc.GetInstances();
      foreach ( System.Management.ManagementObject mo in moc ) {
        if ( mo[wmiMustBeTrue].ToString() == "True" && result == string.Empty ) {
          try {
            result = mo[wmiProperty].ToString();
            break;
          } catch {
          }
        }
      }
      return result;
    }
    /// <summary>
    /// Returns the property of the first instance where it reads without an exception; a null value
    /// throws inside ToString and that instance is skipped.
    /// </summary>
    private String identifier( string wmiClass, string wmiProperty ) {
      string result = string.Empty;
      ManagementClass mc = new ManagementClass( wmiClass );
      ManagementObjectCollection moc = mc.GetInstances();
      foreach ( ManagementObject mo in moc ) {
        if ( result == string.Empty ) {
          try { result = mo[wmiProperty].ToString(); break; } catch { }
        }
      }
      return result;
    }
    /// <summary>
    /// Name and ProcessorId are joined without a separator, and each identifier call picks its own
    /// first instance independently.
    /// </summary>
    private String cpuId() {
      String retVal = identifier( "Win32_Processor", "Name" );
      retVal = retVal + identifier( "Win32_Processor", "ProcessorId" );
      return retVal;
    }
    private String baseId() {
      String retVal = identifier( "Win32_BaseBoard", "Manufacturer" );
      retVal += identifier( "Win32_BaseBoard", "Product" );
      return retVal;
    }
    /// <summary>
    /// Model and Signature may come from different drives, because each identifier call stops at
    /// the first drive where its own property can be read.
    /// </summary>
    private String diskId() {
      String retVal = identifier( "Win32_DiskDrive", "Model" );
      retVal += identifier( "Win32_DiskDrive", "Signature" );
      return retVal;
    }
    private String macId() {
      return identifier( "Win32_NetworkAdapterConfiguration", "MACAddress", "IPEnabled" );
    }
    /// <summary>
    /// Turns a formula into C#-style math code. It removes braces, semicolons, equals signs and the
    /// substrings new and using, capitalises function names, and rewrites each a^b into Pow(a, b),
    /// or into Exp(b) when a is e. Finally it replaces e and π with Math.E and Math.PI.
    /// </summary>
    private String sCompileFunction( String sIn ) {
      String s = sIn; int localAccess;
      s = s.Replace( "{", string.Empty );
      s = s.Replace( "}", string.Empty );
      s = s.Replace( ";", string.Empty );
      s = s.Replace( "=", string.Empty );
      s = s.Replace( "new", string.Empty );
      s = s.Replace( "using", string.Empty );
      // Order matters here: sec becomes scn before scn becomes Scn, and asin first becomes aSin
      // and then Asin, so asin(x) ends as Asin(x).
      s = s.Replace( "sec", "scn" );
      s = s.Replace( "sin", "Sin" );
      s = s.Replace( "cos", "Cos" );
      s = s.Replace( "tan", "Tan" );
      s = s.Replace( "sin", "Sin" );
      s = s.Replace( "ctg", "Ctg" );
      s = s.Replace( "scn", "Scn" );
      s = s.Replace( "csc", "Csc" );
      s = s.Replace( "aSin", "Asin" );
      s = s.Replace( "arcSin", "Asin" );
      s = s.Replace( "aCos", "Acos" );
      s = s.Replace( "arcCos", "Acos" );
      s = s.Replace( "aTan", "Atan" );
      s = s.Replace( "arcTan", "Atan" );
      s = s.Replace( "aCtg", "Actg" );
      s = s.Replace( "arcCtg", "Actg" );
      s = s.Replace( "aScn", "Ascn" );
      s = s.Replace( "arcScn", "Ascn" );
      s = s.Replace( "aCsc", "Acsc" );
      s = s.Replace( "arcCsc", "Acsc" );
      s = s.Replace( "sqrt", "Sqrt" );
      s = s.Replace( "ln", "Ln" );
      s = s.Replace( "log", "Log" );
      string sNew = s;
      // Each pass takes the rightmost caret, so its right operand never holds another caret. The
      // left scan does not stop at a caret, so 2^3^2 becomes Pow(2^3, 2) and then Pow(Pow(2, 3),
      // 2), assuming the bracket-stripping helper leaves plain numbers unchanged.
      while ( sNew.Contains( sPow ) ) {
        String sNewXXX; String sLeft = string.Empty; String sRight = string.Empty; String c;
        Boolean bDone = false;
        Int32 l = sNew.LastIndexOf( sPow );
        Int32 r = l + 1; c = sNew.Substring( r, 1 );
        // The right scan skips a bracketed operand to its matching close bracket and lets an E
        // skip the following sign. The operand ends before the first operator, close bracket or
        // comma, and reaching the end of the string takes the rest. For x^2+1, r stops at '+',
        // steps back one, and sRight is "2".
        while ( r <= sNew.Length - 1 ) {
          if ( r == sNew.Length - 1 ) { sRight = sNew.Substring( l + 1 ); break; }
          if ( c == cLeftBracket ) {
            localAccess = 1;
            while ( r < sNew.Length - 1 ) {
              r++; c = sNew.Substring( r, 1 );
              if ( c == cLeftBracket ) { localAccess++; }
              if ( c == cRightBracket ) { localAccess--; }
              if ( localAccess == 0 ) {
                if ( r == sNew.Length - 1 ) { sRight = sNew.Substring( l + 1 ); bDone = true; }
                break;
              }
            }
            if ( bDone ) { break; }
          }
          r++; c = sNew.Substring( r, 1 );
          if ( c == sExp ) { r++; continue; }
          if ( c == cPlus ||
               c == cMinus ||
               c == cMultiply ||
               c == cDivide ||
               c == sRemainder ||
               c == sSemicolon ||
               c == cRightBracket ||
               c == sComma ) { r--; sRight = sNew.Substring( l + 1, r - l ); break; }
        }
        bDone = false;
        // The left scan walks back over a bracket group as one unit and stops after *, /, %, ;, (
        // or a comma. A + or - also ends it unless an E precedes it, so the sign in 1E-5 stays in
        // the operand. For -x^2 the leading minus is left outside: sLeft is "x" and the result is
        // -Pow(x, 2).
        Int32 lb = l - 1; c = sNew.Substring( lb, 1 );
        while ( lb >= 0 ) {
          if ( lb == 0 ) { sLeft = sNew.Substring( 0, l ); break; }
          if ( c == cRightBracket ) {
            localAccess = -1;
            while ( lb > 0 ) {
              lb--; c = sNew.Substring( lb, 1 );
              if ( c == cLeftBracket ) { localAccess++; }
              if ( c == cRightBracket ) { localAccess--; }
              if ( localAccess == 0 ) {
                if ( lb == 0 ) { sLeft = sNew.Substring( 0, l ); bDone = true; }
                break;
              }
            }
            if ( bDone ) { break; }
          }
          lb--; c = sNew.Substring( lb, 1 );
          if ( c == cMultiply ||
            c == cDivide ||
            c == sRemainder ||
            c == sSemicolon ||
            c == cLeftBracket ||
            c == sComma ) { lb++; sLeft = sNew.Substring( lb, l - lb ); break; }
          if ( c == cPlus || c == cMinus ) {
            if ( lb == 0 ) { lb = 1; sLeft = sNew.Substring( 1, l - 1 ); break; }
            lb--;
            if ( lb == 0 ) { lb = 2; sLeft = sNew.Substring( 2, l - 2 ); break; }
            c = sNew.Substring( lb, 1 );
            if ( c != sExp ) { lb = lb + 2; sLeft = sNew.Substring( lb, l - lb ); break; }
          }
        }
        sLeft = sRemoveExternalBrackets( sLeft );
        sRight = sRemoveExternalBrackets( sRight );
        // A base of e gives Exp(x) for e^x; any other base gives Pow(base, exponent).
        if ( sLeft == stringE ) { sNewXXX = "Exp(" + sRight + cRightBracket; } else { sNewXXX = "Pow(" + sLeft + ", " + sRight + cRightBracket; }
        // s1 and s2 are the text before lb and after r. For x^2+1 they are "" and "+1", so sNew
        // becomes Pow(x, 2)+1.
        s1 = sNew.Substring( 0, lb );
        s2 = sNew.Substring( r + 1 );
        sNew = s1 + sNewXXX + s2;
      }
      s = sNew;
      // Runs after the power rewrite, so e^x has already become Exp(x) before each lowercase e is
      // replaced.
      s = s.Replace( stringE, "Math.E" );
      s = s.Replace( stringPi, "Math.PI" );
      return s;
    }
  }
}
