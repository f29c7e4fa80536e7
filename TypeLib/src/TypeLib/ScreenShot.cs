using System.Drawing;
using System.Windows.Forms;

namespace TypeLib
{
    public static class ScreenShot
    {
        /// <summary>
        /// Puts a picture of the control on the clipboard.
        /// </summary>
        public static void ToClipBoard(Control c)
        {
            using (var bmp = new Bitmap(c.Width, c.Height))
            {
                c.DrawToBitmap(bmp, new Rectangle(Point.Empty, c.Size));
                Clipboard.SetImage(bmp);
            }
        }
    }
}
