#pragma warning disable 0219, 0162
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Lesenka.Bot;
using Lesenka.Bot.Chart;
using TypeLib;
using static Lesenka.Bot.Worker;

namespace Lesenka
{
	public partial class Frm_main : MyFormNoCloseButton
	{
		/// <summary>
		/// This measures uptime since the form was built, shown each second in lTimeJob.
		/// </summary>
		private readonly Stopwatch _watchProg = new Stopwatch();
	    private View_Log _log;
		private Worker _currentWork;
		private readonly MyChart _chart;
	    private BotList works;

	    public Frm_main()
	    {
	        InitializeComponent();
			XCoinBotSrv.Srv.CurrentUrl();
			this.Load += Frm_main_Load;

            new MyForm.StoredControl(this, checkBox1);
            // The three buttons switch between the bot, log and SWC panels.
            MyTabControl t = new MyTabControl(new MyTabControl.MyTabStruct() { But = btn_VisBot, Image1 = null, Panel = panelBotInfo });
            t.MyTabControlAdd(new MyTabControl.MyTabStruct() { But = btn_VisLog, Image1 = null, Panel = panel_Logger });
            t.MyTabControlAdd(new MyTabControl.MyTabStruct() { But = btn_VisSWC, Image1 = null, Panel = panelTorgSing });

            lDateStart.Text = DateTime.Now.ToString103();
            _watchProg.Restart();
            MyProg.Start();
            // The clock ticker runs on a pool thread and marshals to the UI thread each second.
            // The try wraps the whole loop, so the first exception stops the clock for the rest of
            // the run.
            System.Threading.Tasks.Task.Run(async () =>
            {
                try
                {
                    for (; ; )
                    {
                        SQLConnectWait.InvokeEx(this, () =>
                        {
                            lTimeJob.Text = _watchProg.Elapsed.ToString("G");
                            if (_currentWork != null)
                                TimeOrderUpdate.Text = _currentWork.WatchOrderUpdate.Elapsed.ToString("G");
                        });
                        await Task.Delay(TimeSpan.FromSeconds(1));
                    }
                }
                catch
                {
                }
            });
            _chart = new MyChart(chart1, cmbTime, label16, label17, label18, label19, label25, label26);
        }


