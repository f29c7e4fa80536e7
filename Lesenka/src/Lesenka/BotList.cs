using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Lesenka.Bot;

namespace Lesenka
{
    /// <summary>
    /// The bots of Order.mdb's [Work], one Worker each, shown in the running and stopped lists of the
    /// main window with the buttons that run, stop, create and set them up.
    /// </summary>
    public class BotList
    {
        private readonly Form _frm;
        private readonly SQL.ISqlData _sql;
        private readonly List<Worker> _works = new List<Worker>();
        /// <summary>
        /// Exchange clients whose user stream is started and whose events are routed here.
        /// </summary>
        private readonly List<IBot> _bots = new List<IBot>();
        private Box_Work _boxRunning;
        private Box_Work _boxUnRunning;

        public event EventHandler<LogTrace> TraceLog;
        /// <summary>
        /// Raised by the selected worker (the sender) when its orders or settings change.
        /// </summary>
        public event EventHandler<object> ChangeOrderInfo;
        public event EventHandler<Worker> CurrentWork;

        public Worker CurrentBotWork { get; private set; }

        /// <summary>
        /// Rows with Mode above 10 are deleted bots (the main window removes them on compacting).
        /// </summary>
        public BotList(Form frm, SQL.ISqlData sql)
        {
            _frm = frm;
            _sql = sql;
            foreach (DataRow row in sql.GetDataTable("Select [keyWork], [Birga] From [Work] Where [Mode] < 10 Order By [keyWork]").Rows)
                AddWorker(Convert.ToInt32(row["keyWork"]), Convert.ToInt32(row["Birga"]));
        }

        /// <summary>
        /// Makes the worker of one bot on the client of its exchange. The client's user stream is
        /// started once; its fills reach the worker that placed the order. A bot whose worker can't
        /// be made is left out with an error line.
        /// </summary>
        private Worker AddWorker(int keyWork, int birga)
        {
            Dbg dbg = new Dbg(keyWork, birga);
            try
            {
                IBot bot = BotCreate.CreateBot(birga, _frm);
                if (bot == null) throw new Exception($"Нет клиента биржи {(KeyBirga)birga} для бота {keyWork}");
                if (!_bots.Contains(bot))
                {
                    _bots.Add(bot);
                    bot.TraceLog += (snd, arg) => TraceLog?.Invoke(snd, arg);
                    bot.OrderUpdate += BotOrderUpdate;
                    bot.StartUserStream();
                }

                var work = new Worker(keyWork, bot, _sql);
                work.TraceLog += (snd, arg) => TraceLog?.Invoke(snd, arg);
                work.ChangeStatus += (snd, arg) => FillBoxes();
                work.ChangeOrderInfo += (snd, arg) =>
                {
                    if (snd == CurrentBotWork) ChangeOrderInfo?.Invoke(snd, arg);
                };
                _works.Add(work);
                return work;
            }
            catch (Exception e)
            {
                dbg.SendLogExept(e);
                TraceLog?.Invoke(this, new LogTrace($"Бот {keyWork}: {e.Message}", true, keyWork));
                return null;
            }
        }

        private void BotOrderUpdate(object sender, Order order)
        {
            foreach (var work in _works.ToArray())
                if (IsRunning(work) && work.ListJob.ToArray().Any(x => x.ClientOrderId == order.ClientOrderId))
                    work.Refresh(order.ClientOrderId);
        }

        private static bool IsRunning(Worker work)
        {
            return work.Status == Worker.BotStatus.Runned || work.Status == Worker.BotStatus.StopWait;
        }

        private static Worker Selected(Box_Work box)
        {
            return box.SelectedItem as Worker;
        }

        /// <summary>
        /// The running list: stop the selected bot after its cycle, cancel that stop, its settings.
        /// </summary>
        public void SetBoxRunning(Box_Work box, Button runStop, Button cancelStop, Button setting)
        {
            _boxRunning = box;
            SetBox(box);
            runStop.Click += (snd, arg) => Selected(box)?.StartStop();
            cancelStop.Click += (snd, arg) => Selected(box)?.CancelStop();
            setting.Click += (snd, arg) => OpenSetting(Selected(box));
        }

