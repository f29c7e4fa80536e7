/*
 * Builds one caption and text box row for each of the seven filter values of the given
 * SettingSymbolExchange. On OK it reads them back into a new SettingSymbolExchange that carries
 * the original symbol and the two MinNotional settings the form does not show. The original object
 * is only read, so listeners of UpdateSymbolExchange get a separate copy; closing the window any
 * other way raises nothing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Lesenka.Bot;
using TypeLib;

namespace Lesenka
{
    /// <summary>
    /// Edits the exchange filters of one symbol (lot size, price, min notional); OK raises
    /// UpdateSymbolExchange with the edited copy and closes.
    /// </summary>
    public class Frm_SymbolExchange : Form
    {
        public event EventHandler<SettingSymbolExchange> UpdateSymbolExchange;

        /// <summary>
        /// Two columns, so each Add fills one row with its label and then its box; the rows follow
        /// the order of the Add calls.
        /// </summary>
        private readonly TableLayoutPanel _table = new TableLayoutPanel { Dock = DockStyle.Top, ColumnCount = 2, AutoSize = true };

        public Frm_SymbolExchange(Form owner, SettingSymbolExchange s)
        {
            Owner = owner;
            Text = "Фильтры биржи " + s.Symbol;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(360, 300);
            var minQuantity = Add("LotSize MinQuantity", s.LotSizeFilter.MinQuantity);
            var maxQuantity = Add("LotSize MaxQuantity", s.LotSizeFilter.MaxQuantity);
            var stepSize = Add("LotSize StepSize", s.LotSizeFilter.StepSize);
            var minPrice = Add("Price MinPrice", s.PriceFilter.MinPrice);
            var maxPrice = Add("Price MaxPrice", s.PriceFilter.MaxPrice);
            var tickSize = Add("Price TickSize", s.PriceFilter.TickSize);
            var minNotional = Add("MinNotional", s.MinNotionalFilter.MinNotional);
            // Kept in no variable, so whatever it does with the seven boxes is set up in its
            // constructor.
            new DecimalValidating(new[] { minQuantity, maxQuantity, stepSize, minPrice, maxPrice, tickSize, minNotional }, false);

            var ok = new Button { Text = "OK", Dock = DockStyle.Bottom };
            ok.Click += (snd, arg) =>
            {
                var res = new SettingSymbolExchange { Symbol = s.Symbol };
                res.LotSizeFilter.MinQuantity = MyConvert.GetDecimal(minQuantity.Text);
                res.LotSizeFilter.MaxQuantity = MyConvert.GetDecimal(maxQuantity.Text);
                res.LotSizeFilter.StepSize = MyConvert.GetDecimal(stepSize.Text);
                res.PriceFilter.MinPrice = MyConvert.GetDecimal(minPrice.Text);
                res.PriceFilter.MaxPrice = MyConvert.GetDecimal(maxPrice.Text);
                res.PriceFilter.TickSize = MyConvert.GetDecimal(tickSize.Text);
                res.MinNotionalFilter.MinNotional = MyConvert.GetDecimal(minNotional.Text);
                // Fields not on the form are carried over from the original so that they are not
                // reset.
                res.MinNotionalFilter.ApplyToMarketOrders = s.MinNotionalFilter.ApplyToMarketOrders;
                res.MinNotionalFilter.AveragePriceMinutes = s.MinNotionalFilter.AveragePriceMinutes;
                // Raised before Close, while the form is still open.
                UpdateSymbolExchange?.Invoke(this, res);
                Close();
            };
            Controls.Add(_table);
            Controls.Add(ok);
            AcceptButton = ok;
        }

        private TextBox Add(string caption, decimal value)
        {
            // decimal.ToString uses the current culture, so the decimal separator shown follows
            // the system settings.
            var box = new TextBox { Name = caption, Text = value.ToString(), Width = 150 };
            _table.Controls.Add(new Label { Text = caption, AutoSize = true, Anchor = AnchorStyles.Left });
            _table.Controls.Add(box);
            return box;
        }
    }
}
