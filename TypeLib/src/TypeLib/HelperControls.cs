/*
 * ObjectToControls fills controls from an object's readable properties. ControlsToObject builds a
 * new T from the controls. Both match a property to a control with Find and skip any property with
 * no control of its name.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

namespace TypeLib
{
    /// <summary>
    /// Moves an object's public properties to and from the controls of the same names inside a
    /// container: a CheckBox's Checked, any other control's Text.
    /// </summary>
    public static class HelperControls
    {
        private static Control Find(Control parent, string name)
        {
            // Find searches nested children too, so controls inside panels or group boxes are
            // found. When several share a name, the first match is used.
            var found = parent.Controls.Find(name, true);
            return found.Length > 0 ? found[0] : null;
        }

        public static void ObjectToControls(Control parent, object o)
        {
            foreach (PropertyInfo p in o.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var c = Find(parent, p.Name);
                // Indexed properties are skipped, because GetValue without index arguments would
                // throw for them.
                if (c == null || !p.CanRead || p.GetIndexParameters().Length > 0)
                    continue;
                var value = p.GetValue(o);
                // A decimal is shown through ToStringTrim, so 1.2500 appears without trailing
                // zeros. Other values use Convert.ToString, which gives "" for null.
                if (c is CheckBox cb)
                    cb.Checked = Convert.ToBoolean(value);
                else
                    c.Text = value is decimal d ? d.ToStringTrim() : Convert.ToString(value);
            }
        }

        public static T ControlsToObject<T>(Control parent) where T : new()
        {
            var o = new T();
            foreach (PropertyInfo p in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var c = Find(parent, p.Name);
                // Read-only properties are skipped, and T's default constructor decides their
                // values.
                if (c == null || !p.CanWrite)
                    continue;
                // A property that is neither bound to a CheckBox nor a string has its text read by
                // MyConvert.GetDecimal. Convert.ChangeType then converts that decimal to the
                // property's type.
                if (c is CheckBox cb)
                    p.SetValue(o, Convert.ChangeType(cb.Checked, p.PropertyType));
                else if (p.PropertyType == typeof(string))
                    p.SetValue(o, c.Text);
                else
                    p.SetValue(o, Convert.ChangeType(MyConvert.GetDecimal(c.Text), p.PropertyType));
            }
            return o;
        }
    }
}
