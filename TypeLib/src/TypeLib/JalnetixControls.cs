using System;
using System.Windows.Forms;

namespace TypeLib
{
    /// <summary>
    /// Reading the value a filter control holds (MyZagotovka, MyZagotovkaTree). Inside namespace
    /// TypeLib this class is what the name JalnetixControls means; the namespace of that name holds
    /// the controls.
    /// </summary>
    public static class JalnetixControls
    {
        /// <summary>
        /// A text box's text, a list's or combo box's selected value (its selected item when it has
        /// no value member), a date picker's date, a check box's or radio button's state; def when
        /// the control holds nothing (empty text, no selection) or is of another kind.
        /// </summary>
        public static object GetValue(Control c, object def)
        {
            object val = null;
            switch (c)
            {
                case TextBox t:
                    val = t.Text;
                    break;
                case ComboBox cb:
                    val = cb.SelectedValue ?? cb.SelectedItem;
                    break;
                case ListBox lb:
                    val = lb.SelectedValue ?? lb.SelectedItem;
                    break;
                case DateTimePicker d:
                    val = d.Value;
                    break;
                case CheckBox ch:
                    val = ch.Checked;
                    break;
                case RadioButton r:
                    val = r.Checked;
                    break;
            }
            return val == null || val is DBNull || val as string == "" ? def : val;
        }
    }
}
