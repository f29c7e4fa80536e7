/*
 * Turns a WinForms TextBox, plus optional on-screen buttons, into a filtered input for integers,
 * decimals, arithmetic expressions or free text. The constructor tags each button with a
 * character. A click sends that character to the text box as a WM_CHAR message, so on-screen keys
 * pass through the same KeyPress filter as the physical keyboard. Every text change or key release
 * reruns EnabledControl, which toggles the minus, separator and back buttons and raises Change.
 * Enter raises Success only when the content validates. Numbers are checked by Calc, which parses
 * plain values directly and compiles anything with operators into a small in-memory C# method.
 */
using System;
using System.CodeDom.Compiler;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Microsoft.CSharp;

namespace Lesenka {
public class EnterSimviol{
    /// <summary>
    /// NumInt accepts digits and a leading minus, NumDec also accepts one separator, Arifmetick
    /// adds operators and parentheses, and Text skips filtering.
    /// </summary>
    public enum ModeEnter{NumInt, NumDec, Arifmetick, Text}
    /// <summary>
    /// Optional external condition: in Text mode it alone decides Success when set, and in every
    /// mode it also gates the OK button.
    /// </summary>
    private TestEnabled _testEnabled;
    public delegate bool TestEnabled();

    /// <summary>
    /// Carries the numeric result, its text and whether the input validated; in Text mode the
    /// number is always 0.
    /// </summary>
    public class ArgsEnter : EventArgs
        {
        private readonly double _dec;
        private readonly string _text;
        private readonly bool _test;

        public ArgsEnter(double dec, string text, bool test) {
            _dec = dec;
            _text = text;
            _test = test;
            }

        public double ResultDecimal => _dec;
        public bool Test => _test;
        public string ResultText => _text;
        }

    private readonly ModeEnter _curMode;
    private readonly TextBox _text;
    private readonly Button _separator;
    private readonly Button _back;
    private readonly Button _minus;
    private readonly Button _ok;
    /// <summary>
    /// First character of the current culture's currency decimal separator; both '.' and ',' key
    /// presses are rewritten to it.
    /// </summary>
    private readonly char _charSeparator;

