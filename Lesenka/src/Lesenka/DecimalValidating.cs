/*
 * Turns one or more text boxes into fields that take arithmetic expressions. Each box gets an
 * EnterSimviol helper in Arifmetick mode, light-yellow shading that deepens while it has focus, a
 * shared tooltip, and a Validating handler that evaluates the text and writes the number back.
 * Leaving the box is cancelled when the expression can't be computed or, with notNol set, when the
 * written result is "0". Dispose releases only the tooltip.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;

namespace Lesenka
{
  public class DecimalValidating : IDisposable
  {
    /// <summary>
    /// One ToolTip serves every box of this instance; the first call to Validating creates it.
    /// </summary>
    private ToolTip _toolTip;
    private readonly bool _notNol;

    public DecimalValidating(TextBox textBox, bool notNol = false)
    {
      _notNol = notNol;
      Validating(textBox);
    }

    public DecimalValidating(TextBox[] textBox, bool notNol = false)
    {
      _notNol = notNol;
      foreach (var tb in textBox)
      {
        Validating(tb);
      }
    }

    private void Validating(TextBox box)
    {
      new EnterSimviol(box, EnterSimviol.ModeEnter.Arifmetick);
      box.Validating += ValidatingNumeric;
      box.BackColor = Color.LightYellow;
      box.GotFocus += TextBoxGotFocus;
      box.LostFocus += TextBoxLostFocus;

      if (_toolTip == null)
      {
        _toolTip = new ToolTip();
        _toolTip.AutoPopDelay = 5000;
        _toolTip.InitialDelay = 500;
        _toolTip.ReshowDelay = 300;
      }
      _toolTip.SetToolTip(box, "Данное поле позволяет вводить математические выражения !");

      // Tag is read through reflection; only a null Tag is replaced by "decimal", and any existing
      // Tag is kept.
      var val = box.GetType().InvokeMember(
        "Tag",
        BindingFlags.GetProperty,
        null,
        box,
        new object[] { });
      if (val == null) box.Tag = "decimal";
    }

    private void TextBoxLostFocus(object sender, EventArgs e)
    {
      ((TextBox)sender).BackColor = Color.LightYellow;
    }

    private void TextBoxGotFocus(object sender, EventArgs e)
    {
      ((TextBox)sender).BackColor = Color.Yellow;
    }

    private void ValidatingNumeric(object sender, CancelEventArgs e)
    {
      TextBox textBox = (TextBox)sender;
      // Empty text and "0" skip evaluation and are written back as the value 0.
      if (textBox.Text != "" & textBox.Text != "0")
      {
        double res;
        // The current culture's currency decimal separator becomes "." before Calc, e.g. "1,5*2"
        // under a comma culture is passed as "1.5*2".
        if (!EnterSimviol.Calc(textBox.Text.Replace(CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator, "."), out res))
        {
          MessageBox.Show(@"Выражение не может быть вычислено !!!", @"Warning !!!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
          // Cancelling Validating keeps focus in the box; the return skips the zero check.
          e.Cancel = true;
          return;
        }
        EnterSimviol.SetResultDouble(res, textBox);
      }
      else
      {
        EnterSimviol.SetResultDouble(0, textBox);
      }

      // This reads the text SetResultDouble has just written, so it tests the written-back result,
      // not the typed expression.
      if (_notNol && textBox.Text == "0")
      {
        MessageBox.Show(@"Выражение не может быть 0 !!!", @"Warning !!!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        e.Cancel = true;
      }
    }

    public void Dispose()
    {
      _toolTip?.Dispose();
    }
  }
}
