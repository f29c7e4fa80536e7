using System.Windows.Forms;

namespace Lesenka
{
    /// <summary>
    /// A MyForm without the close button (as MyNewDataGrid.MyDialogForm does for a plain Form): the
    /// window is left through its own buttons.
    /// </summary>
    public class MyFormNoCloseButton : MyForm
    {
        /// <summary>
        /// Window-class style CS_NOCLOSE: the title-bar close box and the Close item of the system
        /// menu are disabled.
        /// </summary>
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
