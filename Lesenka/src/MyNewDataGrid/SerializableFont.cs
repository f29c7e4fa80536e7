using System.Drawing;

namespace MyNewDataGrid
{
    /// <summary>
    /// A font as the XML settings keep it: family name, size in points and style.
    /// </summary>
    public class SerializableFont
    {
        public string Name { get; set; } = "Microsoft Sans Serif";
        public float Size { get; set; } = 8.25F;
        public FontStyle Style { get; set; }

        public Font ToFont()
        {
            return new Font(Name, Size, Style);
        }
    }
}
