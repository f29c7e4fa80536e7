using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace JalnetixControls
{
    /// <summary>
    /// A label for short messages: Show puts a text on it for some seconds, with "XXX" in the text
    /// replaced by the seconds left (as MyMessage.ButtonTimer does on a button), and hides it when
    /// they run out. With 0 seconds the text stays, without the count. Hidden until Show.
    /// </summary>
    public class LabelTimer : IDisposable
    {
        private readonly Label _label;
        private readonly Timer _timer = new Timer { Interval = 1000 };
        private string _text;
        private int _left;

        public LabelTimer(Label label)
        {
            _label = label;
            _label.Visible = false;
            _timer.Tick += TimerTick;
        }

        public void Show(string text, int seconds, Color color)
        {
            _label.InvokeEx(() =>
            {
                _timer.Stop();
                _text = text;
                _left = seconds;
                _label.ForeColor = color;
                _label.Visible = true;
                if (seconds > 0)
                {
                    ShowLeft();
                    _timer.Start();
                }
                else
                    _label.Text = text.Replace(" XXX", "").Replace("XXX", "");
            });
        }

        private void ShowLeft()
        {
            _label.Text = _text.Replace("XXX", _left.ToString(CultureInfo.InvariantCulture));
        }

        private void TimerTick(object sender, EventArgs e)
        {
            _left--;
            if (_left > 0)
            {
                ShowLeft();
                return;
            }
            _timer.Stop();
            _label.Visible = false;
        }

        public void Dispose()
        {
            _timer.Dispose();
        }
    }
}
