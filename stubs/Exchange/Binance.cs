// Stands in for the outside library Binance.Net (not served by any registry here): the clients, options, objects and
// enums that BotBinance.cs, Futures.cs, Worker.cs and Dalvetec.cs use, written from those callers. Every call is
// answered by the in-process ExchangeStandIn.Market.
using System;
using System.Collections.Generic;
using System.Linq;
using Binance.Net.Enums;
using Binance.Net.Objects;
using Binance.Net.Objects.Futures.FuturesData;
using Binance.Net.Objects.Spot;
using Binance.Net.Objects.Spot.MarketData;
using Binance.Net.Objects.Spot.MarketStream;
using Binance.Net.Objects.Spot.SpotData;
using Binance.Net.Objects.Spot.UserStream;
using CryptoExchange.Net;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Sockets;
using ExchangeStandIn;

namespace Binance.Net.Enums
{
  public enum OrderSide { Buy, Sell }
  public enum OrderType { Limit, Market, StopLoss, StopLossLimit, Stop, StopMarket, TakeProfit, TakeProfitMarket, TakeProfitLimit, LimitMaker, TrailingStopMarket, Liquidation }
  public enum OrderStatus { New, PartiallyFilled, Filled, Canceled, PendingCancel, Rejected, Expired, Insurance, Adl }
  public enum ExecutionType { New, Canceled, Replaced, Rejected, Trade, Expired }
  public enum TimeInForce { GoodTillCancel, ImmediateOrCancel, FillOrKill, GoodTillCrossing, GoodTillExpiredOrCanceled }
  public enum PositionSide { Both }
  public enum OrderResponseType { Result }
}

namespace Binance.Net
{
  public class BinanceClientOptions : ClientOptions { }
  public class BinanceSocketClientOptions : ClientOptions { }

  public class BinanceClient : IDisposable
  {
    private static BinanceClientOptions _defaults = new BinanceClientOptions();
    public static void SetDefaultOptions(BinanceClientOptions options) => _defaults = options;

    public BinanceSpot Spot { get; }
    public BinanceGeneral General { get; }
    public BinanceFuturesUsdt FuturesUsdt { get; }

    /// <summary>Takes the options last given to SetDefaultOptions.</summary>
    public BinanceClient() : this(_defaults) { }

    public BinanceClient(BinanceClientOptions options)
    {
      Spot = new BinanceSpot(options);
      General = new BinanceGeneral(options);
      FuturesUsdt = new BinanceFuturesUsdt(options);
    }

    public void Dispose() { }
  }

  public class BinanceSocketClient : SocketClient
  {
    private static BinanceSocketClientOptions _defaults = new BinanceSocketClientOptions();
    public static void SetDefaultOptions(BinanceSocketClientOptions options) => _defaults = options;

    public BinanceSocketSpot Spot { get; }

    /// <summary>
    /// The options given to SetDefaultOptions are stored but never passed on, so no socket call
    /// sees them; Binance.Net's parameterless socket client takes the defaults last set there.
    /// </summary>
    public BinanceSocketClient() { Spot = new BinanceSocketSpot(this); }
  }

  internal static class BinanceMap
  {
    internal static T To<T>(Ord o) where T : BinanceOrder, new()
    {
      return new T
             {
               Symbol = o.Symbol, OrderId = o.Id, ClientOrderId = o.ClientId, Price = o.Price, Quantity = o.Qty, QuantityFilled = o.Filled,
               Side = o.Buy ? OrderSide.Buy : OrderSide.Sell, Type = o.IsMarket ? OrderType.Market : o.Tif == Tif.PostOnly ? OrderType.LimitMaker : OrderType.Limit,
               TimeInForce = (TimeInForce)o.Tif, CreateTime = o.Created,
               Status = o.Status == OrdStatus.Expired ? OrderStatus.Expired : (OrderStatus)o.Status,
             };
    }
  }
}

namespace Binance.Net.Objects
{
  public class BinanceExchangeInfo
  {
    public List<BinanceSymbol> Symbols { get; set; }
  }

  public class BinanceSymbol
  {
    public string Name { get; set; }
    public BinanceSymbolLotSizeFilter LotSizeFilter { get; set; }
    public BinanceSymbolPriceFilter PriceFilter { get; set; }
    public BinanceSymbolMinNotionalFilter MinNotionalFilter { get; set; }
  }

  public class BinanceSymbolLotSizeFilter
  {
    public decimal MinQuantity { get; set; }
    public decimal MaxQuantity { get; set; }
    public decimal StepSize { get; set; }
  }

  public class BinanceSymbolPriceFilter
  {
    public decimal MinPrice { get; set; }
    public decimal MaxPrice { get; set; }
    public decimal TickSize { get; set; }
  }

