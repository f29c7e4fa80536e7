using System.Drawing;
using System.Windows.Forms;

namespace TypeLib
{
    /// <summary>
    /// Small modal dialogs asking for one value.
    /// </summary>
    public static class MyInput
    {
        private static Form CreateForm(string title, string prompt, Control input)
        {
            var frm = new Form
            {
                Text = title,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                StartPosition = FormStartPosition.CenterScreen,
                MinimizeBox = false,
                MaximizeBox = false,
                ShowInTaskbar = false,
                ClientSize = new Size(400, 110)
            };
            var label = new Label { Text = prompt, Location = new Point(10, 10), Size = new Size(380, 20) };
            input.Location = new Point(10, 35);
            input.Width = 380;
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(230, 75) };
            var cancel = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel, Location = new Point(315, 75) };
            frm.Controls.AddRange(new[] { label, input, ok, cancel });
            frm.AcceptButton = ok;
            frm.CancelButton = cancel;
            return frm;
        }

        /// <summary>
        /// Asks for a text in textBox (a new one when none is given, so a caller can hand in a
        /// filtered one); value is changed only on OK.
        /// </summary>
        public static DialogResult InputBox(string title, string prompt, ref string value, TextBox textBox = null)
        {
            textBox = textBox ?? new TextBox();
            textBox.Text = value;
            using (var frm = CreateForm(title, prompt, textBox))
            {
                var res = frm.ShowDialog();
                if (res == DialogResult.OK)
                    value = textBox.Text;
                return res;
            }
        }

        /// <summary>
        /// Asks to choose one item of a combo box bound to ids (ValueMember); value is the chosen
        /// id, set only on OK. With editable the text may also be typed.
        /// </summary>
        public static DialogResult InputComboBox(string title, string prompt, ComboBox combo, ref int value, bool editable)
        {
            combo.DropDownStyle = editable ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList;
            using (var frm = CreateForm(title, prompt, combo))
            {
                int start = value;
                frm.Load += (s, e) => combo.SelectedValue = start;
                var res = frm.ShowDialog();
                if (res == DialogResult.OK && combo.SelectedValue != null)
                    value = (int)combo.SelectedValue;
                return res;
            }
        }
    }
}
