using System.ComponentModel;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using Lesenka;
using Xunit;

/// <summary>
/// A text box whose key presses and validation the tests raise as the form would.
/// </summary>
public class KeyBox : TextBox
{
    /// <summary>
    /// Types the keys in turn; those the filters refuse are left out, as in the form.
    /// </summary>
    public string Type(string keys)
    {
        foreach (var k in keys)
        {
            var e = new KeyPressEventArgs(k);
            OnKeyPress(e);
            if (e.Handled) continue;
            Text += e.KeyChar;
            SelectionStart = Text.Length;
        }
        return Text;
    }

    public bool Validate()
    {
        var e = new CancelEventArgs();
        OnValidating(e);
        return !e.Cancel;
    }
}

public class EnterSimviolTests
{
    public EnterSimviolTests()
    {
        // The separator is the users' comma (ru-RU); a typed dot becomes it.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("ru-RU");
    }

    [Fact]
    public void EachModeLetsThroughOnlyItsKeys()
    {
        var integer = new KeyBox();
        new EnterSimviol(integer, EnterSimviol.ModeEnter.NumInt);
        Assert.Equal("-12", integer.Type("-1a2.-"));

        var dec = new KeyBox();
        new EnterSimviol(dec, EnterSimviol.ModeEnter.NumDec);
        Assert.Equal("-1,25", dec.Type("-1.2,5x"));

        var arithmetic = new KeyBox();
        new EnterSimviol(arithmetic, EnterSimviol.ModeEnter.Arifmetick);
        Assert.Equal("(1,5+2)*3-4/2", arithmetic.Type("(1.5+2)*3-4/2=q"));

        var text = new KeyBox();
        new EnterSimviol(text, EnterSimviol.ModeEnter.Text);
        Assert.Equal("ab 1.", text.Type("ab 1."));
    }

    [Fact]
    public void ABoxDividesWholeNumbersExactly()
    {
        var box = new KeyBox();
        new DecimalValidating(box);
        box.Type("7/2");
        Assert.True(box.Validate());
        Assert.Equal("3,5", box.Text);
    }
}
