/*
 * The constructor in MyMessage maps each of these values to a window title, an icon and caption
 * text.
 */
using System.Windows.Forms;

namespace TypeLib
{
    public partial class MyMessage : Form
    {
        public enum StatusWarning
        {
            Warning = 1,
            Message = 2,
            Question = 3,
            Error = 4,
            Hide = 5,
            Exception = 6
        }
    }
}
