/*
 * Connects the trading bot to the Binance spot exchange through the Binance.Net REST and socket
 * clients. Prices come from book-ticker subscriptions kept in _bookPrices and are passed to
 * callbacks registered under "symbol_idBot_add" keys; until a socket client exists, prices are
 * read over REST instead. StartUserStream opens the user data stream for order events and starts a
 * timer that re-queries cached orders and raises OrderUpdate when a fill or status changed.
 * Placing, cancelling and querying orders update _cache on background tasks, and symbol filters
 * are read into the static ExchangeInfo from an XML file or from the exchange.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using Binance.Net;
using Binance.Net.Enums;
using Binance.Net.Objects.Spot;
using Binance.Net.Objects.Spot.MarketData;
using Binance.Net.Objects.Spot.MarketStream;
using Binance.Net.Objects.Spot.SpotData;
using Binance.Net.Objects.Spot.UserStream;

using CryptoExchange.Net.Authentication;
using CryptoExchange.Net.Logging;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Sockets;

using TypeLib;

namespace Lesenka.Bot
{
  /// <summary>
  /// Adapter between the bot and the exchange spot API: REST calls go through Client, live prices
  /// and order events come from _socketClient, and known orders are kept in _cache, which the user
  /// stream and a timer both keep current.
  /// </summary>
  public class BotBinance : IBot, IDisposable
  {
    /// <summary>
    /// REST client for account, market and order calls. It is built in the constructor and disposed
    /// in Dispose; the keep-alive call in StartUserStream uses its own short-lived client instead.
    /// </summary>
    public readonly BinanceClient Client;
    /// <summary>
    /// Null until the first pass of StartUserStream creates it. While it is null, GetCurrentKurs
    /// reads prices over REST and SubscribeBookPrice returns without subscribing. A new instance is
    /// assigned each time the user stream is started again.
    /// </summary>
    private          BinanceSocketClient _socketClient;
    /// <summary>
    /// When set before an instance is constructed, LoadExchangeInfo returns at once and the static
    /// ExchangeInfo keeps its current contents.
    /// </summary>
    public static    bool                SkipLoadExchangeInfo;
    /// <summary>
    /// File name under Application.StartupPath where the symbol filters are stored between runs.
    /// </summary>
    private const    string              nameFile = "BinanceExchangeInfo.xml";

    #region Log

    /// <summary>
    /// Carries both traces and errors: the second LogTrace argument is false from OnTraceLog and
    /// true from OnErrorLog, and keyWork is passed through unchanged.
    /// </summary>
    public event EventHandler<LogTrace> TraceLog;

    protected virtual void OnTraceLog(string message, int keyWork)
    {
      TraceLog?.Invoke(this, new LogTrace(message, false, keyWork));
    }

    protected virtual void OnErrorLog(string message, int keyWork)
    {
      TraceLog?.Invoke(this, new LogTrace(message, true, keyWork));
    }

    #endregion

    /// <summary>
    /// Raised after every start of the user data stream, once the book cache has been cleared and
    /// order updates have been subscribed.
    /// </summary>
    public event EventHandler<EventArgs> Reconnect;
    /// <summary>
    /// Raised from the socket callback, from the timer pass in TestOrders and from Task.Run in
    /// SetMyOrders, so handlers can run on different threads and may overlap.
    /// </summary>
    public event EventHandler<Order>     OrderUpdate;

    /// <summary>
    /// Static lock shared by every instance, and it guards only _actionList. _bookPrices, which the
    /// user-stream task and GetCurrentKurs callers both reach, is guarded by its own lock.
    /// </summary>
    public static object _lockActionList = new object();
    /// <summary>
    /// Holds at most one BookPrice per symbol. The socket callback writes into the stored object
    /// itself, so a reference found here keeps receiving later prices. Access is locked on the
    /// list.
    /// </summary>
    private readonly List<BookPrice> _bookPrices = new List<BookPrice>();
    /// <summary>
    /// One action per key "symbol_idBot_add". For example symbol "ETHBTC", idBot 3 and add "buy"
    /// give the key "ETHBTC_3_buy".
    /// </summary>
    private readonly Dictionary<string, Action<BookPrice>> _actionList = new Dictionary<string, Action<BookPrice>>();

    /// <summary>
    /// When credentials are given, the default options are set for both client types, so the
    /// parameterless BinanceClient in the keep-alive loop and the BinanceSocketClient built in
    /// StartUserStream pick up the credentials and the debug logging to the console. Any exception
    /// here is logged and shown in a message box but not rethrown.
    /// </summary>
    public BotBinance(string apikey, string secretkey)
    {
      var dbg = new Dbg();
      try
      {
        // In this branch neither default options call runs, so clients built later without options
        // use whatever defaults are already in place.
        if (apikey == "")
          Client = new BinanceClient();
        else
        {
          // SetDefaultOptions is static, so it affects every client created afterwards in the
          // process, including those of other BotBinance instances.
          BinanceClient.SetDefaultOptions(new BinanceClientOptions
                                          {
                                            ApiCredentials   = new ApiCredentials(apikey, secretkey),
                                            LogVerbosity     = LogVerbosity.Debug,
                                            LogWriters       = new List<TextWriter> { Console.Out },
                                            BaseAddress      = "https://api3.binance.com",
                                          });
          BinanceSocketClient.SetDefaultOptions(new BinanceSocketClientOptions
                                                {
                                                  ApiCredentials     = new ApiCredentials(apikey, secretkey),
                                                  LogVerbosity       = LogVerbosity.Debug,
                                                  LogWriters         = new List<TextWriter> { Console.Out },
                                                });
          // The main client receives the credentials directly in its own options.
          Client = new BinanceClient(new BinanceClientOptions {ApiCredentials = new ApiCredentials(apikey, secretkey)});
        }
      }
      catch (Exception e)
      {
        dbg.SendLogExept(e);
        MessageBox.Show(e.Message);
      }
      // Runs after the try block, so the exchange info is loaded even when client setup failed and
      // was caught.
      LoadExchangeInfo();
    }

    /// <summary>
    /// Registers a callback for book-ticker ticks of the symbol. Calling UnSubscribeBook first
    /// keeps Dictionary.Add from throwing on an existing key, so a second registration with the
    /// same three values replaces the first. This method does not open a socket subscription: the
    /// action runs only after GetCurrentKurs has subscribed the symbol through SubscribeBookPrice.
    /// </summary>
    public void SubscribeBook(string symbol, int idBot, string add, Action<BookPrice> action)
    {
      var dbg = new Dbg(symbol, idBot, add, action);
      try
      {
        UnSubscribeBook(symbol, idBot, add);
        lock (_lockActionList)
        {
          _actionList.Add($"{symbol}_{idBot}_{add}", action);
        }
      }
      catch (Exception e)
      {
        dbg.SendLogExept(e);
      }
    }

    /// <summary>
    /// Does nothing when the key is not registered. Errors are only logged.
    /// </summary>
    public void UnSubscribeBook(string symbol, int idBot, string add)
    {
      var dbg = new Dbg(symbol, idBot, add);
      try
      {
        lock (_lockActionList)
        {
          if (_actionList.ContainsKey($"{symbol}_{idBot}_{add}"))
            _actionList.Remove($"{symbol}_{idBot}_{add}");
        }
      }
      catch (Exception e)
      {
        dbg.SendLogExept(e);
      }
    }

    /// <summary>
    /// Returns at once; the loop runs on the thread pool. On the first pass, and after a -1125
    /// keep-alive error, it clears the books, obtains a new listen key, builds a new socket client,
    /// subscribes to user data and raises Reconnect. Every later pass sends a keep-alive for the
    /// same key. A failed start throws inside the task, which ends the loop.
    /// </summary>
    public void StartUserStream()
    {
      Task.Run(async () =>
               {
                 WebCallResult<string> startResult = null;
                 // First tick after 2 minutes, then every 5 minutes. TestOrders calls Change at
                 // the end of each pass, which sets the timer back to that schedule. Each call to
                 // StartUserStream assigns a new timer to the field.
                 _timerRefresh = new System.Threading.Timer(TimerRefreshCallback, null, TimeSpan.FromMinutes(2), TimeSpan.FromMinutes(5));
                 // Runs until Dispose; a pass waiting out its delay ends when it wakes.
                 while (!_disposed)
                 {
                   // startResult is null on the first pass and after the stream was dropped, so
                   // this block sets up the stream again.
                   if (startResult == null)
                   {
                     lock (_bookPrices)
                     {
                       // Book subscriptions belong to the previous socket client, so the books are
                       // dropped; GetCurrentKurs subscribes each symbol again on demand with the
                       // new client.
                       _bookPrices.Clear();
                     }
                     startResult = Client.Spot.UserStream.StartUserStream();
                     if (!startResult.Success) throw new Exception($"Failed to start user stream: {startResult.Error}");
                     _socketClient = new BinanceSocketClient();
                     // Only order updates are handled; the three remaining handlers are empty
                     // lambdas.
                     _socketClient.Spot.SubscribeToUserDataUpdates(startResult.Data, OnOrderUpdate, _ => { }, _ => { }, _ => { });
                     Reconnect?.Invoke(this, new EventArgs());
                   }

                   // A new client with default options is built on every pass and disposed after
                   // its call; it takes its credentials from SetDefaultOptions in the constructor.
                   WebCallResult<object> keepResult;
                   using (var keepClient = new BinanceClient())
                   {
                     keepResult = keepClient.Spot.UserStream.KeepAliveUserStream(startResult.Data);
                   }
                   if (!keepResult.Success)
                   {
                     // Only for error code -1125 is the stream rebuilt on the next pass: all
                     // subscriptions are dropped and startResult is cleared. Any other error
                     // retries the keep-alive with the same key after 2 seconds.
                     if (keepResult.Error.Code == -1125)
                     {
                       _socketClient.UnsubscribeAll();
                       startResult = null;
                     }
                     OnErrorLog(keepResult.Error.Message, 0);
                     await Task.Delay(TimeSpan.FromSeconds(2));
                     continue;
                   }
                   OnTraceLog("KeepAliveUserStream OK !!!", 0);
                   // After a successful keep-alive the next one is sent 20 minutes later.
                   await Task.Delay(TimeSpan.FromMinutes(20));
                 }
               });
    }

    /// <summary>
    /// Handles each order event from the user stream. For a Canceled event the ClientOrderId is
    /// replaced by OriginalClientOrderId, so the event carries the id the order was placed with and
    /// the cache lookup on Symbol, OrderId and ClientOrderId finds the existing entry. The cache is
    /// updated before OrderUpdate is raised, so handlers reading the cache see the new state. An
    /// unmapped enum value throws in a converter and is logged, and then no event is raised.
    /// </summary>
    private void OnOrderUpdate(BinanceStreamOrderUpdate orderUpdate)
    {
      try
      {
        if (orderUpdate.ExecutionType == Binance.Net.Enums.ExecutionType.Canceled)
          orderUpdate.ClientOrderId = orderUpdate.OriginalClientOrderId;
        var order = ToOrderUpdate(orderUpdate);
        CacheReload(order, true);
        OrderUpdate?.Invoke(this, order);
      }
      catch (Exception e)
      {
        OnErrorLog(e.Message, 0);
        var dbg = new Dbg(orderUpdate);
        dbg.SendLogExept(e);
      }
    }

    /// <summary>
    /// Fixed quote asset name, the same for every symbol.
    /// </summary>
    public string GetNameUSD()
    {
      return "USDT";
    }

    /// <summary>
    /// Makes sure a book exists for the symbol and that socket ticks update it. It returns early
    /// when no socket client exists yet or the book is already present. Otherwise the book is
    /// seeded from a REST 24-hour snapshot with UpdateId 0 and then subscribed. If the subscription
    /// fails, the book is removed again and the error is rethrown, so callers see the exception.
    /// </summary>
    private void SubscribeBookPrice(BinanceSocketClient socketClient, string symbol)
    {
      var dbg = new Dbg(socketClient, symbol);
      try
      {
        if (_socketClient == null) return;
        BookPrice book;
        lock (_bookPrices)
        {
          book = _bookPrices.Find(x => x.Symbol == symbol);
        }
        if (book != null) return;

        // The REST snapshot gives prices before the first socket tick arrives.
        var currentRes = Client.Spot.Market.Get24HPrice(symbol);
        if (!currentRes.Success)
          throw new Exception($"Get24HPrice {symbol} ERRORNUM {currentRes.Error.Code} MESS {currentRes.Error.Message}");
        var current = new BookPrice
                      {
                        UpdateId          = 0,
                        BestAskPrice      = currentRes.Data.AskPrice,
                        BestBidPrice      = currentRes.Data.BidPrice,
                        Symbol            = currentRes.Data.Symbol,
                      };
        // The book is added before the subscribe call, so GetCurrentKurs polling for it can return
        // the snapshot even while the subscription is still connecting. A caller that added the
        // symbol meanwhile keeps it, so it is not subscribed twice.
        lock (_bookPrices)
        {
          if (_bookPrices.Exists(x => x.Symbol == symbol)) return;
          _bookPrices.Add(current);
        }
        var result = socketClient.Spot.SubscribeToBookTickerUpdates(symbol,
                                                                    data =>
                                                                    {
                                                                      try
                                                                      {
                                                                        current.BestAskPrice     = data.BestAskPrice;
                                                                        current.BestAskQuantity  = data.BestAskQuantity;
                                                                        current.BestBidPrice     = data.BestBidPrice;
                                                                        current.BestBidQuantity  = data.BestBidQuantity;
                                                                        current.UpdateId         = data.UpdateId;
                                                                        // Each tick calls every action whose key begins with
                                                                        // "symbol_", for example "ETHBTC_3_buy" for symbol
                                                                        // ETHBTC. The actions run while _lockActionList is
                                                                        // held, so a slow action holds up SubscribeBook and
                                                                        // UnSubscribeBook on other threads. The same thread
                                                                        // can take the lock again, because Monitor locks are
                                                                        // re-entrant.
                                                                        lock (_lockActionList)
                                                                        {
                                                                          for (var idx = _actionList.Count - 1; idx >= 0; idx--)
                                                                          {
                                                                            var action = _actionList.ElementAt(idx);
                                                                            if (action.Key.StartsWith($"{symbol}_"))
                                                                              action.Value(current);
                                                                          }
                                                                        }
                                                                      }
                                                                      catch (Exception e)
                                                                      {
                                                                        var d = new Dbg(data);
                                                                        d.SendLogExept(e);
                                                                        OnErrorLog(e.Message,0);
                                                                      }
                                                                    });
        if (!result.Success)
        {
          lock (_bookPrices)
          {
            _bookPrices.Remove(current);
          }
          throw new Exception(result.Error.Message);
        }
      }
      catch (AggregateException e)
      {
        foreach (var ex in e.InnerExceptions)
        {
          OnErrorLog("SubscribeBookPrice AggregateException " + ex.Message, 0);
          dbg.SendLogExept(ex);
        }

        throw;
      }
      catch (Exception e)
      {
        OnErrorLog("SubscribeBookPrice Error " + e.Message, 0);
        dbg.SendLogExept(e);
        throw;
      }
    }

    /// <summary>
    /// Returns only assets whose total balance is not zero, each with its free and locked amounts.
    /// On failure it returns false, and the list stays empty.
    /// </summary>
    public bool GetBalance(out List<Balance> balanse)
    {
      var      dbg = new Dbg();
      balanse = new List<Balance>();
      try
      {
        var accountResult = Client.General.GetAccountInfo();
        if (accountResult.Success)
        {
          foreach (var balance in accountResult.Data.Balances)
          {
            if (balance.Total == 0)
              continue;
            var b = new Balance
                    {
                      Asset  = balance.Asset,
                      Free   = balance.Free,
                      Locked = balance.Locked,
                    };
            balanse.Add(b);
          }
          return true;
        }
        throw new Exception(accountResult.Error.Message);
      }
      catch (Exception e)
      {
        dbg.SendLogExept(e);
      }

      return false;
    }

    /// <summary>
    /// Converts every open spot order. If a converter throws on an unmapped enum value, the method
    /// returns false, and the list keeps the orders converted before that point.
    /// </summary>
    public bool GetOpenOrders(out List<Order> orders)
    {
      var dbg = new Dbg();
      orders = new List<Order>();
      try
      {
        var ordersResult = Client.Spot.Order.GetOpenOrders();
        if (ordersResult.Success)
        {
          foreach (var order in ordersResult.Data)
          {
            orders.Add(ToOrder(order));
          }
          return true;
        }
        throw new Exception(ordersResult.Error.Message);
      }
      catch (Exception e)
      {
        dbg.SendLogExept(e);
      }
      return false;
    }

    /// <summary>
    /// Returns the same fixed values for every symbol; the symbol argument is not used.
    /// </summary>
    public SettingKomsa GetSettingKomsa(string symbol)
    {
      return new SettingKomsa{Buy1= -1, Buy2 = 0, Sell1 = 0, Sell2 = -1};
    }

    /// <summary>
    /// Midpoint of ask and bid, for example ask 101.0 and bid 99.0 give 100.0. exception is passed
    /// as false, so errors come back as false with mediumPrice 0.
    /// </summary>
    public bool GetCurrentKurs(string symbol, out decimal mediumPrice)
    {
      mediumPrice = 0;
      if (!GetCurrentKurs(symbol, out var ask, out var bid, false)) return false;
      mediumPrice = (ask        + bid)       / 2;
      return true;
    }

    /// <summary>
    /// Takes the REST 24-hour prices when there is no socket client yet, the cached book when the
    /// symbol is already subscribed, and otherwise subscribes first and then reads the new book.
    /// With exception true, any error is rethrown after logging; otherwise the method returns false
    /// with both prices 0.
    /// </summary>
    public bool GetCurrentKurs(string symbol, out decimal askPrice, out decimal bidPrice, bool exception)
    {
      var dbg = new Dbg(symbol, exception);
      bidPrice = 0;
      askPrice = 0;
      try
      {
        // Before StartUserStream creates the socket client, every call makes a REST request.
        if (_socketClient == null)
        {
          var currentRes = Client.Spot.Market.Get24HPrice(symbol);
          if (!currentRes.Success)
            throw new Exception($"Get24HPrice {symbol} ERRORNUM {currentRes.Error.Code} MESS {currentRes.Error.Message}");
          askPrice = currentRes.Data.AskPrice;
          bidPrice = currentRes.Data.BidPrice;
          return true;
        }
        BookPrice book;
        lock (_bookPrices)
        {
          book = _bookPrices.Find(x => x.Symbol == symbol);
        }
        if (book != null)
        {
          bidPrice = book.BestBidPrice;
          askPrice = book.BestAskPrice;
          return true;
        }
        SubscribeBookPrice(_socketClient, symbol);
        // Waits until the book appears. SubscribeBookPrice either adds the book or throws, so in
        // this thread the loop normally exits on its first pass. A book that a reconnect cleared,
        // or another thread removed, meanwhile is subscribed again.
        while (true)
        {
          lock (_bookPrices)
          {
            book = _bookPrices.Find(x => x.Symbol == symbol);
          }
          if (book == null)
          {
            Thread.Sleep(50);
            SubscribeBookPrice(_socketClient, symbol);
            continue;
          }
          bidPrice = book.BestBidPrice;
          askPrice = book.BestAskPrice;
          break;
        }
        return true;
      }
      catch (Exception e)
      {
        dbg.SendLogExept(e);
        if (exception) throw;
      }
      return false;
    }

    /// <summary>
    /// Callbacks are cleared first, so book ticks stop reaching subscribers before the clients are
    /// torn down. _disposed ends the user-stream loop at its next check, and a pass that is still
    /// waiting out its delay finishes that wait first.
    /// </summary>
    public void Dispose()
    {
      lock (_lockActionList)
      {
        _actionList.Clear();
      }
      _disposed = true;
      _socketClient?.Dispose();
      _timerRefresh?.Dispose();
      Client?.Dispose();
    }

    /// <summary>
    /// Set by Dispose; it ends the user-stream loop.
    /// </summary>
    private bool _disposed;

    #region Cache

    /// <summary>
    /// Static, so one lock is shared by all instances. In this class every access to _cache happens
    /// inside it.
    /// </summary>
    public static object _lockCacheOrder = new object();
    /// <summary>
    /// Updates both the DateCached freshness of the order and the cached state. SetMyOrders runs
    /// first, so the entry always exists when the lookup below runs, and with replaceExists false
    /// nothing more happens.
    /// </summary>
    private void CacheReload(Order order, bool replaceExists)
    {
      var dbg = new Dbg(order);
      try
      {
        SetMyOrders(order);
        lock (_lockCacheOrder)
        {
          var existCached = _cache.Find(x => x.ClientOrderId == order.ClientOrderId
                                             & x.Symbol == order.Symbol
                                             & x.OrderId == order.OrderId);
          if (existCached == null)
            _cache.Add(order);
          else
          {
            if (!replaceExists)
              return;

            _cache.Remove(existCached);
            // A copy is stored so that later changes to the caller's Order do not alter the cache.
            // The copy's DateCached comes from the Order copy constructor, not from DateTime.Now.
            _cache.Add(new Order(order));
          }
        }
      }
      catch (Exception e)
      {
        dbg.SendLogExept(e);
      }
    }
    /// <summary>
    /// Removes the entry only when Symbol, OrderId and ClientOrderId all match; if no entry
    /// matches, nothing changes.
    /// </summary>
    private void CacheRemove(Order order)
    {
      var dbg = new Dbg(order);
      try
      {
        lock (_lockCacheOrder)
        {
          var existCached = _cache.Find(x => x.ClientOrderId == order.ClientOrderId
                                             & x.Symbol == order.Symbol
                                             & x.OrderId == order.OrderId);
          if (existCached != null)
            _cache.Remove(existCached);
        }
      }
      catch (Exception e)
      {
        dbg.SendLogExept(e);
      }
    }
    /// <summary>
    /// Finds an order only when all three keys match, so a call with a different clientOrderId for
    /// the same OrderId misses the cache. It returns null when nothing matches or the lookup
    /// throws.
    /// </summary>
    private Order CacheGetOrder(string symbol, long orderId, string clientOrderId)
    {
      var dbg = new Dbg(symbol, orderId, clientOrderId);
      try
      {
        lock (_lockCacheOrder)
        {
          var existCached = _cache.Find(x => x.ClientOrderId == clientOrderId
                                             & x.Symbol == symbol
                                             & x.OrderId == orderId);
          // Returns the cached instance itself, not a copy, so callers share the object held in
          // _cache.
          return existCached;
        }
      }
      catch (Exception e)
      {
        dbg.SendLogExept(e);
      }
      return null;
    }
    /// <summary>
    /// Wraps one order in a list so that it follows the same rules as a batch.
    /// </summary>
    private void SetMyOrders(Order order)
    {
      SetMyOrders(new List<Order>(){ order });
    }
    /// <summary>
    /// Lets the caller hand in the orders it tracks. Each order not yet cached is added as a copy
    /// stamped with the current time. Each order already cached gets a new timestamp, which keeps
    /// it from the 10-minute eviction in TestOrders. For example, with 0.5 filled in the cache and
    /// 0.2 handed in, OrderUpdate is raised with the cached 0.5 object.
    /// </summary>
    public void SetMyOrders(List<Order> orders)
    {
      var dbg = new Dbg(orders);
      try
      {
        lock (_lockCacheOrder)
        {
          foreach (var order in orders)
          {
            var find = _cache.Find(x => x.Symbol       == order.Symbol
                                        & x.OrderId    == order.OrderId
                                        & x.ClientOrderId == order.ClientOrderId);
            if (find == null)
            {
              var newOrder = new Order(order);
              newOrder.DateCached = DateTime.Now;
              _cache.Add(newOrder);
            }
            else
            {
              // A cached fill ahead of the one handed in (a fill the worker's orders lack) raises
              // OrderUpdate asynchronously with the cached object. A newer fill handed in through
              // CacheReload raises nothing here: its caller raises it with the new order.
              if (find.QuantityFilled > order.QuantityFilled)
                Task.Run(() => { OrderUpdate?.Invoke(this, find); });
              find.DateCached = DateTime.Now;
            }
          }
        }
      }
      catch (Exception e)
      {
        dbg.SendLogExept(e);
      }
    }

    #endregion
    #region Long poll

    /// <summary>
    /// Runs on a timer thread. Because TestOrders is async void, the callback returns at its first
    /// await and the rest of the pass continues on the thread pool.
    /// </summary>
    private void TimerRefreshCallback(Object state)
    {
      TestOrders();
    }

    /// <summary>
    /// One pass over the cache. Under the lock it stops when the cache is empty, evicts stale
    /// entries and takes copies of the rest. Outside the lock it queries the exchange for each open
    /// order and updates the cache and raises OrderUpdate when something changed. The timer is then
    /// reset and the report is written to the stat log.
    /// </summary>
    private async void TestOrders()
    {
      var dbg = new Dbg();
      var sb = new StringBuilder();
      try
      {
        var kol = 0;
        var testOrder = new List<Order>();
        lock (_lockCacheOrder)
        {
          if (_cache.Count == 0)
            throw new Exception("Ордеров нет !!!");

          foreach (var order in _cache)
          {
            testOrder.Add(new Order(order));
          }
          // Entries whose DateCached is more than 10 minutes old are evicted. CacheRemove takes
          // _lockCacheOrder again, which works because the lock is re-entrant. Iterating the copies
          // avoids changing _cache while it is being enumerated.
          foreach (var order in testOrder)
          {
            if (order.DateCached.AddMinutes(10) < DateTime.Now)
              CacheRemove(order);
          }
          testOrder.Clear();
          sb.AppendLine($"Ордера в кеше Count={_cache.Count}");
          foreach (var order in _cache)
          {
            testOrder.Add(new Order(order));
            sb.AppendLine($"{++kol} {order.Symbol} p:{order.Price} q:{order.Quantity.ToStringTrim()} qf:{order.QuantityFilled.ToStringTrim()} id:{order.OrderId} idc:{order.ClientOrderId} s:{order.Status} el:{(DateTime.Now - order.DateCached).Minutes}minute");
          }
        }
          

        sb.AppendLine();
        sb.AppendLine("Тест ордеров:");

        var kolErr = 0;
        foreach (var order in testOrder)
        {

          // Orders whose whole quantity is filled, or which are canceled, are not queried. Other
          // final states such as Expired or Rejected are still queried.
          if (order.Quantity == order.QuantityFilled || order.Status == OrderStatus.Canceled)
            continue;

          // The one-second pause before each request spaces out the REST calls over the pass.
          await Task.Delay(TimeSpan.FromSeconds(1));
          sb.Append($"{order.Symbol} p:{order.Price} q:{order.Quantity.ToStringTrim()} id:{order.OrderId} idc:{order.ClientOrderId} ");
          var result = Client.Spot.Order.GetOrder(order.Symbol, orderId: order.OrderId, origClientOrderId: order.ClientOrderId);
          if (result.Error != null)
          {
            sb.AppendLine($"error:{result.Error.Message}");
            // Counts every error in the pass, not only consecutive ones; the fifth error ends the
            // pass, and the remaining orders are left for the next run.
            if (++kolErr == 5)
              throw new Exception("Много ошибок! На бинанце жопа !!!");
            continue;
          }
          var currentOrder = ToOrderUpdate(result.Data);
          // The REST conversion does not set ExecutionType, so Trade is set here for handlers of
          // OrderUpdate.
          currentOrder.ExecutionType = ExecutionType.Trade;
          sb.AppendLine($"qf:{currentOrder.QuantityFilled.ToStringTrim()} s:{currentOrder.Status} OK !!!!!");
          // For example, a cached fill of 0.2 and an exchange fill of 0.5 trigger an update; so
          // does an unchanged fill whose status went from New to Canceled.
          if(order.QuantityFilled < currentOrder.QuantityFilled || currentOrder.Status != order.Status)
          {
            CacheReload(currentOrder, true);
            OrderUpdate?.Invoke(this, currentOrder);
          }
        }
      }
      catch (Exception e)
      {
        dbg.SendLogExept(e);
      }
      // Resets the schedule to 2 minutes for the next pass and every 5 minutes after it, whether
      // or not the pass failed.
      _timerRefresh.Change(TimeSpan.FromMinutes(2),TimeSpan.FromMinutes(5));

      sb.AppendLine();
      sb.AppendLine("Следующая проверка "+DateTime.Now.AddMinutes(2).ToString103());
      Dbg.StatLog.Info(sb.ToString());
    }

    #endregion
    #region Helpers

    /// <summary>
    /// Copies the order into the library type. QuantityFilled is not copied, and each enum
    /// conversion throws for a value it does not map.
    /// </summary>
    public static BinanceOrder FromOrder(Order order)
    {
      BinanceOrder binanceOrder = new BinanceOrder();
      binanceOrder.Symbol        = order.Symbol;
      binanceOrder.Price         = order.Price;
      binanceOrder.Quantity      = order.Quantity;
      binanceOrder.OrderId       = order.OrderId;
      binanceOrder.ClientOrderId = order.ClientOrderId;
      binanceOrder.CreateTime    = order.CreateTime;
      binanceOrder.Side          = ToBinanceOrderSide(order.Side);
      binanceOrder.TimeInForce   = ToBinanceTimeInForce(order.TimeInForce);
      binanceOrder.Status        = ToBinanceOrderStatus(order.Status);
      binanceOrder.Type          = ToBinanceOrderType(order.Type);
      return binanceOrder;
    }

    /// <summary>
    /// REST open-order conversion. ExecutionType is left unset because the REST order type has no
    /// such field.
    /// </summary>
    public Order ToOrder(BinanceOrder binanceOrder)
    {
      var result = new Order();
      result.Symbol         = binanceOrder.Symbol;
      result.Price          = binanceOrder.Price;
      result.Quantity       = binanceOrder.Quantity;
      result.OrderId        = binanceOrder.OrderId;
      result.ClientOrderId  = binanceOrder.ClientOrderId;
      result.CreateTime     = binanceOrder.CreateTime;
      result.QuantityFilled = binanceOrder.QuantityFilled;
      result.Side           = FromBinanceOrderSide(binanceOrder.Side);
      result.TimeInForce    = FromBinanceTimeInForce(binanceOrder.TimeInForce);
      result.Status         = FromBinanceOrderStatus(binanceOrder.Status);
      result.Type           = FromBinanceOrderType(binanceOrder.Type);
      return result;
    }

    /// <summary>
    /// Any value not listed, such as one added in a later library version, throws a plain Exception
    /// with the value in its message.
    /// </summary>
    public static OrderStatus FromBinanceOrderStatus(Binance.Net.Enums.OrderStatus status)
    {
      switch (status)
      {
        case Binance.Net.Enums.OrderStatus.Adl:             return OrderStatus.Adl;
        case Binance.Net.Enums.OrderStatus.Canceled:                return OrderStatus.Canceled;
        case Binance.Net.Enums.OrderStatus.Expired:                 return OrderStatus.Expired;
        case Binance.Net.Enums.OrderStatus.Filled:                  return OrderStatus.Filled;
        case Binance.Net.Enums.OrderStatus.Insurance: return OrderStatus.Insurance;
        case Binance.Net.Enums.OrderStatus.New:                     return OrderStatus.New;
        case Binance.Net.Enums.OrderStatus.PartiallyFilled:         return OrderStatus.PartiallyFilled;
        case Binance.Net.Enums.OrderStatus.PendingCancel:           return OrderStatus.PendingCancel;
        case Binance.Net.Enums.OrderStatus.Rejected:                return OrderStatus.Rejected;
        default:
          throw new Exception($"Failed order.Status: {status}");
      }
    }

    /// <summary>
    /// Reverse of the mapping above, with the same values; unlisted values throw.
    /// </summary>
    public static Binance.Net.Enums.OrderStatus ToBinanceOrderStatus(OrderStatus status)
    {
      switch (status)
      {
        case OrderStatus.Adl:              return Binance.Net.Enums.OrderStatus.Adl;
        case OrderStatus.Canceled:                return Binance.Net.Enums.OrderStatus.Canceled;
        case OrderStatus.Expired:                 return Binance.Net.Enums.OrderStatus.Expired;
        case OrderStatus.Filled:                  return Binance.Net.Enums.OrderStatus.Filled;
        case OrderStatus.Insurance:  return Binance.Net.Enums.OrderStatus.Insurance;
        case OrderStatus.New:                     return Binance.Net.Enums.OrderStatus.New;
        case OrderStatus.PartiallyFilled:         return Binance.Net.Enums.OrderStatus.PartiallyFilled;
        case OrderStatus.PendingCancel:           return Binance.Net.Enums.OrderStatus.PendingCancel;
        case OrderStatus.Rejected:                return Binance.Net.Enums.OrderStatus.Rejected;
        default:
          throw new Exception($"Failed order.Status: {status}");
      }
    }

    /// <summary>
    /// Maps all twelve listed order types one to one; any other value throws.
    /// </summary>
    public static OrderType FromBinanceOrderType(Binance.Net.Enums.OrderType type)
    {
      switch (type)
      {
        case Binance.Net.Enums.OrderType.Limit:             return OrderType.Limit;
        case Binance.Net.Enums.OrderType.LimitMaker:        return OrderType.LimitMaker;
        case Binance.Net.Enums.OrderType.Liquidation: return OrderType.Liquidation;
        case Binance.Net.Enums.OrderType.Market:            return OrderType.Market;
        case Binance.Net.Enums.OrderType.Stop:              return OrderType.Stop;
        case Binance.Net.Enums.OrderType.StopLoss:          return OrderType.StopLoss;
        case Binance.Net.Enums.OrderType.StopLossLimit:     return OrderType.StopLossLimit;
        case Binance.Net.Enums.OrderType.StopMarket: return OrderType.StopMarket;
        case Binance.Net.Enums.OrderType.TakeProfit: return OrderType.TakeProfit;
        case Binance.Net.Enums.OrderType.TakeProfitLimit:   return OrderType.TakeProfitLimit;
        case Binance.Net.Enums.OrderType.TakeProfitMarket:  return OrderType.TakeProfitMarket;
        case Binance.Net.Enums.OrderType.TrailingStopMarket:
          return OrderType.TrailingStopMarket;
        default:
          throw new Exception($"Failed order.Type: {type}");
      }
    }

    /// <summary>
    /// Reverse of FromBinanceOrderType over the same twelve types.
    /// </summary>
    public static Binance.Net.Enums.OrderType ToBinanceOrderType(OrderType type)
    {
      switch (type)
      {
        case OrderType.Limit:                return Binance.Net.Enums.OrderType.Limit;
        case OrderType.LimitMaker:           return Binance.Net.Enums.OrderType.LimitMaker;
        case OrderType.Liquidation:          return Binance.Net.Enums.OrderType.Liquidation;
        case OrderType.Market:               return Binance.Net.Enums.OrderType.Market;
        case OrderType.Stop:                 return Binance.Net.Enums.OrderType.Stop;
        case OrderType.StopLoss:             return Binance.Net.Enums.OrderType.StopLoss;
        case OrderType.StopLossLimit:        return Binance.Net.Enums.OrderType.StopLossLimit;
        case OrderType.StopMarket:           return Binance.Net.Enums.OrderType.StopMarket;
        case OrderType.TakeProfit:           return Binance.Net.Enums.OrderType.TakeProfit;
        case OrderType.TakeProfitLimit:      return Binance.Net.Enums.OrderType.TakeProfitLimit;
        case OrderType.TakeProfitMarket:     return Binance.Net.Enums.OrderType.TakeProfitMarket;
        case OrderType.TrailingStopMarket:   return Binance.Net.Enums.OrderType.TrailingStopMarket;
        default:
          throw new Exception($"Failed order.Type: {type}");
      }
    }

    /// <summary>
    /// Used only for stream events; there is no reverse mapping, because orders sent to the
    /// exchange carry no execution type.
    /// </summary>
    public static ExecutionType FromBinanceExecutionType(Binance.Net.Enums.ExecutionType executionType)
    {
      switch (executionType)
      {
        case Binance.Net.Enums.ExecutionType.Rejected:    return ExecutionType.Rejected;
        case Binance.Net.Enums.ExecutionType.Expired:     return ExecutionType.Expired;
        case Binance.Net.Enums.ExecutionType.Canceled:    return ExecutionType.Canceled;
        case Binance.Net.Enums.ExecutionType.New:         return ExecutionType.New;
        case Binance.Net.Enums.ExecutionType.Trade:       return ExecutionType.Trade;
        case Binance.Net.Enums.ExecutionType.Replaced:    return ExecutionType.Replaced;
        default:
          throw new Exception($"Failed order.ExecutionType: {executionType}");
      }
    }

    /// <summary>
    /// Five time-in-force values map one to one; any other value throws.
    /// </summary>
    public static TimeInForce FromBinanceTimeInForce(Binance.Net.Enums.TimeInForce timeInForce)
    {
      switch (timeInForce)
      {
        case Binance.Net.Enums.TimeInForce.FillOrKill:              return TimeInForce.FillOrKill;
        case Binance.Net.Enums.TimeInForce.GoodTillCancel:          return TimeInForce.GoodTillCancel;
        case Binance.Net.Enums.TimeInForce.GoodTillCrossing:        return TimeInForce.GoodTillCrossing;
        case Binance.Net.Enums.TimeInForce.GoodTillExpiredOrCanceled: return TimeInForce.GoodTillExpiredOrCanceled;
        case Binance.Net.Enums.TimeInForce.ImmediateOrCancel:       return TimeInForce.ImmediateOrCancel;
        default:
          throw new Exception($"Failed order.TimeInForce: {timeInForce}");
      }
    }

    /// <summary>
    /// Reverse of the mapping above; PlaceOrderSpot uses it only for Limit orders.
    /// </summary>
    public static Binance.Net.Enums.TimeInForce ToBinanceTimeInForce(TimeInForce timeInForce)
    {
      switch (timeInForce)
      {
        case TimeInForce.FillOrKill:                 return Binance.Net.Enums.TimeInForce.FillOrKill;
        case TimeInForce.GoodTillCancel:             return Binance.Net.Enums.TimeInForce.GoodTillCancel;
        case TimeInForce.GoodTillCrossing:           return Binance.Net.Enums.TimeInForce.GoodTillCrossing;
        case TimeInForce.GoodTillExpiredOrCanceled:  return Binance.Net.Enums.TimeInForce.GoodTillExpiredOrCanceled;
        case TimeInForce.ImmediateOrCancel:          return Binance.Net.Enums.TimeInForce.ImmediateOrCancel;
        default:
          throw new Exception($"Failed order.TimeInForce: {timeInForce}");
      }
    }

    /// <summary>
    /// Only Buy and Sell exist; any other value throws.
    /// </summary>
    public static OrderSide FromBinanceOrderSide(Binance.Net.Enums.OrderSide orderSide)
    {
      switch (orderSide)
      {
        case Binance.Net.Enums.OrderSide.Sell: return OrderSide.Sell;
        case Binance.Net.Enums.OrderSide.Buy:  return OrderSide.Buy;
        default:
          throw new Exception($"Failed order.Side: {orderSide}");
      }
    }

    public static Binance.Net.Enums.OrderSide ToBinanceOrderSide(OrderSide orderSide)
    {
      switch (orderSide)
      {
        case OrderSide.Sell: return Binance.Net.Enums.OrderSide.Sell;
        case OrderSide.Buy:  return Binance.Net.Enums.OrderSide.Buy;
        default:
          throw new Exception($"Failed order.Side: {orderSide}");
      }
    }

    /// <summary>
    /// Stream conversion; unlike the REST overloads it also sets ExecutionType.
    /// </summary>
    private Order ToOrderUpdate(BinanceStreamOrderUpdate binanceOrder)
    {
      var result = new Order();
      result.Symbol = binanceOrder.Symbol;
      result.Price = binanceOrder.Price;
      result.Quantity = binanceOrder.Quantity;
      result.OrderId = binanceOrder.OrderId;
      result.ClientOrderId = binanceOrder.ClientOrderId;
      result.CreateTime = binanceOrder.CreateTime;
      result.QuantityFilled = binanceOrder.QuantityFilled;
      result.Side = FromBinanceOrderSide(binanceOrder.Side);
      result.TimeInForce = FromBinanceTimeInForce(binanceOrder.TimeInForce);
      result.Status = FromBinanceOrderStatus(binanceOrder.Status);
      result.Type = FromBinanceOrderType(binanceOrder.Type);
      result.ExecutionType = FromBinanceExecutionType(binanceOrder.ExecutionType);
      return result;
    }
    /// <summary>
    /// Same fields as ToOrder for a REST order; TestOrders sets ExecutionType afterwards.
    /// </summary>
    private Order ToOrderUpdate(BinanceOrder binanceOrder)
    {
      var result = new Order
                   {
                     Symbol        = binanceOrder.Symbol,
                     Price         = binanceOrder.Price,
                     Quantity      = binanceOrder.Quantity,
                     OrderId       = binanceOrder.OrderId,
                     ClientOrderId = binanceOrder.ClientOrderId,
                     CreateTime    = binanceOrder.CreateTime,
                     QuantityFilled = binanceOrder.QuantityFilled,
                     Side          = FromBinanceOrderSide(binanceOrder.Side),
                     TimeInForce   = FromBinanceTimeInForce(binanceOrder.TimeInForce),
                     Status        = FromBinanceOrderStatus(binanceOrder.Status),
                     Type          = FromBinanceOrderType(binanceOrder.Type),
                   };
      return result;
    }

    #endregion
    #region Exchange

    /// <summary>
    /// Записать конфигурацию по инструменту
    /// </summary>
    /// <param name="cfg"></param>
    public void StoreSettingSymbol(SettingSymbolExchange cfg)
    {
      var dbg = new Dbg(cfg);
      try
      {
        // An existing entry for the symbol is replaced at the same index, and a new one is
        // appended. The whole static ExchangeInfo is then written to the file again.
        var exist = GetSettingSymbol(cfg.Symbol);
        if (exist == null)
          ExchangeInfo.ListSymbol.Add(cfg);
        else
          ExchangeInfo.ListSymbol[ExchangeInfo.ListSymbol.IndexOf(exist)] = cfg;
        var fileName = $"{Application.StartupPath}\\{nameFile}";
        // The file is deleted before it is written; if the write then throws, no file remains and
        // the next construction downloads the info again.
        File.Delete(fileName);
        MyXml.ObjectToFileXml(fileName, ExchangeInfo);
      }
      catch (Exception e)
      {
        dbg.SendLogExept(e);
      }
    }
    /// <summary>
    /// Прочитать конфигурацию по инструменту
    /// </summary>
    /// <param name="symbol"></param>
    /// <returns></returns>
    public SettingSymbolExchange GetSettingSymbol(string symbol)
    {
      // Returns null when the symbol is unknown. The list is the static ExchangeInfo, shared by
      // all instances.
      return ExchangeInfo.ListSymbol.Find(x => x.Symbol == symbol);
    }

    /// <summary>
    /// Deletes only the file; the in-memory ExchangeInfo is left as is until the next construction
    /// downloads the info again.
    /// </summary>
    public void ClearExchangeInfo()
    {
      try
      {
        var fileName = $"{Application.StartupPath}\\{nameFile}";
        if (File.Exists(fileName))
          File.Delete(fileName);
        MessageBox.Show(@"Ok !!!");
      }
      catch (Exception e)
      {
        MessageBox.Show(e.Message, @"Warning !!!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
      }
    }

    /// <summary>
    /// Static, so all instances share it, and each construction replaces it unless
    /// SkipLoadExchangeInfo is set.
    /// </summary>
    public static SettingSumbol ExchangeInfo = new SettingSumbol();

    /// <summary>
    /// Reads the symbol filters from the XML file. If there is no file, they are downloaded from
    /// the exchange and saved.
    /// </summary>
    private void LoadExchangeInfo()
    {
      var fileName = $"{Application.StartupPath}\\{nameFile}";
      // The flag is checked after the file name is built.
      if (SkipLoadExchangeInfo) return;
      if (!File.Exists(fileName))
      {
        // On a failed download ExchangeInfo keeps its previous contents.
        if (LoadFile(fileName, Client, true, out var sumb))
          ExchangeInfo = sumb;
        return;
      }
      ExchangeInfo = MyXml.ObjectFromFileXml<SettingSumbol>(fileName, out var ok);
      // ok is false when the file was not loaded. In that case the bad file is deleted so the next
      // start downloads it again, but ExchangeInfo keeps whatever was returned (null).
      if (!ok)
      {
        MessageBox.Show($@"Ошибка загрузки справочника {fileName}", @"Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        File.Delete(fileName);
      }
    }

    /// <summary>
    /// Builds one entry per exchange symbol with its lot size, price and minimum notional filters,
    /// and replaces the file with the result. It returns true only after the file was written.
    /// Errors are logged; with messageError a message box is also shown for a failed request.
    /// </summary>
    private static bool LoadFile(string fileName, BinanceClient client, bool messageError, out SettingSumbol setting)
    {
      var dbg = new Dbg();
      setting = new SettingSumbol();
      try
      {
        var exinfo = client.Spot.System.GetExchangeInfo();
        if (exinfo.Success)
        {
          foreach (var symbol in exinfo.Data.Symbols)
          {
            var symbolSetting = new SettingSymbolExchange();
            symbolSetting.Symbol               = symbol.Name;
            symbolSetting.LotSizeFilter = new SettingSymbolExchange.SymbolLotSizeFilter()
                               {
                                 MaxQuantity = symbol.LotSizeFilter.MaxQuantity,
                                 StepSize    = symbol.LotSizeFilter.StepSize,
                                 MinQuantity = symbol.LotSizeFilter.MinQuantity,
                               };
            symbolSetting.PriceFilter = new SettingSymbolExchange.SymbolPriceFilter()
                             {
                               MinPrice = symbol.PriceFilter.MinPrice,
                               TickSize = symbol.PriceFilter.TickSize,
                               MaxPrice = symbol.PriceFilter.MaxPrice,
                             };
            symbolSetting.MinNotionalFilter = new SettingSymbolExchange.SymbolMinNotionalFilter()
                                   {
                                     MinNotional        = symbol.MinNotionalFilter.MinNotional,
                                     ApplyToMarketOrders = symbol.MinNotionalFilter.ApplyToMarketOrders,
                                     AveragePriceMinutes = symbol.MinNotionalFilter.AveragePriceMinutes,
                                   };
            setting.ListSymbol.Add(symbolSetting);
          }
          if (File.Exists(fileName))
            File.Delete(fileName);
          MyXml.ObjectToFileXml(fileName, setting);
        }
        else
        {
          var s = $"Ошибка получения справочника Client.Spot.System.GetExchangeInfo(): {exinfo.Error.Message}";
          if (messageError)
            MessageBox.Show(s, @"Warning !!!", MessageBoxButtons.OK, MessageBoxIcon.Hand);
          throw new Exception(s);
        }
        return true;
      }
      catch (Exception e)
      {
        dbg.SendLogExept(e);
      }
      return false;
    }

    #endregion
    #region Ордера
    /// <summary>
    /// Created in StartUserStream, reset at the end of each TestOrders pass and disposed in
    /// Dispose.
    /// </summary>
    private System.Threading.Timer _timerRefresh;
    /// <summary>
    /// Orders known to this instance, matched on Symbol, OrderId and ClientOrderId together; every
    /// read and write is locked on _lockCacheOrder.
    /// </summary>
    private readonly List<Order> _cache = new List<Order>();

    /// <summary>
    /// Sends the order and throws with the exchange error code when it is rejected. The returned
    /// Order is built from the exchange reply, so price and quantity are the values the exchange
    /// accepted. Caching runs on a background task with replaceExists false: if a stream event
    /// cached the order first, that entry is kept and only its timestamp is refreshed.
    /// </summary>
    public Order PlaceOrderSpot(string symbol, OrderSide side, OrderType type, decimal quantity, string clientOrderId, decimal price, TimeInForce timeInForce)
    {
      WebCallResult<BinancePlacedOrder> placeResult;
      // Price and time-in-force are sent only for Limit, and the price alone for LimitMaker. Other
      // types go out without a price.
      if(type == OrderType.Limit)
        placeResult = Client.Spot.Order.PlaceOrder(symbol, ToBinanceOrderSide(side), ToBinanceOrderType(type),
                                                   quantity, newClientOrderId: clientOrderId, price: price, timeInForce: ToBinanceTimeInForce(timeInForce));
      else
        placeResult = Client.Spot.Order.PlaceOrder(symbol, ToBinanceOrderSide(side), ToBinanceOrderType(type),
                                                   quantity, newClientOrderId: clientOrderId, price: type == OrderType.LimitMaker ? price : (decimal?)null);
      if (placeResult.Error != null)
        throw new Exception($"PlaceOrder Error {symbol} {side} price={price} quantity={quantity} ErrorNum: {placeResult.Error.Code} ErrorText: {placeResult.Error.Message}");

      var result = new Order()
                   {
                     Price = placeResult.Data.Price,
                     Quantity = placeResult.Data.Quantity,
                     Side = FromBinanceOrderSide(placeResult.Data.Side),
                     Symbol = placeResult.Data.Symbol,
                     OrderId = placeResult.Data.OrderId,
                     ClientOrderId = placeResult.Data.ClientOrderId,
                     TimeInForce = FromBinanceTimeInForce(placeResult.Data.TimeInForce),
                     CreateTime = placeResult.Data.CreateTime,
                     Type = FromBinanceOrderType(placeResult.Data.Type),
                     QuantityFilled = placeResult.Data.QuantityFilled,
                     Status = FromBinanceOrderStatus(placeResult.Data.Status),
                   };
      Task.Run(() =>
               {
                 CacheReload(result, false);
               });
      // Logs the fill reported at placement; the Order returned below does not carry
      // AverageFillPrice.
      Dbg.StatLog.Info($"PlaceOrder {symbol} {side} price={price} quantity={quantity} QuantityFilled = {placeResult.Data.QuantityFilled} AverageFillPrice = {placeResult.Data.AverageFillPrice}");
      return result;
    }

    /// <summary>
    /// Throws with the exchange error code when the cancel fails. Otherwise the order is removed
    /// from the cache on a background task. A later Canceled event from the user stream goes
    /// through CacheReload and can add the order back; TestOrders skips canceled entries, and they
    /// are evicted once 10 minutes stale.
    /// </summary>
    public Order CancelOrderSpot(string symbol, long orderId, string clientOrderId)
    {
      var cancelResult = Client.Spot.Order.CancelOrder(symbol, orderId, clientOrderId);
      if (cancelResult.Error != null)
        throw new Exception($"Cancel error orderId={orderId} {symbol} ErrorNum: {cancelResult.Error.Code} ErrorText: {cancelResult.Error.Message}");
      var result = new Order() 
                   {
                     Price         = cancelResult.Data.Price,
                     Quantity      = cancelResult.Data.Quantity,
                     Side          = FromBinanceOrderSide(cancelResult.Data.Side),
                     Symbol        = cancelResult.Data.Symbol,
                     OrderId       = cancelResult.Data.OrderId,
                     ClientOrderId = cancelResult.Data.ClientOrderId,
                     TimeInForce   = FromBinanceTimeInForce(cancelResult.Data.TimeInForce),
                     CreateTime    = cancelResult.Data.CreateTime,
                     Type          = FromBinanceOrderType(cancelResult.Data.Type),
                     QuantityFilled = cancelResult.Data.QuantityFilled,
                     Status        = FromBinanceOrderStatus(cancelResult.Data.Status),
                   };
      Task.Run(() =>
               {
                 CacheRemove(result);
               });
      return result;
    }

    /// <summary>
    /// Returns the cached instance when one matches all three keys, so no REST call is made and the
    /// caller shares the object in _cache. Otherwise the order is read from the exchange, and a
    /// copy is cached on a background task with replaceExists true.
    /// </summary>
    public Order GetOrderSpot(string symbol, long orderId, string clientOrderId)
    {
      var cached = CacheGetOrder(symbol, orderId, clientOrderId);
      if (cached != null) return cached;
      var getOrderResult = Client.Spot.Order.GetOrder(symbol, orderId, clientOrderId);
      if (getOrderResult.Error != null)
        throw new Exception($"GetOrder error orderId={orderId} {symbol} ErrorNum: {getOrderResult.Error.Code} ErrorText: {getOrderResult.Error.Message}");
      var result = new Order()
                   {
                     Price          = getOrderResult.Data.Price,
                     Quantity       = getOrderResult.Data.Quantity,
                     Side           = FromBinanceOrderSide(getOrderResult.Data.Side),
                     Symbol         = getOrderResult.Data.Symbol,
                     OrderId        = getOrderResult.Data.OrderId,
                     ClientOrderId  = getOrderResult.Data.ClientOrderId,
                     TimeInForce    = FromBinanceTimeInForce(getOrderResult.Data.TimeInForce),
                     CreateTime     = getOrderResult.Data.CreateTime,
                     Type           = FromBinanceOrderType(getOrderResult.Data.Type),
                     QuantityFilled = getOrderResult.Data.QuantityFilled,
                     Status         = FromBinanceOrderStatus(getOrderResult.Data.Status),
                   };
      Task.Run(() =>
               {
                 CacheReload(result, true);
               });
      return result;
    }
    #endregion
  }
}
