using System.Drawing;
using System.Windows.Forms;

namespace MyNewDataGrid
{
    /// <summary>
    /// A colour as the XML settings keep it (Color itself is not XML-serializable): its ARGB value.
    /// </summary>
    public class SerializableColor
    {
        public int Argb { get; set; }

        public static SerializableColor FromColor(Color c)
        {
            return new SerializableColor { Argb = c.ToArgb() };
        }

        public Color ToColor()
        {
            return Color.FromArgb(Argb);
        }

        /// <summary>
        /// Lets the user pick another colour; true, and the colour changed, when one was chosen.
        /// </summary>
        public bool EditColor()
        {
            using (var dialog = new ColorDialog { Color = ToColor(), FullOpen = true })
            {
                if (dialog.ShowDialog() != DialogResult.OK) return false;
                Argb = dialog.Color.ToArgb();
                return true;
            }
        }
    }
}