  /// <summary>The stand-in checks the notional of market orders too, at the order's own price (no averaging).</summary>
  public class BinanceSymbolMinNotionalFilter
  {
    public decimal MinNotional { get; set; }
    public bool ApplyToMarketOrders { get; set; } = true;
    public int AveragePriceMinutes { get; set; }
  }
}

namespace Binance.Net.Objects.Spot.SpotData
{
  public class BinanceOrder
  {
    public string Symbol { get; set; }
    public long OrderId { get; set; }
    public string ClientOrderId { get; set; }
    public decimal Price { get; set; }
    public decimal Quantity { get; set; }
    public decimal QuantityFilled { get; set; }
    public OrderSide Side { get; set; }
    public OrderType Type { get; set; }
    public TimeInForce TimeInForce { get; set; }
    public OrderStatus Status { get; set; }
    public DateTime CreateTime { get; set; }
  }

  public class BinancePlacedOrder : BinanceOrder
  {
    public decimal AverageFillPrice { get; set; }
  }

  public class BinanceCanceledOrder : BinanceOrder { }

  public class BinanceAccountInfo
  {
    public List<BinanceBalance> Balances { get; set; }
  }

  public class BinanceBalance
  {
    public string Asset { get; set; }
    public decimal Free { get; set; }
    public decimal Locked { get; set; }
    public decimal Total => Free + Locked;
  }
}

namespace Binance.Net.Objects.Spot.MarketData
{
  public class Binance24HPrice
  {
    public string Symbol { get; set; }
    public decimal BidPrice { get; set; }
    public decimal AskPrice { get; set; }
  }
}

namespace Binance.Net.Objects.Spot.MarketStream
{
  public class BinanceStreamBookPrice
  {
    public string Symbol { get; set; }
    public long UpdateId { get; set; }
    public decimal BestBidPrice { get; set; }
    public decimal BestBidQuantity { get; set; }
    public decimal BestAskPrice { get; set; }
    public decimal BestAskQuantity { get; set; }
  }
}

namespace Binance.Net.Objects.Spot.UserStream
{
  /// <summary>For a cancel, ClientOrderId is the cancel request's id and OriginalClientOrderId the order's own.</summary>
  public class BinanceStreamOrderUpdate : BinanceOrder
  {
    public ExecutionType ExecutionType { get; set; }
    public string OriginalClientOrderId { get; set; } = "";
  }

  public class BinanceStreamOrderList { }
  public class BinanceStreamPositionsUpdate { }
  public class BinanceStreamBalanceUpdate { }
}

namespace Binance.Net.Objects.Spot
{
  public class BinanceSpot
  {
    public BinanceSpotOrder Order { get; }
    public BinanceSpotMarket Market { get; } = new BinanceSpotMarket();
    public BinanceSpotSystem System { get; } = new BinanceSpotSystem();
    public BinanceSpotUserStream UserStream { get; }

    internal BinanceSpot(ClientOptions options)
    {
      Order = new BinanceSpotOrder(options);
      UserStream = new BinanceSpotUserStream(options);
    }
  }

  public class BinanceSpotOrder
  {
    private readonly ClientOptions _options;
    internal BinanceSpotOrder(ClientOptions options) { _options = options; }

    /// <summary>
    /// Limit (with price and time in force), limit maker (with price; refused when it would take) and market orders; a
    /// market order answers with its average price.
    /// </summary>
    public WebCallResult<BinancePlacedOrder> PlaceOrder(string symbol, OrderSide side, OrderType type, decimal? quantity = null,
                                                        string newClientOrderId = null, decimal? price = null, TimeInForce? timeInForce = null)
    {
      return Api.Run(_options, true, () =>
                                     {
                                       // Only limit, limit maker and market orders are taken here;
                                       // stop-loss, take-profit and the other types fail with code
                                       // -1116, whereas Binance accepts them on spot.
                                       if (type != OrderType.Limit && type != OrderType.LimitMaker && type != OrderType.Market)
                                         throw new MarketException(-1116, $"Order type {type} is not supported.");
                                       if (quantity == null || type != OrderType.Market && price == null || type == OrderType.Limit && timeInForce == null)
                                         throw new MarketException(-1102, "A mandatory parameter (quantity, price or timeInForce) was not sent.");
                                       var tif = type == OrderType.LimitMaker ? Tif.PostOnly : (Tif)(timeInForce ?? TimeInForce.GoodTillCancel);
                                       var o = ExchangeStandIn.Market.Place(symbol, side == OrderSide.Buy, type == OrderType.Market, quantity.Value,
                                                                            price ?? 0, tif, newClientOrderId);
                                       var placed = BinanceMap.To<BinancePlacedOrder>(o);
                                       placed.AverageFillPrice = o.AvgPrice;
                                       if (o.IsMarket) placed.Price = o.AvgPrice;
                                       return placed;
                                     });
    }

