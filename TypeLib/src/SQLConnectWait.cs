using System;
using System.Data.SqlClient;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

/// <summary>
/// Helpers around waiting for a connection and for a control's thread.
/// </summary>
public partial class SQLConnectWait
{
    public static void InvokeEx(Control c, Action a)
    {
        c.InvokeEx(a);
    }

    /// <summary>
    /// SQL Server's numbers for a server that can't be reached or a connection that broke (network
    /// errors, server not found, connection reset); errors of the query itself are not among them.
    /// Besides these, an error of class 20 or more has closed the connection (Mono's client gives
    /// a refused connection number 0, class 20).
    /// </summary>
    private static readonly int[] ConnectErrors = { -1, 2, 53, 64, 121, 233, 1231, 10053, 10054, 10060, 10061, 11001 };

    /// <summary>
    /// True when the connection is lost, so SqlConnect waits for the server instead of failing.
    /// </summary>
    public static bool ErrorConnect(SqlException e)
    {
        return e.Errors.Cast<SqlError>().Any(err => ConnectErrors.Contains(err.Number) || err.Class >= 20);
    }

    /// <summary>
    /// True when no message box is wanted: a lost connection the caller chose not to wait for
    /// (noWait) is left to the caller, instead of a box on every failed try.
    /// </summary>
    public static bool ErrorNoMessage(SqlException e)
    {
        return ErrorConnect(e);
    }

    /// <summary>
    /// Shown while the server can't be reached: tries to open the connection every few seconds and
    /// raises StopError once it opens, or when the user asks to try the query again.
    /// </summary>
    public class FrmWait : Form
    {
        public event EventHandler StopError;

        private readonly string _connectionString;
        private readonly Timer _timer = new Timer { Interval = 3000 };
        private bool _stopped;

        public FrmWait(string connectionString, string caption)
        {
            _connectionString = connectionString;
            Text = @"Нет связи с сервером";
            ControlBox = false;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(420, 130);
            Controls.Add(new Label { Text = caption + "\r\n\r\nОжидание подключения к серверу ...", Location = new Point(10, 10), Size = new Size(400, 75) });
            var retry = new Button { Text = @"Повторить сейчас", Location = new Point(150, 92), Size = new Size(120, 28) };
            retry.Click += (s, e) => Stop();
            Controls.Add(retry);
            _timer.Tick += TimerTick;
            _timer.Start();
        }

        private void TimerTick(object sender, EventArgs e)
        {
            _timer.Stop();
            Task.Run(() =>
            {
                try
                {
                    using (var cnn = new SqlConnection(_connectionString))
                        cnn.Open();
                    return true;
                }
                catch
                {
                    return false;
                }
            }).ContinueWith(t =>
            {
                if (IsDisposed || _stopped) return;
                BeginInvoke((Action)(() => { if (t.Result) Stop(); else _timer.Start(); }));
            });
        }

        private void Stop()
        {
            if (_stopped) return;
            _stopped = true;
            _timer.Stop();
            StopError?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Closing the window some other way still raises StopError, so SqlConnect is never left
        /// waiting on a form that is gone.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (!_stopped)
            {
                e.Cancel = true;
                BeginInvoke((Action)Stop);
            }
            base.OnFormClosing(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _timer.Dispose();
            base.Dispose(disposing);
        }
    }
}
