using System.Drawing;
using System.Windows.Forms;
using JalnetixControls;

namespace Lesenka
{
    /// <summary>
    /// The small window shown while the start looks for updates; its label shows the steps. The
    /// update runs on the window's thread, so the label is drawn at once when its text changes.
    /// </summary>
    public class StartUpdate : Form
    {
        private readonly LabelTimer _labelTimer;

        public StartUpdate()
        {
            Text = "Lesenka";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ControlBox = false;
            ClientSize = new Size(420, 70);
            var label = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter, Font = new Font(Font.FontFamily, 10f) };
            label.TextChanged += (s, e) => label.Refresh();
            label.VisibleChanged += (s, e) => Refresh();
            Controls.Add(label);
            _labelTimer = new LabelTimer(label);
            FormClosed += (s, e) => _labelTimer.Dispose();
        }

        public LabelTimer GetLabelUpdate()
        {
            return _labelTimer;
        }
    }
}