    /// <summary>
    /// Used with 0x0102 (WM_CHAR) so injected characters raise KeyPress and TextChanged exactly as
    /// typed ones do.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SendMessage")]
        public static extern int SendMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);
    public event EventHandler<ArgsEnter> Success;
    public event EventHandler<ArgsEnter> Change;
    /// <summary>
    /// For numeric modes ResultText is the computed value, not the raw input: "2+3" yields "5".
    /// </summary>
    protected virtual void OnChange()
        {
        ArgsEnter e;
        bool test;

        if (_curMode == ModeEnter.Text)                                         //Проверяем, если это текст
            {
            test=_text.Text != "";
            e = new ArgsEnter(0, _text.Text,test);
            }
        else
            {
            // An empty box passes here with d = 0, because Calc treats "" as valid.
            test = Calc(_text.Text, out double d);
            e = new ArgsEnter(d, d.ToString(), test);
            }
        EventHandler<ArgsEnter> handler = Change;
        handler?.Invoke(this, e);
        }
    /// <summary>
    /// On a valid numeric input the computed value is written back into the box, which raises
    /// TextChanged and therefore Change again; Success is raised only after that and only when test
    /// is true.
    /// </summary>
    protected virtual void OnSuccess()
        {
        ArgsEnter e;
        bool test = false;

        if (_curMode == ModeEnter.Text)                                         //Проверяем, если это текст
            {
            if (_testEnabled != null && _testEnabled())                         //Проверяем, если есть делегат и он в положении true
                test = true;
            if (_testEnabled == null && _text.Text != "")                       //Проверяем, если нет делегата и текст не пустй
                test = true;
            e = new ArgsEnter(0, _text.Text, test);
            }
        else
            {
            test = Calc(_text.Text, out double d);                              //Считаем
            e = new ArgsEnter(d, d.ToString(), test);
            if (test) SetResultDouble(d, _text);                                //Ставим результат
            else MessageBox.Show("Выражение не может быть вычислено !!!");      //Если не вычислено мессага
            }

        if (!test) return;
        EventHandler<ArgsEnter> handler = Success;
        handler?.Invoke(this, e);
        }
    /// <summary>
    /// Puts the caret after the last character so further typing appends.
    /// </summary>
    public static void SetResultDouble(double d, TextBox text)
        {
        text.Text = d.ToString();
        text.SelectionStart = text.Text.Length;
        }
    public EnterSimviol(TextBox text, ModeEnter mode, bool hideText = false, Button[]numerik=null, Button ok = null, Button separator = null, Button back = null, Button minus = null)
        {
        _charSeparator = CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator[0];

        _text = text;
        _curMode = mode;
        _ok = ok;
        _back = back;
        _minus = minus;
        _separator = separator;

        // '\0' turns masking off; '*' masks every character.
        _text.PasswordChar = hideText ? "*"[0] : '\0';
        if (_separator != null) SetButton(_separator, _charSeparator);
        // Backspace (8) and Enter (13) sent as WM_CHAR make the box delete a character or make
        // TextKeyPress call OnSuccess.
        if (_back != null) SetButton(_back, (char)8);
        if (_ok != null)
            {
            SetButton(_ok, (char) 13);
            // Subscribed only when an OK button exists, since the handler writes _ok.Enabled.
            Change += EnterSimviolChange;
            }
        if (_minus != null) SetButton(_minus, "-"[0]);
        // The array index becomes the typed digit, so numerik[0] types '0'; an index above 9 types
        // only its first digit, e.g. 12 types '1'.
        if (numerik != null)
            for(int i=0; i<numerik.Length; i++)
                SetButton(numerik[i], i.ToString()[0]);

        _text.HideSelection = false;
        // EnabledControl also calls OnChange, so together with TextTextChanged each text change
        // raises Change twice.
        _text.TextChanged += EnabledControl;
        _text.KeyPress += TextKeyPress;
        _text.KeyUp += EnabledControl;
        _text.TextChanged += TextTextChanged;


        // Sets the buttons' initial state before any input arrives.
        EnabledControl(this, new EventArgs());
        }
    /// <summary>
    /// Characters are injected one by one rather than assigned, so the mode filter applies: in
    /// NumInt, "12a3" ends up as "123".
    /// </summary>
    public void SetText(string text, bool selectAll)
        {
        _text.Text = "";
        foreach (var c in text)
            SendMessage(_text.Handle, 0x0102, c, 0);
        if (selectAll)
            {
            _text.SelectionStart = 0;
            _text.SelectionLength = _text.Text.Length;
            }
        else _text.SelectionStart = _text.Text.Length;
        }

