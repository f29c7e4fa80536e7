// Stands in for the exchanges' servers (Binance spot and USDT futures, HitBTC), which can't be reached from here: one
// in-process market, shared by every client object of the Binance.Net / HitBTC.Net stand-ins in this project. Whoever
// runs the program sets the market in market.txt beside the exe (format at Load below); tests set it through the public
// calls of Market (Reset, AddSymbol, SetBook, SetBalance, Fee). As an exchange outlives the program, the accounts are kept
// between runs in market-accounts.json beside the exe (AccountsFile).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using CryptoExchange.Net.Sockets;
using Newtonsoft.Json;

namespace ExchangeStandIn
{
  /// <summary>An error answered by the market; Code is numbered the way Binance numbers it.</summary>
  public class MarketException : Exception
  {
    public readonly int Code;
    public MarketException(int code, string message) : base(message) { Code = code; }
  }

  internal enum OrdStatus { New, PartiallyFilled, Filled, Canceled, Expired }
  /// <summary>Same order as Binance.Net.Enums.TimeInForce. PostOnly is refused when it would cross; Gtd rests like Gtc.</summary>
  internal enum Tif { Gtc, Ioc, Fok, PostOnly, Gtd }
  internal enum Exec { New, Trade, Canceled, Expired }

  /// <summary>A symbol: its filters, its book (best bid/ask with the quantity left at each) and the futures state.</summary>
  internal sealed class Sym
  {
    public string Name, Base, Quote;
    public decimal MinQty, MaxQty, Step, MinPrice, MaxPrice, Tick, MinNotional;
    public decimal Bid, BidQty, Ask, AskQty, Position;
    public long UpdateId;
    public int Leverage = 20;
    public Sym Copy() => (Sym)MemberwiseClone();
  }

  internal sealed class Ord
  {
    public long Id;
    public string ClientId, Symbol;
    public bool Buy, IsMarket;
    /// <summary>The limit price; for a market order the book price it filled at.</summary>
    public decimal Price, Qty, Filled, QuoteFilled;
    public OrdStatus Status;
    public Tif Tif;
    public DateTime Created;
    public bool Open => Status == OrdStatus.New || Status == OrdStatus.PartiallyFilled;
    public decimal AvgPrice => Filled == 0 ? 0 : QuoteFilled / Filled;
    public Ord Copy() => (Ord)MemberwiseClone();
  }

  /// <summary>A user-stream update: the order as it stood then, and for a cancel the id of the cancel request.</summary>
  internal sealed class OrderEvent
  {
    public Ord Order;
    public Exec Exec;
    public string CancelId;
  }

  public static class Market
  {
    private static readonly object Gate = new object();
    private static readonly Dictionary<string, Sym> Symbols = new Dictionary<string, Sym>();
    /// <summary>asset -> { free, locked }</summary>
    private static readonly Dictionary<string, decimal[]> Balances = new Dictionary<string, decimal[]>();
    private static readonly List<Ord> Orders = new List<Ord>();
    private static readonly List<UpdateSubscription> Streams = new List<UpdateSubscription>();
    private static readonly HashSet<string> ListenKeys = new HashSet<string>();
    /// <summary>The client ids of the futures orders placed in this run: the exchange refuses one it has had.</summary>
    private static readonly HashSet<string> FuturesIds = new HashSet<string>();
    private static long _lastId = 1000;
    private static DateTime _fileTime;
    private static Timer _fileWatch;

    public static readonly string FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "market.txt");

