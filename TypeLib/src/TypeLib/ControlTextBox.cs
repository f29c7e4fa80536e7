using System.Windows.Forms;

namespace TypeLib
{
    /// <summary>
    /// Lets a text box take only the given characters (and editing keys); a maxLength above 0
    /// also limits its length.
    /// </summary>
    public class ControlTextBox
    {
        private readonly string _allowed;

        public ControlTextBox(TextBox textBox, string allowed, int maxLength)
        {
            _allowed = allowed;
            if (maxLength > 0)
                textBox.MaxLength = maxLength;
            textBox.KeyPress += KeyPress;
        }

        private void KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!char.IsControl(e.KeyChar) && _allowed.IndexOf(e.KeyChar) < 0)
                e.Handled = true;
        }
    }
}
