/*
 * Runs one ladder-trading job, identified by KeyWork, against an exchange reached through IBot,
 * and keeps its orders in the Work_Job table and its status and settings in the Work table. Each
 * StartWork pass does the following in order: it places a first order when the cycle is empty,
 * polls every working order, recomputes the buy-back order from the filled amounts or hands it to
 * a WorkerTrailing, closes the cycle when everything is bought back, arms a WorkerWait price
 * watcher, extends the ladder with AddNextJob, and schedules the next pass. ListJob,
 * CurrentWorkId, _wait and _trailing are shared by the passes, the event handlers and the refresh
 * timer. StartRecicle, together with _restartMyWork and _myWorkRunning, keeps at most one chain of
 * passes going per StartRecicle call. Every exchange placement or cancel is wrapped in a
 * LockPlace/UnLockPlace pair on a static queue shared by all workers.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Binance.Net.Enums;
using Binance.Net.Objects.Spot.SpotData;
using TypeLib;

namespace Lesenka.Bot
{
    /// <summary>
    /// Releases its refresh timer and its book subscriptions in Dispose. The worker itself holds no
    /// exchange connection; it uses the IBot passed to the constructor.
    /// </summary>
    public class Worker : IDisposable
    {
        /// <summary>
        /// Status values are written to Work.mode by SetStatus: Stop as 0, Runned as 1 and StopWait
        /// as 2. Unset is only the starting value, so the first SetStatus call always writes to the
        /// table.
        /// </summary>
        public enum BotStatus
        {
            Unset,
            StopWait,
            Stop,
            Runned
        }

        /// <summary>
        /// Set by StartRecicle and cleared at the start of each pass that goes ahead. A pass
        /// scheduled with RunMyWork false runs only if this was set again in the meantime.
        /// </summary>
        private bool _restartMyWork = true;
        /// <summary>
        /// True while a chain of StartWork passes is alive. StartRecicle starts a new chain only
        /// when this is false, and it is cleared only on the paths that end a chain.
        /// </summary>
        private bool _myWorkRunning;

        /// <summary>
        /// Created only when trailing is enabled and no market buy-back order exists yet. It is
        /// dropped after it fires, when trailing is switched off in EditSetting, or in
        /// StopWithoutProfit.
        /// </summary>
        private WorkerTrailing _trailing;

        /// <summary>
        /// Shared by all workers. It is restarted by every UnLockPlace, and LockPlace waits until
        /// 100 ms have passed on it, which spaces exchange calls across workers.
        /// </summary>
        private static readonly Stopwatch LastPlaced = new Stopwatch();
        /// <summary>
        /// Together with _lastError, this throttles repeated error logs in StartWork's general
        /// catch block.
        /// </summary>
        private readonly Stopwatch _stopwatch = new Stopwatch();
        private string _lastError = "";

        /// <summary>
        /// Static queue of worker keys waiting to place or cancel; only the key at index 0 may
        /// proceed in LockPlace. It is changed only under a lock on itself.
        /// </summary>
        private static readonly List<int> OrderPlace = new List<int>();

        /// <summary>
        /// Exception messages that start with this text schedule the next pass with RunMyWork
        /// false, so the chain ends unless a restart is requested.
        /// </summary>
        private const string ErrorNotMoney = "Не хватает депо для создания ордера";

        /// <summary>
        /// Delay in milliseconds before every pass that StartWork schedules for itself.
        /// </summary>
        public const int RerunDelay = 2000;

        /// <summary>
        /// Quiet period in milliseconds that OnChangeOrderInfo waits before it raises
        /// ChangeOrderInfo once.
        /// </summary>
        private const int TimeRefreshInfo = 1500;

        /// <summary>
        /// Parameters of one pass: Wait is the delay in ms before the pass starts, From is only
        /// traced, and RunMyWork makes the pass run even when no restart was requested.
        /// </summary>
        public class IncomingData
        {
            public int Wait;
            public string From;
            public bool RunMyWork;

            public IncomingData(int wait, string from, bool runMyWork)
            {
                Wait = wait;
                From = from;
                RunMyWork = runMyWork;
            }
        }
        /// <summary>
        /// One pass of the trading cycle. Every exit path either schedules the next pass with
        /// Task.Run or clears _myWorkRunning, so passes form a single chain rather than a loop. The
        /// trace text is collected in sb and logged once near each exit.
        /// </summary>
        private async Task StartWork(IncomingData inPar)
        {
            Dbg dbg = new Dbg(inPar);
            var sb = new StringBuilder();
            try
            {
                sb.AppendLine($"{DateTime.Now:dd.MM.yyyy HH:mm:ss.ms} !!! {CurrentSetting.Symbol} !!! {CurrentSetting.Symbol} !!! {CurrentSetting.Symbol} !!!");
                sb.AppendLine($"{CurrentSetting.Symbol} Run StartWork from {inPar.From} restartMyWork = {_restartMyWork} inPar.RunMyWork = {inPar.RunMyWork}");
                // Both flags are bool, so the non-short-circuit & simply ANDs them. The pass stops
                // here only if nobody requested a restart and the caller did not force a run; this
                // is the normal way a chain ends after a full pass.
                if (!_restartMyWork & !inPar.RunMyWork)
                {
                    OnTraceLog($"{DateTime.Now:dd.MM.yyyy HH:mm:ss.ms} {CurrentSetting.Symbol} ===== Exit ===== StartWork from {inPar.From} ...");
                    _myWorkRunning = false;
                    return;
                }
                // The flag is cleared before the delay, so any StartRecicle call during the delay
                // or the rest of this pass sets it again and makes the follow-up pass run.
                _restartMyWork = false;
                if (inPar.Wait != 0) await Task.Delay(TimeSpan.FromMilliseconds(inPar.Wait));


                JobCalc noGetOrder = null;
                // An empty cycle while the worker is running means the previous cycle was closed
                // or never started, so the level-0 order is placed now. The returned job is kept
                // so the polling loop below does not query an order that was just created.
                if (ListJob.Count == 0 & Status == BotStatus.Runned)
                {
                    sb.AppendLine("ListJob.Count == 0 & Status == BotStatus.Runned");
                    sb.AppendLine("Запускаю создание первого ордера");
                    sb.AppendLine($"var result = await RunFirst();");
                    LockPlace(KeyWork);
                    noGetOrder = RunFirst();
                    UnLockPlace(KeyWork);
                }

                // More than one working buy-back order is only logged; the pass carries on.
                if (ListJob.Where(x => x.Mode == 0 & x.Side == sideOtkup).ToList().Count > 1) OnErrorLog("Обнаружено несколько откупных ордеров " + CurrentSetting.Symbol);

                // Mode 0 marks working rows. The list is a snapshot, so StoreUpdate changing a
                // job's Mode does not disturb the iteration.
                var curJobs = ListJob.Where(x => x.Mode == 0).ToList();
                sb.AppendLine("Проход по рабочим ордерам ... " + curJobs.Count + " шт");
                foreach (var job in curJobs)
                {
                    if (noGetOrder != null && noGetOrder.Equals(job)) continue;

                    sb.AppendLine($"GetOrder({job.Symbol}, {job.OrderId}, {job.ClientOrderId})");
                    var result = MyBot.GetOrderSpot(job.Symbol, job.OrderId, job.ClientOrderId);

                    #region а это почему ?
                    // A working order cancelled outside the bot: every row of this worker is
                    // hidden by adding 10 to mode, the cycle counter is advanced without profit,
                    // and the worker is stopped with its reload watcher and trailing stop. No next
                    // pass is scheduled.
                    if (result.Status == OrderStatus.Canceled & job.Mode == 0)
                    {
                        sb.AppendLine("if (result.Data.Status == Binance.Net.Enums.OrderStatus.Canceled & job.Mode == 0)");
                        sb.AppendLine("ResetWorkId(false); Сбрасываю счетчик без подсчера профита");
                        sb.AppendLine("SetStatus(BotStatus.Stop); Останавлюиваю бота");
                        sb.AppendLine("Restart (StartWorkUserEditOrder) ...");
                        // If the bulk update fails, the exception reaches the catch block, which
                        // schedules another pass instead of stopping.
                        if (!_sql.RunSql($"Update [Work_Job] SET mode = mode + 10 Where keyWork = {KeyWork}")) throw new Exception(_sql.LastError());
                        OnErrorLog("Обнаружено вмешательство! Останавливаю работу!");
                        StopWithoutProfit();
                        _myWorkRunning = false;
                        return;
                    }
                    #endregion

                    var quantityFilled = result.QuantityFilled;

                    #region проверки на глюкалово бинанца
                    if (job.QuantityFilled > quantityFilled) // бинанец все время шлет отмененные ордера в таком виде если две копии запущены одновременно
                    {
                        sb.AppendLine($"Глюкалово бинанца quantity={job.Quantity.ToStringTrim()}, Price={job.Price.ToStringTrim()}, QuantityFilled={job.QuantityFilled.ToStringTrim()}, Side={job.Side}, Comission={job.Comission1.ToStringTrim()}/{job.Comission2.ToStringTrim()}");
                    }
                    else if(job.QuantityFilled != quantityFilled)
                    {
                        sb.AppendLine("if (job.QuantityFilled != quantityFilled)");
                        StoreUpdate(job, result.QuantityFilled, result.Status, sb);
                        sb.AppendLine($"Новые данные Quantity={job.Quantity.ToStringTrim()}, Price={job.Price.ToStringTrim()}, QuantityFilled={job.QuantityFilled.ToStringTrim()}, Side={job.Side}, Comission={job.Comission1.ToStringTrim()}/{job.Comission2.ToStringTrim()}");
                    }
                    else
                    {
                        sb.AppendLine($"Без изменений Quantity={job.Quantity.ToStringTrim()}, Price={job.Price.ToStringTrim()}, QuantityFilled={job.QuantityFilled.ToStringTrim()}, Side={job.Side}, Comission={job.Comission1.ToStringTrim()}/{job.Comission2.ToStringTrim()}");
                    }
                    #endregion
                }

                // Set when the buy-back is complete, or when a market buy-back from trailing
                // exists. It drives the cancel-and-close block further down.
                bool otkupFill = false;
                // Once anything has filled, the price watcher has no role left (it only restarts
                // an untouched ladder), so it is unsubscribed and dropped.
                if (ListJob.Any(x => x.QuantityFilled > 0))
                {
                    if (_wait != null)
                    {
                        _wait?.StopWait();
                        _wait = null;
                    }

                    sb.AppendLine("if (_listJob.Any(x => x.QuantityFilled > 0))");
                    sb.AppendLine("Начали обсчет, т.к. есть откупленное ...");

                    JobCalc orderOtkup;
                    // Without trailing, the current buy-back is the working limit order. With
                    // trailing, a market buy-back in any mode means trailing has already fired.
                    if (!TrailingEnabled)
                        orderOtkup = ListJob.Find(x => x.Side == sideOtkup & x.Mode == 0);
                    else
                    {
                        orderOtkup = ListJob.Find(x => x.Side == sideOtkup & x.Type == OrderType.Market);
                    }

                    // Filled in by the strategy branch and then used either as the new limit
                    // order's quantity and price or as the trailing target.
                    decimal quantityBackOstatok = default;
                    decimal priceOstatok = default;

                    // This block runs at most once: every path ends in a break, and the breaks
                    // inside act as early exits that skip placing a buy-back order.
                    while (true)
                    {
                        #region Старый код без трейтинга
                        // The buy-back is recalculated when trailing is off, or when it is on but
                        // has not fired yet; in the second case the result only feeds the trailing
                        // target.
                        if (!TrailingEnabled | TrailingEnabled & orderOtkup == null)
                        {
                            // strateg 0 adds the Val1 commission to the normal side's filled
                            // quantity and takes the Val2 commission off its value; the SHORT
                            // branch reverses both signs.
                            if (CurrentSetting.strateg == 0)
                            {
                                #region LONG
                                sb.AppendLine("LONG ...");

                                // Откупаем обратно
                                decimal sumVal1 = ListJob.Where(x => x.Side == sideNormal).Sum(x => x.QuantityFilled + x.Comission1);
                                sb.AppendLine($"Уже всего продано наращиваемой монеты {sumVal1.ToStringTrim()}{CurrentSetting.Val1}");
                                decimal sumVal2 = ListJob.Where(x => x.Side == sideNormal).Sum(x => x.QuantityFilled * x.Price - x.Comission2);
                                sb.AppendLine($"Всего купили второй (промежуточной) монеты {sumVal2.ToStringTrim()}{CurrentSetting.Val2}");

                                sb.AppendLine($"CalcBackForProfit по чем нужно купить {CurrentSetting.Val1} чтобы получить profit={CurrentSetting.profit}");
                                // CalcBackForProfit returns the total buy-back quantity and price
                                // for the configured profit. If testMinNotional comes back false,
                                // the pass leaves the buy-back order as it is.
                                CalcLesenka.CalcBackForProfit(CurrentSetting, SK, sumVal1, sumVal2, out decimal quantityBack, out decimal priceBack, out bool testMinNotional);
                                if (!testMinNotional)
                                {
                                    sb.AppendLine("Слишком малая сумма для ордера !!!");
                                    break;
                                }
                                sb.AppendLine($"quantityBack = {quantityBack}, priceBack = {priceBack}, testMinNotional = {testMinNotional}");

                                if (orderOtkup != null)
                                {
                                    // The existing order already has exactly the target size and
                                    // price and is not fully filled, so it is left to fill.
                                    if (orderOtkup.Quantity == quantityBack & orderOtkup.Price == priceBack & orderOtkup.QuantityFilled != orderOtkup.Quantity)
                                    {
                                        sb.AppendLine($"Откупной ордер {orderOtkup.Quantity.ToStringTrim()}*{orderOtkup.Price.ToStringTrim()} не нужно переделывать (пока заполнен {orderOtkup.QuantityFilled.ToStringTrim()}) ждем заполнения ...");
                                        break;
                                    }
                                }


                                // Сколько должны откупить обратно
                                quantityBackOstatok = quantityBack - ListJob.Where(x => x.Side == sideOtkup).Sum(x => x.QuantityFilled);
                                if (quantityBackOstatok == 0)
                                {
                                    sb.AppendLine("if (quantityBackOstatok == 0) Все откупили");
                                    var orderErr = ListJob.Find(x => x.Side == sideOtkup & x.Mode == 0);
                                    if (orderErr != null)
                                    {
                                        var textErr = $"Какого то был откупной ордер OrderId={orderErr.OrderId} {orderErr.Symbol} {orderErr.Side}: price={orderErr.Price} quantity={orderErr.Quantity}";
                                        OnErrorLog(textErr);
                                        throw new Exception(textErr);
                                    }

                                    otkupFill = true;
                                    break;
                                }

                                // это мин сумма чтобы не было ошибок пользовательского ввода
                                quantityBackOstatok = CurrentSetting.SVal.GetCorrectQuantity(quantityBackOstatok);

                                sb.AppendLine($"Сколько недополучил наращиваемых монет {quantityBackOstatok}");
                                // Val2 received from the normal fills net of Comission2, minus the
                                // Val2 already spent by buy-back fills. This is the budget for the
                                // remaining quantity.
                                decimal quantityOstatokVal2 = ListJob.Where(x => x.Side == sideNormal).Sum(x => x.QuantityFilled * x.Price - x.Comission2) - ListJob.Where(x => x.Side == sideOtkup).Sum(x => x.QuantityFilled * x.Price);

                                sb.AppendLine($"Осталось еще не продано {quantityOstatokVal2}{CurrentSetting.Val2}");
                                // Worked example: 100 left to buy 6 gives about 16.667. If
                                // rounding lands on 16.67, then 6 × 16.67 = 100.02 exceeds the
                                // budget, so one 0.01 tick down to 16.66 gives 99.96. Falling
                                // below MinPrice throws.
                                priceOstatok = CurrentSetting.SVal.GetCorrectPrice(quantityOstatokVal2 / quantityBackOstatok);
                                while (priceOstatok * quantityBackOstatok > quantityOstatokVal2)
                                {
                                    priceOstatok = priceOstatok - CurrentSetting.SVal.PriceFilter.TickSize;
                                    if (priceOstatok < CurrentSetting.SVal.PriceFilter.MinPrice) throw new Exception("priceOstatok < _currentSetting.SVal.PriceFilter.MinPrice (Task StartWork)");
                                }
                                // Округление вниз
                                priceOstatok = CurrentSetting.SVal.GetCorrectPrice(priceOstatok);

                                sb.AppendLine($"Чтобы откупить оставшиеся {quantityBackOstatok}{CurrentSetting.Val1} нужно продать {priceOstatok * quantityBackOstatok}{CurrentSetting.Val2}*{priceOstatok}");

                                if (orderOtkup != null)
                                {
                                    // Here the comparison is against the unfilled remainder of the
                                    // open order, not its full size, because the remainder was
                                    // recomputed from fills.
                                    if (orderOtkup.Quantity - orderOtkup.QuantityFilled == quantityBackOstatok & orderOtkup.Price == priceOstatok)
                                    {
                                        sb.AppendLine($"Откупной ордер {orderOtkup.Quantity.ToStringTrim()}*{orderOtkup.Price.ToStringTrim()} не нужно переделывать (пока заполнен {orderOtkup.QuantityFilled.ToStringTrim()}) ждем заполнения ...");
                                        break;
                                    }
                                }

                                // Below MinNotional, no order is placed and any existing buy-back
                                // order stays as it is.
                                if (quantityBackOstatok * priceOstatok < CurrentSetting.SVal.MinNotionalFilter.MinNotional)
                                {
                                    sb.AppendLine("Слишком малая сумма для откупного ордера !!!");
                                    break;
                                }

                                #endregion LONG
                            }
                            else if (CurrentSetting.strateg == 1)
                            {
                                #region SHORT
                                sb.AppendLine("SHORT ...");

                                // Откупаем обратно
                                decimal sumVal1 = ListJob.Where(x => x.Side == sideNormal).Sum(x => x.QuantityFilled - x.Comission1);
                                sb.AppendLine($"Всего купили промежуточной (основной) монеты {sumVal1.ToStringTrim()}{CurrentSetting.Val1}");
                                decimal sumVal2 = ListJob.Where(x => x.Side == sideNormal).Sum(x => x.QuantityFilled * x.Price + x.Comission2);
                                sb.AppendLine($"Всего потратили второй (наращиваемой) монеты {sumVal2.ToStringTrim()}{CurrentSetting.Val2}");

                                sb.AppendLine($"CalcBackForProfit по чем нужно продать {CurrentSetting.Val1} чтобы получить profit={CurrentSetting.profit}");
                                CalcLesenka.CalcBackForProfit(CurrentSetting, SK, sumVal1, sumVal2, out decimal quantityBack, out decimal priceBack, out bool testMinNotional);
                                if (!testMinNotional)
                                {
                                    sb.AppendLine("Слишком малая сумма для ордера !!!");
                                    break;
                                }
                                sb.AppendLine($"quantityBack = {quantityBack}, priceBack = {priceBack}, testMinNotional = {testMinNotional}");

                                if (orderOtkup != null)
                                {
                                    if (orderOtkup.Quantity == quantityBack & orderOtkup.Price == priceBack & orderOtkup.QuantityFilled != orderOtkup.Quantity)
                                    {
                                        sb.AppendLine($"Откупной ордер {orderOtkup.Quantity.ToStringTrim()}*{orderOtkup.Price.ToStringTrim()} не нужно переделывать (пока заполнен {orderOtkup.QuantityFilled.ToStringTrim()}) ждем заполнения ...");
                                        break;
                                    }
                                }

                                // Сколько должны откупить обратно
                                quantityBackOstatok = quantityBack * priceBack - ListJob.Where(x => x.Side == sideOtkup).Sum(x => x.QuantityFilled * x.Price);
                                sb.AppendLine($"Сколько недополучил наращиваемых монет quantityBackOstatok = {quantityBackOstatok}");
                                if (quantityBackOstatok <= 0)
                                {
                                    sb.AppendLine("if (quantityBackOstatok <= 0) Все откупили");
                                    var orderErr = ListJob.Find(x => x.Side == sideOtkup & x.Mode == 0);
                                    if (orderErr != null) OnErrorLog($"Какого то был откупной ордер, хотя все откупили OrderId={orderErr.OrderId} {orderErr.Symbol} {orderErr.Side}: price={orderErr.Price} quantity={orderErr.Quantity}");
                                    otkupFill = true;
                                    break;
                                }

                                // Val1 held from normal fills net of Comission1, minus the Val1
                                // already sold by buy-back fills. It is the most that can be
                                // offered.
                                decimal quantityOstatokVal1 = ListJob.Where(x => x.Side == sideNormal).Sum(x => x.QuantityFilled - x.Comission1) - ListJob.Where(x => x.Side == sideOtkup).Sum(x => x.QuantityFilled);

                                // продать нужно только корректный объем монеты (чтобы происходила полная продажа без остатков, пыли)
                                decimal ostVal1 = CurrentSetting.SVal.GetCorrectQuantity(quantityOstatokVal1);
                                while (ostVal1 > quantityOstatokVal1) ostVal1 = ostVal1 - CurrentSetting.SVal.LotSizeFilter.StepSize; // Округление вниз до amountStep точности по отношению к началу
                                sb.AppendLine($"Сколько осталось первой монеты {quantityOstatokVal1}{CurrentSetting.Val1}");
                                quantityOstatokVal1 = CurrentSetting.SVal.GetCorrectQuantity(ostVal1);
                                sb.AppendLine($"Продать могу только {quantityOstatokVal1}{CurrentSetting.Val1}");
                                // The price is raised one tick at a time until the sellable
                                // quantity covers the remaining Val2. Going above MaxPrice throws.
                                priceOstatok = CurrentSetting.SVal.GetCorrectPrice(quantityBackOstatok / quantityOstatokVal1);
                                while (priceOstatok * quantityOstatokVal1 < quantityBackOstatok)
                                {
                                    priceOstatok += CurrentSetting.SVal.PriceFilter.TickSize;
                                    if (priceOstatok > CurrentSetting.SVal.PriceFilter.MaxPrice) throw new Exception("priceOstatok > _currentSetting.SVal.PriceFilter.MaxPrice (Task StartWork)");
                                }
                                // Округление вниз
                                priceOstatok = CurrentSetting.SVal.GetCorrectPrice(priceOstatok);

                                sb.AppendLine($"Чтобы получить недостающие {quantityBackOstatok}{CurrentSetting.Val2} нужно продать {quantityOstatokVal1}{CurrentSetting.Val1}*{priceOstatok}");

                                if (orderOtkup != null)
                                {
                                    if (orderOtkup.Quantity - orderOtkup.QuantityFilled == quantityOstatokVal1 & orderOtkup.Price == priceOstatok)
                                    {
                                        sb.AppendLine($"Откупной ордер {orderOtkup.Quantity.ToStringTrim()}*{orderOtkup.Price.ToStringTrim()} не нужно переделывать (пока заполнен {orderOtkup.QuantityFilled.ToStringTrim()}) ждем заполнения ...");
                                        break;
                                    }
                                }
                                if (priceOstatok * quantityOstatokVal1 < CurrentSetting.SVal.MinNotionalFilter.MinNotional)
                                {
                                    sb.AppendLine("Слишком малая сумма для откупного ордера !!!");
                                    break;
                                }
                                // From here on quantityBackOstatok carries the Val1 quantity, so
                                // the shared placement and trailing code below is the same for
                                // both strategies.
                                quantityBackOstatok = quantityOstatokVal1;

                                #endregion SHORT
                            }
                        }
                        #endregion Старый код без трейтинга


                        // The old buy-back is cancelled with mode 1, so it stays in ListJob and
                        // its partial fill still counts in the sums. The new order gets a level
                        // one above the highest buy-back level used so far. If a fill is detected
                        // during the cancel, CancelOrder throws before anything is placed.
                        if (!TrailingEnabled)
                        {
                            if (orderOtkup != null)
                            {
                                sb.AppendLine($"Отменяю откупной ордер ... Quantity={orderOtkup.Quantity}, Price={orderOtkup.Price}");
                                LockPlace(KeyWork);
                                CancelOrder(orderOtkup, 1);
                                UnLockPlace(KeyWork);
                            }

                            LockPlace(KeyWork);
                            sb.AppendLine($"Создание нового откупного ордера ...{CurrentSetting.Symbol} {sideOtkup} Quantity={quantityBackOstatok}, Price={priceOstatok}");
                            PlaceOrder(CurrentSetting.Symbol, sideOtkup, OrderType.Limit, quantityBackOstatok, priceOstatok, TimeInForce.GoodTillCancel, GetMaxLevelOtkup() + 1);
                            UnLockPlace(KeyWork);
                        } 
                        else if (orderOtkup == null)
                        {
                            OnTraceLog("orderOtkup == null");

                            if (_trailing == null)
                            {
                                MyBot.GetCurrentKurs(CurrentSetting.Symbol, out var priceAsk, out var priceBid, true);
                                _trailing = new WorkerTrailing(MyBot, CurrentSetting.Symbol, CurrentSetting.strateg, CurrentSetting.trailingProc, CurrentSetting.trailingProcUp, KeyWork);
                                _trailing.TrailingUpdate += (snd, arg) => { TrailingUpdate?.Invoke(snd, arg); };
                                _trailing.TraceLog += (snd, arg) => { TraceLog?.Invoke(snd, new LogTrace(arg.Message, arg.Error, KeyWork)); };
                                // Runs on the book-subscription callback after the trailing stop
                                // is crossed. A market buy-back is placed only if no working
                                // buy-back exists; then the trailer is dropped and a pass is
                                // requested, and that pass sees the market order and closes the
                                // cycle.
                                _trailing.CreateOtkupMarket += (snd, arg) =>
                                {
                                    try
                                    {
                                        if (ListJob.Find(x => x.Side == sideOtkup & x.Mode == 0) == null)
                                        {
                                            LockPlace(KeyWork);
                                            string textTrace = $"Создание откупного OrderType.Market ...{CurrentSetting.Symbol} {sideOtkup} Quantity={arg.Quantity}, Price={arg.Price}";
                                            var resOtk = PlaceOrder(CurrentSetting.Symbol, sideOtkup, OrderType.Market, arg.Quantity, arg.Price, TimeInForce.GoodTillCancel, GetMaxLevelOtkup() + 1);
                                            OnTraceLog($"Ответ Symbol={resOtk.Symbol} Quantity={resOtk.Quantity} QuantityFilled={resOtk.QuantityFilled} Price={resOtk.Price}");
                                            OnTraceLog(textTrace);
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        OnErrorLog("StartWork CreateOtkupMarket Error: " + e.Message);
                                    }
                                    finally
                                    {
                                        // Releases the queue slot even when placement threw, so
                                        // other workers are not kept waiting.
                                        UnLockPlace(KeyWork);
                                    }

                                    _trailing = null;
                                    StartRecicle(0, "TrailingStop");
                                };
                            }
                            OnTraceLog("_trailing.SetParamOrder(priceOstatok, quantityBackOstatok);");
                            _trailing.SetParamOrder(priceOstatok, quantityBackOstatok);
                        }
                        else
                        {
                            // A market buy-back exists, which means trailing has fired, so the
                            // cycle is treated as bought back.
                            otkupFill = true;//если активированы условия трейлинга для приародного ордера, то откуп выполнится.
                        }
                        break;
                    }
                }


                // & binds tighter than |, so this reads as (no fills and (not running, or the
                // watcher left wait)) or otkupFill. An untouched ladder is closed when a stop was
                // requested or the price ran away; a filled one only once it is bought back.
                if (!ListJob.Any(x => x.QuantityFilled > 0) & (Status != BotStatus.Runned | (_wait != null && _wait.Mode != WorkerWait.WState.wait)) | otkupFill) 
                {
                    if (otkupFill)
                        sb.AppendLine("Начинаю отмену всех ордеров, т.к. все откупили");
                    else 
                        sb.AppendLine("!ListJob.Any(x => x.QuantityFilled > 0) & (Status != BotStatus.Runned | _restartCena != ModeRestartOrder.none))");

                    // The list is sorted by descending level and walked from the end, so cancels
                    // go from the lowest level up. Mode 1 keeps the rows for profit accounting
                    // after a full buy-back; mode 20 removes them from ListJob.
                    var jobNormal = ListJob.Where(t => t.Side == sideNormal & t.Mode == 0).OrderByDescending(t => t.Level).ToList();
                    int count = jobNormal.Count;
                    for (int i = count - 1; i >= 0; i--)
                    {
                        sb.AppendLine($"CancelOrder {jobNormal[i].ClientOrderId}");
                        LockPlace(KeyWork);
                        CancelOrder(jobNormal[i], otkupFill ? (byte) 1 : (byte) 20);
                        UnLockPlace(KeyWork);
                    }
                    sb.AppendLine("Закрытие цикла, просчет профита и остатка промежуточной крипты");
                    sb.AppendLine("ResetWorkId(true);");
                    // Stores profit, moves to the next cycle id and empties ListJob.
                    ResetWorkId(true);

                    #region надо ли рестартануть и начать сначала из-за глюка с запросом цены
                    // The watcher fired while the worker was running. A forced pass after
                    // RerunDelay finds ListJob empty and places a fresh first order at the current
                    // price.
                    if (_wait != null && _wait.Mode != WorkerWait.WState.wait && (Status == BotStatus.Runned))
                    {
                        _wait?.StopWait();
                        _wait = null;
                        sb.AppendLine("Restart StartWorkReInitOrder");

                        OnTraceLog(sb.ToString());
                        Task.Run(() => StartWork(new IncomingData(RerunDelay, "StartWorkReInitOrder", true)));
                        return;
                    }

                    _wait?.StopWait();
                    _wait = null;
                    // Everything was bought back while running, so the next cycle starts after
                    // RerunDelay.
                    if (otkupFill & Status == BotStatus.Runned)
                    {
                        sb.AppendLine("Restart StartWorkAllFill");

                        OnTraceLog(sb.ToString());
                        Task.Run(() => StartWork(new IncomingData(RerunDelay, "StartWorkAllFill", true)));
                        return;
                    }
                    // Значит поступало предложение остановить бота
                    if (!(Status == BotStatus.Runned))
                    {
                        SetStatus(BotStatus.Stop);
                        sb.AppendLine("Пользователь ожидал завершения");
                        sb.AppendLine("Restart (StartWorkStopCorrect) ...");
                        OnTraceLog(sb.ToString());
                        _myWorkRunning = false;
                        return;
                    }
                    #endregion
                }


                // The watcher is armed only for an untouched ladder. It watches the level-0
                // order's price and requests a restart when the market moves past the reload
                // threshold.
                if ((!ListJob.Any(x => x.QuantityFilled > 0)) & (_wait == null) & (Status == BotStatus.Runned))
                {
                    // если остнованки нет и ничего не выполнено до второго круга не допустим запуск ожидания с новыми данными
                    var firstJob = ListJob.Find(t => t.Side == sideNormal & t.Level == 0);
                    if (firstJob != null)
                    {
                        sb.AppendLine("Cтарт сканирования цены (чтобы не ушла в другую сторону)");
                        sb.AppendLine("Task.Run(() => { PriceView(firstJob.Price); });");
                        _wait = new WorkerWait(MyBot, firstJob.Price, CurrentSetting, KeyWork);
                        _wait.PingPrice += (snd, arg) => { PingPrice?.Invoke(snd, arg); };
                        _wait.RestartOrder += (snd, arg) => { StartRecicle(0, $"Restart {arg}"); };
                        _wait.TraceLog += (snd, arg) => { TraceLog?.Invoke(snd, new LogTrace(arg.Message, arg.Error, KeyWork)); };
                    }
                }

                sb.AppendLine("AddNextJob();");
                // Runs on every pass that gets this far, with or without fills, so the ladder is
                // topped up to KolOrder working orders.
                AddNextJob();

                sb.AppendLine("Полный цикл завершен! Дальнейшая обработка не нужна!");
                sb.AppendLine("Restart (StartWorkFullCicle) ...");
                OnTraceLog(sb.ToString());
                // RunMyWork false means the next pass runs only if a restart was requested
                // meanwhile; otherwise it exits and clears _myWorkRunning, leaving the worker idle
                // until an event, Refresh or a settings change calls StartRecicle.
                Task.Run(() => StartWork(new IncomingData(RerunDelay, "StartWorkFullCicle", false)));

            }
            catch (AggregateException err)
            {
                // Releases any queue slot this pass may still hold before the pass is rescheduled.
                UnLockPlace(KeyWork);
                var rerun = true;
                foreach (var errInner in err.InnerExceptions)
                {
                    dbg.SendLogExept(errInner);
                    // If any inner error starts with ErrorNotMoney, the follow-up pass runs with
                    // RunMyWork false.
                    if (errInner.Message.StartsWith(ErrorNotMoney)) rerun = false;
                    sb.AppendLine($"Restart (StartWorkAggregateException) ... rerun = {rerun}");
                    sb.AppendLine("ERROR ====> " + errInner.Message);
                }
                OnErrorLog(sb.ToString());
                Task.Run(() => StartWork(new IncomingData(RerunDelay, "StartWorkException", rerun)));
                return;
            }
            catch (Exception e)
            {
                UnLockPlace(KeyWork);
                dbg.SendLogExept(e);
                var rerun = true;
                if (e.Message.StartsWith(ErrorNotMoney)) rerun = false;
                sb.AppendLine($"Restart (StartWorkException) ... rerun = {rerun}");
                sb.AppendLine("ERROR ====> " + e.Message);

                // Only the part of the message from the first "!!!" on is used as the key for
                // repeats.
                var err = e.Message;
                int ip = err.IndexOf("!!!");
                if (ip != -1)
                {
                    err = err.Substring(ip);
                }
                // Worked example: a new error is logged. Its first repeat is also logged because
                // the stopwatch has not started yet, and it starts the stopwatch. Later repeats
                // arriving within 10 s of the previous one are skipped, and each repeat restarts
                // the stopwatch.
                if (!_stopwatch.IsRunning || _lastError != err || _stopwatch.Elapsed.TotalSeconds > 10) OnErrorLog(sb.ToString());
                if (_lastError == err) _stopwatch.Restart();
                _lastError = err;

                Task.Run(() => StartWork(new IncomingData(RerunDelay, "StartWorkException", rerun)));
            }
        }

        public event EventHandler<object> ChangeStatus;

        /// <summary>
        /// Copies an exchange fill into a job. Mode becomes 1 only for Filled and 0 otherwise,
        /// commissions are recomputed from the new filled amount, and the row is matched by keyWork
        /// and ClientOrderId. A failed update throws.
        /// </summary>
        public void StoreUpdate(JobCalc job, decimal quantityFilled, OrderStatus newStatus, StringBuilder sb=null)
        {
            byte mode = (byte)(newStatus == OrderStatus.Filled ? 1 : 0);
            job.QuantityFilled = quantityFilled;
            sb?.AppendLine("Calc comission");
            job.Comission1 = CalcLesenka.GetComission(quantityFilled, job.Price, job.Side, SK, true);
            job.Comission2 = CalcLesenka.GetComission(quantityFilled, job.Price, job.Side, SK, false);
            job.Mode = mode;

            var paramGrid = new Dictionary<string, object>()
            {
                { "@QuantityFilled", job.QuantityFilled },
                { "@Comission1", job.Comission1 },
                { "@Comission2", job.Comission2 },
                { "@mode", mode },
                { "@ClientOrderId", job.ClientOrderId }
            };
            
            SR.SendTelegramOrder(job);
            OnChangeOrderInfo("OrderUpdate");
            if (!_sql.RunSql("Update [Work_Job] SET [QuantityFilled] = @QuantityFilled, [Comission1] = @Comission1, [Comission2] = @Comission2, " +
                             $"[mode] = @mode Where [keyWork] = {KeyWork} AND [ClientOrderId] = @ClientOrderId", paramGrid))
                throw new Exception(_sql.LastError());
        }

        /// <summary>
        /// Keeps the ladder at KolOrder working normal orders. When there are too many, the extra
        /// ones are cancelled from the top; otherwise missing or outdated levels are recalculated
        /// and replaced.
        /// </summary>
        private void AddNextJob()
        {
            var workJobs = ListJob.Where(t => t.Side == sideNormal & t.Mode == 0).OrderBy(t => t.Level).ToList();
            int diff = CurrentSetting.KolOrder - workJobs.Count;
            if (diff < 0)
            {
                // лишние ордера снимаем с конца, заполняющиеся не трогаем
                int count = workJobs.Count;
                // Worked example: KolOrder 4 with 6 working orders gives diff -2, so i runs over
                // indexes 5 and 4, the two highest levels. Partly filled orders among them are
                // skipped.
                for (int i = count - 1; i >= count + diff; i--)
                {
                    if (workJobs[i].QuantityFilled > 0) continue;
                    LockPlace(KeyWork);
                    CancelOrder(workJobs[i], 20);
                    UnLockPlace(KeyWork);
                }
            }
            else
            {
                // The highest filled normal order is the base of the ladder; the user's level -1
                // orders stand outside it. With no fills, the base is the single level-0 order.
                var baseJobs = ListJob.Where(t => t.Side == sideNormal & t.QuantityFilled > 0 & t.Level >= 0).OrderByDescending(t => t.Level).ToList();
                if (!baseJobs.Any())
                {
                    baseJobs = ListJob.Where(t => t.Side == sideNormal & t.Level == 0).ToList();
                    if (baseJobs.Count > 1) throw new Exception("Первых ордеров почемуто больше одного !!!");
                }
                if (!baseJobs.Any()) throw new Exception("Не найден первый ордер для обсчета !!!");

                // Worked example: base level 2 filled with KolOrder 4 gives maxLevel 6 and
                // startLevel 3, which is 4 orders. With no fills, a working base at level 0 gives
                // levels 0 to 3.
                int maxLevel = baseJobs[0].Level + CurrentSetting.KolOrder + (baseJobs[0].Mode == 0 ? -1 : 0);
                decimal otkupFilled = default;
                var orderOtkup = ListJob.Find(x => x.Side == sideOtkup & x.Mode == 0);
                // The partial fill of an open buy-back order is passed to CalcJob as otkupFilled.
                if (orderOtkup != null && orderOtkup.Quantity != orderOtkup.QuantityFilled) otkupFilled = orderOtkup.QuantityFilled;
                // CalcJob returns the target orders by level in calcJobs; notMoney reports whether
                // the deposit ran short.
                CalcLesenka.CalcJob(CurrentSetting, SK, 0, 0, maxLevel, baseJobs, otkupFilled, out var calcJobs, out var notMoney);

                int startLevel = baseJobs[0].Level + (baseJobs[0].Mode == 0 ? 0 : 1);
                string error = "";
                for (int i = startLevel; i <= maxLevel; i++)
                {
                    var calcJob = calcJobs.Find(x => x.id == i);
                    // A missing level is recorded and the loop goes on with the remaining levels;
                    // the error is thrown only after the loop. Using ErrorNotMoney as the prefix
                    // makes the rescheduled pass non-forced.
                    if (calcJob == null) error = (!notMoney ? "Не найдено задание для исполнения" : ErrorNotMoney) + $" Symbol {CurrentSetting.Symbol}";
                    var curJob = ListJob.Find(x => x.Level == i & x.Mode == 0 & x.Side == sideNormal);
                    // A level is kept when its price and quantity match the calculation or when it
                    // has started filling; a partly filled order is never replaced here.
                    if (calcJob != null && curJob != null && (calcJob.price == curJob.Price & calcJob.quantity == curJob.Quantity | curJob.QuantityFilled > 0)) continue;

                    if (curJob != null)
                    {
                        LockPlace(KeyWork);
                        CancelOrder(curJob, 20);
                        UnLockPlace(KeyWork);
                    }
                    if (calcJob != null)
                    {
                        LockPlace(KeyWork);
                        PlaceOrder(CurrentSetting.Symbol, sideNormal, OrderType.Limit, calcJob.quantity, calcJob.price, TimeInForce.GoodTillCancel, calcJob.id);
                        UnLockPlace(KeyWork);
                    }
                }

                if (error != "") throw new Exception(error);
            }
        }

        /// <summary>
        /// Sets the status only; it does not start a pass. Work.mode 2 resumes as StopWait, and any
        /// other value as Runned.
        /// </summary>
        public void Start()
        {
            OnTraceLog($"run Worker -= {CurrentSetting.Val1} {CurrentSetting.Val2} =-");
            int mode = _sql.GetScalarInt($"Select Mode From [Work] Where keyWork = {KeyWork}");
            SetStatus(mode == 2 ? BotStatus.StopWait : BotStatus.Runned);
        }

        /// <summary>
        /// Does nothing if the status is unchanged. Otherwise it writes Work.mode and DateUpdate
        /// (Stop also sets DateDeactivate) and then raises ChangeStatus. Unset is rejected by
        /// throwing.
        /// </summary>
        private void SetStatus(BotStatus status)
        {
            if (Status == status) return;

            var par = new Dictionary<string, object>();
            par.Add("@DateUpdate", DateTime.Now);

            OnTraceLog($"set Status {CurrentSetting.Description} -= {status} =-");
            if (status == BotStatus.Stop)
                _sql.RunSql($"Update [Work] Set mode = 0, DateDeactivate = @DateUpdate, DateUpdate = @DateUpdate Where keyWork = {KeyWork}", par);
            else if (status == BotStatus.StopWait)
                _sql.RunSql($"Update [Work] Set mode = 2, DateUpdate = @DateUpdate Where keyWork = {KeyWork}", par);
            else if (status == BotStatus.Runned)
                _sql.RunSql($"Update [Work] Set mode = 1, DateUpdate = @DateUpdate Where keyWork = {KeyWork}", par);
            else throw new Exception("Неизвестный статус !!!");

            Status = status;
            ChangeStatus?.Invoke(this, status);
        }

        public SerializableDictionary<string, string> GetInfo()
        {
            var res = new SerializableDictionary<string, string>();
            res.Add("Description", CurrentSetting.Description);
            return res;
        }
        /// <summary>
        /// In-memory copy of one Work_Job row. Mode as used here: 0 working, 1 filled or cancelled
        /// with its fills kept, 20 cancelled and dropped from ListJob, plus 10 hidden after outside
        /// interference. Level 0 is the first order, -1 a user order, and buy-back orders have
        /// their own level sequence.
        /// </summary>
        public class JobCalc
        {
            public string Symbol { get; set; } = "";
            public string ClientOrderId { get; set; } = "";
            public long OrderId { get; set; }
            public byte Mode { get; set; }
            public decimal Price { get; set; }
            public decimal Quantity { get; set; }
            public decimal QuantityFilled { get; set; }
            public decimal Comission1 { get; set; }
            public decimal Comission2 { get; set; }
            public OrderStatus Status { get; set; }
            public OrderType Type { get; set; }
            public OrderSide Side { get; set; }
            public int Level { get; set; }
            public JobCalc GetCopy()
            {
                return HelperProperties.GetCopy(this);
            }
        }

        /// <summary>
        /// Rows of the current cycle with mode below 10. PlaceOrder adds to it, CancelOrder with
        /// mode 20 removes from it, ResetWorkId clears it and LoadOrderInBaza reloads it. The
        /// refresh timer reads it from another thread.
        /// </summary>
        public readonly List<JobCalc> ListJob = new List<JobCalc>();
      
        /// <summary>
        /// With currentWorkId -1, the cycle id is read from Work.CurrentWorkID. The list is cleared
        /// and refilled with the cycle's rows of mode below 10, ordered by Level, and the id used
        /// is returned.
        /// </summary>
        public static int LoadOrderInBaza(int keyWork, int currentWorkId, List<JobCalc> listJob, SQL.ISqlData sql)
        {
            if (currentWorkId == -1) currentWorkId = sql.GetScalarInt($"Select CurrentWorkID From [Work] Where keyWork = {keyWork}");
            var dt = sql.GetDataTable($"Select [ClientOrderId], [Status], [Quantity], [Price], [Side], [Type], [OrderId], [QuantityFilled], [Comission1], [Comission2], [mode], [symbol], [Level] " +
                                      $"From [Work_Job] Where mode < 10 AND keyWork = {keyWork} AND CurrentWorkID = {currentWorkId} Order by [Level]");
            listJob.Clear();
            foreach (DataRow row in dt.Rows)
            {
                JobCalc job = new JobCalc();
                job.Status = (OrderStatus)(byte)row["Status"];
                job.Quantity = Convert.ToDecimal(row["Quantity"]);
                job.Price = Convert.ToDecimal(row["Price"]);
                job.Side = (OrderSide)(byte)row["Side"];
                job.Type = (OrderType)(byte)row["Type"];
                job.OrderId = Convert.ToInt64(row["OrderId"]);
                job.ClientOrderId = row["ClientOrderId"].ToString();
                job.QuantityFilled = Convert.ToDecimal(row["QuantityFilled"]);
                job.Comission1 = Convert.ToDecimal(row["Comission1"]);
                job.Comission2 = Convert.ToDecimal(row["Comission2"]);
                job.Mode = (byte)row["mode"];
                job.Symbol = row["symbol"].ToString();
                job.Level = (int)row["Level"];
                listJob.Add(job);
            }

            return currentWorkId;
        }

        /// <summary>
        /// Closes the current cycle. If it has rows, profit can be stored on the level-0 normal row
        /// and the id moves up by one; an empty cycle keeps its id. In every case ListJob is
        /// emptied and Work gets the id and a new DateActivate.
        /// </summary>
        private void ResetWorkId(bool calcProfit)
        {
            // перед сбросом нужно обработать данные, записать абсолютную прибыль
            int rows = _sql.GetScalarInt($"Select SUM(1) From [Work_Job] Where keyWork = {KeyWork} AND CurrentWorkID = {CurrentWorkId}");
            if (rows != 0)
            {
                if (calcProfit)
                {
                    var firstJob = ListJob.Find(t => t.Side == sideNormal & t.Level == 0);
                    if (firstJob != null)
                    {
                        // Profit and remainder are taken from ListJob as it stands, so rows
                        // cancelled with mode 20 no longer take part.
                        CalcProfitAndOstatok(CurrentSetting, ListJob, out decimal profit, out decimal ostatok);

                        var paramGrid = new Dictionary<string, object>()
                        {
                            { "@Profit", profit },
                            { "@Ostatok", ostatok },
                            { "@ClientOrderId", firstJob.ClientOrderId }
                        };
                        _sql.RunSql($"Update [Work_Job] SET [Profit] = @Profit, [Ostatok] = @Ostatok " +
                                     $"Where [keyWork] = {KeyWork} AND [ClientOrderId] = @ClientOrderId", paramGrid);

                        OnTraceLog($"Полученный профит {profit}{(CurrentSetting.strateg == 0 ? CurrentSetting.Val1 : CurrentSetting.Val2)}");
                        OnTraceLog($"Остаток от продаж {ostatok}{(CurrentSetting.strateg == 0 ? CurrentSetting.Val2 : CurrentSetting.Val1)}");

                        SR.SendJob(KeyWork, CurrentSetting, ListJob, profit);
                    }
                    else OnErrorLog("Не найден первый ордер");
                }

                CurrentWorkId = CurrentWorkId + 1;
            }

            ListJob.Clear();
            // Сброс счетчика выполнения не происходит
            var parGridCheck = new Dictionary<string, object>();
            parGridCheck.Add("@DateActivate", DateTime.Now);
            _sql.RunSql($"Update [Work] SET CurrentWorkID = {CurrentWorkId}, DateActivate = @DateActivate Where keyWork = {KeyWork}",parGridCheck);
        }

        /// <summary>
        /// Returns -1 when there is no buy-back row, so the first buy-back order gets level 0 and
        /// each replacement gets the next level.
        /// </summary>
        private int GetMaxLevelOtkup()
        {
            var findOtkup = ListJob.Where(x => x.Side == sideOtkup).ToList();
            return findOtkup.Any() ? findOtkup.Max(x => x.Level) : -1;
        }

        /// <summary>
        /// Reloads the current cycle from the database before the first pass, so a restarted
        /// program continues with its stored orders.
        /// </summary>
        public void StartManual()
        {
            CurrentWorkId = LoadOrderInBaza(KeyWork, -1, ListJob, _sql);
            StartRecicle(0, "StartManual");
        }

        /// <summary>
        /// Always records a restart request. A new chain is started only when none is running;
        /// otherwise the running chain picks up the flag on its next scheduled pass. Worked
        /// example: a Refresh during a pass sets the flag, that pass schedules a non-forced pass,
        /// and that pass runs because the flag is set.
        /// </summary>
        private void StartRecicle(int wait, string from)
        {
            _restartMyWork = true;
            if (_myWorkRunning)
            {
                OnTraceLog($"{DateTime.Now:dd.MM.yyyy HH:mm:ss.ms} NOT StartRecicle({wait}, {from}, {CurrentSetting.Symbol})");
            }
            else
            {
                _myWorkRunning = true;
                Task.Run(() => StartWork(new IncomingData(wait, from, true)));
            }
        }

        /// <summary>
        /// Applies edited settings. Turning trailing on is refused if a buy-back has any fill,
        /// locally or on the exchange; otherwise the working buy-back is cancelled with mode 20 so
        /// trailing can take over. On refusal the trailing values are zeroed, saved and shown to
        /// the user, and the rest of the edit is dropped.
        /// </summary>
        public void EditSetting(SettingWork setting)
        {
            if (setting.trailingProc > 0 & CurrentSetting.trailingProc == 0)
            {
                bool locked = false;
                try
                {
                    var orderOtkup = ListJob.Find(x => x.Side == sideOtkup & x.QuantityFilled > 0);
                    if (orderOtkup != null) throw new Exception("Трейлинг нельзя включать, т.к. откупной заполнен!");
                    CurrentSetting.trailingProc = setting.trailingProc;
                    CurrentSetting.trailingProcUp = setting.trailingProcUp;
                    orderOtkup = ListJob.Find(x => x.Side == sideOtkup & x.Mode == 0);
                    if (orderOtkup != null)
                    {
                        var order = MyBot.GetOrderSpot(orderOtkup.Symbol, orderOtkup.OrderId, orderOtkup.ClientOrderId);
                        if (order.QuantityFilled > 0) throw new Exception("Трейлинг нельзя включать, т.к. откупной заполнен!");
                        // Set before LockPlace, so the catch block releases the queue slot only
                        // when it was requested.
                        locked = true;
                        LockPlace(KeyWork);
                        CancelOrder(orderOtkup, 20);
                        UnLockPlace(KeyWork);
                    }
                }
                catch (Exception e)
                {
                    if (locked) UnLockPlace(KeyWork);
                    setting.trailingProc = 0;
                    setting.trailingProcUp = 0;
                    CurrentSetting.trailingProc = 0;
                    CurrentSetting.trailingProcUp = 0;
                    SQLStoreSettingWork(KeyWork, CurrentSetting);
                    MessageBox.Show(e.Message);
                    return;
                }
            }

            // Switching trailing off stops the book subscription and discards the trailer; the
            // next pass goes back to limit buy-back orders.
            if (setting.trailingProc == 0 & CurrentSetting.trailingProc > 0)
            {
                _trailing?.StopTrailing();
                _trailing = null;
            }

            if (setting.trailingProc > 0) _trailing?.SetParamPercent(setting.trailingProc, setting.trailingProcUp);

            // The trailing value is passed to ConvertSettingKomsa, so changing it changes SK.
            // Commissions on the cycle's filled rows are then recomputed, both in the database and
            // in ListJob, keyed by ClientOrderId.
            if (CurrentSetting.trailing != setting.trailing)
            {
                SK = CalcLesenka.ConvertSettingKomsa(MyBot.GetSettingKomsa(setting.Symbol), setting.trailing);
                var dt = _sql.GetDataTable($"Select * From [Work_Job] Where [QuantityFilled] > 0 AND keyWork = {KeyWork} AND CurrentWorkID = @CurrentWorkID",
                    new Dictionary<string, object>() { { "@CurrentWorkID", CurrentWorkId } });
                foreach (DataRow row in dt.Rows)
                {
                    var side = (OrderSide)(byte)row["Side"];
                    decimal com1 = CalcLesenka.GetComission(Convert.ToDecimal(row["QuantityFilled"]), Convert.ToDecimal(row["Price"]), side, SK, true);
                    decimal com2 = CalcLesenka.GetComission(Convert.ToDecimal(row["QuantityFilled"]), Convert.ToDecimal(row["Price"]), side, SK, false);
                    var paramGrid = new Dictionary<string, object>()
                    {
                        { "@Comission1", com1 },
                        { "@Comission2", com2 },
                        { "@ClientOrderId", row["ClientOrderId"].ToString() }
                    };
                    foreach (var job in ListJob)
                    {
                        if (job.ClientOrderId == row["ClientOrderId"].ToString())
                        {
                            job.Comission1 = com1;
                            job.Comission2 = com2;
                            break;
                        }
                    }

                    if (!_sql.RunSql($"Update [Work_Job] SET [Comission1] = @Comission1, [Comission2] = @Comission2 Where [keyWork] = {KeyWork} AND [ClientOrderId] = @ClientOrderId", paramGrid))
                        Debugger.Break();
                }
            }

            // sideNormal, sideOtkup and Symbol were fixed in the constructor and are not changed
            // by this assignment.
            CurrentSetting = setting;
            SK = CalcLesenka.ConvertSettingKomsa(MyBot.GetSettingKomsa(CurrentSetting.Symbol), CurrentSetting.trailing);
            OnChangeOrderInfo("SettingUpdate");
            StartRecicle(0, "EditSetting");
        }

        public event EventHandler<object> ChangeOrderInfo;

        public readonly Stopwatch WatchOrderUpdate = new Stopwatch();
        private readonly Stopwatch _changeInfo = new Stopwatch();

        /// <summary>
        /// Debounces notifications. The first call starts a background task that polls every 250 ms
        /// until 1500 ms pass with no new call, then raises ChangeOrderInfo once with that first
        /// call's data. Worked example: calls at 0, 500 and 1000 ms produce one event at about 2500
        /// ms or up to 250 ms later.
        /// </summary>
        protected virtual void OnChangeOrderInfo(object data=null)
        {
            if (!_changeInfo.IsRunning)
            {
                _changeInfo.Restart();
                Task.Run(() =>
                {
                    while (_changeInfo.ElapsedMilliseconds < TimeRefreshInfo)
                    {
                        Thread.Sleep(250);
                    }
                    _changeInfo.Reset();
                    ChangeOrderInfo?.Invoke(this, data);
                });
            }
            _changeInfo.Restart();
        }

        public readonly string Symbol;

        /// <summary>
        /// Returns 32 characters drawn from the 62 letters and digits. It is used as each order's
        /// ClientOrderId and to find a new Work row after insertion.
        /// </summary>
        public static string GetSalt()
        {
            string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789abcdefghijklmnopqrstuvwxyz";
            var random = new Random();
            return new string(Enumerable.Repeat(chars, 32).Select(s => s[random.Next(s.Length)]).ToArray());
        }

        public readonly int KeyWork;
        /// <summary>
        /// Changed through SetStatus, which also keeps Work.mode in step.
        /// </summary>
        public BotStatus Status = BotStatus.Unset;

        public SettingWork CurrentSetting;

        public SettingKomsa SK;

        /// <summary>
        /// Cycle number that tags every Work_Job row. ResetWorkId increments it only when the cycle
        /// had rows.
        /// </summary>
        public int CurrentWorkId;

        private readonly SQL.ISqlData _sql;

        public readonly IBot MyBot;
        
        private readonly OrderSide sideNormal;
        private readonly OrderSide sideOtkup;

        private WorkerWait _wait;

        /// <summary>
        /// Calls SetOrderToBot after one minute and then every two minutes on a thread-pool thread.
        /// </summary>
        private readonly System.Threading.Timer _timerRefresh;

        /// <summary>
        /// Loads the settings and the derived values. It neither loads orders nor sets a status:
        /// Start and StartManual do that.
        /// </summary>
        public Worker(int runKeyWork, IBot myBot, SQL.ISqlData sql)
        {
            KeyWork = runKeyWork;
            MyBot = myBot;
            _sql = sql;

            CurrentSetting = GetSettingWork(KeyWork, myBot, sql);
            SK = CalcLesenka.ConvertSettingKomsa(MyBot.GetSettingKomsa(CurrentSetting.Symbol), CurrentSetting.trailing);
            sideNormal = CurrentSetting.SideNormal;
            sideOtkup = CurrentSetting.SideOtkup;
            Symbol = CurrentSetting.Symbol;

            _timerRefresh = new System.Threading.Timer(SetOrderToBot, null, TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(2));
        }

        /// <summary>
        /// Sends the working orders (mode 0) to the bot through SetMyOrders. Nothing is sent when
        /// there are none, and exceptions are only logged.
        /// </summary>
        private void SetOrderToBot(object state)
        {
            var dbg = new Dbg(state);
            try
            {
                var orders = new List<Order>();
                // берем только рабочие ордера
                var listJob = ListJob.Where(x => x.Mode == 0).ToList();
                foreach (var job in listJob)
                {
                    var order = new Order()
                    {
                        OrderId = job.OrderId,
                        ClientOrderId = job.ClientOrderId,
                        Symbol = job.Symbol,
                        Status = job.Status,
                        Quantity = job.Quantity,
                        QuantityFilled = job.QuantityFilled,
                        Price = job.Price,
                        Side = job.Side
                    };
                    orders.Add(order);
                }

                if (orders.Count == 0) return;
                MyBot.SetMyOrders(orders);
            }
            catch (Exception exp)
            {
                dbg.SendLogExept(exp);
            }
        }

        /// <summary>
        /// Deserialises the stored XML settings and adds SVal, the symbol data that supplies
        /// rounding, tick size and notional limits, fetched from the bot for Val1 + Val2.
        /// </summary>
        public static SettingWork GetSettingWork(int keyWork, IBot bot, SQL.ISqlData sql)
        {
            var xml = sql.GetScalarString($"Select xmlCurrentSetting From [Work] Where keyWork = {keyWork}");
            var setting = MyXml.XmlToObject<SettingWork>(xml);
            setting.SVal = bot.GetSettingSymbol(setting.Val1 + setting.Val2);
            return setting;

        }

        /// <summary>
        /// Interactive creation of a new job: choose the exchange, create the bot, ask for the two
        /// coins, test the pair, confirm, then insert a Work row with default settings and Mode 0.
        /// The new key is returned through keyWork.
        /// </summary>
        public static bool CreateWorker(out int keyWork, SQL.ISqlData sql, Form oldFrm)
        {
            keyWork = 0;
            var birga = QuestionGetBirga();
            if (birga == -1) return false; // без биржи создание невозможно (не указаны ключи в файле ключей)

            IBot bot = BotCreate.CreateBot(birga, oldFrm);
            if (bot == null) return false;

            var nameVal1 = bot.GetNameUSD();
            if (MyInput.InputBox("Внимание", "Введите монету которую наращиваем", ref nameVal1) == DialogResult.Cancel) return false;
            nameVal1 = nameVal1.Trim().ToUpper();

            var nameVal2 = "BTC";
            if (MyInput.InputBox("Внимание", "Введите пару к " + nameVal1, ref nameVal2) == DialogResult.Cancel) return false;
            nameVal2 = nameVal2.Trim().ToUpper();

            byte strateg = 0;
            // Worked example: entries A and B are tried first as the pair AB. If only BA has a
            // price, the names are swapped so Val1 is B and Val2 is A, and strateg becomes 1.
            if (!bot.GetCurrentKurs(nameVal1 + nameVal2, out decimal midPrice))
            {
                if (!bot.GetCurrentKurs(nameVal2 + nameVal1, out midPrice))
                {
                    MessageBox.Show("Ошибка добавления пары !!!", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return false;
                }

                var tmp = nameVal2;
                nameVal2 = nameVal1;
                nameVal1 = tmp;
                strateg = 1;
            }

            var cfg = new SettingWork()
            {
                Val1 = nameVal1,
                Val2 = nameVal2,
                strateg = strateg,
                depositOrderVal = bot.GetNameUSD(),
                depositOrder = 12,
                limitDeposit = 1000,
                KolOrder = 4,
                firstStep = 0.2M,
                orderStep = 0.35M,
                plusStep = 0.15M,
                profit = 0.7M,
                trailing = 0.1M,
                martingale = 10,
                Birga = birga,
                trailingProc = 0,
                trailingProcUp = 0
            };


            if (MessageBox.Show($"Добавить в работу пару {cfg.Symbol} с наращиванием {(cfg.strateg == 0 ? cfg.Val1 : cfg.Val2)}?", "Внимание !!!", MessageBoxButtons.OKCancel) ==
                DialogResult.Cancel)
            {
                return false;
            }

            string salt = GetSalt();

            var sqlCommand = "Insert Into [Work] (Val1, Val2, strateg, xmlCurrentSetting, DateActivate, DateUpdate, DateDeactivate, GetSalt, Mode, Birga) " +
                                    "Values (@Val1, @Val2, @strateg, @xmlCurrentSetting, @DateActivate, @DateUpdate, @DateDeactivate, @GetSalt, @Mode, @Birga)";
            var parGrid = new Dictionary<string, object>();
            parGrid.Add("@Val1", cfg.Val1);
            parGrid.Add("@Val2", cfg.Val2);
            parGrid.Add("@strateg", cfg.strateg);
            parGrid.Add("@xmlCurrentSetting", MyXml.ObjectToXml(cfg));
            parGrid.Add("@DateActivate", DateTime.Now);
            parGrid.Add("@DateUpdate", DateTime.Now);
            parGrid.Add("@DateDeactivate", DateTime.Now); // пока неизвестно
            parGrid.Add("@GetSalt", salt);
            parGrid.Add("@Mode", Convert.ToByte(0));
            parGrid.Add("@Birga", cfg.Birga);


            if (sql.RunSql(sqlCommand, parGrid, true))
            {
                // The row is found again by its random salt, which avoids relying on the order of
                // inserts.
                keyWork = sql.GetScalarInt("Select Max([keyWork]) From [Work] Where GetSalt = @GetSalt", new Dictionary<string, object>() { { "@GetSalt", salt } });
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the BTC price in the bot's USD currency and the Val1 prices in BTC and in Val2.
        /// strateg 0 uses bid prices and 1 uses ask prices. Without a direct Val1BTC quote, the
        /// Val1 price is taken through the USD pair or the BUSD pair and divided by the BTC price.
        /// Worked example: Val1 at 2 with BTC at 40000 gives 0.00005.
        /// </summary>
        public static void GetPriceForQuantity(string val1, string val2, int strateg, out decimal priceBtcUsdt, out decimal priceVal1Btc, out decimal priceVal1Val2, int keyWork, IBot bot)
        {
            priceBtcUsdt = default;
            priceVal1Btc = default;
            priceVal1Val2 = default;
            bool res;

            var sb = new StringBuilder();
            sb.AppendLine("Начинаю создание первого ордера !");
            res = bot.GetCurrentKurs("BTC" + bot.GetNameUSD(), out var priceAsk, out var priceBid, true);
            sb.AppendLine($"Current price BTC{bot.GetNameUSD()} askPrice = {priceAsk} bidPrice = {priceBid}");

            priceBtcUsdt = strateg == 0 ? priceBid : priceAsk;
            if (val1 != "BTC" & val1 != bot.GetNameUSD())
            {
                res = bot.GetCurrentKurs(val1 + "BTC", out priceAsk, out priceBid, false);
                if (res & priceAsk != 0 & priceBid != 0)
                {
                    sb.AppendLine($"Current price {val1}BTC askPrice = {priceAsk} bidPrice = {priceBid}");
                    priceVal1Btc = strateg == 0 ? priceBid : priceAsk;
                }
                else
                {
                    res = bot.GetCurrentKurs(val1 + bot.GetNameUSD(), out priceAsk, out priceBid, false);
                    if (res)
                        priceVal1Btc = (strateg == 0 ? priceBid : priceAsk) / priceBtcUsdt;
                    else
                    {
                        res = bot.GetCurrentKurs(val1 + "BUSD", out priceAsk, out priceBid, true);
                        if (res)
                            priceVal1Btc = (strateg == 0 ? priceBid : priceAsk) / priceBtcUsdt;
                    }
                }
            }
            else
            {
                // If Val1 is the USD currency its BTC price is the inverse of the BTC price; if
                // Val1 is BTC it is 1.
                if (val1 == bot.GetNameUSD())
                    priceVal1Btc = 1m / priceBtcUsdt;
                else
                    priceVal1Btc = 1;
            }

            if (val1 + val2 == "BTC" + bot.GetNameUSD())
                priceVal1Val2 = priceBtcUsdt;
            else
            {
                res = bot.GetCurrentKurs(val1 + val2, out priceAsk, out priceBid, true);
                sb.AppendLine($"Current price {val1 + val2} askPrice = {priceAsk} bidPrice = {priceBid}");
                priceVal1Val2 = strateg == 0 ? priceBid : priceAsk;
            }

            sb.AppendLine($"Беру для создания: {val1}{val2}");
            sb.AppendLine($"Price BTC{bot.GetNameUSD()} = {priceBtcUsdt}");
            sb.AppendLine($"Price {val1 + val2} = {priceVal1Val2}");
            sb.AppendLine($"Price {val1}BTC = {priceVal1Btc}");
        }

        /// <summary>
        /// Requests a stop. An untouched ladder is closed on the next pass; one with fills keeps
        /// running until its buy-back completes, and then the cycle closes and the status becomes
        /// Stop.
        /// </summary>
        public void StartStop()
        {
            SetStatus(BotStatus.StopWait);
            StartRecicle(0, "StartStop");
        }

        /// <summary>
        /// Returns to Runned. A pending stop is cancelled as long as the closing pass has not yet
        /// run.
        /// </summary>
        public void CancelStop()
        {
            SetStatus(BotStatus.Runned);
            StartRecicle(0, "CancelStop");
        }

        /// <summary>
        /// WatchOrderUpdate is restarted on every refresh request and is public, so callers can
        /// time it.
        /// </summary>
        public void Refresh(string clientOrderId)
        {
            WatchOrderUpdate.Restart();
            StartRecicle(0, "Refresh " + clientOrderId);
        }

        /// <summary>
        /// Adds the key to the shared queue once, then sleeps in 25 ms steps until the key is at
        /// the head and at least 100 ms have passed since the last UnLockPlace. Worked example:
        /// while worker 5 holds the head, worker 7 waits until 5 unlocks and then 100 ms more.
        /// </summary>
        public static void LockPlace(int key)
        {
            lock (OrderPlace)
            {
                if (!LastPlaced.IsRunning) LastPlaced.Restart();
                if (!OrderPlace.Contains(key)) OrderPlace.Add(key);
            }
            while ((LastPlaced.IsRunning & LastPlaced.Elapsed.TotalMilliseconds < 100) || OrderPlace[0] != key)
            {
                Thread.Sleep(25);
            }
        }

        /// <summary>
        /// Restarts the shared gap timer and removes the key, letting the next queued key proceed.
        /// Calling it without holding a slot only restarts the gap.
        /// </summary>
        public static void UnLockPlace(int key)
        {
            lock (OrderPlace)
            {
                LastPlaced.Restart();
                if (OrderPlace.Contains(key)) OrderPlace.Remove(key);
            }
        }

        /// <summary>
        /// Stops the timer and both book subscriptions. The orders on the exchange are left as they
        /// are.
        /// </summary>
        public void Dispose()
        {
            _timerRefresh?.Dispose();
            _wait?.StopWait();
            _trailing?.StopTrailing();
        }

        /// <summary>
        /// Adds the unfilled part of open orders to each asset. If the symbol starts with the
        /// asset, sells go to WaitMinus and buys to WaitPlus; if it ends with the asset, the
        /// amounts are multiplied by price with the sides reversed. Worked example: an open sell of
        /// 3 at 2 on AB gives A WaitMinus 3 and B WaitPlus 6.
        /// </summary>
        public static bool GetBirgaBalance(out List<Balance> balance, IBot bot)
        {
            if (!bot.GetBalance(out balance))
            {
                MessageBox.Show("Ошибка получения баланса", "Внимание!!!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }

            if (!bot.GetOpenOrders(out var orders))
            {
                MessageBox.Show("Ошибка получения ордеров", "Внимание!!!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }

            foreach (var t in balance)
            {
                foreach (var order in orders)
                {
                    if (order.Symbol.StartsWith(t.Asset))
                    {
                        if (order.Side == OrderSide.Sell)
                            t.WaitMinus += (order.Quantity - order.QuantityFilled);
                        else
                            t.WaitPlus += (order.Quantity - order.QuantityFilled);
                    }

                    if (order.Symbol.EndsWith(t.Asset))
                    {
                        if (order.Side == OrderSide.Sell)
                            t.WaitPlus += (order.Quantity - order.QuantityFilled) * order.Price;
                        else
                            t.WaitMinus += (order.Quantity - order.QuantityFilled) * order.Price;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Lists the exchanges that have keys configured. It returns -1 if there are none or the
        /// user cancels, and shows a combo box only when there is more than one.
        /// </summary>
        public static int QuestionGetBirga()
        {
            var dt = new DataTable("myData");
            dt.Columns.Add("id", typeof(int));
            dt.Columns.Add("birga", typeof(string));

            // A secret saved empty is stored encrypted, so it is the decrypted one that is empty.
            if (MyProg.SettingKey.Data.YOURSECRET_Binance != "" && MyProg.SettingKey.Data.YOURSECRETCrypt_Binance != "") AddBirga(dt, (int)KeyBirga.Binance, KeyBirga.Binance.ToString());
            if (MyProg.SettingKey.Data.YOURSECRETCrypt_HitBtc != "") AddBirga(dt, (int)KeyBirga.Hitbtc, KeyBirga.Hitbtc.ToString());

            switch (dt.Rows.Count)
            {
                case 0:
                    MessageBox.Show("Отсутствуют ключи для бирж! Создание невозможно", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return -1;

                // With one exchange available, that exchange is returned.
                case 1:
                    return (int)dt.Rows[0]["id"];

                default:
                {
                    ComboBox cmbBirga = new ComboBox();
                    var f = new ForComboBox.ComboBoxSetSource(cmbBirga, false, true);
                    f.SetSource(dt);

                    int value = 0;
                    return MyInput.InputComboBox("Внимание !!!", "Выберите биржу для бота", cmbBirga, ref value, false) == DialogResult.OK ? value : -1;
                }
            }
        }

        /// <summary>
        /// Appends one id/name row to the exchange table used by QuestionGetBirga.
        /// </summary>
        private static void AddBirga(DataTable dt, int id, string nameBirga)
        {
            DataRow r = dt.NewRow();
            r["id"] = id;
            r["birga"] = nameBirga;
            dt.Rows.Add(r);
        }

        // принудительное переставление ордеров вручную
        public void ManualReload()
        {
            // Only an untouched ladder can be moved. The watcher's RestartOrder handler then
            // requests a pass, which closes the cycle and places a new first order.
            if (ListJob.Find(x => x.QuantityFilled > 0) == null) _wait?.ManualReload();
        }

        /// <summary>
        /// Builds the level-0 order: it gets prices, sizes the quantity with CalcQuantity, and asks
        /// CalcJob for level 0 only to get the quantity and price, which are rounded and placed as
        /// a limit order. priceReload is only traced.
        /// </summary>
        private JobCalc RunFirst()
        {
            Dbg dbg = new Dbg();
            try
            {
                GetPriceForQuantity(CurrentSetting.Val1, CurrentSetting.Val2, CurrentSetting.strateg, out decimal priceBtcUsdt, out decimal priceVal1Btc, out decimal priceVal1Val2, KeyWork, MyBot);
                decimal priceReload = priceVal1Val2 * (1 + (CurrentSetting.strateg == 0 ? -1 : 1) * CurrentSetting.reload / 100); // цена куда смещать при неудержании цены
                CalcLesenka.CalcQuantity(CurrentSetting, SK, priceBtcUsdt, priceVal1Btc, priceVal1Val2, MyBot, out var quantity);
                CalcLesenka.CalcJob(CurrentSetting, SK, quantity, priceVal1Val2, 0, null, 0, out var job, out _);
                quantity = job[0].quantity;
                decimal price = job[0].price;
                OnTraceLog($"{Thread.CurrentThread.ManagedThreadId} For create first order quantity={quantity} price={price} (Current {(CurrentSetting.strateg == 0 ? "bidPrice" : "askPrice")} = {priceVal1Val2}) price restart={priceReload}");
                return PlaceOrder(CurrentSetting.Symbol, sideNormal, OrderType.Limit, CurrentSetting.SVal.GetCorrectQuantity(quantity), CurrentSetting.SVal.GetCorrectPrice(price), TimeInForce.GoodTillCancel, 0);
            }

            catch (Exception e)
            {
                dbg.SendLogExept(e);
                throw;
            }
        }

        // формируем новый ордер
        private JobCalc PlaceOrder(string symbol, OrderSide side, OrderType type, decimal quantity, decimal price, TimeInForce timeInForce, int level)
        {
            // Places an order under a fresh ClientOrderId. A status earlier than Canceled in the
            // OrderStatus enum is accepted; anything else throws. Mode starts at 1 if the order
            // filled completely on placement, as a market order can. The job is added to ListJob
            // before the insert, and a failed insert is only logged.
            Dbg dbg = new Dbg(symbol, side, type, quantity, price, timeInForce, level);
            try
            {
                string clientOrderId = GetSalt();
                var result = MyBot.PlaceOrderSpot(symbol, side, type, quantity, clientOrderId, price, timeInForce);
                var info = SWC.FromObject(CurrentSetting).ToString();
                Dbg.StatLog.Info(info);
                if (result.Status < OrderStatus.Canceled)
                {
                    var com1 = CalcLesenka.GetComission(result.QuantityFilled, result.Price, result.Side, SK, true);
                    var com2 = CalcLesenka.GetComission(result.QuantityFilled, result.Price, result.Side, SK, false);
                    byte mode = result.Quantity == result.QuantityFilled ? (byte)1 : (byte)0;
                    var paramGrid = new Dictionary<string, object>()
                    {
                        { "@KeyWork", KeyWork },
                        { "@OrderId", result.OrderId },
                        { "@ClientOrderId", result.ClientOrderId },
                        { "@Symbol", result.Symbol },
                        { "@Quantity", result.Quantity },
                        { "@Price", result.Price },
                        { "@Side", result.Side },
                        { "@Type", result.Type },
                        { "@TimeInForce", result.TimeInForce },
                        { "@CreateTime", result.CreateTime },
                        { "@Status", result.Status },
                        { "@Level", level },
                        { "@mode", mode },
                        { "@CurrentWorkID", CurrentWorkId },
                        { "@QuantityFilled", result.QuantityFilled },
                        { "@Comission1", com1 },
                        { "@Comission2", com2 }
                    };
                    var job = new JobCalc()
                    {
                        Status = result.Status,
                        Quantity = result.Quantity,
                        Price = result.Price,
                        Side = result.Side,
                        Type = result.Type,
                        OrderId = result.OrderId,
                        ClientOrderId = result.ClientOrderId,
                        Symbol = result.Symbol,
                        Level = level,
                        QuantityFilled = result.QuantityFilled,
                        Comission1 = com1,
                        Comission2 = com2,
                        Mode = mode
                    };
                    ListJob.Add(job);
                    if (!_sql.RunSql("Insert Into [Work_Job] ([keyWork],[OrderId],[ClientOrderId],[Symbol],[Quantity],[Price],[Side],[Type],[TimeInForce],[CreateTime],[Status],[Level]," +
                                     "[mode],[CurrentWorkID],[QuantityFilled],[Comission1],[Comission2]) VALUES (@keyWork,@OrderId,@ClientOrderId,@Symbol,@Quantity,@Price,@Side,@Type,@TimeInForce," +
                                     "@CreateTime,@Status,@Level,@mode,@CurrentWorkID,@QuantityFilled,@Comission1,@Comission2 )", paramGrid))
                    {
                        OnErrorLog(_sql.LastError());
                    }

                    OnTraceLog($"Создал ордер: {symbol} {side} price={job.Price} quantity={job.Quantity} QuantityFilled {job.QuantityFilled} ClientOrderId={job.ClientOrderId}");
                    OnChangeOrderInfo("OrderPlace");
                    return job;
                }

                throw new Exception($"Неправильный статус ордера {result.Status}");
            }
            catch (Exception e)
            {
                dbg.SendLogExept(e);
                throw;
            }
        }

        // Отменяем заказ
        private void CancelOrder(JobCalc job, byte setMode)
        {
            Dbg dbg = new Dbg(job, setMode);
            try
            {
                var filledBefore = job.QuantityFilled;
                var result = MyBot.CancelOrderSpot(job.Symbol, job.OrderId, job.ClientOrderId);
                var filledMeanwhile = result.QuantityFilled != filledBefore;
                if (filledMeanwhile) setMode = 1;
                job.QuantityFilled = result.QuantityFilled;
                job.Comission1 = CalcLesenka.GetComission(result.QuantityFilled, result.Price, result.Side, SK, true);
                job.Comission2 = CalcLesenka.GetComission(result.QuantityFilled, result.Price, result.Side, SK, false);
                job.Mode = setMode;
                var paramGrid = new Dictionary<string, object>()
                {
                    { "@QuantityFilled", job.QuantityFilled },
                    { "@Comission1", job.Comission1 },
                    { "@Comission2", job.Comission2 },
                    { "@mode", setMode },
                    { "@ClientOrderId", job.ClientOrderId }
                };
                if (!_sql.RunSql("Update [Work_Job] SET [QuantityFilled] = @QuantityFilled, [Comission1] = @Comission1, [Comission2] = @Comission2, " +
                              $"[mode] = @mode, [Level] = {job.Level} " +
                              $"Where [keyWork] = {KeyWork} AND [ClientOrderId] = @ClientOrderId", paramGrid)) Debugger.Break();
                OnChangeOrderInfo("OrderCancel");
                if (filledMeanwhile) throw new Exception($"Order canceled QuantityFilled > 0 ClientOrderId={job.ClientOrderId} {result.Symbol} {result.Side}: price={result.Price} quantity={result.Quantity} CHANGE QuantityFilled={result.QuantityFilled} ManagedThreadId = {Thread.CurrentThread.ManagedThreadId}");
                if (setMode == 20) ListJob.Remove(job);
                OnTraceLog($"Order canceled ClientOrderId={job.ClientOrderId} {result.Symbol} {result.Side}: price={result.Price}, quantity={result.Quantity}, QuantityFilled={result.QuantityFilled}");
            }
            catch (Exception e)
            {
                OnErrorLog("CancelOrder Error: " + e.Message);
                dbg.SendLogExept(e);
                throw;
            }
        }

        /// <summary>
        /// Recomputes the profit and remainder of a stored cycle straight from the database and
        /// writes them on that cycle's level-0 normal row.
        /// </summary>
        public static void RecalcJob(int keyWork, int currentWorkId, IBot bot, SQL.ISqlData sql)
        {
            var setting = GetSettingWork(keyWork, bot, sql);
            var dt = sql.GetDataTable($"Select * From [Work_Job] Where mode < 10 AND keyWork = {keyWork} AND CurrentWorkID = @CurrentWorkID Order by [Level]",
                new Dictionary<string, object>() { { "@CurrentWorkID", currentWorkId } });
            var listJob = new List<JobCalc>();
            foreach (DataRow row in dt.Rows)
            {
                JobCalc job = new JobCalc();
                job.Status = (OrderStatus)(byte)row["Status"];
                job.Quantity = Convert.ToDecimal(row["Quantity"]);
                job.Price = Convert.ToDecimal(row["Price"]);
                job.Side = (OrderSide)(byte)row["Side"];
                job.Type = (OrderType)(byte)row["Type"];
                job.OrderId = Convert.ToInt64(row["OrderId"]);
                job.ClientOrderId = row["ClientOrderId"].ToString();
                job.QuantityFilled = Convert.ToDecimal(row["QuantityFilled"]);
                job.Comission1 = Convert.ToDecimal(row["Comission1"]);
                job.Comission2 = Convert.ToDecimal(row["Comission2"]);
                job.Mode = (byte)row["mode"];
                job.Symbol = row["symbol"].ToString();
                job.Level = (int)row["Level"];
                listJob.Add(job);
            }

            int rows = sql.GetScalarInt($"Select SUM(1) From [Work_Job] Where keyWork = {keyWork} AND CurrentWorkID = {currentWorkId}");
            if (rows != 0)
            {
                var firstJob = listJob.Find(t => t.Side == setting.SideNormal & t.Level == 0);
                CalcProfitAndOstatok(setting, listJob, out decimal profit, out decimal ostatok);

                var paramGrid = new Dictionary<string, object>()
                {
                    { "@Profit", profit },
                    { "@Ostatok", ostatok },
                    { "@ClientOrderId", firstJob.ClientOrderId }
                };
                sql.RunSql($"Update [Work_Job] SET [Profit] = @Profit, [Ostatok] = @Ostatok " +
                                $"Where [keyWork] = {keyWork} AND [ClientOrderId] = @ClientOrderId", paramGrid);
            }
        }

        /// <summary>
        /// Returns zeros when nothing has filled. For strateg 0, profit is in Val1 and the
        /// remainder in Val2; for 1, the reverse. Worked example for strateg 0: a normal fill of 10
        /// at 2 with Comission2 0.1, and buy-back fills of 10.4 at 1.9 with Comission1 0.05, give
        /// profit 10.35 - 10 = 0.35 and remainder 19.9 - 19.76 = 0.14.
        /// </summary>
        public static void CalcProfitAndOstatok(SettingWork setting, List<JobCalc> listJob,
            out decimal profit, out decimal ostatok)
        {
            if (!listJob.Any(x => x.QuantityFilled > 0))
            {
                profit = 0;
                ostatok = 0;
            }
            else if (setting.strateg == 0)
            {
                profit = listJob.Where(x => x.Side == setting.SideOtkup).Sum(x => x.QuantityFilled - x.Comission1) - listJob.Where(x => x.Side == setting.SideNormal).Sum(x => x.QuantityFilled);
                ostatok = listJob.Where(x => x.Side == setting.SideNormal).Sum(x => x.QuantityFilled * x.Price - x.Comission2) - listJob.Where(x => x.Side == setting.SideOtkup).Sum(x => x.QuantityFilled * x.Price);
            }
            else
            {
                profit = listJob.Where(x => x.Side == setting.SideOtkup).Sum(x => x.QuantityFilled * x.Price - x.Comission2) - listJob.Where(x => x.Side == setting.SideNormal).Sum(x => x.QuantityFilled * x.Price);
                ostatok = listJob.Where(x => x.Side == setting.SideNormal).Sum(x => x.QuantityFilled - x.Comission1) - listJob.Where(x => x.Side == setting.SideOtkup).Sum(x => x.QuantityFilled);
            }
        }

        /// <summary>
        /// Writes the settings XML through MyProg.sqlBot, not through a connection passed in.
        /// </summary>
        public static void SQLStoreSettingWork(int keyWork, SettingWork setting)
        {
            var paramGrid = new Dictionary<string, object>()
            {
                { "@xmlCurrentSetting", MyXml.ObjectToXml(setting) }
            };
            MyProg.sqlBot.RunSql($"Update [Work] Set xmlCurrentSetting = @xmlCurrentSetting Where keyWork = {keyWork}", paramGrid);
        }

        /// <summary>
        /// Places a user-sized market order on the normal side at level -1, outside the ladder
        /// numbering, then asks for a pass (the fill also does: one chain of passes takes both).
        /// </summary>
        public void UserBuySell()
        {
            if (!Zapros(CurrentSetting.ValUp, MyBot, out var kol)) return;
            if (!MyBot.GetCurrentKurs(CurrentSetting.Symbol, out var priceAsk, out var priceBid, false)) return;
            // For strateg 1 the amount entered is divided by the ask price to get the order
            // quantity. Price 0 is sent because the order type is Market.
            if (CurrentSetting.strateg == 1) kol = kol / priceAsk;
            try
            {
                kol = CurrentSetting.SVal.GetCorrectQuantity(kol);
                PlaceOrder(CurrentSetting.Symbol, sideNormal, OrderType.Market, kol, 0, TimeInForce.GoodTillCancel, -1);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }

            // A pass is requested even when placement failed, so the worker state is refreshed
            // either way.
            StartRecicle(RerunDelay, "UserBuySell");
        }

        /// <summary>
        /// Reads the balance of the given currency, proposes its Free amount in an input box
        /// limited to digits and the decimal separator, and parses the reply. It returns false on
        /// any failure or cancel.
        /// </summary>
        private static bool Zapros(string valute, IBot bot, out decimal kol)
        {
            kol = 0;
            if (!GetBirgaBalance(out var data, bot))
            {
                MessageBox.Show("Ошибка получения баланса на бирже !!!", "Внимание!!!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }

            var resBalance = data.Find(x => x.Asset == valute);
            if (resBalance == null)
            {
                MessageBox.Show("На балансе нет данной валюты", "Внимание!!!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }

            string amount = resBalance.Free.ToString();
            TextBox textBox1 = new TextBox();
            ControlTextBox goodSimbol = new ControlTextBox(textBox1, "0123456789" + System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalSeparator, 0);

            if (MyInput.InputBox("Внимание", $"Сколько хотите потратить {valute}?", ref amount, textBox1) == DialogResult.Cancel) return false;
            if (!decimal.TryParse(amount, out kol))
            {
                MessageBox.Show("Вы ввели некорректное число !!! Повторите попытку заново.", "Внимание !!!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only previews the buy-back order that the existing fills plus the entered amount would
        /// need; nothing is placed. Worked example for strateg 0: an amount of 5 with bid 2 adds 5
        /// to the Val1 sum and 10 to the Val2 sum before CalcBackForProfit.
        /// </summary>
        public void UserBuySellCalc()
        {
            if (!Zapros(CurrentSetting.ValUp, MyBot, out var kol)) return;
            if (!MyBot.GetCurrentKurs(CurrentSetting.Symbol, out var priceAsk,out var priceBid, false)) return;
            decimal kol2 = 0, kol1 = 0;
            if (CurrentSetting.strateg == 0)
            {
                kol1 = kol;
                kol2 = kol1 * priceBid;
            }
            else
            {
                kol1 = kol;
                kol2 = kol / priceAsk;
            }

            try
            {
                kol1 = CurrentSetting.SVal.GetCorrectQuantity(kol1);
                kol2 = CurrentSetting.SVal.GetCorrectQuantity(kol2);
                decimal quantityBack, priceBack;
                bool testMinNotional;
                if (CurrentSetting.strateg == 0)
                {
                    decimal sumVal1 = ListJob.Where(x => x.Side == sideNormal).Sum(x => x.QuantityFilled + x.Comission1) + kol1;
                    decimal sumVal2 = ListJob.Where(x => x.Side == sideNormal).Sum(x => x.QuantityFilled * x.Price - x.Comission2) + kol2;
                    CalcLesenka.CalcBackForProfit(CurrentSetting, SK, sumVal1, sumVal2, out quantityBack, out priceBack, out testMinNotional);
                }
                else
                {
                    decimal sumVal1 = ListJob.Where(x => x.Side == sideNormal).Sum(x => x.QuantityFilled - x.Comission1) + kol2;
                    decimal sumVal2 = ListJob.Where(x => x.Side == sideNormal).Sum(x => x.QuantityFilled * x.Price + x.Comission2) + kol1;
                    CalcLesenka.CalcBackForProfit(CurrentSetting, SK, sumVal1, sumVal2, out quantityBack, out priceBack, out testMinNotional);
                }

                MessageBox.Show($"Параметры нового откупного ордера q={quantityBack} p={priceBack}");
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }

            StartRecicle(RerunDelay, "UserBuySell");
        }

        /// <summary>
        /// Asks for confirmation and then ends the cycle without computing profit. Orders on the
        /// exchange are not cancelled here.
        /// </summary>
        public void UserReset()
        {
            if (MessageBox.Show($"Вы действительно хотите сделать сброс текущей задачи {CurrentSetting.Symbol}?", "Внимание !!!", MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.Cancel)
                return;
            StopWithoutProfit();
        }

        /// <summary>
        /// Stops the worker: the cycle counter moves on without profit, and its reload watcher and
        /// trailing stop are let go.
        /// </summary>
        private void StopWithoutProfit()
        {
            ResetWorkId(false);
            SetStatus(BotStatus.Stop);
            _wait?.StopWait();
            _wait = null;
            _trailing?.StopTrailing();
            _trailing = null;
        }

        public event EventHandler<LogTrace> TraceLog;
        public event EventHandler<WorkerTrailing.TrailingArg> TrailingUpdate;
        public event EventHandler<WorkerWait.PingArg> PingPrice;

        /// <summary>
        /// Trailing is on whenever trailingProc is positive; trailingProcUp alone does not enable
        /// it.
        /// </summary>
        private bool TrailingEnabled => CurrentSetting.trailingProc > 0;

        /// <summary>
        /// Both helpers raise TraceLog tagged with KeyWork; they differ only in the error flag.
        /// </summary>
        protected void OnTraceLog(string message)
        {
            TraceLog?.Invoke(this, new LogTrace(message, false, KeyWork));
        }

        protected void OnErrorLog(string message)
        {
            TraceLog?.Invoke(this, new LogTrace(message, true, KeyWork));
        }

        // ReSharper disable once InconsistentNaming
        public class WorkerStop
        {
            private readonly IBot _bot;

            public WorkerStop(IBot bot)
            {
                _bot = bot;
            }
        }

        /// <summary>
        /// Watches book prices for one symbol. It activates once the price reaches the target,
        /// follows the best price from there, and raises CreateOtkupMarket once when the price
        /// crosses back over a stop derived from that best price.
        /// </summary>
        public class WorkerTrailing
        {
            public event EventHandler<LogTrace> TraceLog;

            protected void OnTraceLog(string message)
            {
                TraceLog?.Invoke(this, new LogTrace(message, false, _keyWork));
            }

            protected void OnErrorLog(string message)
            {
                TraceLog?.Invoke(this, new LogTrace(message, true, _keyWork));
            }

            public event EventHandler<OtkupArgs> CreateOtkupMarket;
            public event EventHandler<TrailingArg> TrailingUpdate;

            /// <summary>
            /// Becomes true the first time the price reaches _priceActivation.
            /// </summary>
            private bool _activate;
            /// <summary>
            /// Best price seen since activation: the lowest ask for strateg 0 and the highest bid
            /// for strateg 1. It starts at the target.
            /// </summary>
            private decimal _priceActivation;

            /// <summary>
            /// Target price from the last SetParamOrder call; PriceStop measures the move from it.
            /// </summary>
            private decimal _priceStartActivation;

            private readonly IBot _bot;
            private readonly string _symbol;
            private readonly byte _strateg;
            private decimal _percentStop;
            private decimal _percentUp;
            private readonly int _keyWork;

            private decimal _quantity;
            private decimal _priceStart;

            public enum TState
            {
                waitStart,
                running,
                finish,
                cancel
            }

            public class TrailingArg
            {
                public TrailingArg(TState mode, decimal priceAct, decimal priceStop, decimal priceCur)
                {
                    _mode = mode;
                    _priceAct = priceAct;
                    _priceStop = priceStop;
                    _priceCur = priceCur;
                }

                private TState _mode;
                public TState Mode => _mode;

                private decimal _priceAct;
                public decimal PriceAct => _priceAct;

                private decimal _priceStop;
                public decimal PriceStop => _priceStop;

                private decimal _priceCur;
                public decimal PriceCur => _priceCur;
            }

            public class OtkupArgs : EventArgs
            {
                // ReSharper disable once TooManyDependencies
                public OtkupArgs(decimal price, decimal quantity)
                {
                    _price = price;
                    _quantity = quantity;
                }

                private readonly decimal _price;
                public decimal Price => _price;

                private readonly decimal _quantity;
                public decimal Quantity => _quantity;
            }

            /// <summary>
            /// Set once the stop fires. After that every price update and SetParamOrder call is
            /// ignored, so at most one market order is requested.
            /// </summary>
            private bool _send = false;

            private readonly Stopwatch _stopwatch = new Stopwatch();

            public WorkerTrailing(IBot bot, string symbol, byte strateg, decimal percentStop, decimal percentUp, int keyWork)
            {
                _bot = bot;
                _percentStop = percentStop;
                _percentUp = percentUp;
                _keyWork = keyWork;
                _strateg = strateg;
                _symbol = symbol;
                OnTraceLog($"Старт трейтинга {symbol} ps:{percentStop}");
            }

            public void SetParamPercent(decimal percentStop, decimal percentUp)
            {
                _percentStop = percentStop;
                _percentUp = percentUp;
            }

            /// <summary>
            /// Updates the target and subscribes to the book under the key "trailing". A call with
            /// the same price and quantity, or any call after firing, changes nothing.
            /// </summary>
            public void SetParamOrder(decimal curPrice, decimal quantity)
            {
                if (_send) return;
                if (_priceActivation == curPrice & _quantity == quantity) return;

                _priceStart = curPrice;
                _priceActivation = curPrice;
                _priceStartActivation = curPrice;
                _quantity = quantity;
                TrailingUpdate?.Invoke(this, new TrailingArg(TState.waitStart, _priceActivation, 0, PriceStop(_priceActivation, _priceStartActivation, _strateg, _percentStop, _percentUp)));

                OnTraceLog($"Инициализация параметров priceActivation = {curPrice} и подпись на изменения цены");

                Action<BookPrice> act = (price) =>
                {
                    if ((_symbol != price.Symbol) | _send == true) return;
                    var bestPrice = _strateg == 0 ? price.BestAskPrice : price.BestBidPrice;
                    // For strateg 0, an ask at or below the tracked price is a new best; for
                    // strateg 1, a bid at or above it. If the price is unchanged after activation,
                    // the update is skipped.
                    if ((_strateg == 0 & bestPrice <= _priceActivation) || (_strateg == 1 & bestPrice >= _priceActivation))
                    {
                        if (_activate && _priceActivation == bestPrice) return;
                        _priceActivation = bestPrice;
                        
                        // UI updates are limited to one every 350 ms. Activation and the stop
                        // check below are not throttled.
                        if (_stopwatch.Elapsed.TotalMilliseconds > 350 || !_stopwatch.IsRunning)
                        {
                            TrailingUpdate?.Invoke(this, new TrailingArg(TState.running, _priceActivation, PriceStop(_priceActivation, _priceStartActivation, _strateg, _percentStop, _percentUp), bestPrice));
                            _stopwatch.Restart();
                        }

                        if (!_activate)
                        {
                            _activate = true;
                            OnTraceLog($"Старт активации priceActivation = {_priceActivation} !!!");
                        }
                    }
                    else
                    {
                        if (_stopwatch.Elapsed.TotalMilliseconds > 350 || !_stopwatch.IsRunning)
                        {
                            TrailingUpdate?.Invoke(this, new TrailingArg(_activate ? TState.running : TState.waitStart, _priceActivation, PriceStop(_priceActivation, _priceStartActivation, _strateg, _percentStop, _percentUp), bestPrice));
                            _stopwatch.Restart();
                        }
                    }

                    if (!_activate) return; // если не активирован ждем дальше

                    var priceStop = PriceStop(_priceActivation, _priceStartActivation, _strateg, _percentStop, _percentUp);

                    // The stop is crossed when the ask rises to the stop (strateg 0) or the bid
                    // falls to it (strateg 1).
                    if ((_strateg == 0 & bestPrice >= priceStop) || (_strateg == 1 & bestPrice <= priceStop))
                    {
                        TrailingUpdate?.Invoke(this, new TrailingArg(TState.finish, bestPrice, priceStop, bestPrice));
                        OnTraceLog($"Цена хуже - откупаемся priceCurrent={bestPrice}/priceStop={priceStop}/priceStart={_priceStart}/priceMinMax{_priceActivation}/%UP={Lesenka.Raznica(_priceStart, _priceActivation)}");
                        if (_send)
                        {
                            return;
                        }

                        // _send is set and the subscription stopped before the event is raised, so
                        // a late book update cannot raise it a second time.
                        _send = true; // другие цены не принимать, ждать полного срабатывания
                        StopTrailing();
                        CreateOtkupMarket?.Invoke(this, new OtkupArgs(0, _quantity));
                    }
                };
                _bot.SubscribeBook(_symbol, _keyWork, "trailing", act);
            }

            /// <summary>
            /// Unsubscribes the "trailing" book feed and sends a cancel state with zero prices so
            /// the display clears.
            /// </summary>
            public void StopTrailing()
            {
                _bot.UnSubscribeBook(_symbol, _keyWork, "trailing");
                TrailingUpdate?.Invoke(this, new TrailingArg(TState.cancel, 0,0,0));
            }

            /// <summary>
            /// The stop sits percentStop + percentAdd percent beyond the current activation price.
            /// percentAdd is percentUp once Lesenka.Raznica of the start and current prices exceeds
            /// twice percentUp, otherwise half of that value. Worked example: a value of 1.0 with
            /// percentUp 0.3 and percentStop 0.5 at 100 for strateg 0 gives 100 × 1.008 = 100.8.
            /// </summary>
            private static decimal PriceStop(decimal currActivation, decimal startActivation, int strateg, decimal percentStop, decimal percentUp)
            {
                decimal percentAdd;
                if (Lesenka.Raznica(startActivation, currActivation) > percentUp * 2) percentAdd = percentUp;
                else percentAdd = Lesenka.Raznica(startActivation, currActivation) / 2; // долой в два раза больше зелени (страхуемся чтобы не выскочил в зеленку)

                return currActivation * (1 + (strateg == 0 ? 1 : -1) * (percentStop + percentAdd) / 100);
            }
        }

        /// <summary>
        /// Watches an untouched ladder. When the best price moves past the reload price derived
        /// from the first order, it leaves the wait state and raises RestartOrder once; StartWork
        /// reads Mode to decide whether to restart the cycle.
        /// </summary>
        public class WorkerWait
        {
            public event EventHandler<LogTrace> TraceLog;

            protected void OnTraceLog(string message)
            {
                TraceLog?.Invoke(this, new LogTrace(message, false, _keyWork));
            }

            protected void OnErrorLog(string message)
            {
                TraceLog?.Invoke(this, new LogTrace(message, true, _keyWork));
            }

            public enum WState
            {
                wait,
                manualReload,
                autoReload
            }

            public class PingArg
            {
                // ReSharper disable once TooManyDependencies
                public PingArg(decimal curPrice, decimal priceReload)
                {
                    _curPrice = curPrice;
                    _priceReload = priceReload;
                }

                private readonly decimal _curPrice;
                private readonly decimal _priceReload;

                public decimal CurPrice => _curPrice;

                public decimal PriceReload => _priceReload;
            }

            public event EventHandler<string> RestartOrder;
            public event EventHandler<PingArg> PingPrice;

            private readonly IBot _bot;
            private readonly SettingWork _cfg;
            private readonly int _keyWork;

            /// <summary>
            /// StartWork reads this field: any value other than wait makes the next pass close and
            /// restart the ladder.
            /// </summary>
            public WState Mode;

            private readonly Stopwatch _stopwatch = new Stopwatch();

            public WorkerWait(IBot bot, decimal firstJobPrice, SettingWork cfg, int keyWork)
            {
                Dbg dbg = new Dbg(firstJobPrice, cfg);
                try
                {
                    _stopwatch.Start();
                    _cfg = cfg;
                    _keyWork = keyWork;
                    _bot = bot;
                    Mode = WState.wait;
                    // Worked example: strateg 0 with a first price of 100, firstStep 0.2 and
                    // reload 1 gives priceNext 100 / 1.002 ≈ 99.80 and priceReload ≈ 99.80 × 0.99
                    // ≈ 98.80, rounded by GetCorrectPrice.
                    decimal priceNext = firstJobPrice / (1 + (_cfg.strateg == 0 ? 1 : -1) * _cfg.firstStep / 100); // 0.2 -> 0.98 = 1/(1-0.002) 1 -> 0.99(1/(1-0.01))
                    var priceReload = _cfg.SVal.GetCorrectPrice(priceNext * (1 + (_cfg.strateg == 0 ? -1 : 1) * _cfg.reload / 100));

                    Dbg.StatLog.Info($"Запуск {_cfg.Symbol} на сканирование цены");

                    Action<BookPrice> act = (price) =>
                    {
                        try
                        {
                            // After the first trigger Mode is no longer wait, so later updates do
                            // nothing even if they arrive before the unsubscribe takes effect.
                            if (Mode != WState.wait) return;
                            var curPrice = _cfg.strateg == 0 ? price.BestBidPrice : price.BestAskPrice;
                            if (_stopwatch.Elapsed.TotalMilliseconds > 1500 || !_stopwatch.IsRunning)
                            {
                                PingPrice?.Invoke(this, new PingArg(curPrice, priceReload));
                                _stopwatch.Restart();
                            }
                            if ((_cfg.strateg == 0 & priceReload > curPrice) || (_cfg.strateg == 1 & priceReload < curPrice))
                            {
                                OnTraceLog("Цена убежала! Переставляю ордера.");
                                OnRestartOrder(WState.autoReload);
                            }
                        }
                        catch (Exception e)
                        {
                            dbg.SendLogExept(e);
                        }
                    };
                    bot.SubscribeBook(_cfg.Symbol, _keyWork, "wait", act);

                    bot.GetCurrentKurs(_cfg.Symbol, out var priceAsk, out var priceBid, false);
                    // The current price is checked straight away, so a price already past the
                    // reload level triggers without waiting for a book update.
                    act(new BookPrice() { BestBidPrice = priceBid, BestAskPrice = priceAsk, Symbol = _cfg.Symbol });
                }
                catch (Exception e)
                {
                    dbg.SendLogExept(e);
                }
            }

            /// <summary>
            /// Mode is set before the subscription is stopped and the event raised, so the pass
            /// started by RestartOrder already sees the new mode.
            /// </summary>
            private void OnRestartOrder(WState mode)
            {
                Mode = mode;
                StopWait();
                RestartOrder?.Invoke(this, mode.ToString());
            }

            /// <summary>
            /// Unsubscribes the "wait" book feed and sends a zero ping so the display clears.
            /// </summary>
            public void StopWait()
            {
                _bot.UnSubscribeBook(_cfg.Symbol, _keyWork, "wait");
                PingPrice?.Invoke(this, new PingArg(0, 0));
            }

            /// <summary>
            /// ручное переставление ордеров по текущей цене
            /// </summary>
            public void ManualReload()
            {
                OnTraceLog("Пользователь нажал переставить ордера.");
                OnRestartOrder(WState.manualReload);
            }
        }
    }
}
