/*
 * Adapts the HitBTC exchange client library to the bot interface. Orders are placed, cancelled and
 * listed over an authenticated trading socket, order history and tickers come over REST, and best
 * bid and ask prices arrive over a public ticker socket. The constructor builds two REST clients
 * and two socket clients for either demo or live endpoints, then loads the symbol settings from an
 * XML file in the startup folder, or fetches and writes that file if it is absent. Ticker
 * callbacks update the static BookPrices list and raise BookPriceUpdate, which GetCurrentKurs and
 * the SubscribeBook handlers both consume. StartUserStream runs an endless background loop that
 * rebuilds the order and ticker subscriptions whenever the BTCUSD price goes stale, and raises
 * Reconnect after each rebuild.
 */
using CryptoExchange.Net.Authentication;
using HitBTC.Net;
using HitBTC.Net.Objects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using TypeLib;
using static TypeLib.ExtensionMethods;
using static Lesenka.Bot.SettingSymbolExchange;

namespace Lesenka.Bot.Hitbtc
{
    using Lesenka = global::Lesenka;
    /// <summary>
    /// Implements IBot and IDisposable; the static ExchangeInfo and BookPrices further down are
    /// shared by every instance in the process.
    /// </summary>
    public class BotHitbtc : Lesenka.Bot.IBot, IDisposable
    {
        /// <summary>
        /// Carries both traces and errors: OnTraceLog sends the LogTrace flag as false and
        /// OnErrorLog sends it as true, and keyWork is passed through unchanged.
        /// </summary>
        public event EventHandler<LogTrace> TraceLog;  // костыль он ничего не возвращает, возврат через OrderUpdate
        protected virtual void OnTraceLog(string message, int keyWork)
        {
            TraceLog?.Invoke(this, new LogTrace(message, false, keyWork));
        }
        protected virtual void OnErrorLog(string message, int keyWork)
        {
            TraceLog?.Invoke(this, new LogTrace(message, true, keyWork));
        }

        /// <summary>
        /// Client serves the order history lookup in GetOrderSpot and ClientData serves ticker
        /// requests in GetCurrentKurs; both get identical credentials and base address, and both
        /// stay null if the constructor's try block fails.
        /// </summary>
        public readonly HitBTCClient Client;
        public readonly HitBTCClient ClientData;
        /// <summary>
        /// _socketClient carries order placement, cancel, balance and active-order calls plus the
        /// order subscription; _socketClientData carries the public ticker subscriptions.
        /// </summary>
        private HitBTCSocketClient _socketClient = null;
        private HitBTCSocketClient _socketClientData = null;

        /// <summary>
        /// Raised at the end of each subscription rebuild in StartUserStream, including the first
        /// one.
        /// </summary>
        public event EventHandler<EventArgs> Reconnect;
        /// <summary>
        /// Raised for each message of the order subscription, converted through ToOrderUpdate.
        /// </summary>
        public event EventHandler<Lesenka.Bot.Order> OrderUpdate;
        /// <summary>
        /// Raised for every ticker message of every subscribed symbol after the shared BookPrice
        /// has been updated, so handlers must filter by symbol themselves.
        /// </summary>
        public event EventHandler<Lesenka.Bot.BookPrice> BookPriceUpdate;


