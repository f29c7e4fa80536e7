/*
 * Form whose window class gets the style that removes Close from the window menu, which also
 * disables the title-bar close button.
 */
using System.Windows.Forms;

namespace MyNewDataGrid
{
    /// <summary>
    /// Форма без кнопки закрытия
    /// </summary>
    public class MyDialogForm : Form
    {
        const int CP_NOCLOSE_BUTTON = 0x200;
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams myCp = base.CreateParams;
                myCp.ClassStyle |= CP_NOCLOSE_BUTTON;
                return myCp;
            }
        }
    }
}
