/*
 * Runs the settings dialog for a grid-order job. The constructor loads a SettingWork into the
 * controls of groupBox1 and relabels the captions according to the strategy direction. It then
 * starts a background refresh that fetches prices, builds the job list with CalcLesenka, shows the
 * first order and its counter order, and checks both against the symbol's lot, notional and price
 * filters. Apply checks the minimum values, rebuilds a SettingWork from the controls, raises
 * UpdateSetting and closes the form. The refresh fills _listJob, which the grid button later
 * reads, and the copy and paste buttons move settings through the clipboard as XML.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Drawing;

using Lesenka.Bot;
using static Lesenka.Bot.Worker;
using static Lesenka.Bot.CalcLesenka;

using TypeLib;

namespace Lesenka
{
    public partial class Frm_SettingJob : MyForm
    {
        /// <summary>
        /// Carries the rebuilt SettingWork to UpdateSetting subscribers; the value is set once in
        /// the constructor and exposed read-only.
        /// </summary>
        public class SettingWorkUpdArg : EventArgs
        {
            readonly private SettingWork _settingWork;
            public SettingWorkUpdArg(SettingWork settingWork)
            {
                _settingWork = settingWork;
            }

            public SettingWork SettingWork => _settingWork;
        }
        /// <summary>
        /// Raised only from the Apply handler, after every TestMin check has passed, with a fresh
        /// object from GetCurrentSetting.
        /// </summary>
        public event EventHandler<SettingWorkUpdArg> UpdateSetting;

        /// <summary>
        /// Starts as the constructor argument and is replaced on every successful refresh by
        /// GetCurrentSetting's result. Val1, Val2, strateg, SVal and Birga survive that replacement
        /// because GetCurrentSetting copies them from here.
        /// </summary>
        SettingWork _settingWork;
        /// <summary>
        /// Stays null until a refresh completes. The constructor's own RefreshPrice disables
        /// btn_Lesenka, and only a successful refresh enables it again, so the grid form cannot
        /// open before this list is filled.
        /// </summary>
        List<Job> _listJob;
        readonly IBot _bot;

        public Frm_SettingJob(Form oldFrm, SettingWork settingWork, List<JobCalc> jobHistory, IBot bot) : base(oldFrm, true)
        {
            InitializeComponent();
            _settingWork = settingWork;
            _bot = bot;

            // The checkbox appears only when there is a non-empty history. A non-null but empty
            // history leaves it hidden, and the refresh then takes the history branch at the
            // CalcJob choice below.
            checkBox1.Visible = jobHistory != null && jobHistory.Count > 0;
            checkBox1.Checked = true;

            new StoredControl(this, checkBox1);

            label_name1.Text = _settingWork.Val1 + " " + _settingWork.Val2;

            // strateg 0 means Val1 is the currency being grown; any other value means Val2.
            string val = _settingWork.strateg == 0 ? _settingWork.Val1 : _settingWork.Val2;
            label_name2.Text = "Наращиваем " + val;
            LKurs.Text = string.Format("Цена {0} текущая", _settingWork.Val2);
            LSumOrder.Text = string.Format("Кол-во в {0}", settingWork.Val1);
            LSumOrderOtkup.Text = string.Format("Кол-во в {0}", settingWork.Val1);

            label_LimDepozit.Text = string.Format("Депозит {0}", _settingWork.ValUp);
            LKursFirstOrder.Text = string.Format("Цена {0}", _settingWork.Val2);
            LKursFirstOrderOtkup.Text = string.Format("Цена {0}", _settingWork.Val2);
            LSumComsa1.Text = string.Format("Комиссия в {0} / {1}", settingWork.Val1, settingWork.Val2);
            LSumComsa1Otkup.Text = string.Format("Комиссия в {0} / {1}", settingWork.Val1, settingWork.Val2);

            // With strateg 0 the first order sells Val1 and the counter order buys it back.
            // Otherwise the first order buys Val1 and the counter order sells it, and profit is
            // labelled in Val2.
            if (_settingWork.strateg == 0)
            {
                groupBox2.Text = "Расчет первого ордера на ПРОДАЖУ (Sell) " + _settingWork.Val1;
                groupBox3.Text = "Расчет откупного ордера на ПОКУПКУ (Buy) " + _settingWork.Val1;
                LSumComsa1Otkup.Text = string.Format("Комиссия в {0}", settingWork.Val1);

                LDeyst.Text = string.Format("Купим {0}", _settingWork.Val2);
                LDeystOtkup.Text = string.Format("Продадим {0}", _settingWork.Val2);
                label_navar.Text = string.Format("Прибыль {0}", _settingWork.Val1);

                label_Info.Text = string.Format("Продаю {0} дорого / откупаю {1} дешево", _settingWork.Val1, _settingWork.Val1);
            }
            else
            {
                groupBox2.Text = "Расчет первого ордера на ПОКУПКУ (Buy) " + _settingWork.Val1;
                groupBox3.Text = "Расчет откупного ордера на ПРОДАЖУ (Sell) " + _settingWork.Val1;

                LDeyst.Text = string.Format("Продадим {0}", _settingWork.Val2);
                LDeystOtkup.Text = string.Format("Откупим {0}", _settingWork.Val2);
                label_navar.Text = string.Format("Прибыль {0}", _settingWork.Val2);

                label_Info.Text = string.Format("Покупаю {0} дешево / продаю {1} дорого", _settingWork.Val1, _settingWork.Val1);
            }
            // Attaches decimal validation to the twelve job-setting boxes and, separately, to the
            // recalculation price box. That box starts at "0", which means "use the fetched
            // price".
            new DecimalValidating(new TextBox[]{ firstStep, orderStep, plusStep, martingale, limitDeposit,
                                    depositOrder, profit, trailing, KolOrder, reload, trailingProc, trailingProcUp }, false);
            new DecimalValidating(calcStartCena, false);

            // The combo offers BTC, the bot's USD asset name, and Val1 and Val2. The Contains
            // checks keep a name that is already listed from appearing twice.
            depositOrderVal.Items.AddRange(new string[] { "BTC", _bot.GetNameUSD() });
            if (!depositOrderVal.Items.Contains(settingWork.Val1))
                depositOrderVal.Items.Add(settingWork.Val1);
            if (!depositOrderVal.Items.Contains(settingWork.Val2))
                depositOrderVal.Items.Add(settingWork.Val2);

            // Selects the first item when the user leaves the combo with nothing chosen.
            depositOrderVal.Validating += (snd, arg) =>
            {
                if (depositOrderVal.SelectedIndex == -1) depositOrderVal.SelectedIndex = 0;
            };

            // Fills groupBox1 from the settings object. GetCurrentSetting reads the same group
            // back, so anything held outside groupBox1 has to be copied there by hand.
            HelperControls.ObjectToControls(groupBox1, settingWork);
            Primechanie.Text = settingWork.Primechanie;
            #region

            btn_Store.Click += (snd, arg) =>
            {
                // Each value must be strictly greater than 0. The first failing check focuses its
                // box and throws, the message box shows the text, and the return keeps the dialog
                // open. Text that will not parse also throws inside Convert.ToDecimal and lands in
                // the same catch.
                try
                {
                    TestMin(depositOrder, 0m, "Слишком малый ордер!!!");
                    TestMin(limitDeposit, 0m, "Слишком малый депозит!!!");
                    TestMin(KolOrder, 0m, "Количество ордеров слишком малое!!!");
                    TestMin(firstStep, 0m, "firstStep слишком малый!!!");
                    TestMin(orderStep, 0m, "orderStep слишком малый!!!");
                    TestMin(profit, 0m, "profit слишком малый!!!");
                    TestMin(martingale, 0m, "martingale слишком малый!!!");
                    TestMin(reload, 0m, "reload слишком малый!!!");
                }
                catch(Exception e)
                {
                    MessageBox.Show(e.Message, "Внимание!!!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }

                // Built only after validation, so subscribers never receive a setting that failed
                // these minimums.
                SettingWork newSetting = GetCurrentSetting();
                UpdateSetting?.Invoke(this, new SettingWorkUpdArg(newSetting));
                Close();
            };

            // Disables both buttons on the UI thread, then runs act on the thread pool. act
            // fetches prices off the UI thread, and every control read and write happens inside
            // InvokeEx.
            Action RefreshPrice = () =>
            {
                void act()
                {
                    Dbg dbg = new Dbg(null);
                    try
                    {
                        Worker.GetPriceForQuantity(_settingWork.Val1, _settingWork.Val2, _settingWork.strateg,
                             out decimal priceBtcUsdt, out decimal priceVal1Btc, out decimal priceVal1Val2, 0, bot);                        

                        this.InvokeEx(() =>
                        {
                            // Settings are re-read from the controls at each refresh, so unsaved
                            // edits are included in the preview.
                            _settingWork = GetCurrentSetting();
                            // A non-zero value overrides the fetched Val1/Val2 price. For example,
                            // "0" keeps the fetched price, while "25.5" computes the preview at
                            // 25.5.
                            if (Convert.ToDecimal(calcStartCena.Text) != 0m)
                                 priceVal1Val2 = Convert.ToDecimal(calcStartCena.Text);
                            // Commission settings come from the bot for this symbol and are
                            // converted together with the trailing value; the result feeds both
                            // CalcQuantity and CalcJob.
                            SettingKomsa komsa = CalcLesenka.ConvertSettingKomsa(_bot.GetSettingKomsa(_settingWork.Symbol), _settingWork.trailing);
                            CalcLesenka.CalcQuantity(_settingWork, komsa, priceBtcUsdt, priceVal1Btc, priceVal1Val2, bot, out decimal val1Qty);

                            // Calculates from the current price when there is no history, or when
                            // the visible checkbox is cleared. Otherwise it passes the history
                            // with a price of 0m.
                            if (jobHistory == null || (!checkBox1.Checked && checkBox1.Visible))
                                CalcLesenka.CalcJob(_settingWork, komsa, val1Qty,
                                        priceVal1Val2, -1, null, 0m, out _listJob, out bool ok);
                            else
                                CalcLesenka.CalcJob(_settingWork, komsa, val1Qty,
                                        0m, -1, jobHistory, 0m, out _listJob, out bool ok);

                            textBoxPriceCur.Text = HelperType.ToStringTrim(priceVal1Val2);
                            // For example, a quantity of 10 at priceVal1Btc 0.001 gives 0.01 BTC,
                            // and at priceBtcUsdt 30000 that is 300 USDT.
                            decimal valueBtc = _listJob[0].quantity * priceVal1Btc;
                            decimal valueUsdt = valueBtc * priceBtcUsdt;
                            textBoxBTC.Text = HelperType.ToStringTrim(valueBtc);
                            textBoxUSDT.Text = HelperType.ToStringTrim(valueUsdt);

                            quantity1.Text = HelperType.ToStringTrim(_listJob[0].quantity);
                            price1.Text = HelperType.ToStringTrim(_listJob[0].price);
                            Comission1.Text = _listJob[0].coms1Txt;
                            quantityVal2_1.Text = HelperType.ToStringTrim(_listJob[0].sumVal2);

                            quantity2.Text = HelperType.ToStringTrim(_listJob[0].quantityBack);
                            price2.Text = HelperType.ToStringTrim(_listJob[0].priceBack);
                            Comission2.Text = _listJob[0].coms2Txt;
                            // The counter order's Val2 sum is computed here as priceBack ×
                            // quantityBack, while the first order's sum is taken from sumVal2.
                            quantityVal2_2.Text = HelperType.ToStringTrim(_listJob[0].priceBack * _listJob[0].quantityBack);
                            textBox_navar.Text = HelperType.ToStringTrim(_listJob[0].sumProfit);

                            StringBuilder info = new StringBuilder();
                            info.AppendLine(string.Format("Важная информация !!! (доступные фильтра по паре {0}{1})", _settingWork.Val1, _settingWork.Val2));
                            info.AppendLine("Фильтр по количеству сделки:");
                            info.AppendLine(string.Format("    max {0}{1}, min {2}{3}, step {4}",
                                                HelperType.ToStringTrim(_settingWork.SVal.LotSizeFilter.MaxQuantity), _settingWork.Val1,
                                                HelperType.ToStringTrim(_settingWork.SVal.LotSizeFilter.MinQuantity), _settingWork.Val1,
                                                HelperType.ToStringTrim(_settingWork.SVal.LotSizeFilter.StepSize)));
                            info.AppendLine("Фильтр по сумме сделки:");
                            info.AppendLine(string.Format("    MinNotional (price*quantity) {0}", 
                                                HelperType.ToStringTrim(_settingWork.SVal.MinNotionalFilter.MinNotional)));
                            info.AppendLine("Фильтр по прайсу сделки:");
                            info.AppendLine(string.Format("    max {0}, min {1}, step {2}",
                                                HelperType.ToStringTrim(_settingWork.SVal.PriceFilter.MaxPrice),
                                                HelperType.ToStringTrim(_settingWork.SVal.PriceFilter.MinPrice),
                                                HelperType.ToStringTrim(_settingWork.SVal.PriceFilter.TickSize)));

                            // The else-if chain reports only the first failing filter. Each check
                            // covers both the first order and the counter order. For example, with
                            // MinNotional 10, quantity 0.5 and price 15, the notional is 7.5,
                            // which is below 10, so that error is shown and the text turns red.
                            bool error = false;
                            if (_settingWork.SVal.LotSizeFilter.MinQuantity > _listJob[0].quantity || _settingWork.SVal.LotSizeFilter.MinQuantity > _listJob[0].quantityBack)
                            {
                                error = true;
                                info.AppendLine("ОШИБКА ФИЛЬТРА LotSizeFilter.MinQuantity");
                            }
                            else if (_settingWork.SVal.LotSizeFilter.MaxQuantity < _listJob[0].quantity || _settingWork.SVal.LotSizeFilter.MaxQuantity < _listJob[0].quantityBack)
                            {
                                error = true;
                                info.AppendLine("ОШИБКА ФИЛЬТРА LotSizeFilter.MaxQuantity");
                            }
                            else if (_settingWork.SVal.MinNotionalFilter.MinNotional > _listJob[0].quantity * _listJob[0].price ||
                                        _settingWork.SVal.MinNotionalFilter.MinNotional > _listJob[0].quantityBack * _listJob[0].priceBack)
                            {
                                error = true;
                                info.AppendLine("ОШИБКА ФИЛЬТРА MinNotionalFilter.MinNotional");
                            }
                            else if (_settingWork.SVal.PriceFilter.MaxPrice < _listJob[0].price || _settingWork.SVal.PriceFilter.MaxPrice < _listJob[0].priceBack)
                            {
                                error = true;
                                info.AppendLine("ОШИБКА ФИЛЬТРА PriceFilter.MaxPrice");
                            }
                            else if (_settingWork.SVal.PriceFilter.MinPrice > _listJob[0].price || _settingWork.SVal.PriceFilter.MinPrice > _listJob[0].priceBack)
                            {
                                error = true;
                                info.AppendLine("ОШИБКА ФИЛЬТРА PriceFilter.MinPrice");
                            }

                            textBox_Info.Text = info.ToString();
                            textBox_Info.ForeColor = error ? Color.Red : Color.Black;

                            // Both buttons are re-enabled only on this success path.
                            Btn_RefreshPrice.Enabled = true;
                            btn_Lesenka.Enabled = true;
                        });
                    }
                    catch (Exception e)
                    {
                        // On failure only the refresh button comes back, so btn_Lesenka stays
                        // disabled until a refresh succeeds.
                        this.InvokeEx(() =>
                        {
                            textBox_Info.Text = e.Message;
                            textBox_Info.ForeColor = Color.Red;
                            Btn_RefreshPrice.Enabled = true;
                        });
                        dbg.SendLogExept(e);
                    }
                }
                Btn_RefreshPrice.Enabled = false;
                btn_Lesenka.Enabled = false;
                Task.Factory.StartNew(act);
            };
            #endregion
            Btn_RefreshPrice.Click += (snd, arg) => RefreshPrice();

            _ = Handle; // InvokeEx brings the write-back to this thread only once the window handle exists
            RefreshPrice();

            // The profit label reads "Активация" when trailingProc is non-zero and "Прибыль"
            // otherwise. It is set once here and again after each validation of that box.
            Action updateProfitLabel = () => label_profit.Text = (MyConvert.GetDecimal(trailingProc.Text) == 0m) ? "Прибыль" : "Активация";
            trailingProc.Validated += (snd, arg) => updateProfitLabel();
            updateProfitLabel();
        }

        #region SupportDial

        /// <summary>
        /// ControlsToObject creates the object from groupBox1 alone. The currency pair, strategy,
        /// symbol filters and Birga are then copied from _settingWork, and the note is taken from
        /// its own text box.
        /// </summary>
        SettingWork GetCurrentSetting()
        {
            SettingWork settingWork;
            settingWork = HelperControls.ControlsToObject<SettingWork>(groupBox1);
            settingWork.Val1 = _settingWork.Val1;
            settingWork.Val2 = _settingWork.Val2;
            settingWork.strateg = _settingWork.strateg;
            settingWork.SVal = _settingWork.SVal;
            settingWork.Birga = _settingWork.Birga;
            settingWork.Primechanie = Primechanie.Text;
            return settingWork;
        }

        private void btn_Lesenka_Click(object sender, EventArgs e)
        {
            // Passes the list from the last refresh together with freshly read settings, so edits
            // made after that refresh are not reflected in the list.
            Lesenka les = new Lesenka(this, _listJob, GetCurrentSetting());
            les.Show();
        }

        /// <summary>
        /// Parses with the current culture. A value equal to limit also fails.
        /// </summary>
        private void TestMin(TextBox box, decimal limit, string errorText)
        {
            decimal val = Convert.ToDecimal(box.Text);
            if (limit >= val)
            {
                // Focus moves to the offending box before the throw, so the user returns to the
                // field that failed.
                box.Focus();
                throw new Exception(errorText);
            }
        }

        #endregion
        private void btn_symbolCfg_Click(object sender, EventArgs e)
        {
            // Opens the symbol editor on the current SVal. Its update event only passes the result
            // to _bot.StoreSettingSymbol.
            Frm_SymbolExchange frmsymb = new Frm_SymbolExchange(this, _settingWork.SVal);
            frmsymb.UpdateSymbolExchange += (snd, arg) => _bot.StoreSettingSymbol(arg);
            frmsymb.Show();
        }

        private void btn_InsertDepo_Click(object sender, EventArgs e)
        {
            // Returns without a message when the balance fetch reports failure.
            if (!Worker.GetBirgaBalance(out List<Balance> balances, _bot))
                return;
            // Looks up the balance entry whose asset matches ValUp; when there is none, the user
            // is told the currency is not on the balance.
            Balance balance = balances.Find(x => x.Asset == _settingWork.ValUp);
            if (balance == null)
            {
                MessageBox.Show("На балансе нет данной валюты", "Внимание!!!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            // The deposit is set to Total plus WaitPlus. For example, Total 100 and WaitPlus 20
            // give 120.
            limitDeposit.Text = HelperType.ToStringTrim(balance.Total + balance.WaitPlus);
            StringBuilder info = new StringBuilder();
            info.AppendLine(string.Format("Валюта {0} текущий баланс:", _settingWork.ValUp));
            info.AppendLine(string.Format("Свободно {0}", HelperType.ToStringTrim(balance.Free)));
            info.AppendLine(string.Format("В ордерах {0}", HelperType.ToStringTrim(balance.Locked)));
            info.AppendLine(string.Format("Всего {0}", HelperType.ToStringTrim(balance.Total)));

            // The buy/sell-order breakdown and the sum line are added only when WaitPlus is
            // non-zero.
            if (balance.WaitPlus != 0)
            {
                info.AppendLine();
                info.AppendLine(string.Format("В ордерах на покупку {0}", HelperType.ToStringTrim(balance.WaitPlus)));
                info.AppendLine(string.Format("В ордерах на продажу {0}", HelperType.ToStringTrim(balance.WaitMinus)));
                info.AppendLine("Всего + В ордерах на покупку:");
                info.AppendLine(string.Format("{0} + {1} = {2}", HelperType.ToStringTrim(balance.Total), HelperType.ToStringTrim(balance.WaitPlus), HelperType.ToStringTrim(balance.Total + balance.WaitPlus)));
            }

            textBox_Info.ForeColor = Color.Blue;
            textBox_Info.Text = info.ToString();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            // Copies an image of this form to the clipboard.
            TypeLib.ScreenShot.ToClipBoard(this);
        }

        private void btn_Copy_Click(object sender, EventArgs e)
        {
            try
            {
                // Converts the current settings to SWC and serializes that to XML for the
                // clipboard. Any exception is shown in a message box.
                SWC swc = SWC.FromObject(GetCurrentSetting());
                Clipboard.SetText(MyXml.ObjectToXml(swc));
            }
            catch (Exception e1)
            {
                MessageBox.Show(e1.Message, "Warning !!!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        private void btn_Paste_Click(object sender, EventArgs e)
        {
            try
            {
                // Reads SWC XML from the clipboard into groupBox1 only. The note box is left
                // unchanged, and no refresh is started, so the preview keeps its old numbers until
                // Refresh is pressed.
                SWC swc = MyXml.XmlToObject<SWC>(Clipboard.GetText());
                HelperControls.ObjectToControls(groupBox1, swc);
            }
            catch (Exception e1)
            {
                MessageBox.Show(e1.Message, "Warning !!!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }
    }
}
