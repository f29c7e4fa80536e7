/*
 * Wires a form's controls into a trading setup: a Dalvetec panel turns button clicks or HTTP
 * commands into buy and sell events. Each event becomes a Futures.MyPlace call built from the
 * coin, quantity and leverage text boxes. Futures events are echoed back into list boxes, with
 * sent requests in one and errors at the top of the event list. SetCsHTTPServer must be called
 * separately so that incoming POST bodies can trigger orders by matching configured suffixes. The
 * demo check box and the Stop button pass straight through to Futures.
 */
using System;
using System.Windows.Forms;
using Lesenka.Bot;

namespace Lesenka
{
    public class PanelDalvetec
    {
        private readonly ListBox _listEvent;
        private readonly ListBox _listHTTPEvent;
        private readonly TextBox _swcVal;
        private readonly TextBox _swcSum;
        private readonly TextBox _swcEndBy;
        private readonly TextBox _swcEndSell;
        private readonly TextBox _swcLeverage;
        private readonly CheckBox _demoRegim;
        private readonly Button _btnBy;
        private readonly Button _btnSell;
        private readonly Button _btnStart;
        private readonly Button _btnStop;
        private readonly ListBox _listSendBinance;
        private readonly Dalvetec _dalvetec;

        public PanelDalvetec(Button btnBy, Button btnSell, Button btnStart, Button btnStop, CheckBox demoRegim, ListBox listEvent, TextBox swcVal, TextBox swcSum, TextBox swcEndBy, TextBox swcEndSell, TextBox swcLeverage, ListBox listHttpEvent, ListBox listSendBinance)
        {
            _btnBy = btnBy;
            _btnSell = btnSell;
            _btnStart = btnStart;
            _btnStop = btnStop;
            _demoRegim = demoRegim;
            _listEvent = listEvent;
            _swcVal = swcVal;
            _swcSum = swcSum;
            _swcEndBy = swcEndBy;
            _swcEndSell = swcEndSell;
            _swcLeverage = swcLeverage;
            _listHTTPEvent = listHttpEvent;
            _listSendBinance = listSendBinance;

            // Only the sent-orders list gets a Clear context menu here.
            AddPopUpClear(_listSendBinance);

            // Боту подключена панель кнопок
            var frm = _btnBy.FindForm();
            // Futures receives the form that owns the buy button and uses it with InvokeEx when
            // reporting exceptions.
            var futures = new Futures(frm);
            // Информация отправленная на бинанс
            futures.StartSendOrder += (snd, arg) =>
            {
                SQLConnectWait.InvokeEx(listSendBinance, () =>
                {
                    listSendBinance.Items.Add(DateTime.Now.ToString103() + " " + arg);
                });
            };
           
            // Futures learns the demo state only from CheckedChanged events, and its own flag
            // starts false.
            demoRegim.CheckedChanged += (snd, arg) =>
            {
                futures.Demoregim(demoRegim.Checked);
            };
            // От бота поступила инфа об ошибках она пишется в лист с инфой в основной форме
            futures.ErrorSWC += (snd, arg) =>
            {
                // Exceptions from writing to the event list are swallowed here.
                try
                {
                    SQLConnectWait.InvokeEx(frm, () =>
                    {
                        _listEvent.Items.Insert(0, $"{DateTime.Now.ToString103()} - {arg}");
                    });
                }
                catch
                {
                    // ignored
                }
            };
            // Создаю управление панелью
            _dalvetec = new Dalvetec(_btnSell, _btnBy, _btnStop, _btnStart, _listEvent);


            // Отправить на заключение сделки в бинанс
            _dalvetec.OrderSell += (snd, arg) =>
            {
                SQLConnectWait.InvokeEx(frm, () =>
                {
                    // The symbol is the coin box plus USDT, so BTC becomes BTCUSDT. The sum and
                    // leverage boxes are parsed here, so non-numeric text throws before MyPlace is
                    // called.
                    futures.MyPlace(_swcVal.Text + "USDT", Convert.ToDecimal(_swcSum.Text),OrderSide.Sell, Convert.ToInt32(_swcLeverage.Text));
                });
            };

            _dalvetec.OrderBy += (snd, arg) =>
            {
                SQLConnectWait.InvokeEx(frm, () =>
                        {
                            futures.MyPlace(_swcVal.Text + "USDT", Convert.ToDecimal(_swcSum.Text),OrderSide.Buy, Convert.ToInt32(_swcLeverage.Text));
                        });
            };

            // Просто отмена
            _btnStop.Click += (snd, arg) =>
            {
                // Runs alongside Dalvetec's own Stop handler and clears the repeat flag in
                // Futures.
                futures.Stop();
            };

            // Сохраняю данные 
            new MyForm.StoredControl(frm, _swcVal, _swcSum, _swcEndBy, _swcEndSell, swcLeverage, demoRegim);

            // Проверка на правильный ввод только чисел (монета - название, не число)
            new DecimalValidating(new TextBox[] { _swcSum,swcLeverage}, false);
        }
        // Привязка событий к листам для обнуления
        private void AddPopUpClear(ListBox box)
        {
            var cms = new ContextMenuStrip();
            // The menu item empties the list box it is attached to.
            cms.Items.Add(new ToolStripMenuItem("Очистить", null, (object sender, EventArgs args) => {box.Items.Clear(); }));
            box.ContextMenuStrip = cms;
        }

        public void SetCsHTTPServer(CsHTTPServer server)
        {
            server.PostHTTP += (snd, arg) =>
            {
              Dbg.StatLog.Info($"PostHTTP: {arg}");
              // Each POST body is logged first and then shown newest-first in the HTTP list before
              // it is matched.
              SQLConnectWait.InvokeEx(_listHTTPEvent, () =>
              {
                _listHTTPEvent.Items.Insert(0, $"{DateTime.Now} => {arg}");
                // Suffix matching is case-insensitive and the buy suffix is tested first. Empty
                // suffixes are skipped because every string ends with an empty string. Example:
                // with buy suffix "long", the body "btc LONG" gives BY. RunCommand still drops the
                // command unless the panel has been started.
                if (_swcEndBy.Text != "" && arg.ToUpper().EndsWith(_swcEndBy.Text.ToUpper())) _dalvetec.RunCommand("BY"); else if (_swcEndSell.Text != "" && arg.ToUpper().EndsWith(_swcEndSell.Text.ToUpper())) _dalvetec.RunCommand("SELL");
              });
            };
        }
    }
}