		void Frm_main_Load(object sender, EventArgs argunent)
		{
            // This runs on a pool thread because it downloads from the service and looks up the
            // external IP. UI changes go through InvokeEx.
            Task.Run(() =>
            {
                try
                {
                    string captionPrefix = "";
                    TypeLib.ServiceTelvoRa.GetParam<Responce> botInfo = new TypeLib.ServiceTelvoRa.GetParam<Responce>("http://bot-service.example:5123/XComBot/", "GetBot/" + MySender.IdKlient);
                    // A failed download or Code -1 leaves the caption prefix as "Empty info".
                    if (!botInfo.DownloadOk || botInfo.Data.Code == -1)
                        captionPrefix = "Empty info";
                    else
                    {
                        var info = MyXml.XmlToObject<SerializableDictionary<string, string>>(botInfo.Data.CodeDescr);
                        captionPrefix = info["http"];
                    }
                    // Only the id from its sixth character on is shown. An id shorter than five
                    // characters makes Substring throw; the catch below then logs it and SignalR
                    // is not started.
                    string caption = string.Format("{0} (*****{1}) ", captionPrefix, MySender.IdKlient.ToString().Substring(5));
                    FileInfo exeFile = new FileInfo(Application.ExecutablePath);
                    SerializableDictionary<string, string> connectionInfo = new SerializableDictionary<string, string>();
                    connectionInfo.SetParameter("idBot", MySender.IdKlient.ToString());
                    connectionInfo.SetParameter("externalip", HelperLan.GetExternalIp());
                    connectionInfo.SetParameter("internalip", HelperLan.LocalIP());
                    connectionInfo.SetParameter("folder", Application.StartupPath);
                    connectionInfo.SetParameter("dataexe", exeFile.CreationTime.ToString103() + " - " + exeFile.FullName);
                    connectionInfo.SetParameter("def_lang", Thread.CurrentThread.CurrentCulture.Name);


                    MyProg.SignalR = new SignalR(connectionInfo);
                    MyProg.SignalR.ConnectionStateChanged += (o, s) =>
                    {
                        try
                        {
                            SQLConnectWait.InvokeEx(this, () =>
                            {
                                Text = String.Format("{0} {1}", caption, s);
                                // The label is green only while the state text contains "new:
                                // Connected"; any other state is red.
                                strNamePara.ForeColor = s.IndexOf("new: Connected") == -1 ? Color.Red : Color.DarkGreen;
                            });
                        }
                        catch
                        {
                        }
                    };
                }
                catch (Exception e)
                {
                    Dbg.StatLog.Error(e.Message);
                }
            });

            _log = new View_Log(dataGridView_logger, textBox_message, checkBox1, listBox_Running);

            works = new BotList(this, MyProg.sqlBot);
		    // _log must exist before this handler can fire, so it is created first.
		    works.TraceLog+= (snd, arg) =>
		    {
		        _log.Log(arg.Error ? View_Log.StatusWarning.ERROR : View_Log.StatusWarning.INFO, arg.Message, arg.KeyWork);
		    };
            works.SetBoxRunning(listBox_Running, btn_BotRunStop, btn_BotCancelStop,btnSettingJobRunning);
            works.SetBoxUnRunning(listBox_UnRunning, btnRunUnRunning, btnSettingJobUnRunning, btnNewJob);
		    works.StartOldRunning();

            OrdersDataGrid ordersGrid = new OrdersDataGrid(dataGridView_Orders, checkBox_onlyCurrent);
            string lastPrevSessionKey = "";
            // This redraws the whole info panel for one worker on the UI thread, and a null worker
            // hides the panel. Exceptions are logged through Dbg and do not leave the UI call.
            EventHandler<Worker> changeOrderInfo = (snd, arg) =>
		    {
                SQLConnectWait.InvokeEx(this, () =>
                {
                    Dbg d = new Dbg(snd, arg);
                    try
                    {
                        _currentWork = arg;
                        panelDataBotInfo.Visible = _currentWork != null;
                        if (_currentWork == null) return;

		                var info = _currentWork.GetInfo();
		                strNamePara.Text = info.GetString("Description", "");
		                TimeOrderUpdate.Text = _currentWork.WatchOrderUpdate.Elapsed.ToString("G");
		                SettingWork setting = _currentWork.CurrentSetting;
		                StringBuilder sb = new StringBuilder();
		                sb.AppendLine($"Step setting: {setting.firstStep} / {setting.orderStep} / {setting.plusStep}");
		                sb.AppendLine($"Step {setting.depositOrder} {setting.depositOrderVal} / Depo {setting.limitDeposit} {setting.ValUp}");
		                sb.AppendLine($"Martin:{setting.martingale}");
		                sb.AppendLine($"Profit {setting.profit} / Comission {setting.trailing}");
		                // The trailing line is shown only when trailingProc is not 0.
		                if (setting.trailingProc != 0)
		                    sb.AppendLine($"Trailing {setting.trailingProc}% add {setting.trailingProcUp}%");
		                label_set.Text = sb.ToString();


                        // Раздел для графика
                        var priceLines = new List<MyChart.MyLine>();
		                // Only open orders (Mode 0) become chart lines, sorted by price: sells
		                // red, the rest green.
		                var openOrders = from x in _currentWork.ListJob where x.Mode == 0 orderby x.Price select x;
		                foreach (JobCalc job in openOrders)
		                {
		                    priceLines.Add(new MyChart.MyLine(job.Price, job.Side == OrderSide.Sell ? Color.Red : Color.LimeGreen));
                        }
                        _chart.SetChart(_currentWork.CurrentSetting.Symbol, DateTime.Now.AddDays(1), _currentWork.MyBot.GetCurrentKurs, priceLines, _currentWork.CurrentSetting.strateg);


                        decimal calcProf = 0;
		                decimal sumostatok = 0;
		                if (_currentWork.ListJob.Any(x => x.QuantityFilled > 0))
		                {
		                    // Profit and remainder are projected as if every open buyback order
		                    // filled. The input is the open orders on the buyback side plus every
		                    // order with any fill. With no fill at all, both values stay 0.
		                    var projectionInput = _currentWork.ListJob.Where(x => (x.Side == _currentWork.CurrentSetting.SideOtkup & x.Mode == 0) | x.QuantityFilled > 0).ToList();
		                    var projectedJobs = new List<JobCalc>();
		                    foreach (var job in projectionInput)
		                    {
		                        // The simulated fill is written to the result of GetCopy, so the
		                        // items of ListJob are left as they are.
		                        var projected = job.GetCopy();
		                        // An open buyback order is treated as fully filled at its own
		                        // price, with both commissions worked out for that quantity.
		                        if (projected.Side == _currentWork.CurrentSetting.SideOtkup & projected.Mode == 0)
		                        {
		                            projected.QuantityFilled = projected.Quantity;
                                    var setKomsa = CalcLesenka.ConvertSettingKomsa(_currentWork.MyBot.GetSettingKomsa(_currentWork.CurrentSetting.Symbol), _currentWork.CurrentSetting.trailing);
                                    projected.Comission1 = CalcLesenka.GetComission(projected.QuantityFilled, projected.Price, projected.Side, setKomsa, true);
                                    projected.Comission2 = CalcLesenka.GetComission(projected.QuantityFilled, projected.Price, projected.Side, setKomsa, false);
                                }
                                projectedJobs.Add(projected);
                            }
		                    Worker.CalcProfitAndOstatok(_currentWork.CurrentSetting, projectedJobs, out calcProf, out sumostatok);
		                }



                        // The current session starts at the creation time of its level 0 order on
                        // the normal side. CreateTime is stored in UTC and converted for display.
                        var sessionStart = MyProg.sqlBot.GetScalarDateTime($"Select [CreateTime] From [Work_Job] Where [CurrentWorkID] = {_currentWork.CurrentWorkId} AND [keyWork] = {_currentWork.KeyWork} AND [Level] = 0 AND [Side] = {(int) _currentWork.CurrentSetting.SideNormal}");
		                label_00V.Text = sessionStart.ConvertTimeFromUtc().ToString103();
		                label_01.Text = string.Format("Ожидаемый профит {0}:", setting.ValUp);
		                label_001.Text = string.Format("Полученный профит {0}:", setting.ValUp);
		                label_ALL001.Text = string.Format("Полученный профит {0}:", setting.ValUp);
		                label_01V.Text = calcProf.ToStringTrim();
		                label_02.Text = string.Format("Всего продано {0}:", setting.ValUp);
		                label_02B.Text = string.Format("Всего в одерах {0}:", setting.ValUp);
		                label_002.Text = string.Format("Задействовано {0}:", setting.ValUp);
		                // strateg 0 counts in base quantity, and any other value counts in quote
		                // value (quantity times price). Example: 0.5 filled at 200 shows 0.5 or
		                // 100.
		                if (_currentWork.CurrentSetting.strateg == 0)
		                {
		                    label_02V.Text = _currentWork.ListJob.Where(x => x.Side == _currentWork.CurrentSetting.SideNormal).Sum(x => x.QuantityFilled).ToStringTrim();
		                    label_02VB.Text = _currentWork.ListJob.Where(x => x.Side == _currentWork.CurrentSetting.SideNormal).Sum(x => (x.Quantity - x.QuantityFilled)).ToStringTrim();
		                }
		                else
		                {
		                    label_02V.Text = _currentWork.ListJob.Where(x => x.Side == _currentWork.CurrentSetting.SideNormal).Sum(x => x.QuantityFilled * x.Price).ToStringTrim();
		                    label_02VB.Text = _currentWork.ListJob.Where(x => x.Side == _currentWork.CurrentSetting.SideNormal).Sum(x => (x.Quantity - x.QuantityFilled) * x.Price).ToStringTrim();
		                }

		                label_03.Text = string.Format("Всего накуплено {0}:", setting.ValDown);
		                label_003.Text = string.Format("Закуплено {0}:", setting.ValDown);
		                if (_currentWork.CurrentSetting.strateg == 0)
		                    label_03V.Text = _currentWork.ListJob.Where(x => x.Side == _currentWork.CurrentSetting.SideNormal).Sum(x => x.QuantityFilled * x.Price - x.Comission2).ToStringTrim();
		                else
		                    label_03V.Text = _currentWork.ListJob.Where(x => x.Side == _currentWork.CurrentSetting.SideNormal).Sum(x => x.QuantityFilled - x.Comission1).ToStringTrim();
		                label_04.Text = string.Format("Останется {0}:", setting.ValDown);
		                label_004.Text = string.Format("Остаток {0}:", setting.ValDown);
		                label_04V.Text = sumostatok.ToStringTrim();

		                label_05.Text = string.Format("Осталось откупить {0}:", setting.ValUp);
		                // This is the amount still to be bought back over open orders on the
		                // buyback side: quantity for strateg 0, quote value otherwise.
		                if (_currentWork.CurrentSetting.strateg == 0)
		                    label_05V.Text = _currentWork.ListJob.Where(x => x.Side == _currentWork.CurrentSetting.SideOtkup && x.Mode == 0).Sum(x => (x.Quantity - x.QuantityFilled)).ToStringTrim();
		                else
		                    label_05V.Text = _currentWork.ListJob.Where(x => x.Side == _currentWork.CurrentSetting.SideOtkup && x.Mode == 0).Sum(x => x.Quantity * x.Price - x.QuantityFilled * x.Price).ToStringTrim();
		                ordersGrid.SetData(_currentWork.ListJob, _currentWork.CurrentSetting);

		                // This is the latest earlier session of this bot that closed with profit.
		                // A result of -1 stands for none and is checked below.
		                int prevWorkId = MyProg.sqlBot.GetScalarInt($"Select MAX([CurrentWorkId]) From [Work_Job] Where [CurrentWorkID] < {_currentWork.CurrentWorkId} AND [keyWork] = {_currentWork.KeyWork} AND [Profit] > 0", null, -1);
		                string prevSessionKey = $"{_currentWork.KeyWork}+{prevWorkId}";
		                // When the bot key and previous session are unchanged, the handler returns
		                // here. The previous-session block and the all-time totals below are then
		                // recomputed only after a switch of bot or a new profitable session.
		                if (lastPrevSessionKey == prevSessionKey) return;
		                lastPrevSessionKey = prevSessionKey;
		                if (prevWorkId == -1)
                        {
		                    label_000V.Text = "";
		                    label_001V.Text = "0";
		                    label_002V.Text = "0";
		                    label_003V.Text = "0";
		                    label_004V.Text = "0";
		                    label_005V.Text = "0";
		                }
		                else
		                {
		                    List<JobCalc> oldListJob = new List<JobCalc>();
		                    // Rows[0] supplies date, profit and remainder of that previous
		                    // session. Its orders are then reloaded into oldListJob for the sold
		                    // and bought sums.
		                    DataTable prevSessionRow = MyProg.sqlBot.GetDataTable($"Select * From [Work_Job] Where [CurrentWorkID] = {prevWorkId} AND [keyWork] = {_currentWork.KeyWork} AND [Level] = 0 AND [Side] = {(int)_currentWork.CurrentSetting.SideNormal}");
		                    label_000V.Text = ((DateTime)prevSessionRow.Rows[0]["CreateTime"]).ConvertTimeFromUtc().ToString103();
		                    label_001V.Text = Convert.ToDecimal(prevSessionRow.Rows[0]["Profit"]).ToStringTrim();
		                    label_004V.Text = Convert.ToDecimal(prevSessionRow.Rows[0]["Ostatok"]).ToStringTrim();
		                    Worker.LoadOrderInBaza(_currentWork.KeyWork, prevWorkId, oldListJob, MyProg.sqlBot);
                            // The strateg split is the same as for the current session.
                            if(_currentWork.CurrentSetting.strateg == 0)
		                        label_002V.Text = oldListJob.Where(x => x.Side == _currentWork.CurrentSetting.SideNormal).Sum(x => x.QuantityFilled).ToStringTrim();
		                    else
		                        label_002V.Text = oldListJob.Where(x => x.Side == _currentWork.CurrentSetting.SideNormal).Sum(x => x.QuantityFilled * x.Price).ToStringTrim();
		                    label_03.Text = string.Format("Всего накуплено {0}:", setting.ValDown);
		                    label_003.Text = string.Format("Закуплено {0}:", setting.ValDown);
		                    if (_currentWork.CurrentSetting.strateg == 0)
		                        label_003V.Text = oldListJob.Where(x => x.Side == _currentWork.CurrentSetting.SideNormal).Sum(x => x.QuantityFilled * x.Price- x.Comission2).ToStringTrim();
		                    else
		                        label_003V.Text = oldListJob.Where(x => x.Side == _currentWork.CurrentSetting.SideNormal).Sum(x => x.QuantityFilled - x.Comission1).ToStringTrim();

		                    // Процент = x * 100 / полностью отторговали (полученные)
		                    if (Convert.ToDecimal(label_002V.Text) == 0)
		                        label_005V.Text = "0";
		                    else
                                label_005V.Text = (Convert.ToDecimal(prevSessionRow.Rows[0]["Profit"]) * 100 / Convert.ToDecimal(label_002V.Text)).ToStringTrim();
		                }

                        // Totals cover every other session of this bot. Only level 0 normal-side
                        // rows with Profit above 0 are summed, and SUM(1) counts them as sessions.
                        // With no match SUM gives DBNull, which is handled below.
                        DataTable profitTotals = MyProg.sqlBot.GetDataTable($"Select SUM([Profit]) as Prof, SUM(1) as CountSession From [Work_Job] Where [CurrentWorkID] <> {_currentWork.CurrentWorkId} AND [keyWork] = {_currentWork.KeyWork} AND [Profit] > 0 AND [Level] = 0 AND [Side] = {(int)_currentWork.CurrentSetting.SideNormal}");
		                if (profitTotals.Rows.Count == 0 || profitTotals.Rows[0]["Prof"] is DBNull)
		                {
		                    label_ALL001V.Text = "0";
		                    label_ALL002V.Text = "0";
		                    label_ALL003V.Text = "0";
		                    label_ALL004V.Text = "0";
		                }
		                else
		                {
		                    label_ALL001V.Text = Convert.ToDecimal(profitTotals.Rows[0]["Prof"]).ToStringTrim();
		                    label_ALL002V.Text = Convert.ToInt32(profitTotals.Rows[0]["CountSession"]).ToString();
		                    // The cut-off is now minus one day, converted to UTC to match how
		                    // CreateTime is stored.
		                    profitTotals = MyProg.sqlBot.GetDataTable($"Select SUM([Profit]) as Prof, SUM(1) as CountSession From [Work_Job] Where CreateTime > @Date AND [CurrentWorkID] <> {_currentWork.CurrentWorkId} AND [keyWork] = {_currentWork.KeyWork} AND [Profit] > 0 AND [Level] = 0 AND [Side] = {(int)_currentWork.CurrentSetting.SideNormal}", new Dictionary<string, object> { { "@Date", DateTime.Now.AddDays(-1).ConvertTimeToUtc() } });
		                    if (profitTotals.Rows.Count == 0 || profitTotals.Rows[0]["Prof"] is DBNull)
		                        label_ALL003V.Text = "0";
		                    else
		                        label_ALL003V.Text = Convert.ToDecimal(profitTotals.Rows[0]["Prof"]).ToStringTrim();
		                    profitTotals = MyProg.sqlBot.GetDataTable($"Select SUM([Profit]) as Prof, SUM(1) as CountSession From [Work_Job] Where CreateTime > @Date AND [CurrentWorkID] <> {_currentWork.CurrentWorkId} AND [keyWork] = {_currentWork.KeyWork} AND [Profit] > 0 AND [Level] = 0 AND [Side] = {(int)_currentWork.CurrentSetting.SideNormal}", new Dictionary<string, object> { { "@Date", DateTime.Now.AddDays(-1).ConvertTimeToUtc() } });
		                    if (profitTotals.Rows.Count == 0 || profitTotals.Rows[0]["Prof"] is DBNull)
		                        label_ALL004V.Text = "0";
		                    else
		                        label_ALL004V.Text = Convert.ToDecimal(profitTotals.Rows[0]["Prof"]).ToStringTrim();
		                }
		            }
		            catch (Exception e)
		            {
		                d.SendLogExept(e);
		            }
		        });
            };
            works.ChangeOrderInfo += (snd, arg) =>
            {
                changeOrderInfo(this, (Worker)snd);
            };
            EventHandler<WorkerTrailing.TrailingArg> trailingUpdateHandler = (snd, arg) =>
            {
                SQLConnectWait.InvokeEx(this, () =>
                {
                    Dbg d = new Dbg(snd, arg);
                    try
                    {
                        string text = "";
                        switch (arg.Mode)
                        {
                            case WorkerTrailing.TState.waitStart:
                                text = $"Прайс для активации {arg.PriceAct.ToStringTrim()}\nТекущий прайс {arg.PriceCur.ToStringTrim()}\n" +
                                        $"Расстояние {Math.Round(arg.PriceCur.Raznica(arg.PriceAct), 3)}%";
                                break;
                            case WorkerTrailing.TState.running:
                                text = $"Идет трейлинг:\nЛучшая цена {arg.PriceAct.ToStringTrim()}\nПрайс стоп {arg.PriceStop.ToStringTrim()}";
                                text += $"\nТекущая цена {arg.PriceCur.ToStringTrim()}\nРасстояние {Math.Round(arg.PriceCur.Raznica(arg.PriceStop), 3)}%";
                                break;
                            case WorkerTrailing.TState.finish:
                                text = $"Стоп:\nТекущий прайс {arg.PriceCur.ToStringTrim()}\nПрайс стоп {arg.PriceStop.ToStringTrim()}";
                                break;
                        }
                        lPingPrice.Text = text;
                        // The colour flips between red and blue on every update, so a fresh value
                        // is visible even when the text repeats.
                        lPingPrice.ForeColor = lPingPrice.ForeColor != Color.Red ? Color.Red : Color.Blue;
                    }
                    catch (Exception e)
                    {
                        d.SendLogExept(e);
                    }
                });
            };

            EventHandler<WorkerWait.PingArg> pingPriceHandler = (snd, arg) =>
            {
                SQLConnectWait.InvokeEx(lPingPrice, () =>
                {
                    Dbg d = new Dbg(snd, arg);
                    try
                    {
                        // A price of 0 means no scan is running, so the text is cleared and Reload
                        // disabled.
                        if (arg.CurPrice == 0)
                        {
                            lPingPrice.Text = "";
                            btn_Reload.Enabled = false;
                        }
                        else
                        {
                            lPingPrice.Text = $"Skan price:\nCurent {arg.CurPrice.ToStringTrim()}\nReload {arg.PriceReload.ToStringTrim()}";
                            lPingPrice.ForeColor = lPingPrice.ForeColor != Color.Red ? Color.Red : Color.Blue;
                            if (!btn_Reload.Enabled)
                                btn_Reload.Enabled = true;
                        }
                    }
                    catch (Exception e)
                    {
                        d.SendLogExept(e);
                    }
                });
            };
            // This holds the worker whose ping and trailing events are currently subscribed. The
            // manual-action buttons below act on it and do nothing while it is null.
            Worker selectedWork = null;
		    btn_Reload.Click += (snd, arg) =>
		    {
                selectedWork?.ManualReload();
            };

            // Events are detached and bots closed before the database is touched.
            btn_Close.Click+= (snd, arg) =>
            {
                // An exception in this handler is logged and shown, and the program stays running.
                try
                {
                    if (selectedWork != null)
                    {
                        selectedWork.PingPrice -= pingPriceHandler;
                        selectedWork.TrailingUpdate -= trailingUpdateHandler;
                    }

                    works.CloseProgram();
                    if (CompressDBExit.Checked)
                    {
                        // Compression runs only after a successful backup. If the backup fails the
                        // handler returns and the program stays open.
                        if (!FileBackup.FileReserv(new List<string> { $"{Application.StartupPath}\\Order.mdb" }, $"{Application.StartupPath}\\BackupPack"))
                        {
                            MessageBox.Show("Ошибка резервирования базы");
                            return;
                        }

                        MessageBox.Show("Сейчас начнется сжатие базы! Это может занять продолжительное время!");
                        // Sessions with Mode above 10 are deleted first, then any Work_Job rows
                        // left without a matching Work row. The file is then compacted through
                        // OrderTmp.mdb.
                        MyProg.sqlBot.RunSql($"Delete From [Work] Where [Mode] > 10");
                        MyProg.sqlBot.RunSql($"Delete From [Work] Where [Mode] > 10");
                        MyProg.sqlBot.RunSql($"DELETE FROM Work_Job WHERE keyWork NOT IN (SELECT keyWork FROM [Work])");
                        MyProg.sqlBot.CompactAndRepairAccessDB($"{Application.StartupPath}\\Order.mdb", $"{Application.StartupPath}\\OrderTmp.mdb");
                        MessageBox.Show("Сжатие базы завершено!");
                    }
                    Application.Exit();

                    Close();
                }
                catch (Exception e)
                {
                    new Dbg(snd, arg).SendLogExept(e);
                    MessageBox.Show(e.Message);
                }
		    };

            EventHandler<Worker> selWorker = (snd, work) =>
            {
                Dbg d = new Dbg(snd, work);
                try
                {
                    // The previous worker is unsubscribed first, so only the selected bot writes
                    // to lPingPrice and no handler is added twice.
                    if (selectedWork != null)
                    {
                        selectedWork.PingPrice -= pingPriceHandler;
                        selectedWork.TrailingUpdate -= trailingUpdateHandler;
                        SQLConnectWait.InvokeEx(lPingPrice, () =>
                        {
                            lPingPrice.Text = "";
                            lPingPrice.ForeColor = Color.Blue;
                            btn_Reload.Enabled = false;
                        });
                    }
                        

                    if (work != null)
                    {
                        work.PingPrice += pingPriceHandler;
                        work.TrailingUpdate += trailingUpdateHandler;
                    }

                    selectedWork = work;
                    changeOrderInfo(this, work);
                }
                catch (Exception e)
                {
                    d.SendLogExept(e);
                }
            };
            works.CurrentWork+= selWorker;
            lPingPrice.Text = "";
            // This is called once directly so the form shows the bot already selected before
            // CurrentWork fires.
            selWorker(this, works.CurrentBotWork);

            // The extra panel and an HTTP server on port 80 of the local IP exist only when
            // swc.txt sits next to the executable. The server is stopped when the form closes.
            if (File.Exists(Application.StartupPath + @"\swc.txt"))
            {
                Dbg d = new Dbg();
                // A failed start is logged and listed among the panel's events.
                Action<Exception> reportError = ex =>
                {
                    d.SendLogExept(ex);
                    SQLConnectWait.InvokeEx(this, () =>
                    {
                        listBoxEvent.Items.Add($"{DateTime.Now.ToString103()} - {ex}");
                    });
                };
                try
                {
                    btn_VisSWC.Visible = true;
                    PanelDalvetec pan = new PanelDalvetec(btn_By, btn_Sell, btn_Start, btn_Stop, demoRegim, listBoxEvent, swcVal01,
                        swcSum01, swcEndBy01, swcEndSell01, swcLeverage, listBoxHTTPEvent,listBox1);
                    Task.Run(() =>
                    {
                        string ip = MyInternet.LocalCorrectIp();
                        SQLConnectWait.InvokeEx(labelMyIp, () =>
                        {
                            labelMyIp.Text = $"{ip}:80";
                        });

                        CsHTTPServer server = new CsHTTPServer(80, ip);
                        server.Start();
                        pan.SetCsHTTPServer(server);
                        Closing += (snd, arg) =>
                        {
                            server.Stop();
                        };
                    }).ContinueWith(t => reportError(t.Exception.InnerException), TaskContinuationOptions.OnlyOnFaulted);
                }
                catch (Exception e)
                {
                    reportError(e);
                }
            }

            userBuySell.Click += (snd, arg) =>
            {
                selectedWork?.UserBuySell();
            };
            userBuySellCalc.Click += (snd, arg) =>
            {
                selectedWork?.UserBuySellCalc();
            };
            btn_Reset.Click += (snd, arg) =>
            {
                selectedWork?.UserReset();
            };
            btn_clearExchangeInfo.Click += (snd, arg) =>
            {
                selectedWork?.MyBot.ClearExchangeInfo();
            };
        }