    /// <summary>Answers with the order as it stands at cancel time (its fill so far).</summary>
    public WebCallResult<BinanceCanceledOrder> CancelOrder(string symbol, long? orderId = null, string origClientOrderId = null)
    {
      return Api.Run(_options, true, () => BinanceMap.To<BinanceCanceledOrder>(ExchangeStandIn.Market.Cancel(symbol, orderId, origClientOrderId)));
    }

    public WebCallResult<BinanceOrder> GetOrder(string symbol, long? orderId = null, string origClientOrderId = null)
    {
      return Api.Run(_options, true, () => BinanceMap.To<BinanceOrder>(ExchangeStandIn.Market.GetOrder(symbol, orderId, origClientOrderId)));
    }

    public WebCallResult<IEnumerable<BinanceOrder>> GetOpenOrders()
    {
      return Api.Run(_options, true, () => ExchangeStandIn.Market.GetOrders(o => o.Open).Select(BinanceMap.To<BinanceOrder>));
    }
  }

  public class BinanceSpotMarket
  {
    public WebCallResult<Binance24HPrice> Get24HPrice(string symbol)
    {
      return Api.Run(null, false, () =>
                                  {
                                    var s = ExchangeStandIn.Market.GetSymbol(symbol);
                                    return new Binance24HPrice { Symbol = s.Name, BidPrice = s.Bid, AskPrice = s.Ask };
                                  });
    }
  }

  public class BinanceSpotSystem
  {
    public WebCallResult<BinanceExchangeInfo> GetExchangeInfo()
    {
      return Api.Run(null, false, () => new BinanceExchangeInfo
                                        {
                                          Symbols = ExchangeStandIn.Market.GetSymbols().Select(s => new BinanceSymbol
                                          {
                                            Name = s.Name,
                                            LotSizeFilter = new BinanceSymbolLotSizeFilter { MinQuantity = s.MinQty, MaxQuantity = s.MaxQty, StepSize = s.Step },
                                            PriceFilter = new BinanceSymbolPriceFilter { MinPrice = s.MinPrice, MaxPrice = s.MaxPrice, TickSize = s.Tick },
                                            MinNotionalFilter = new BinanceSymbolMinNotionalFilter { MinNotional = s.MinNotional },
                                          }).ToList(),
                                        });
    }
  }

  public class BinanceSpotUserStream
  {
    private readonly ClientOptions _options;
    internal BinanceSpotUserStream(ClientOptions options) { _options = options; }

    public WebCallResult<string> StartUserStream() => Api.Run(_options, true, ExchangeStandIn.Market.StartListenKey);

    public WebCallResult<object> KeepAliveUserStream(string listenKey)
    {
      return Api.Run<object>(_options, true, () =>
                                             {
                                               ExchangeStandIn.Market.CheckListenKey(listenKey);
                                               return null;
                                             });
    }
  }

  public class BinanceGeneral
  {
    private readonly ClientOptions _options;
    internal BinanceGeneral(ClientOptions options) { _options = options; }

    public WebCallResult<BinanceAccountInfo> GetAccountInfo()
    {
      return Api.Run(_options, true, () => new BinanceAccountInfo
                                           {
                                             Balances = ExchangeStandIn.Market.GetBalances()
                                                                       .Select(b => new BinanceBalance { Asset = b.Asset, Free = b.Free, Locked = b.Locked }).ToList(),
                                           });
    }
  }

  public class BinanceSocketSpot
  {
    private readonly BinanceSocketClient _client;
    internal BinanceSocketSpot(BinanceSocketClient client) { _client = client; }

    public CallResult<UpdateSubscription> SubscribeToBookTickerUpdates(string symbol, Action<BinanceStreamBookPrice> onMessage)
    {
      return _client.Subscribe(symbol, s => onMessage(new BinanceStreamBookPrice
                                                      {
                                                        Symbol = s.Name, UpdateId = s.UpdateId, BestBidPrice = s.Bid, BestBidQuantity = s.BidQty,
                                                        BestAskPrice = s.Ask, BestAskQuantity = s.AskQty,
                                                      }), null);
    }

