using System.Drawing;
using System.Windows.Forms;
using TypeLib;

namespace MyLib
{
    /// <summary>
    /// The template helper opened from MyZagotovka's menu: MyZagotovkaTree's tree of the templates
    /// for the text box, beside a text of its own. A double-clicked template goes into that text,
    /// "Сохранить" stores the text as the selected template, and "Вставить" puts it into the text
    /// box (over its selection) and closes.
    /// </summary>
    public class MyZag : Form
    {
        public MyZag(TextBox tb, int keyVid, Control[] addFiltr, SqlConnect connect)
        {
            Text = @"Помощник заготовок";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(640, 400);
            var tree = new TreeView { Dock = DockStyle.Left, Width = 260 };
            var text = new TextBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Vertical };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 34, FlowDirection = FlowDirection.RightToLeft };
            var close = new Button { Text = @"Закрыть", DialogResult = DialogResult.Cancel, AutoSize = true };
            var insert = new Button { Text = @"Вставить", AutoSize = true };
            var store = new Button { Text = @"Сохранить", AutoSize = true };
            buttons.Controls.AddRange(new Control[] { close, insert, store });
            Controls.AddRange(new Control[] { text, tree, buttons });
            CancelButton = close;

            var zag = new MyZagotovkaTree(tb, keyVid, addFiltr, tree, text, connect);
            zag.SetButtonStore(store);
            insert.Click += (s, e) =>
            {
                zag.InsertText(text.Text);
                DialogResult = DialogResult.OK;
            };
        }
    }
}