        /// <summary>
        /// Client creation failures are logged and shown in a message box, but construction goes on
        /// with the symbol catalogue, leaving the clients null.
        /// </summary>
        public BotHitbtc(string apiKey, string secretKey, bool demo = false)
        {
            _symbolList = new List<string>();
            var dbg = new Dbg(null);

            try
            {
                var restUrl = "https://api.hitbtc.com/api/2";
                var publicSocketUrl = "wss://api.hitbtc.com/api/2/ws/public";
                var tradingSocketUrl = "wss://api.hitbtc.com/api/2/ws/trading";
                // Live endpoints are the default; demo swaps all three addresses to the demo host.
                if (demo)
                {
                    restUrl = "https://api.demo.hitbtc.com/api/2";
                    publicSocketUrl = "wss://api.demo.hitbtc.com/api/2/ws/public";
                    tradingSocketUrl = "wss://api.demo.hitbtc.com/api/2/ws/trading";
                }

                Client = new HitBTCClient(new HitBTC.Net.Objects.HitBTCClientOptions() { ApiCredentials = new ApiCredentials(apiKey, secretKey), BaseAddress = restUrl });
                ClientData = new HitBTCClient(new HitBTC.Net.Objects.HitBTCClientOptions() { ApiCredentials = new ApiCredentials(apiKey, secretKey), BaseAddress = restUrl });

                _socketClientData = new HitBTCSocketClient(new HitBTC.Net.HitBTCSocketClientOptions() { ApiCredentials = new ApiCredentials(apiKey, secretKey), BaseAddress = publicSocketUrl });
                _socketClient = new HitBTCSocketClient(new HitBTC.Net.HitBTCSocketClientOptions() { ApiCredentials = new ApiCredentials(apiKey, secretKey), BaseAddress = tradingSocketUrl });
            }
            catch (Exception ex)
            {
                dbg.SendLogExept(ex);
                MessageBox.Show(ex.Message);
            }

            // The catalogue file lives beside the executable; when it is missing it is built from
            // the exchange's symbol list, otherwise it is loaded.
            var fileName = string.Format(@"{0}\HitbtcExchangeInfo.xml", Application.StartupPath);
            if (!System.IO.File.Exists(fileName))
            {
                // This temporary client leaves BaseAddress at the options default, unlike Client
                // and ClientData, and is disposed once the catalogue is built.
                using (var client = new HitBTC.Net.HitBTCClient(new HitBTC.Net.Objects.HitBTCClientOptions() { ApiCredentials = new ApiCredentials(apiKey, secretKey) }))
                {
                    var symbols = client.GetSymbols();
                    if (symbols.Success)
                    {
                        foreach (var item in symbols.Data)
                        {
                            // The exchange gives one quantity increment and one tick size, so each
                            // fills two settings. For example, an increment of 0.001 becomes both
                            // StepSize and MinQuantity, and a tick of 0.01 becomes both MinPrice
                            // and TickSize.
                            var s = new SettingSymbolExchange();
                            s.Symbol = item.Id;
                            s.LotSizeFilter = new SymbolLotSizeFilter()
                            {
                                StepSize = item.QuantityIncrement,
                                MinQuantity = item.QuantityIncrement
                            };

                            s.PriceFilter = new SymbolPriceFilter()
                            {
                                MinPrice = item.TickSize,
                                TickSize = item.TickSize
                            };
                            // Entries are appended to the static ExchangeInfo.
                            ExchangeInfo.ListSymbol.Add(s);
                        }
                        // The file is written only after a successful fetch; on failure nothing is
                        // written, so the next construction tries the fetch again.
                        TypeLib.MyXml.ObjectToFileXml(fileName, ExchangeInfo);
                    }
                    else
                    {
                        if (symbols.Error != null)
                            MessageBox.Show(symbols.Error.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
            else
            {
                var ok = false;
                ExchangeInfo = MyXml.ObjectFromFileXml<SettingSumbol>(fileName, out ok);
                // A file that fails to load is deleted, so the next construction rebuilds it from
                // the exchange.
                if (!ok)
                {
                    MessageBox.Show(string.Format("Ошибка загрузки справочника {0}", fileName), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    System.IO.File.Delete(fileName);
                }
            }
        }

        private readonly List<string> _symbolList;

        /// <summary>
        /// Отмена
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="orderId"></param>
        /// <param name="clientOrderId"></param>
        /// <returns></returns>
        public Order CancelOrderSpot(string symbol, long orderId, string clientOrderId)
        {
            // Cancellation is keyed on clientOrderId alone over the trading socket; a returned
            // error becomes an exception with its code and message, so callers see no false-style
            // result.
            var r = _socketClient.CancelOrder(clientOrderId);
            if (r.Error != null)
                throw new Exception($"Hitbtc CancelOrder error clientOrderId={clientOrderId}  ErrorNum: {r.Error.Code} ErrorText: {r.Error.Message}");

            // The order is rebuilt from the exchange's reply, so Status and QuantityFilled reflect
            // the state after cancellation.
            var order = new Order();
            order.Price = r.Data.Price;
            order.Quantity = r.Data.Quantity;
            order.Side = FromHitbtcOrderSide(r.Data.Side);
            order.Symbol = r.Data.Symbol;
            order.OrderId = r.Data.Id;
            order.ClientOrderId = r.Data.ClientOrderId;

            order.TimeInForce = FromHitbtcTimeInForce(r.Data.TimeInForce);
            order.CreateTime = r.Data.CreatedAt;
            order.Type = FromHitbtcOrderType(r.Data.OrderType);

            order.QuantityFilled = r.Data.CumulativeQuantity;
            order.Status = FromHitbtcOrderStatus(r.Data.Status);

            return order;
        }

        /// <summary>
        /// The null-conditional calls cover the constructor path where client creation threw.
        /// </summary>
        public void Dispose()
        {
            Client?.Dispose();
            _socketClient?.Dispose();
        }

        /// <summary>
        /// уточнение курса
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="askPrice"></param>
        /// <param name="bidPrice"></param>
        /// <returns></returns>
        public bool GetCurrentKurs(string symbol, out decimal askPrice, out decimal bidPrice, bool exception)
        {
           // !!!!!!!!!!!!!!! HITBTC один инструмент BTCUSD вместо BTCUSDT

            var dbg = new Dbg(symbol, exception);
            // Both outputs are zeroed first, so a false result always leaves 0 in them.
            bidPrice = 0;
            askPrice = 0;
            try
            {
                if (symbol == "BTCUSDT") symbol = "BTCUSD";

                // A cached price from the ticker stream wins. Only on a miss is a ticker
                // subscription started and a REST ticker fetched. For example, the first call for
                // a new symbol goes to REST, and later calls read BookPrices once a ticker message
                // has arrived.
                var t = BotHitbtc.BookPrices.Find(x => x.Symbol == symbol);
                if (t != null)
                {
                    bidPrice = t.BestBidPrice;
                    askPrice = t.BestAskPrice;
                    return true;
                }

                SubscribeBookPrice(_socketClientData, symbol);

                var tickerPriceResult = ClientData.GetTicker(symbol);
                if (tickerPriceResult.Success)
                {
                    bidPrice = tickerPriceResult.Data.Bid.Value;
                    askPrice = tickerPriceResult.Data.Ask.Value;
                    return true;
                }
                else
                {
                    // The error is raised as an error trace and then thrown, so the catch below
                    // logs it again and either rethrows or returns false according to the
                    // exception flag.
                    TraceLog?.Invoke(this, new LogTrace(tickerPriceResult.Error.Message, true, 0));
                    throw new Exception(string.Format("Error client.Spot.Market.Get24HPrice({0}) ErrorCode: {1} ErrorMessage: {2}",
                       symbol, tickerPriceResult.Error.Code, tickerPriceResult.Error.Message));
                }
            }
            catch (Exception ex)
            {
                dbg.SendLogExept(ex);
                // A bare throw keeps the original stack for callers that asked for exceptions.
                if (exception) throw;
                return false;
            }
        }

        /// <summary>
        /// Returns the midpoint of ask and bid; with ask 101 and bid 99, mediumPrice is 100. The
        /// inner call passes exception=false, so failures come back as false rather than thrown.
        /// </summary>
        public bool GetCurrentKurs(string symbol, out decimal mediumPrice)
        {
            var dbg = new Dbg(symbol);
            mediumPrice = 0;
            try
            {
                decimal askPrice, bidPrice;
                if (!this.GetCurrentKurs(symbol, out askPrice, out bidPrice, false)) return false;

                mediumPrice = (askPrice + bidPrice) / 2;
                return true;
            }
            catch (Exception ex)
            {
                dbg.SendLogExept(ex);
                return false;
            }
        }

        public bool GetBalance(out List<Balance> balanse)
        {
            var dbg = new Dbg(null);
            balanse = new List<Balance>();
            try
            {
                // Available maps to Free and Reserved maps to Locked. The method returns false
                // when the call is unsuccessful or throws, and in both cases the list stays empty.
                var res = this._socketClient.GetTradingBalances();
                if (res.Success)
                {
                    foreach (var item in res.Data)
                    {
                        var b = new Balance() { Asset = item.Currency, Free = item.Available, Locked = item.Reserved };
                        balanse.Add(b);
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                dbg.SendLogExept(ex);
            }

            return false;
        }

        public bool GetOpenOrders(out List<Order> orders)
        {
            var dbg = new Dbg();
            orders = new List<Order>();
            try
            {
                // Success is not checked; if Data is null, the foreach throws and the catch
                // returns false.
                var r = _socketClient.GetActiveOrders();
                foreach (var ord in r.Data)
                {
                    // FromHitbtcOrder leaves QuantityFilled and ExecutionType at their defaults on
                    // these orders.
                    orders.Add(this.FromHitbtcOrder(ord));
                }

                return true;
            }
            catch (Exception ex)
            {
                dbg.SendLogExept(ex);
                return false;
            }
        }

        /// <summary>
        /// Кэш для ордеров
        /// </summary>
        /// <param name="orders"></param>
        public void SetMyOrders(List<Order> orders)
        {
            // пустышка реализовано в streem
        }

        public void ClearExchangeInfo()
        {
            // пустышка
        }

        /// <summary>
        /// Returns a new object with fixed values on every call, whatever the symbol.
        /// </summary>
        public SettingKomsa GetSettingKomsa(string symbol)
        {
            var kom = new SettingKomsa();
            kom.Buy1 = -1m;
            kom.Buy2 = 0m;
            kom.Sell1 = -1m;
            kom.Sell2 = 0m;
            return kom;
        }

        public Order GetOrderSpot(string symbol, long orderId, string clientOrderId)
        {
            // Active orders are searched first by exchange id and symbol; only on a miss does it
            // fall back to the REST history filtered by symbol and client order id, matched again
            // by id and symbol.
            var opens = _socketClient.GetActiveOrders();
            var r = opens.Data.Where(a => a.Id == orderId && a.Symbol == symbol);
            if (r.Count() != 0) return ToOrderUpdate(r.First());


            var hist = Client.GetHistoryOrders(new HitBTC.Net.Filters.HistoryOrderRequestFilter() { Symbol = symbol, ClientOrderId = clientOrderId });
            r = hist.Data.Where(a => a.Id == orderId && a.Symbol == symbol);
            if (r.Count() != 0) return ToOrderUpdate(r.First());

            // Reached when the order is in neither list; every lookup failure surfaces as an
            // exception.
            throw new Exception("HitBTCTimeInForce fromTimeInForce");
        }

        public SettingSymbolExchange GetSettingSymbol(string symbol)
        {
            // Returns null when the symbol is not in the catalogue.
            return ExchangeInfo.ListSymbol.Find(x => x.Symbol == symbol);
        }

        /// <summary>
        /// Replaces an existing entry at the same index, or appends a new one, then deletes and
        /// rewrites the whole catalogue file so it matches memory.
        /// </summary>
        public void StoreSettingSymbol(SettingSymbolExchange cfg)
        {
            var t = ExchangeInfo.ListSymbol.Find(x => x.Symbol == cfg.Symbol);
            if (t == null)
                ExchangeInfo.ListSymbol.Add(cfg);
            else
                ExchangeInfo.ListSymbol[ExchangeInfo.ListSymbol.IndexOf(t)] = cfg;

            var fileName = string.Format(@"{0}\HitbtcExchangeInfo.xml", Application.StartupPath);
            System.IO.File.Delete(fileName);
            TypeLib.MyXml.ObjectToFileXml(fileName, ExchangeInfo);
        }

        public string GetNameUSD()
        {
            // !!!!!!!!!!!!!!! HITBTC не используется. там таких валют нет. есть только "USD"
            return "USD";
        }

        /// <summary>
        /// Converts to the exchange enum before sending. GoodTillCrossing and any unlisted value
        /// throw NotImplementedException, so PlaceOrderSpot fails before anything goes on the wire.
        /// </summary>
        private HitBTC.Net.Enum.HitBTCTimeInForce ToHitbtcTimeInForce(Lesenka.Bot.TimeInForce timeInForce)
        {
            switch (timeInForce)
            {
                case Lesenka.Bot.TimeInForce.GoodTillCancel:
                    return HitBTC.Net.Enum.HitBTCTimeInForce.GTC;
                case Lesenka.Bot.TimeInForce.ImmediateOrCancel:
                    return HitBTC.Net.Enum.HitBTCTimeInForce.IOC;
                case Lesenka.Bot.TimeInForce.FillOrKill:
                    return HitBTC.Net.Enum.HitBTCTimeInForce.FOK;
                case Lesenka.Bot.TimeInForce.GoodTillCrossing:
                    throw new NotImplementedException("HitBTCTimeInForce GoodTillCrossing");
                case Lesenka.Bot.TimeInForce.GoodTillExpiredOrCanceled:
                    return HitBTC.Net.Enum.HitBTCTimeInForce.GTD;
                default:
                    throw new NotImplementedException("HitBTCTimeInForce fromTimeInForce");
            }
        }

        /// <summary>
        /// Same mapping as FromHitbtcTimeInForce, but it throws NotImplementedException on other
        /// values; PlaceOrderSpot uses this one.
        /// </summary>
        private Lesenka.Bot.TimeInForce fromHitBTCTimeInForce(HitBTC.Net.Enum.HitBTCTimeInForce timeInForce)
        {
            switch (timeInForce)
            {
                case HitBTC.Net.Enum.HitBTCTimeInForce.GTC:
                    return Lesenka.Bot.TimeInForce.GoodTillCancel;
                case HitBTC.Net.Enum.HitBTCTimeInForce.IOC:
                    return Lesenka.Bot.TimeInForce.ImmediateOrCancel;
                case HitBTC.Net.Enum.HitBTCTimeInForce.FOK:
                    return Lesenka.Bot.TimeInForce.FillOrKill;
                case HitBTC.Net.Enum.HitBTCTimeInForce.GTD:
                    return Lesenka.Bot.TimeInForce.GoodTillExpiredOrCanceled;
                default:
                    throw new NotImplementedException("TimeInForce fromHitBTCTimeInForce");
            }

        }

        /// <summary>
        /// Only Buy and Sell exist on both sides; any other value throws before an order is sent.
        /// </summary>
        private HitBTC.Net.Enum.HitBTCSide ToHitbtcSide(Lesenka.Bot.OrderSide side)
        {
            switch (side)
            {
                case Lesenka.Bot.OrderSide.Buy:
                    return HitBTC.Net.Enum.HitBTCSide.Buy;
                case Lesenka.Bot.OrderSide.Sell:
                    return HitBTC.Net.Enum.HitBTCSide.Sell;
                default:
                    throw new NotImplementedException("HitBTCSide fromSide");
            }
        }

        /// <summary>
        /// Reverse of ToHitbtcSide and used when reading PlaceOrderSpot's reply.
        /// </summary>
        private Lesenka.Bot.OrderSide fromHitBTCSide(HitBTC.Net.Enum.HitBTCSide side)
        {
            switch (side)
            {
                case HitBTC.Net.Enum.HitBTCSide.Buy:
                    return Lesenka.Bot.OrderSide.Buy;
                case HitBTC.Net.Enum.HitBTCSide.Sell:
                    return Lesenka.Bot.OrderSide.Sell;
                default:
                    throw new NotImplementedException("OrderSide fromHitBTCSide");
            }
        }

        /// <summary>
        /// Only Limit and Market can be sent, so placing a stop-market order throws here.
        /// </summary>
        private HitBTC.Net.Enum.HitBTCOrderType ToHitbtcOrderType(Lesenka.Bot.OrderType type)
        {
            switch (type)
            {
                case Lesenka.Bot.OrderType.Limit:
                    return HitBTC.Net.Enum.HitBTCOrderType.Limit;
                case Lesenka.Bot.OrderType.Market:
                    return HitBTC.Net.Enum.HitBTCOrderType.Market;
                default:
                    throw new NotImplementedException("HitBTCOrderType fromType");
            }
        }

        /// <summary>
        /// Unlike ToHitbtcOrderType, this one also accepts StopMarket, so stop orders reported by
        /// the exchange still convert.
        /// </summary>
        private Lesenka.Bot.OrderType fromHitBTCOrderType(HitBTC.Net.Enum.HitBTCOrderType type)
        {
            switch (type)
            {
                case HitBTC.Net.Enum.HitBTCOrderType.Limit:
                    return OrderType.Limit;
                case HitBTC.Net.Enum.HitBTCOrderType.Market:
                    return OrderType.Market;
                case HitBTC.Net.Enum.HitBTCOrderType.StopMarket:
                    return OrderType.StopMarket;

                default:
                    throw new NotImplementedException("OrderType fromHitBTCOrderType");
            }
        }

        public Order PlaceOrderSpot(string symbol, Lesenka.Bot.OrderSide side, Lesenka.Bot.OrderType type, decimal quantity, string clientOrderId, decimal price, Lesenka.Bot.TimeInForce timeInForce)
        {
            // All three enum conversions run as arguments before the socket call, so an unmapped
            // side, type or time-in-force throws without contacting the exchange.
            var r = _socketClient.PlaceOrder(clientOrderId, symbol, ToHitbtcSide(side), ToHitbtcOrderType(type), price, quantity, 0, ToHitbtcTimeInForce(timeInForce));
            if (r.Error != null)
                throw new Exception(string.Format("PlaceOrder Error {0} {1} price={2} quantity={3} ErrorNum: {4} ErrorText: {5}",
                    symbol, side, price, quantity, r.Error.Code, r.Error.Message));

            // The result comes from the exchange's reply, so the price, quantity and status are
            // those the exchange accepted.
            var order = new Lesenka.Bot.Order()
            {
                Price = r.Data.Price,
                Quantity = r.Data.Quantity,
                Side = fromHitBTCSide(r.Data.Side),
                Symbol = r.Data.Symbol,
                OrderId = r.Data.Id,
                ClientOrderId = r.Data.ClientOrderId,
                TimeInForce = fromHitBTCTimeInForce(r.Data.TimeInForce),
                CreateTime = r.Data.CreatedAt,
                Type = fromHitBTCOrderType(r.Data.OrderType),
                QuantityFilled = r.Data.CumulativeQuantity,
                Status = fromHitBTCOrderStatus(r.Data.Status),
            };
            return order;
        }

        /// <summary>
        /// Suspended is reported as PendingCancel, and any status not listed throws
        /// NotImplementedException.
        /// </summary>
        private OrderStatus fromHitBTCOrderStatus(HitBTC.Net.Enum.HitBTCOrderStatus status)
        {
            switch (status)
            {
                case HitBTC.Net.Enum.HitBTCOrderStatus.New: return Lesenka.Bot.OrderStatus.New;
                case HitBTC.Net.Enum.HitBTCOrderStatus.Suspended: return Lesenka.Bot.OrderStatus.PendingCancel;
                case HitBTC.Net.Enum.HitBTCOrderStatus.PartiallyFilled: return Lesenka.Bot.OrderStatus.PartiallyFilled;
                case HitBTC.Net.Enum.HitBTCOrderStatus.Filled: return Lesenka.Bot.OrderStatus.Filled;
                case HitBTC.Net.Enum.HitBTCOrderStatus.Canceled: return Lesenka.Bot.OrderStatus.Canceled;
                case HitBTC.Net.Enum.HitBTCOrderStatus.Expired: return Lesenka.Bot.OrderStatus.Expired;
                default: throw new NotImplementedException("OrderStatus fromHitBTCOrderStatus");
            }
        }

        /// <summary>
        /// Handlers by "symbol_idBot_add", as in BotBinance; each listens to BookPriceUpdate for its symbol.
        /// </summary>
        private readonly Dictionary<string, EventHandler<BookPrice>> _actionList = new Dictionary<string, EventHandler<BookPrice>>();

        public void SubscribeBook(string symbol, int idBot, string add, Action<BookPrice> action)
        {
            var dbg = new Dbg(symbol, idBot, add, action);
            try
            {
                // A repeated subscribe replaces the old callback. The ticker stream of the symbol feeds BookPriceUpdate;
                // the one pair is renamed as in GetCurrentKurs.
                UnSubscribeBook(symbol, idBot, add);
                // The dictionary key keeps the caller's symbol while the filter uses the renamed
                // one. For example, SubscribeBook("BTCUSDT", 3, "x") stores the key "BTCUSDT_3_x",
                // and its handler passes on only BTCUSD books.
                var bookSymbol = symbol == "BTCUSDT" ? "BTCUSD" : symbol;
                EventHandler<BookPrice> handler = (sender, book) => { if (book.Symbol == bookSymbol) action(book); };
                // Adding to the map and attaching to the event happen under the same lock as
                // UnSubscribeBook, so a key is in the map exactly while its handler is attached.
                lock (_actionList)
                {
                    _actionList.Add($"{symbol}_{idBot}_{add}", handler);
                    BookPriceUpdate += handler;
                }
                // The ticker subscription starts after the handler is attached and is skipped when
                // the symbol is already subscribed. Errors are only logged below, never rethrown.
                SubscribeBookPrice(_socketClientData, bookSymbol);
            }
            catch (Exception e)
            {
                dbg.SendLogExept(e);
            }
        }

        /// <summary>
        /// An unknown key does nothing; removing a handler leaves the symbol's ticker subscription
        /// open for other listeners.
        /// </summary>
        public void UnSubscribeBook(string symbol, int idBot, string add)
        {
            lock (_actionList)
            {
                if (!_actionList.TryGetValue($"{symbol}_{idBot}_{add}", out var handler)) return;
                BookPriceUpdate -= handler;
                _actionList.Remove($"{symbol}_{idBot}_{add}");
            }
        }

        public void StartUserStream()
        {
            // Starts as true, so the first pass of the loop builds all subscriptions.
            var need_restart = true;
            Task.Run(async () =>
            {
                // The loop never exits and runs on the thread pool; calling StartUserStream twice
                // would start two such loops.
                while (true)
                {
                    if (need_restart)
                    {
                        // Everything is torn down and _symbolList is cleared first; otherwise
                        // SubscribeBookPrice would skip symbols it still believes are subscribed.
                        await _socketClient.UnsubscribeAll();
                        await _socketClientData.UnsubscribeAll();
                        _symbolList.Clear();
                        _socketClient.SubscribeOrders(orderUpdate =>
                        {
                            OrderUpdate?.Invoke(this, ToOrderUpdate(orderUpdate));
                        });

                        // BTCUSD is always subscribed because its ticker age is the liveness test
                        // below.
                        SubscribeBookPrice(_socketClientData, "BTCUSD");

                        // Every symbol ever priced is resubscribed. Ticker callbacks only add to
                        // BookPrices, so this covers all symbols seen since start.
                        var symbols = BotHitbtc.BookPrices.Select(x => x.Symbol).Distinct().ToList();
                        foreach (var symbol in symbols)
                        {
                            SubscribeBookPrice(_socketClientData, symbol);
                        }

                        Reconnect?.Invoke(this, new EventArgs());
                    }

                    var book = BotHitbtc.BookPrices.Find(x => x.Symbol == "BTCUSD");
                    // Live while the pair's last ticker came within ten seconds; timestamps are
                    // compared as whole Unix seconds.
                    if (book != null && book.TimeUpdate.AddSeconds(10).ToUnixTimeStamp() >= DateTime.Now.ToUnixTimeStamp())
                    {
                        // For example, with the last ticker at t=100 s, a check at 109 s gives 110
                        // ≥ 109 and the stream counts as live; a check at 111 s fails and the next
                        // pass rebuilds. A live stream is checked again only after 20 minutes.
                        need_restart = false;
                        // вот такой не убиваемый монстр :).
                        OnTraceLog("hitbtc stream is live !", 0);
                        await Task.Delay(TimeSpan.FromMinutes(20));
                    }
                    else
                    {
                        need_restart = true;
                        // The streams are rebuilt on the next pass, after their tickers have had time to come.
                        await Task.Delay(TimeSpan.FromSeconds(2));
                    }
                }
            });
        }
  
        /// <summary>
        /// Returns early while the trading socket is null, and skips symbols already in
        /// _symbolList. A symbol is recorded only on success, so a failed subscription is retried
        /// on the next call.
        /// </summary>
        private void SubscribeBookPrice(HitBTCSocketClient socketClient, string symbol)
        {
            // ключа такого нет .......
            if (this._socketClient == null) return;
            if (_symbolList.Any(x => x == symbol)) return;

            var result = socketClient.SubscribeTicker(symbol, data =>
             {
                 // Find-or-create by the symbol in the message: an existing BookPrice is updated
                 // in place, so code holding a reference sees new prices without a new lookup.
                 var r = BotHitbtc.BookPrices.Find(x => x.Symbol == data.Symbol);
                 var book = r != null ? r : new BookPrice();
                 book.BestAskPrice = data.Ask.Value;
                 book.BestBidPrice = data.Bid.Value;
                 // Local time, matching the DateTime.Now comparison in StartUserStream's liveness
                 // check.
                 book.TimeUpdate = DateTime.Now;
                 if (r == null)
                 {
                     book.Symbol = data.Symbol;
                     BotHitbtc.BookPrices.Add(book);
                 }

                 // Raised with the shared cached object, not a copy.
                 BookPriceUpdate?.Invoke(this, book);
             });
            if (!result.Success)
            {
                OnErrorLog("SubscribeBookPrice Error " + result.Error.Message, 0);
            }

            else _symbolList.Add(symbol);
        }

        /// <summary>
        /// Each report type is traced, then mapped. Status, Order and MarginCrossOrder become New,
        /// Suspended becomes Canceled, MarginCrossTradePartiallyFilled becomes Trade, and any other
        /// type throws.
        /// </summary>
        private ExecutionType fromHitBTCReportType(HitBTC.Net.Enum.HitBTCReportType reportType)
        {
            switch (reportType)
            {
                case HitBTC.Net.Enum.HitBTCReportType.New:
                    OnTraceLog(reportType.ToString(), 0);
                    return Lesenka.Bot.ExecutionType.New;
                case HitBTC.Net.Enum.HitBTCReportType.Status:
                    OnTraceLog(reportType.ToString(), 0);
                    return Lesenka.Bot.ExecutionType.New;
                case HitBTC.Net.Enum.HitBTCReportType.Canceled:
                    OnTraceLog(reportType.ToString(), 0);
                    return Lesenka.Bot.ExecutionType.Canceled;
                case HitBTC.Net.Enum.HitBTCReportType.Expired:
                    OnTraceLog(reportType.ToString(), 0);
                    return Lesenka.Bot.ExecutionType.Expired;
                case HitBTC.Net.Enum.HitBTCReportType.Suspended:
                    OnTraceLog(reportType.ToString(), 0);
                    return Lesenka.Bot.ExecutionType.Canceled;
                case HitBTC.Net.Enum.HitBTCReportType.Trade:
                    OnTraceLog(reportType.ToString(), 0);
                    return Lesenka.Bot.ExecutionType.Trade;
                case HitBTC.Net.Enum.HitBTCReportType.Replaced:
                    OnTraceLog(reportType.ToString(), 0);
                    return Lesenka.Bot.ExecutionType.Replaced;
                case HitBTC.Net.Enum.HitBTCReportType.Order:
                    OnTraceLog(reportType.ToString(), 0);
                    return Lesenka.Bot.ExecutionType.New;
                case HitBTC.Net.Enum.HitBTCReportType.MarginCrossOrder:
                    OnTraceLog(reportType.ToString(), 0);
                    return Lesenka.Bot.ExecutionType.New;
                case HitBTC.Net.Enum.HitBTCReportType.MarginCrossTradePartiallyFilled:
                    OnTraceLog(reportType.ToString(), 0);
                    return Lesenka.Bot.ExecutionType.Trade;
                default:
                    throw new Exception("default fromHitBTCReportType ");
            }
        }

        /// <summary>
        /// Shared by the order subscription, GetOrderSpot and OnOrderUpdate. Unlike
        /// FromHitbtcOrder, it also fills QuantityFilled and ExecutionType.
        /// </summary>
        private Lesenka.Bot.Order ToOrderUpdate(HitBTC.Net.Objects.HitBTCOrder orderUpdate)
        {
            var order = new Lesenka.Bot.Order();
            order.ClientOrderId = orderUpdate.ClientOrderId;
            order.Symbol = orderUpdate.Symbol;
            order.Price = orderUpdate.Price;
            order.Quantity = orderUpdate.Quantity;
            order.OrderId = orderUpdate.Id;
            order.ClientOrderId = orderUpdate.ClientOrderId;
            order.CreateTime = orderUpdate.CreatedAt;
            order.Side = FromHitbtcOrderSide(orderUpdate.Side);
            order.TimeInForce = FromHitbtcTimeInForce(orderUpdate.TimeInForce);
            order.Status = FromHitbtcOrderStatus(orderUpdate.Status);
            order.Type = FromHitbtcOrderType(orderUpdate.OrderType);
            order.QuantityFilled = orderUpdate.CumulativeQuantity;              

            // Stream reports carry a report type that decides ExecutionType; a plain order, such
            // as from the active or history lists, is marked Replaced.
            if (orderUpdate is HitBTCReport)
            {
                order.ExecutionType = fromHitBTCReportType(((HitBTCReport)orderUpdate).ReportType);
            }
            else
            {
                order.ExecutionType = ExecutionType.Replaced;
            }

            return order;
        }

        /// <summary>
        /// setting 
        /// </summary>
        public static SettingSumbol ExchangeInfo = new SettingSumbol();
        /// <summary>
        /// List - BookPrice used
        /// </summary>
        public static List<BookPrice> BookPrices = new List<BookPrice>();

        /// <summary>
        /// Used by CancelOrderSpot, ToOrderUpdate and FromHitbtcOrder; an unlisted value throws a
        /// plain Exception naming that value.
        /// </summary>
        private TimeInForce FromHitbtcTimeInForce(HitBTC.Net.Enum.HitBTCTimeInForce timeInForce)
        {
            switch (timeInForce)
            {
                case HitBTC.Net.Enum.HitBTCTimeInForce.FOK: return TimeInForce.FillOrKill;
                case HitBTC.Net.Enum.HitBTCTimeInForce.GTC: return TimeInForce.GoodTillCancel;
                case HitBTC.Net.Enum.HitBTCTimeInForce.GTD: return TimeInForce.GoodTillExpiredOrCanceled;
                case HitBTC.Net.Enum.HitBTCTimeInForce.IOC: return TimeInForce.ImmediateOrCancel;
                default: throw new Exception(string.Format("Failed order.TimeInForce: {0}", timeInForce));
            }
        }

        /// <summary>
        /// Throws a plain Exception naming the side when it is neither Buy nor Sell.
        /// </summary>
        private Lesenka.Bot.OrderSide FromHitbtcOrderSide(HitBTC.Net.Enum.HitBTCSide orderSide)
        {
            switch (orderSide)
            {
                case HitBTC.Net.Enum.HitBTCSide.Sell:
                    return Lesenka.Bot.OrderSide.Sell;
                case HitBTC.Net.Enum.HitBTCSide.Buy:
                    return Lesenka.Bot.OrderSide.Buy;
                default:
                    throw new Exception(string.Format("Failed order.Side: {0}", orderSide));
            }
        }

        /// <summary>
        /// Same mapping as fromHitBTCOrderStatus, with Suspended as PendingCancel, but it throws a
        /// plain Exception naming the status.
        /// </summary>
        private OrderStatus FromHitbtcOrderStatus(HitBTC.Net.Enum.HitBTCOrderStatus status)
        {
            switch (status)
            {
                case HitBTC.Net.Enum.HitBTCOrderStatus.Canceled: return Lesenka.Bot.OrderStatus.Canceled;
                case HitBTC.Net.Enum.HitBTCOrderStatus.Expired: return Lesenka.Bot.OrderStatus.Expired;
                case HitBTC.Net.Enum.HitBTCOrderStatus.Filled: return Lesenka.Bot.OrderStatus.Filled;
                case HitBTC.Net.Enum.HitBTCOrderStatus.New: return Lesenka.Bot.OrderStatus.New;
                case HitBTC.Net.Enum.HitBTCOrderStatus.PartiallyFilled: return Lesenka.Bot.OrderStatus.PartiallyFilled;
                case HitBTC.Net.Enum.HitBTCOrderStatus.Suspended: return Lesenka.Bot.OrderStatus.PendingCancel;
                default: throw new Exception(string.Format("Failed order.Status: {0}", status.ToString()));
            }
        }

        /// <summary>
        /// Public and static, so it can be called without an instance; Limit, Market and StopMarket
        /// are the only accepted types.
        /// </summary>
        public static OrderType FromHitbtcOrderType(HitBTC.Net.Enum.HitBTCOrderType type)
        {
            switch (type)
            {
                case HitBTC.Net.Enum.HitBTCOrderType.Limit: return OrderType.Limit;
                case HitBTC.Net.Enum.HitBTCOrderType.Market: return OrderType.Market;
                case HitBTC.Net.Enum.HitBTCOrderType.StopMarket: return OrderType.StopMarket;
                default: throw new Exception(string.Format("Failed order.Type: {0}", type));
            }
        }

        /// <summary>
        /// Used by GetOpenOrders; it copies the identifying, pricing and enum fields but not the
        /// filled quantity or the execution type.
        /// </summary>
        private Lesenka.Bot.Order FromHitbtcOrder(HitBTC.Net.Objects.HitBTCOrder hitBTCOrder)
        {
            var order = new Lesenka.Bot.Order();
            order.ClientOrderId = hitBTCOrder.ClientOrderId;
            order.Symbol = hitBTCOrder.Symbol;
            order.Price = hitBTCOrder.Price;
            order.Quantity = hitBTCOrder.Quantity;
            order.OrderId = hitBTCOrder.Id;
            order.ClientOrderId = hitBTCOrder.ClientOrderId;
            order.CreateTime = hitBTCOrder.CreatedAt;
            order.Side = FromHitbtcOrderSide(hitBTCOrder.Side);
            order.TimeInForce = FromHitbtcTimeInForce(hitBTCOrder.TimeInForce);
            order.Status = FromHitbtcOrderStatus(hitBTCOrder.Status);
            order.Type = FromHitbtcOrderType(hitBTCOrder.OrderType);
            return order;
        }

        /// <summary>
        /// Raises OrderUpdate with the same conversion as the inline order callback in
        /// StartUserStream.
        /// </summary>
        private void OnOrderUpdate(HitBTCOrder orderUpdate)
        {
            OrderUpdate?.Invoke(this, ToOrderUpdate(orderUpdate));
        }

    }
}
