// Stands in for the outside library HitBTC.Net (not served by any registry here): the clients, options, objects and
// enums that BotHitbtc.cs uses, written from that caller. Every call is answered by the in-process
// ExchangeStandIn.Market, the same market the Binance.Net stand-in trades on.
using System;
using System.Collections.Generic;
using System.Linq;
using CryptoExchange.Net;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Sockets;
using ExchangeStandIn;
using HitBTC.Net.Enum;
using HitBTC.Net.Filters;
using HitBTC.Net.Objects;

namespace HitBTC.Net.Enum
{
  public enum HitBTCTimeInForce { GTC, IOC, FOK, GTD }
  public enum HitBTCSide { Buy, Sell }
  public enum HitBTCOrderType { Limit, Market, StopMarket }
  public enum HitBTCOrderStatus { New, Suspended, PartiallyFilled, Filled, Canceled, Expired }
  public enum HitBTCReportType { New, Status, Canceled, Expired, Suspended, Trade, Replaced, Order, MarginCrossOrder, MarginCrossTradePartiallyFilled }
}

namespace HitBTC.Net.Filters
{
  public class HistoryOrderRequestFilter
  {
    public string Symbol { get; set; }
    public string ClientOrderId { get; set; }
  }
}

namespace HitBTC.Net.Objects
{
  public class HitBTCClientOptions : ClientOptions { }

  public class HitBTCOrder
  {
    public long Id { get; set; }
    public string ClientOrderId { get; set; }
    public string Symbol { get; set; }
    public HitBTCSide Side { get; set; }
    public HitBTCOrderType OrderType { get; set; }
    public HitBTCTimeInForce TimeInForce { get; set; }
    public HitBTCOrderStatus Status { get; set; }
    public decimal Price { get; set; }
    public decimal Quantity { get; set; }
    public decimal CumulativeQuantity { get; set; }
    public DateTime CreatedAt { get; set; }
  }

  /// <summary>An order as the order stream reports it.</summary>
  public class HitBTCReport : HitBTCOrder
  {
    public HitBTCReportType ReportType { get; set; }
  }

  public class HitBTCSymbol
  {
    public string Id { get; set; }
    public decimal QuantityIncrement { get; set; }
    public decimal TickSize { get; set; }
  }

  /// <summary>An empty side of the book is null.</summary>
  public class HitBTCTicker
  {
    public string Symbol { get; set; }
    public decimal? Bid { get; set; }
    public decimal? Ask { get; set; }
  }

  public class HitBTCBalance
  {
    public string Currency { get; set; }
    public decimal Available { get; set; }
    public decimal Reserved { get; set; }
  }
}

namespace HitBTC.Net
{
  public class HitBTCSocketClientOptions : ClientOptions { }

  internal static class HitMap
  {
    /// <summary>HitBTC's numbers for the market's errors: symbol not found, insufficient funds, order not found, else validation.</summary>
    internal static int Code(int code) => code == -1121 ? 2001 : code == -2010 ? 20001 : code == -2011 || code == -2013 ? 20002 : code == -2015 ? 1002 : 10001;

    internal static T To<T>(Ord o) where T : HitBTCOrder, new()
    {
      return new T
             {
               Id = o.Id, ClientOrderId = o.ClientId, Symbol = o.Symbol, Side = o.Buy ? HitBTCSide.Buy : HitBTCSide.Sell,
               OrderType = o.IsMarket ? HitBTCOrderType.Market : HitBTCOrderType.Limit, Price = o.Price, Quantity = o.Qty,
               CumulativeQuantity = o.Filled, CreatedAt = o.Created,
               TimeInForce = o.Tif == Tif.Ioc ? HitBTCTimeInForce.IOC : o.Tif == Tif.Fok ? HitBTCTimeInForce.FOK : o.Tif == Tif.Gtd ? HitBTCTimeInForce.GTD : HitBTCTimeInForce.GTC,
               Status = o.Status == OrdStatus.New ? HitBTCOrderStatus.New : o.Status == OrdStatus.PartiallyFilled ? HitBTCOrderStatus.PartiallyFilled
                        : o.Status == OrdStatus.Filled ? HitBTCOrderStatus.Filled : o.Status == OrdStatus.Canceled ? HitBTCOrderStatus.Canceled : HitBTCOrderStatus.Expired,
             };
    }

    internal static HitBTCTicker Ticker(Sym s) => new HitBTCTicker { Symbol = s.Name, Bid = s.Bid > 0 ? s.Bid : (decimal?)null, Ask = s.Ask > 0 ? s.Ask : (decimal?)null };
  }

  public class HitBTCClient : IDisposable
  {
    private readonly ClientOptions _options;
    public HitBTCClient(HitBTCClientOptions options) { _options = options; }