    /// <summary>
    /// The accounts kept between runs: the balances, the orders (open and ended, with their fills), the last order
    /// number and each symbol's futures position and leverage. Written when they change; deleting it starts afresh.
    /// </summary>
    public static readonly string AccountsFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "market-accounts.json");

    private sealed class Accounts
    {
      public long LastId;
      public Dictionary<string, decimal[]> Balances;
      public List<Ord> Orders;
      /// <summary>symbol -> { position, leverage }</summary>
      public Dictionary<string, decimal[]> Futures;
    }

    /// <summary>Rate taken from the received asset on every spot fill (0.001 = 0.1 %).</summary>
    public static decimal Fee { get; set; } = 0.001m;

    static Market()
    {
      if (File.Exists(FileName))
      {
        Load(false);
        _fileWatch = new Timer(_ =>
                               {
                                 try
                                 {
                                   if (File.GetLastWriteTimeUtc(FileName) != _fileTime) Load(true);
                                 }
                                 catch (Exception) { } // being written: read it on the next tick
                               }, null, 1000, 1000);
      }
      try
      {
        ReadAccounts();
      }
      catch (Exception e)
      {
        Console.Error.WriteLine($"{AccountsFile}: {e.Message}");
      }
    }

    /// <summary>
    /// Reads the kept accounts in place of those in memory, as the market's first use in a run does (after market.txt,
    /// whose balance lines count only while there is no kept state). Without the file nothing changes.
    /// </summary>
    public static void ReadAccounts()
    {
      lock (Gate)
      {
        if (!File.Exists(AccountsFile)) return;
        var a = JsonConvert.DeserializeObject<Accounts>(File.ReadAllText(AccountsFile));
        _lastId = a.LastId;
        Balances.Clear();
        foreach (var b in a.Balances) Balances[b.Key] = b.Value;
        Orders.Clear();
        Orders.AddRange(a.Orders);
        foreach (var f in a.Futures)
          if (Symbols.TryGetValue(f.Key, out var s))
          {
            s.Position = f.Value[0];
            s.Leverage = (int)f.Value[1];
          }
      }
    }

    /// <summary>Writes the accounts to AccountsFile; called under the lock after each change to them.</summary>
    private static void SaveAccounts()
    {
      File.WriteAllText(AccountsFile, JsonConvert.SerializeObject(new Accounts
                                                                  {
                                                                    LastId = _lastId, Balances = Balances, Orders = Orders,
                                                                    Futures = Symbols.Values.ToDictionary(s => s.Name, s => new[] { s.Position, s.Leverage }),
                                                                  }));
    }

    /*
     market.txt, beside the exe. One item a line, fields split by blanks, numbers with a point; '#' starts a comment.
       fee     RATE                               rate taken from the received asset on each fill (default 0.001)
       symbol  NAME BASE QUOTE MINQTY MAXQTY STEP MINPRICE MAXPRICE TICK MINNOTIONAL
       book    NAME BID BIDQTY ASK ASKQTY         best bid and ask with the quantity at each (fills take from it)
       balance ASSET FREE
     Write steps and ticks with their scale (0.01000000, 1.00000000), as exchanges send them. The whole file is read
     at start; when it changes later, only its book lines are read again (prices move, resting orders may fill). The
     balance lines count only while there is no AccountsFile: the kept balances then take their place.
     Example:
       fee 0.001
       symbol BTCUSDT BTC USDT 0.00000100 9000.00000000 0.00000100 0.01000000 1000000.00000000 0.01000000 10.00000000
       symbol ETHBTC  ETH BTC  0.00100000 100000.00000000 0.00100000 0.00000100 100.00000000 0.00000100 0.00010000
       book BTCUSDT 50000.00 1.5 50010.00 2
       book ETHBTC  0.065000 40  0.065010 35
       balance USDT 1000
       balance BTC 0.05
    */
    private static void Load(bool booksOnly)
    {
      var lines = File.ReadAllLines(FileName);
      _fileTime = File.GetLastWriteTimeUtc(FileName);
      for (var i = 0; i < lines.Length; i++)
      {
        var f = lines[i].Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (f.Length == 0 || booksOnly && f[0] != "book") continue;
        try
        {
          decimal D(int n) => decimal.Parse(f[n], NumberStyles.Float, CultureInfo.InvariantCulture);
          switch (f[0])
          {
            case "fee":     Fee = D(1); break;
            case "symbol":  AddSymbol(f[1], f[2], f[3], D(4), D(5), D(6), D(7), D(8), D(9), D(10)); break;
            case "book":    SetBook(f[1], D(2), D(3), D(4), D(5)); break;
            case "balance": SetBalance(f[1], D(2)); break;
            default:        throw new FormatException($"unknown item '{f[0]}'");
          }
        }
        catch (Exception e)
        {
          Console.Error.WriteLine($"{FileName} line {i + 1}: {e.Message}");
        }
      }
    }

    #region Setting the market (file and tests)

    /// <summary>Empties the market: no symbols, balances or orders; the fee back to 0.001. Open streams and AccountsFile stay.</summary>
    public static void Reset()
    {
      lock (Gate)
      {
        Symbols.Clear();
        Balances.Clear();
        Orders.Clear();
        FuturesIds.Clear();
        Fee = 0.001m;
      }
    }

    public static void AddSymbol(string name, string baseAsset, string quoteAsset, decimal minQty, decimal maxQty, decimal stepSize,
                                 decimal minPrice, decimal maxPrice, decimal tickSize, decimal minNotional)
    {
      lock (Gate)
        Symbols[name] = new Sym
                        {
                          Name = name, Base = baseAsset, Quote = quoteAsset, MinQty = minQty, MaxQty = maxQty, Step = stepSize,
                          MinPrice = minPrice, MaxPrice = maxPrice, Tick = tickSize, MinNotional = minNotional,
                        };
    }

    /// <summary>Moves the book; resting orders it crosses fill, and the book-ticker streams of the symbol get the change.</summary>
    public static void SetBook(string symbol, decimal bid, decimal bidQty, decimal ask, decimal askQty)
    {
      lock (Gate)
      {
        var s = Get(symbol);
        s.Bid = bid; s.BidQty = bidQty; s.Ask = ask; s.AskQty = askQty;
        var filled = false;
        foreach (var o in Orders.Where(x => x.Open && x.Symbol == symbol).ToList())
          filled |= Match(s, o);
        if (filled) SaveAccounts();
        BookChanged(s);
      }
    }

    /// <summary>Sets a free balance, as a balance line of market.txt does (not kept: AccountsFile is written on trades).</summary>
    public static void SetBalance(string asset, decimal free)
    {
      lock (Gate) Balance(asset)[0] = free;
    }

    #endregion

    #region Spot

    internal static Ord Place(string symbol, bool buy, bool market, decimal qty, decimal price, Tif tif, string clientId)
    {
      lock (Gate)
      {
        var s = Get(symbol);
        var top = buy ? s.Ask : s.Bid;
        if (market)
        {
          if (top <= 0) throw new MarketException(-2010, $"No {(buy ? "ask" : "bid")} on the book of {symbol} for a market order.");
          price = top;
        }
        CheckLot(s, qty);
        if (!market && (price < s.MinPrice || price > s.MaxPrice || s.Tick > 0 && (price - s.MinPrice) % s.Tick != 0))
          throw new MarketException(-1013, "Filter failure: PRICE_FILTER");
        if (qty * price < s.MinNotional) throw new MarketException(-1013, "Filter failure: MIN_NOTIONAL");
        var crosses = top > 0 && (buy ? top <= price : top >= price);
        if (tif == Tif.PostOnly && crosses) throw new MarketException(-2010, "Order would immediately match and take.");

        var funds = Balance(buy ? s.Quote : s.Base);
        var need = buy ? qty * price : qty;
        if (funds[0] < need) throw new MarketException(-2010, "Account has insufficient balance for requested action.");
        funds[0] -= need;
        funds[1] += need;

        var o = new Ord
                {
                  Id = ++_lastId, ClientId = string.IsNullOrEmpty(clientId) ? $"standin{_lastId}" : clientId, Symbol = symbol,
                  Buy = buy, IsMarket = market, Price = price, Qty = qty, Tif = tif, Created = DateTime.UtcNow,
                };
        Orders.Add(o);
        Post(o, Exec.New);
        // Fill-or-kill takes nothing unless the book holds all of it; market, IOC and FOK orders never rest.
        if (o.Tif != Tif.Fok || crosses && (buy ? s.AskQty : s.BidQty) >= qty)
          Match(s, o);
        if (o.Open && (market || o.Tif == Tif.Ioc || o.Tif == Tif.Fok))
          Close(s, o, OrdStatus.Expired, Exec.Expired, null);
        if (o.Filled > 0) BookChanged(s);
        SaveAccounts();
        return o.Copy();
      }
    }

    /// <summary>Cancels an open order found by id, or by client id when id is null; symbol null searches every symbol.</summary>
    internal static Ord Cancel(string symbol, long? id, string clientId)
    {
      lock (Gate)
      {
        var o = Find(symbol, id, clientId, -2011, "Unknown order sent.");
        if (!o.Open) throw new MarketException(-2011, "Unknown order sent.");
        Close(Symbols[o.Symbol], o, OrdStatus.Canceled, Exec.Canceled, $"cancel{++_lastId}");
        SaveAccounts();
        return o.Copy();
      }
    }

    internal static Ord GetOrder(string symbol, long? id, string clientId)
    {
      lock (Gate) return Find(symbol, id, clientId, -2013, "Order does not exist.").Copy();
    }

    internal static List<Ord> GetOrders(Func<Ord, bool> which)
    {
      lock (Gate) return Orders.Where(which).Select(o => o.Copy()).ToList();
    }

    internal static List<(string Asset, decimal Free, decimal Locked)> GetBalances()
    {
      lock (Gate) return Balances.Select(b => (b.Key, b.Value[0], b.Value[1])).ToList();
    }

    internal static Sym GetSymbol(string symbol)
    {
      lock (Gate) return Get(symbol).Copy();
    }

    internal static List<Sym> GetSymbols()
    {
      lock (Gate) return Symbols.Values.Select(s => s.Copy()).ToList();
    }

    /// <summary>
    /// A buy fills while the ask is at or under its price, a sell while the bid is at or over it, at the order's own
    /// price, for as much as the book holds; what it takes leaves the book. True when it filled.
    /// </summary>
    private static bool Match(Sym s, Ord o)
    {
      var top = o.Buy ? s.Ask : s.Bid;
      if (top <= 0 || (o.Buy ? top > o.Price : top < o.Price)) return false;
      var q = Math.Min(o.Qty - o.Filled, o.Buy ? s.AskQty : s.BidQty);
      if (q <= 0) return false;
      if (o.Buy) s.AskQty -= q; else s.BidQty -= q;

      o.Filled += q;
      o.QuoteFilled += q * o.Price;
      o.Status = o.Filled == o.Qty ? OrdStatus.Filled : OrdStatus.PartiallyFilled;
      // The locked funds go; the received asset comes in less the fee.
      if (o.Buy)
      {
        Balance(s.Quote)[1] -= q * o.Price;
        Balance(s.Base)[0] += q * (1 - Fee);
      }
      else
      {
        Balance(s.Base)[1] -= q;
        Balance(s.Quote)[0] += q * o.Price * (1 - Fee);
      }
      Post(o, Exec.Trade);
      return true;
    }

    private static void Close(Sym s, Ord o, OrdStatus status, Exec exec, string cancelId)
    {
      var rest = o.Qty - o.Filled;
      var funds = Balance(o.Buy ? s.Quote : s.Base);
      var amount = o.Buy ? rest * o.Price : rest;
      funds[1] -= amount;
      funds[0] += amount;
      o.Status = status;
      Post(o, exec, cancelId);
    }

    private static Ord Find(string symbol, long? id, string clientId, int code, string message)
    {
      if (symbol != null) Get(symbol);
      return Orders.LastOrDefault(o => (symbol == null || o.Symbol == symbol) && (id.HasValue ? o.Id == id : o.ClientId == clientId))
             ?? throw new MarketException(code, message);
    }

    #endregion

    #region Futures (USDT-margined, market orders on the same books)

    internal static void SetLeverage(string symbol, int leverage)
    {
      lock (Gate)
      {
        var s = Get(symbol);
        if (leverage < 1 || leverage > 125) throw new MarketException(-4028, $"Leverage {leverage} is not valid.");
        s.Leverage = leverage;
        SaveAccounts();
      }
    }

    /// <summary>Fills at once at the book and moves the symbol's position; the spot balances are not touched.</summary>
    internal static Ord PlaceFutures(string symbol, bool buy, decimal qty, string clientId)
    {
      lock (Gate)
      {
        var s = Get(symbol);
        var top = buy ? s.Ask : s.Bid;
        if (top <= 0) throw new MarketException(-2010, $"No {(buy ? "ask" : "bid")} on the book of {symbol} for a market order.");
        CheckLot(s, qty);
        if (!string.IsNullOrEmpty(clientId) && !FuturesIds.Add(clientId)) throw new MarketException(-4116, "ClientOrderId is duplicated.");
        s.Position += buy ? qty : -qty;
        var o = new Ord
                {
                  Id = ++_lastId, ClientId = string.IsNullOrEmpty(clientId) ? $"standin{_lastId}" : clientId, Symbol = symbol, Buy = buy,
                  IsMarket = true, Price = top, Qty = qty, Filled = qty, QuoteFilled = qty * top, Status = OrdStatus.Filled, Created = DateTime.UtcNow,
                };
        SaveAccounts();
        return o;
      }
    }

    /// <summary>Futures orders here are market orders that never rest, so there is nothing left to cancel on a known symbol.</summary>
    internal static void CancelAllFutures(string symbol)
    {
      lock (Gate) Get(symbol);
    }

    #endregion

    #region Streams

    internal static string StartListenKey()
    {
      lock (Gate)
      {
        var key = Guid.NewGuid().ToString("N");
        ListenKeys.Add(key);
        return key;
      }
    }

    internal static void CheckListenKey(string key)
    {
      lock (Gate)
        if (key == null || !ListenKeys.Contains(key)) throw new MarketException(-1125, "This listenKey does not exist.");
    }

    /// <summary>A book-ticker stream for symbol (onBook; snapshot: the book as it stands goes out first), or a user stream (symbol null, onOrder).</summary>
    internal static UpdateSubscription Listen(string symbol, Action<Sym> onBook, Action<OrderEvent> onOrder, bool snapshot)
    {
      lock (Gate)
      {
        var book = symbol == null ? null : Get(symbol).Copy();
        var stream = new UpdateSubscription(symbol, onBook, onOrder);
        Streams.Add(stream);
        if (snapshot) stream.Post(() => onBook(book));
        return stream;
      }
    }

    internal static void Unlisten(UpdateSubscription stream)
    {
      lock (Gate) Streams.Remove(stream);
    }

    private static void Post(Ord o, Exec exec, string cancelId = null)
    {
      var e = new OrderEvent { Order = o.Copy(), Exec = exec, CancelId = cancelId };
      foreach (var stream in Streams.Where(x => x.OnOrder != null))
        stream.Post(() => stream.OnOrder(e));
    }

    private static void BookChanged(Sym s)
    {
      s.UpdateId++;
      var book = s.Copy();
      foreach (var stream in Streams.Where(x => x.OnBook != null && x.Symbol == s.Name))
        stream.Post(() => stream.OnBook(book));
    }

    #endregion

    private static Sym Get(string symbol)
    {
      if (symbol != null && Symbols.TryGetValue(symbol, out var s)) return s;
      throw new MarketException(-1121, $"Invalid symbol {symbol}.");
    }

    private static decimal[] Balance(string asset)
    {
      if (!Balances.TryGetValue(asset, out var b)) Balances[asset] = b = new decimal[2];
      return b;
    }

    private static void CheckLot(Sym s, decimal qty)
    {
      if (qty < s.MinQty || qty > s.MaxQty || s.Step > 0 && (qty - s.MinQty) % s.Step != 0)
        throw new MarketException(-1013, "Filter failure: LOT_SIZE");
    }
  }
}