    public void SetTestEnabled(TestEnabled test)
        {
        _testEnabled = test;
        }
    private void EnterSimviolChange(object sender, ArgsEnter e)
        {
            // The non-short-circuit & means the delegate is called even when e.Test is false.
            _ok.Enabled = e.Test & (_testEnabled == null || _testEnabled());
        }
    private void TextTextChanged(object sender, EventArgs e)
        {
        OnChange();
        }
    /// <summary>
    /// The Tag holds the character to send; GotFocus sends focus straight back so the caret stays
    /// in the text box.
    /// </summary>
    private void SetButton(Button btn, char tag)
        {
        btn.Tag = tag;
        btn.Click += ClickButton;
        btn.GotFocus += GotFocus;
        }
    private void GotFocus(object sender, EventArgs e)
        {
        _text.Focus();
        }
    private void TextKeyPress(object sender, KeyPressEventArgs e)
        {
        // Enter is handled before the Text-mode check, so it triggers OnSuccess in every mode and
        // never reaches the box.
        if (e.KeyChar == (char)13)
            {
            OnSuccess();
            e.Handled = true;
            return;
            }

        if (_curMode == ModeEnter.Text) return;
        if (e.KeyChar == (char)8) return;

        if (e.KeyChar == "."[0]) e.KeyChar = _charSeparator;
        if (e.KeyChar == ","[0]) e.KeyChar = _charSeparator;

        string chars = "0123456789";
        // A minus is allowed only while the text has none and the caret is at position 0; with
        // "-5" and the caret at 0 a second minus is blocked.
        if ((_text.Text.IndexOf("-") == -1 & _text.SelectionStart == 0)
            & (_curMode == ModeEnter.NumInt | _curMode == ModeEnter.NumDec))
            chars += "-";
        // At most one separator, and only in NumDec; NumInt never accepts one.
        if ((_text.Text.IndexOf(_charSeparator) == -1) & _curMode == ModeEnter.NumDec)
            chars += _charSeparator;

        // Arifmetick accepts any number of operators and separators, with no position rule for the
        // minus.
        if (_curMode == ModeEnter.Arifmetick)
            chars += "+-*/()"+ _charSeparator;

        // Any character outside the allowed set is swallowed.
        if(chars.IndexOf(e.KeyChar.ToString())==-1)
            e.Handled=true;
        }
    /// <summary>
    /// Mirrors the key-press rules on the buttons; Back is enabled when the caret is past the start
    /// or text is selected.
    /// </summary>
    private void EnabledControl(object sender, EventArgs e)
        {
        if (_minus != null)
            _minus.Enabled = (_text.Text.IndexOf("-") == -1 & _text.SelectionStart == 0)
                             | _curMode == ModeEnter.Arifmetick | _curMode == ModeEnter.Text;
        if (_separator != null)
            _separator.Enabled = (_text.Text.IndexOf(_charSeparator) == -1 & _curMode == ModeEnter.NumDec)
                                 | _curMode == ModeEnter.Arifmetick | _curMode == ModeEnter.Text;
        if (_back != null) _back.Enabled = _text.SelectionStart != 0 | _text.SelectionLength != 0;
        OnChange();
        }
    private void ClickButton(object sender, EventArgs e)
        {
        // The Tag is read by reflection and its string form's first character sent, e.g. Tag '5'
        // gives "5" and then '5'.
        string tag = sender.GetType().InvokeMember("Tag", BindingFlags.GetProperty, null, sender, new object[] { }).ToString();
        SendMessage(_text.Handle, 0x102, tag[0], 0);
        }
    /// <summary>
    /// Returns true with result 0 for an empty string, true with the value for a plain number or a
    /// compilable expression, and false whenever any step throws.
    /// </summary>
    public static bool Calc(string function, out double result)
        {
        result = 0;
        try
            {
            // Commas become dots so the text can be a C# literal: "1,5*2" becomes "1.5*2", giving
            // 3.
            function = function.Replace(",", ".");
            bool simple = false;
            for (int i = 0; i < function.Length; i++)
                if ("+-/*()".IndexOf(function[i]) != -1)
                    {
                    simple = true;
                    break;
                    }
            // A leading minus counts as an operator, so "-5" takes the compiled path below.
            if (!simple)
                {
                try
                    {
                    // Plain numbers are converted back to the culture separator so TryParse, which
                    // uses the current culture, accepts them.
                    function = function.Replace(",",CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator);
                    function = function.Replace(".", CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator);
                    return double.TryParse(function, out result) || function == "";
                    }
                catch (Exception)
                    {
                    return false;
                    }
                }

            // Only digits, dot, operators, parentheses, space and e/E pass; e/E allows exponent
            // literals such as 1e3.
            foreach (char ch in function)
                if ("0123456789.+-*/()eE ".IndexOf(ch) == -1)
                    return false;

            CSharpCodeProvider c = new CSharpCodeProvider();
            ICodeCompiler icc = c.CreateCompiler();
            CompilerParameters cp = new CompilerParameters();
            cp.ReferencedAssemblies.Add("System.dll");
            cp.GenerateExecutable = false;
            cp.GenerateInMemory = true;

            StringBuilder sb = new StringBuilder();
            sb.Append("using System; \n");
            sb.Append("namespace Eval { \n");
            sb.Append("  public class Evaluator { \n");
            sb.Append("       public double Function() {\n");
            // Each "/" gets a double cast so integer literals divide as doubles: "7/2" becomes
            // "7/(double)2", which is 3.5, not 3.
            sb.Append("           return " + function.Replace("/", "/(double)") + ";\n");
            sb.Append("       }\n");            //- close Function
            sb.Append("   }\n");                //- close class Evaluator
            sb.Append("}\n");                //- close namespace Eval

            // Any compile or invoke exception from here on ends in the catch and returns false.
            CompilerResults cr = icc.CompileAssemblyFromSource(cp, sb.ToString());
            Assembly a = cr.CompiledAssembly;
            object o = a.CreateInstance("Eval.Evaluator");
            Type t = o.GetType();
            MethodInfo mi = t.GetMethod("Function");

            result = (double)mi.Invoke(o, null);
            return true;
            }
        catch (Exception)
            {
            return false;
            }
        }
}
}