    public WebCallResult<IEnumerable<HitBTCSymbol>> GetSymbols()
    {
      return Api.Run(_options, false, () => Market.GetSymbols().Select(s => new HitBTCSymbol { Id = s.Name, QuantityIncrement = s.Step, TickSize = s.Tick }), HitMap.Code);
    }

    public WebCallResult<HitBTCTicker> GetTicker(string symbol)
    {
      return Api.Run(_options, false, () => HitMap.Ticker(Market.GetSymbol(symbol)), HitMap.Code);
    }

    /// <summary>Closed orders (filled, canceled, expired), narrowed by the filter's symbol and client order id when set.</summary>
    public WebCallResult<IEnumerable<HitBTCOrder>> GetHistoryOrders(HistoryOrderRequestFilter filter)
    {
      return Api.Run(_options, true, () => Market.GetOrders(o => !o.Open && (filter.Symbol == null || o.Symbol == filter.Symbol)
                                                                  && (filter.ClientOrderId == null || o.ClientId == filter.ClientOrderId))
                                                 .Select(HitMap.To<HitBTCOrder>), HitMap.Code);
    }

    public void Dispose() { }
  }

  public class HitBTCSocketClient : SocketClient
  {
    private readonly ClientOptions _options;
    public HitBTCSocketClient(HitBTCSocketClientOptions options) { _options = options; }

    public CallResult<HitBTCOrder> PlaceOrder(string clientOrderId, string symbol, HitBTCSide side, HitBTCOrderType type, decimal price, decimal quantity,
                                              decimal stopPrice, HitBTCTimeInForce timeInForce)
    {
      return Api.Run(_options, true, () =>
                                     {
                                       // Stop market orders are refused and stopPrice is ignored
                                       // here, whereas HitBTC accepts stop orders and uses that
                                       // price as their trigger.
                                       if (type == HitBTCOrderType.StopMarket) throw new MarketException(-1116, "Stop orders are not supported here.");
                                       var tif = timeInForce == HitBTCTimeInForce.IOC ? Tif.Ioc : timeInForce == HitBTCTimeInForce.FOK ? Tif.Fok
                                                 : timeInForce == HitBTCTimeInForce.GTD ? Tif.Gtd : Tif.Gtc;
                                       return HitMap.To<HitBTCOrder>(Market.Place(symbol, side == HitBTCSide.Buy, type == HitBTCOrderType.Market, quantity, price, tif, clientOrderId));
                                     }, HitMap.Code);
    }

    /// <summary>Cancels by client order id; answers with the order as it stands at cancel time.</summary>
    public CallResult<HitBTCOrder> CancelOrder(string clientOrderId)
    {
      return Api.Run(_options, true, () => HitMap.To<HitBTCOrder>(Market.Cancel(null, null, clientOrderId)), HitMap.Code);
    }

    public CallResult<IEnumerable<HitBTCOrder>> GetActiveOrders()
    {
      return Api.Run(_options, true, () => Market.GetOrders(o => o.Open).Select(HitMap.To<HitBTCOrder>), HitMap.Code);
    }

    public CallResult<IEnumerable<HitBTCBalance>> GetTradingBalances()
    {
      return Api.Run(_options, true, () => Market.GetBalances().Select(b => new HitBTCBalance { Currency = b.Asset, Available = b.Free, Reserved = b.Locked }),
                     HitMap.Code);
    }

    /// <summary>Reports (new, trade with the cumulative fill, canceled, expired) of the account's orders.</summary>
    public CallResult<UpdateSubscription> SubscribeOrders(Action<HitBTCOrder> onOrderUpdate)
    {
      return Subscribe(null, null, e =>
                                   {
                                     var report = HitMap.To<HitBTCReport>(e.Order);
                                     report.ReportType = e.Exec == Exec.New ? HitBTCReportType.New : e.Exec == Exec.Trade ? HitBTCReportType.Trade
                                                         : e.Exec == Exec.Canceled ? HitBTCReportType.Canceled : HitBTCReportType.Expired;
                                     onOrderUpdate(report);
                                   }, () =>
                                      {
                                        if (string.IsNullOrEmpty(_options?.ApiCredentials?.Key)) throw new MarketException(-2015, "No API key: this stream needs credentials.");
                                      }, HitMap.Code);
    }

    /// <summary>The current ticker goes out at once, then every change.</summary>
    public CallResult<UpdateSubscription> SubscribeTicker(string symbol, Action<HitBTCTicker> onUpdate)
    {
      return Subscribe(symbol, s => onUpdate(HitMap.Ticker(s)), null, null, HitMap.Code, true);
    }
  }
}