        void btnSetting_Click(object sender, EventArgs e)
		{
			FrmSetting setting = new FrmSetting(this, MyProg.SettingKey);
			setting.Show();
		}

		private void btn_revision_Click(object sender, EventArgs e)
		{
		   // A value of -1 means no exchange was chosen.
		   int birga = Worker.QuestionGetBirga();
		    if (birga == -1) return;

            IBot mybot = BotCreate.CreateBot(birga, this);

		    // No revision window opens when no bot could be created for that exchange.
		    if (mybot == null) return;
            Revision revi = new Revision(this, mybot, MyProg.sqlRevision);
            revi.Show();

        }

		private void btn_Down_Click(object sender, EventArgs e)
		{
			WindowState = FormWindowState.Minimized;
		}

        /// <summary>
        /// Work_Job rows are deleted only after a backup of Order.mdb succeeds.
        /// </summary>
        private void btn_delData_Click(object sender, EventArgs e)
        {
            if (!FileBackup.FileReserv(new List<string> { Application.StartupPath + "\\Order.mdb" }, Application.StartupPath + "\\BackupPack"))
            {
                MessageBox.Show("Ошибка резервирования базы");
                return;
            }
            string sKol = "7";
            if (MyInput.InputBox("Внимание !!!", "Введите количество дней которые оставить?", ref sKol) == DialogResult.Cancel) return;
            int Kol;
            if (!int.TryParse(sKol, out Kol)) return;
            // At least seven days are always kept, so entering 3 still keeps 7. Non-numeric input
            // or Cancel deletes nothing.
            if (Kol < 7) Kol = 7;
            Dictionary<string, object> sqlParams = new Dictionary<string, object>();
            sqlParams.Add("@Date", DateTime.Now.AddDays(-Kol).ConvertTimeToUtc());
            // This removes rows older than the cut-off whose session has no matching row in Work
            // for the same keyWork.
            if(MyProg.sqlBot.RunSql($"DELETE FROM Work_Job AS wj WHERE CreateTime < @Date AND CurrentWorkID NOT IN (SELECT CurrentWorkID FROM [Work] AS W WHERE W.CurrentWorkID = Wj.CurrentWorkID AND W.keyWork = Wj.keyWork)", sqlParams, false))
                MessageBox.Show("Лишние данные удалены!");
        }
    }
}
