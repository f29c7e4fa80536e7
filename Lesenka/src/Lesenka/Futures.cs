/*
 * Sends USDT-margined market orders to Binance futures through a bot built in the constructor,
 * doing the network work on a thread-pool task so callers return at once. Each MyPlace call sets
 * the symbol's leverage, may send an extra order, then sends the main order and saves the exchange
 * response as XML. The _place flag links successive calls: it becomes true after a main order
 * succeeds and is cleared by Stop, and while it is true each call sends the order twice. Demoregim
 * can switch sending off entirely. Errors go to the log and the ErrorSWC event.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Binance.Net.Objects.Futures.FuturesData;
using CryptoExchange.Net.Authentication;
using CryptoExchange.Net.Objects;
using Lesenka.Bot;
using Microsoft.Win32;
using TypeLib;

namespace Lesenka
{
    /// <summary>
    /// Создает ордера на фьючерсы Binance
    /// </summary>
    public class Futures
    {
        /// <summary>
        /// Raised with a text description just before each PlaceOrder request, on the background
        /// task.
        /// </summary>
        public EventHandler<string> StartSendOrder;

        public EventHandler<string> ErrorSWC;

        private readonly BotBinance _botBinance;
        /// <summary>
        /// Set by Demoregim; when true, MyPlace logs and returns before any exchange call.
        /// </summary>
        private bool _demoRegim;
        /// <summary>
        /// Set true after a main order succeeds and false by Stop; while true, the next MyPlace
        /// first sends an extra market order.
        /// </summary>
        private bool _place;
        private readonly Form _form;

        /// <summary>
        /// конструктор создает бота
        /// </summary>
        public Futures(Form form)
        {
            _form = form;
            // The cast throws if the factory returns a bot of another type for the Binance key.
            _botBinance = (BotBinance)BotCreate.CreateBot((int)KeyBirga.Binance, _form);
        }

  
        /// <summary>
        /// Послал ордер на бинанс, запускается асинхронно
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="quantity"></param>
        /// <param name="side"></param>
        /// <param name="leverage"></param>
        public void MyPlace(string symbol, decimal quantity, OrderSide side,int leverage)
        {
            // Runs on the thread pool, so the calling form handler is not blocked by the REST
            // calls; results come back only through events and the log.
            Task.Run((() =>
            {
                try
                {
                    if (_demoRegim)
                    {
                        Dbg.StatLog.Error("Включен деморежим, отправка на бинанс команды отменена");
                        return;
                    }

                    // One id per call; the extra order derives its own id from it with a suffix.
                    string clientOrderId = Worker.GetSalt();
                    Dbg.StatLog.Error($"Создаю ордер {side} {clientOrderId}");

                    // Leverage is set on the symbol before ordering; a failure is reported but
                    // does not stop the orders from being sent.
                    var resultLeverage = _botBinance.Client.FuturesUsdt.ChangeInitialLeverage(symbol, leverage);
                    if (!resultLeverage.Success)
                    {
                        var message = $"LeverageError {side}: {resultLeverage.Error.Message}";
                        Dbg.StatLog.Error(message);
                        ErrorSWC?.Invoke(this, message);
                    }

                    // Example: after a successful buy of 0.5, a following sell of 0.5 sends two
                    // sell market orders of 0.5 each, the first with the suffixed id. If that
                    // first order fails, the failure is reported and the second is still sent.
                    if (_place)
                    {
                        StartSendOrder?.Invoke(this, $"PlaceOrder {symbol} {side} {quantity}");
                        var resultMarketFirst = _botBinance.Client.FuturesUsdt.Order.PlaceOrder(
                            symbol,
                            BotBinance.ToBinanceOrderSide(side),
                            BotBinance.ToBinanceOrderType(OrderType.Market),
                            quantity, Binance.Net.Enums.PositionSide.Both,
                            null, null, null,
                            clientOrderId + "c", // an id of its own: the exchange refuses one it has had
                            null, null, null, null, null,
                            Binance.Net.Enums.OrderResponseType.Result
                        );
                        if (!resultMarketFirst.Success)
                        {
                            var message = $"PlaceError {side}: {resultMarketFirst.Error.Message}";
                            Dbg.StatLog.Error(message);
                            ErrorSWC?.Invoke(this,message);
                        }
                        else
                            MyXml.ObjectToFileXml(System.Windows.Forms.Application.StartupPath + $@"\OrderFutures\PlaceOrder{resultMarketFirst.Data.OrderId}.xml", resultMarketFirst.Data);
                    }

                    StartSendOrder?.Invoke(this, $"PlaceOrder {symbol} {side} {quantity}");
                    var resultMarket = _botBinance.Client.FuturesUsdt.Order.PlaceOrder(
                        symbol,
                        BotBinance.ToBinanceOrderSide(side),
                        BotBinance.ToBinanceOrderType(OrderType.Market),
                        quantity, Binance.Net.Enums.PositionSide.Both,
                        null, null, null,
                        clientOrderId,
                        null, null, null, null, null,
                        Binance.Net.Enums.OrderResponseType.Result
                    );
                    // Only a failed main order returns early, and it leaves _place unchanged.
                    if (!resultMarket.Success)
                    {
                        var message = $"PlaceError {side}: {resultMarket.Error.Message}";
                        Dbg.StatLog.Error(message);
                        ErrorSWC?.Invoke(this, message);
                        return;
                    }
                    // The response is stored per exchange order id in the OrderFutures folder of
                    // the startup path. _place is set only after this write, because a throwing
                    // write jumps to the catch.
                    MyXml.ObjectToFileXml(System.Windows.Forms.Application.StartupPath + $@"\OrderFutures\PlaceOrder{resultMarket.Data.OrderId}.xml", resultMarket.Data);
                    _place = true;
                }
                catch (AggregateException e)
                {
                    Dbg.StatLog.Error($"Err0 {side}" + e.Message);
                    // Each inner exception is forwarded to ErrorSWC through InvokeEx on the form;
                    // exceptions of other types are only logged and raise no event.
                    foreach (var exception in e.InnerExceptions)
                    {
                        Dbg.StatLog.Error(exception.Message);

                        SQLConnectWait.InvokeEx(_form, () =>
                        {
                            ErrorSWC?.Invoke(this, exception.Message);
                        });
                    }
                }
                catch (Exception e)
                {
                    Dbg.StatLog.Error($"Err1 {side}" + e.Message);
                }
            }));
        }

        /// <summary>
        /// Отменяет все ордера по символу фьючерса
        /// </summary>
        private bool CloseOrder(Order order)
        {
            // A null order counts as nothing to close, so the method returns true.
            if (order == null) return true;
            Dbg.StatLog.Error($"Закрываю позицию {order.Symbol} OrderId={order.OrderId} ClientOrderId={order.ClientOrderId}");
            try
            {
                // Cancels every open order on the order's symbol, not only this one, since only
                // its Symbol is passed.
                var resultClose = _botBinance.Client.FuturesUsdt.Order.CancelAllOrders(order.Symbol);


                if (!resultClose.Success)
                {
                    Dbg.StatLog.Error("Вывожу ошибку !");
                    SQLConnectWait.InvokeEx(_form, () =>
                    {
                        var mess = "Cancel error:" + resultClose.Error.Message;
                        Dbg.StatLog.Error(mess);
                        ErrorSWC?.Invoke(this, mess);
                    });
                    order = null;
                    return false;
                }

                // After a successful cancel, the calling thread pauses for one second before
                // success is reported.
                System.Threading.Thread.Sleep(1000);
                Dbg.StatLog.Error($"Успешно закрыто {order.Symbol}");
                return true;
            }
            catch (Exception e)
            {
                // Prefers the inner exception's message, so a wrapped error reports its cause.
                var mess = e.InnerException?.Message ?? e.Message;
                Dbg.StatLog.Error($"{mess}");

                SQLConnectWait.InvokeEx(_form, () =>
                {
                    ErrorSWC?.Invoke(this, mess);
                });
                return false;
            }
        }

        /// <summary>
        /// Clearing _place makes the next MyPlace send only the single main order.
        /// </summary>
        public void Stop() => _place = false;
        public void Demoregim(bool onDemoRegim) => _demoRegim = onDemoRegim;

    }
}
