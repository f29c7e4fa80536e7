/*
 * Revision builds a stock-taking window for one bot and runs its single routine, TakeStock, when
 * the form loads and on each button press. TakeStock asks the bot for balances and reads the
 * latest earlier [Revision] rows with the same bot type name. It then inserts the current balances
 * under one timestamp and shows each asset beside its earlier total and the change. Open orders
 * are fetched last and fill the second grid. All state lives in the two grids and the status
 * label, and each run rebuilds them from scratch.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Lesenka.Bot;
using SQL;
using TypeLib;

namespace Lesenka
{
    /// <summary>
    /// Stock-taking of one exchange account: its balances, each beside its amount at the previous
    /// stock-taking of the same exchange, and its open orders. Each stock-taking is kept in the
    /// [Revision] table of Data.mdb. The window borrows the bot it is given: BotCreate, which
    /// shares it with the running workers, releases it.
    /// </summary>
    public class Revision : MyForm
    {
        /// <summary>
        /// The bot's type name is the key of its rows in [Revision], so two bots of the same class
        /// share one stock-taking history.
        /// </summary>
        readonly IBot _bot;
        readonly ISqlData _sql;
        readonly Label labelInfo = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft };
        readonly Button btn_Revision = new Button { Name = "btn_Revision", Text = "Провести ревизию", Dock = DockStyle.Right, Width = 150 };
        readonly DataGridView dgvBalance = NewGrid("dgvBalance");
        readonly DataGridView dgvOrders = NewGrid("dgvOrders");

        /// <summary>
        /// Layout is built here but no data is read until Load fires. Both Load and the button call
        /// TakeStock, which re-reads everything on each call.
        /// </summary>
        public Revision(Form owner, IBot bot, ISqlData sql) : base(owner)
        {
            _bot = bot;
            _sql = sql;
            Name = "Revision";
            Text = "Ревизия " + bot.GetType().Name;
            Size = new Size(760, 560);

            var panelTop = new Panel { Dock = DockStyle.Top, Height = 34, Padding = new Padding(4) };
            panelTop.Controls.Add(labelInfo);
            panelTop.Controls.Add(btn_Revision);

            var split = new SplitContainer { Name = "splitRevision", Dock = DockStyle.Fill, Orientation = Orientation.Horizontal };
            split.Panel1.Controls.Add(dgvBalance);
            split.Panel1.Controls.Add(new Label { Text = "Балансы", Dock = DockStyle.Top, Height = 18 });
            split.Panel2.Controls.Add(dgvOrders);
            split.Panel2.Controls.Add(new Label { Text = "Открытые ордера", Dock = DockStyle.Top, Height = 18 });

            Controls.Add(split);
            // The panel is added after the split so that its top docking is laid out first and the
            // split fills the rest.
            Controls.Add(panelTop);

            btn_Revision.Click += (snd, arg) => TakeStock();
            Load += (snd, arg) => TakeStock();
        }

        static DataGridView NewGrid(string name)
        {
            return new DataGridView
            {
                Name = name,
                Dock = DockStyle.Fill,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                RowHeadersVisible = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
            };
        }

        /// <summary>
        /// After binding, every decimal column shows up to ten fractional digits with no trailing
        /// zeros, e.g. 0.0015000000 is shown as 0.0015.
        /// </summary>
        static void Fill(DataGridView dgv, object source)
        {
            dgv.DataSource = source;
            foreach (DataGridViewColumn c in dgv.Columns)
                if (c.ValueType == typeof(decimal)) c.DefaultCellStyle.Format = "0.##########";
        }

        /// <summary>
        /// Reads the balances and open orders from the exchange, shows them, and stores the
        /// balances as a new stock-taking. Nothing is stored when the balances can't be had.
        /// </summary>
        void TakeStock()
        {
            Dbg dbg = new Dbg();
            Cursor = Cursors.WaitCursor;
            try
            {
                string botName = _bot.GetType().Name;
                // When the balances cannot be had, nothing is read, stored or shown beyond the
                // message, and the grids keep what an earlier run put there.
                if (!_bot.GetBalance(out List<Balance> balances))
                {
                    labelInfo.Text = "Не удалось получить балансы с биржи";
                    return;
                }

                // The previous stock-taking is read before this one is stored.
                DataTable prev = _sql.GetDataTable(
                    "SELECT [Asset], [Free], [Locked], [DateRevision] FROM [Revision] WHERE [Bot] = @Bot AND [DateRevision] = (SELECT MAX([DateRevision]) FROM [Revision] WHERE [Bot] = @Bot2)",
                    new Dictionary<string, object> { { "@Bot", botName }, { "@Bot2", botName } });
                // Each asset maps to the sum of Free and Locked at the previous stock-taking. The
                // dictionary is empty when this bot has no earlier rows.
                var prevTotal = prev.Rows.Cast<DataRow>().ToDictionary(r => (string)r["Asset"], r => Convert.ToDecimal(r["Free"]) + Convert.ToDecimal(r["Locked"]));

                DateTime now = DateTime.Now;
                var table = new DataTable();
                table.Columns.Add("Валюта", typeof(string));
                table.Columns.Add("Свободно", typeof(decimal));
                table.Columns.Add("В ордерах", typeof(decimal));
                table.Columns.Add("Всего", typeof(decimal));
                table.Columns.Add("Прошлая ревизия", typeof(decimal));
                table.Columns.Add("Изменение", typeof(decimal));

                // Stays true only if every insert of this run succeeds. A single failed insert
                // marks the whole stock-taking as not saved in the label.
                bool stored = true;
                // Assets held now, and those held at the previous stock-taking that are gone now.
                foreach (Balance b in balances.Where(b => b.Total != 0 || prevTotal.ContainsKey(b.Asset)))
                {
                    stored &= _sql.RunSql("INSERT INTO [Revision] ([Bot], [DateRevision], [Asset], [Free], [Locked]) VALUES (@Bot, @DateRevision, @Asset, @Free, @Locked)",
                        new Dictionary<string, object> { { "@Bot", botName }, { "@DateRevision", now }, { "@Asset", b.Asset }, { "@Free", b.Free }, { "@Locked", b.Locked } });
                    AddBalanceRow(table, b.Asset, b.Free, b.Locked, prevTotal);
                }
                // Assets from the previous stock-taking that the exchange no longer lists are
                // shown with zero amounts so their loss is visible. They are not inserted, so a
                // later stock-taking will not compare against them again.
                foreach (string asset in prevTotal.Keys.Where(a => balances.All(b => b.Asset != a)))
                    AddBalanceRow(table, asset, 0, 0, prevTotal);
                Fill(dgvBalance, table);

                labelInfo.Text = "Ревизия " + now.ToString103() + (prev.Rows.Count > 0
                    ? ", прошлая " + ((DateTime)prev.Rows[0]["DateRevision"]).ToString103()
                    : ", прошлой ревизии нет") + (stored ? "" : "; не сохранена: " + _sql.LastError());

                // Orders are read only after the balances are stored, so a failure here leaves the
                // new stock-taking saved and only adds a note to the label.
                if (_bot.GetOpenOrders(out List<Order> orders))
                    Fill(dgvOrders, orders.Select(o => new
                    {
                        Пара = o.Symbol,
                        Сторона = o.Side,
                        Тип = o.Type,
                        Цена = o.Price,
                        Количество = o.Quantity,
                        Исполнено = o.QuantityFilled,
                        Статус = o.Status,
                        Создан = o.CreateTime,
                        Номер = o.OrderId
                    }).ToList());
                else
                    labelInfo.Text += "; не удалось получить открытые ордера";
            }
            catch (Exception ex)
            {
                // Any exception, including one from a SQL query or a grid binding, is logged and
                // shown in the label instead of leaving the form.
                dbg.SendLogExept(ex);
                labelInfo.Text = "Ошибка ревизии: " + ex.Message;
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Adds one row: free, locked, their total, and, when the asset was in the previous
        /// stock-taking, that total and the difference. For example, free 1.5, locked 0.5 and
        /// previous 1.0 give a total of 2.0 and a change of 1.0. For an asset with no earlier row,
        /// the last two cells are DBNull and stay empty.
        /// </summary>
        static void AddBalanceRow(DataTable table, string asset, decimal free, decimal locked, Dictionary<string, decimal> prevTotal)
        {
            bool known = prevTotal.TryGetValue(asset, out decimal prev);
            table.Rows.Add(asset, free, locked, free + locked,
                known ? (object)prev : DBNull.Value,
                known ? (object)(free + locked - prev) : DBNull.Value);
        }
    }
}