        /// <summary>
        /// The stopped list: run the selected bot, its settings, create a bot.
        /// </summary>
        public void SetBoxUnRunning(Box_Work box, Button run, Button setting, Button newJob)
        {
            _boxUnRunning = box;
            SetBox(box);
            run.Click += (snd, arg) =>
            {
                var work = Selected(box);
                if (work == null) return;
                work.Start();
                work.StartManual();
            };
            setting.Click += (snd, arg) => OpenSetting(Selected(box));
            newJob.Click += (snd, arg) => CreateWorker();
        }

        /// <summary>
        /// A bot selected in one list is the current one, and the other list loses its selection.
        /// </summary>
        private void SetBox(Box_Work box)
        {
            box.SelectedIndexChanged += (snd, arg) =>
            {
                var work = Selected(box);
                if (work == null) return;
                (box == _boxRunning ? _boxUnRunning : _boxRunning)?.ClearSelected();
                if (work == CurrentBotWork) return;
                CurrentBotWork = work;
                CurrentWork?.Invoke(this, work);
            };
            FillBoxes();
        }

        /// <summary>
        /// Sorts the bots into the two lists by their status, keeping the current bot selected in
        /// whichever list it is now; with none current, the first running bot becomes current.
        /// </summary>
        private void FillBoxes()
        {
            SQLConnectWait.InvokeEx(_frm, () =>
            {
                Fill(_boxRunning, true);
                Fill(_boxUnRunning, false);
                if (CurrentBotWork == null && _boxRunning?.Items.Count > 0) _boxRunning.SelectedIndex = 0;
            });
        }

        private void Fill(Box_Work box, bool running)
        {
            if (box == null) return;
            box.BeginUpdate();
            box.Items.Clear();
            foreach (var work in _works.Where(x => IsRunning(x) == running))
                box.Items.Add(work);
            if (CurrentBotWork != null && box.Items.Contains(CurrentBotWork)) box.SelectedItem = CurrentBotWork;
            box.EndUpdate();
        }

        /// <summary>
        /// A running bot takes the settings through EditSetting; a stopped one, whose worker makes no
        /// passes, just takes them for its next run. Either way they are stored in [Work]. A bot
        /// without orders hands no history, so the dialog previews its ladder from the current price.
        /// </summary>
        private void OpenSetting(Worker work)
        {
            if (work == null) return;
            var frm = new Frm_SettingJob(_frm, work.CurrentSetting, work.ListJob.Count > 0 ? work.ListJob : null, work.MyBot);
            frm.UpdateSetting += (snd, arg) =>
            {
                if (IsRunning(work))
                    work.EditSetting(arg.SettingWork);
                else
                {
                    work.CurrentSetting = arg.SettingWork;
                    work.SK = CalcLesenka.ConvertSettingKomsa(work.MyBot.GetSettingKomsa(work.Symbol), work.CurrentSetting.trailing);
                    if (work == CurrentBotWork) ChangeOrderInfo?.Invoke(work, "SettingUpdate");
                }
                Worker.SQLStoreSettingWork(work.KeyWork, work.CurrentSetting);
            };
            frm.Show();
        }

        /// <summary>
        /// A new bot is made stopped, and shown selected in the stopped list.
        /// </summary>
        private void CreateWorker()
        {
            if (!Worker.CreateWorker(out int keyWork, _sql, _frm)) return;
            var work = AddWorker(keyWork, _sql.GetScalarInt("Select [Birga] From [Work] Where [keyWork] = @keyWork", new Dictionary<string, object> { { "@keyWork", keyWork } }));
            if (work == null) return;
            FillBoxes();
            _boxUnRunning.SelectedItem = work;
        }

        /// <summary>
        /// Runs again the bots that were running (Mode 1) or waiting for the end of their cycle
        /// (Mode 2) when the program last closed.
        /// </summary>
        public void StartOldRunning()
        {
            foreach (var work in _works.ToArray())
            {
                int mode = _sql.GetScalarInt("Select [Mode] From [Work] Where [keyWork] = @keyWork", new Dictionary<string, object> { { "@keyWork", work.KeyWork } });
                if (mode != 1 && mode != 2) continue;
                work.Start();
                work.StartManual();
            }
        }

        /// <summary>
        /// Stops the workers and lets go of them; their Mode stays in [Work] for the next start.
        /// </summary>
        public void CloseProgram()
        {
            foreach (var bot in _bots) bot.OrderUpdate -= BotOrderUpdate;
            foreach (var work in _works) work.Dispose();
            _works.Clear();
            CurrentBotWork = null;
        }
    }
}
