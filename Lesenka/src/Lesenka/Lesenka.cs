using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Lesenka.Bot;

namespace Lesenka
{
    /// <summary>
    /// The ladder that the settings dialog computed, one row per level: price, quantity, fees,
    /// running sums and the buy-back order that closes the levels so far.
    /// </summary>
    public class Lesenka : Form
    {
        public Lesenka(Form owner, List<CalcLesenka.Job> jobs, SettingWork setting)
        {
            Owner = owner;
            Text = $"{setting.Description} ({setting.KolOrder})";
            StartPosition = FormStartPosition.CenterParent;
            Size = new Size(1000, 450);
            var grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                ReadOnly = true,
                AllowUserToAddRows = false,
                RowHeadersVisible = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells,
                DataSource = new List<CalcLesenka.Job>(jobs)
            };
            Controls.Add(grid);
        }

        /// <summary>
        /// The percent distance between two prices (HelperType.Raznica).
        /// </summary>
        public static decimal Raznica(decimal a, decimal b)
        {
            return a.Raznica(b);
        }
    }
}
