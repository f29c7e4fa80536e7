/*
 * Drives a four-button trading panel: Start arms it, Stop disarms it, and while armed the Buy and
 * Sell buttons (or text commands through RunCommand) alternate. Each accepted order disables its
 * own button and enables the opposite one. Every accepted order is logged with a timestamp to the
 * list box and then raised as the OrderBy or OrderSell event for subscribers to act on. Control
 * changes go through SQLConnectWait.InvokeEx against the affected control. The _flRun flag gates
 * only RunCommand, while clicks are gated by the buttons' Enabled state.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Binance.Net;
using Binance.Net.Objects;
using Lesenka.Bot;
using Microsoft.Win32;
using TypeLib;

namespace Lesenka
{
    public class Dalvetec
    { 
        // Ожидание нажатия одной из кнопок
        public event EventHandler<EventArgs> OrderSell;
        public event EventHandler<EventArgs> OrderBy;
        private readonly Button _btnSell;
        private readonly Button _btnBy;
        private readonly Button _btnStop;
        private readonly Button _btnStart;
        private readonly ListBox _listBox;
        /// <summary>
        /// True from Start, or from any accepted order, until Stop; while it is false RunCommand
        /// drops every command.
        /// </summary>
        private bool _flRun;

        /// <summary>
        /// Конструктор связывает кнопки формы с командами покупки и продажи
        /// </summary>
        /// <param name="btnSell">Кнопка продажа</param>
        /// <param name="btnBy">Кнопка покупка</param>
        /// <param name="btnStop">Кнопка СТОП</param>
        /// <param name="btnStart">Кнопка СТАРТ</param>
        /// <param name="listBox">Основной лог</param>
        public Dalvetec(Button btnSell, Button btnBy, Button btnStop, Button btnStart, ListBox listBox)
        {

            _btnSell = btnSell;
            _btnBy = btnBy;
            _btnStop = btnStop;
            _btnStart = btnStart;
            _listBox = listBox;
            // Initial state: only Start is usable, so no order can be raised before the panel is
            // armed.
            btnStart.Enabled = true;
            _btnStop.Enabled = false;
            ButtonEnabled(_btnSell, false);
            ButtonEnabled(_btnBy, false);
            btnSell.Click += (snd, arg) =>
            {
                OnOrderSell();
            };
            btnBy.Click += (snd, arg) =>
            {
                OnOrderBy();
            };
            btnStop.Click += (snd, arg) =>
            {
                _flRun = false;
                SQLConnectWait.InvokeEx(btnStart, () =>
                {
                    btnStart.Enabled = true;
                    btnStart.Focus();
                    btnStop.Enabled = false;
                    ButtonEnabled(_btnSell, false);
                    ButtonEnabled(_btnBy, false);

                });
            };

            // Arming enables both side buttons by setting Enabled directly, so they keep system
            // colours until the first accepted order recolours them through ButtonEnabled.
            btnStart.Click += (snd, arg) =>
            {
                _flRun = true;
                SQLConnectWait.InvokeEx(btnStart, () =>
                {
                    btnStop.Enabled = true;
                    btnStop.Focus();
                    btnStart.Enabled = false;

                    btnSell.Enabled = true;
                    btnBy.Enabled = true;
                });
            };

        }

        public  void RunCommand(string command)
        {
            if (!_flRun) return;
            // Matching is case-insensitive and any other text is ignored: "by" raises a buy, while
            // "buy" does nothing.
            if (command.ToUpper() == "BY") OnOrderBy();
            else if (command.ToUpper() == "SELL") OnOrderSell();
        }

        protected virtual void OnOrderSell()
        {
            SQLConnectWait.InvokeEx(_btnSell, () =>
            {
                // The Enabled check makes sides alternate: after a sell the sell button is off, so
                // a second SELL, by click or by command, is dropped until a buy enables it again.
                if (!_btnSell.Enabled) return;
                _flRun = true;
                ButtonEnabled(_btnSell,false);
                ButtonEnabled(_btnBy, true);
                _btnStart.Enabled = false;
                _btnStop.Enabled = true;
                AddList("Sell");
                OrderSell?.Invoke(this,EventArgs.Empty);
            });
            

        }

        protected virtual void OnOrderBy()
        {
            SQLConnectWait.InvokeEx(_btnBy, () =>
            {
                if (!_btnBy.Enabled) return;
                _flRun = true;
                ButtonEnabled(_btnBy, false);
                ButtonEnabled(_btnSell, true);
                _btnStart.Enabled = false;
                _btnStop.Enabled = true;
                AddList("By");
                OrderBy?.Invoke(this, EventArgs.Empty);
            });
        }

         private void AddList(string message) => SQLConnectWait.InvokeEx(_listBox, () => { _listBox.Items.Add($"{DateTime.Now.ToString103()} - {message}"); });

        /// <summary>
        /// Disabling resets the button to system colours. Enabling paints buy dark green and sell
        /// red, both with yellow text, and leaves the colours of any other button untouched.
        /// </summary>
        private void ButtonEnabled(Button btn,bool enabled)
        {
            if (!enabled)
            {
                btn.Enabled = false;
                btn.BackColor = SystemColors.Control;
                btn.ForeColor = SystemColors.ControlText;
            }
            else
            {
                btn.Enabled = true;
                if (btn.Equals(_btnBy))
                {
                    btn.BackColor = Color.DarkGreen;
                    btn.ForeColor = Color.Yellow;
                }
                else if (btn.Equals(_btnSell))
                {
                    btn.BackColor = Color.Red;
                    btn.ForeColor = Color.Yellow;
                }
            }
        }
    }
}