    /// <summary>Order updates (NEW, TRADE with the cumulative fill, CANCELED, EXPIRED) of the account behind listenKey.</summary>
    public CallResult<UpdateSubscription> SubscribeToUserDataUpdates(string listenKey, Action<BinanceStreamOrderUpdate> onOrderUpdateMessage,
                                                                     Action<BinanceStreamOrderList> onOcoOrderUpdateMessage,
                                                                     Action<BinanceStreamPositionsUpdate> onAccountPositionMessage,
                                                                     Action<BinanceStreamBalanceUpdate> onAccountBalanceUpdate)
    {
      // Only order updates are delivered here: the OCO, account position and balance handlers are
      // never called, whereas Binance.Net calls each of them for its own kind of user-stream
      // event.
      return _client.Subscribe(null, null, e =>
                                           {
                                             var update = BinanceMap.To<BinanceStreamOrderUpdate>(e.Order);
                                             update.ExecutionType = (ExecutionType)Enum.Parse(typeof(ExecutionType), e.Exec.ToString());
                                             if (e.Exec == Exec.Canceled)
                                             {
                                               update.OriginalClientOrderId = update.ClientOrderId;
                                               update.ClientOrderId = e.CancelId;
                                             }
                                             onOrderUpdateMessage(update);
                                           }, () => ExchangeStandIn.Market.CheckListenKey(listenKey));
    }
  }
}

namespace Binance.Net.Objects.Futures.FuturesData
{
  public class BinanceFuturesPlacedOrder
  {
    public long OrderId { get; set; }
    public string ClientOrderId { get; set; }
    public string Symbol { get; set; }
    public OrderSide Side { get; set; }
    public OrderType Type { get; set; }
    public PositionSide PositionSide { get; set; }
    public decimal Quantity { get; set; }
    public decimal QuantityFilled { get; set; }
    public decimal AvgPrice { get; set; }
    public OrderStatus Status { get; set; }
    public DateTime UpdateTime { get; set; }
  }

  public class BinanceFuturesLeverage
  {
    public string Symbol { get; set; }
    public int Leverage { get; set; }
  }

  public class BinanceFuturesUsdt
  {
    private readonly ClientOptions _options;
    public BinanceFuturesUsdtOrder Order { get; }

    internal BinanceFuturesUsdt(ClientOptions options)
    {
      _options = options;
      Order = new BinanceFuturesUsdtOrder(options);
    }

    public WebCallResult<BinanceFuturesLeverage> ChangeInitialLeverage(string symbol, int leverage)
    {
      return Api.Run(_options, true, () =>
                                     {
                                       ExchangeStandIn.Market.SetLeverage(symbol, leverage);
                                       return new BinanceFuturesLeverage { Symbol = symbol, Leverage = leverage };
                                     });
    }
  }

  public class BinanceFuturesUsdtOrder
  {
    private readonly ClientOptions _options;
    internal BinanceFuturesUsdtOrder(ClientOptions options) { _options = options; }

    /// <summary>Market orders only: they fill at once at the book.</summary>
    public WebCallResult<BinanceFuturesPlacedOrder> PlaceOrder(string symbol, OrderSide side, OrderType type, decimal? quantity, PositionSide? positionSide = null,
                                                               TimeInForce? timeInForce = null, bool? reduceOnly = null, decimal? price = null,
                                                               string newClientOrderId = null, decimal? stopPrice = null, decimal? activationPrice = null,
                                                               decimal? callbackRate = null, bool? closePosition = null, bool? priceProtect = null,
                                                               OrderResponseType? orderResponseType = null)
    {
      return Api.Run(_options, true, () =>
                                     {
                                       // positionSide is only echoed back, and every other
                                       // optional argument except newClientOrderId is ignored here
                                       // (reduceOnly, price, stopPrice, closePosition and the
                                       // rest), whereas Binance.Net sends each one that is set to
                                       // the exchange; the answer's Status is always Filled.
                                       if (type != OrderType.Market || quantity == null) throw new MarketException(-1116, $"Only market orders with a quantity are supported here, not {type}.");
                                       var o = ExchangeStandIn.Market.PlaceFutures(symbol, side == OrderSide.Buy, quantity.Value, newClientOrderId);
                                       return new BinanceFuturesPlacedOrder
                                              {
                                                OrderId = o.Id, ClientOrderId = o.ClientId, Symbol = o.Symbol, Side = side, Type = type,
                                                PositionSide = positionSide ?? PositionSide.Both, Quantity = o.Qty, QuantityFilled = o.Filled,
                                                AvgPrice = o.AvgPrice, Status = OrderStatus.Filled, UpdateTime = o.Created,
                                              };
                                     });
    }

    public WebCallResult<object> CancelAllOrders(string symbol)
    {
      return Api.Run<object>(_options, true, () =>
                                             {
                                               ExchangeStandIn.Market.CancelAllFutures(symbol);
                                               return null;
                                             });
    }
  }
}
