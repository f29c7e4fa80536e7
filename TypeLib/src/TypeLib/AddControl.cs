using System.Windows.Forms;
using JalnetixControls.AddControl;

namespace TypeLib
{
    /// <summary>
    /// The controls and menu items that go with a list control (MyComboBox, MyListBox): those
    /// registered in Enabled are usable only while the list holds a value.
    /// </summary>
    public class AddControl
    {
        public class EnabledList : MyObject<object>
        {
            /// <summary>
            /// Enables or disables every registered control and menu item.
            /// </summary>
            public bool AllEnabled
            {
                set
                {
                    foreach (var o in MyObj)
                    {
                        if (o is Control c) c.Enabled = value;
                        else if (o is ToolStripItem t) t.Enabled = value;
                    }
                }
            }
        }

        public EnabledList Enabled { get; } = new EnabledList();

        /// <summary>
        /// Whether the list holds a value (a key other than 0); the registered items follow it.
        /// </summary>
        public bool SetValue
        {
            set { Enabled.AllEnabled = value; }
        }
    }
}
