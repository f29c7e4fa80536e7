/*
 * Declares the contract for an exchange client, along with the enums its calls use. Callers get
 * log lines, order updates and reconnect notices through events. Order-book prices arrive through
 * a callback given when subscribing. Spot orders are placed, queried and cancelled through
 * synchronous calls. Several reads return a bool and hand back their data in out parameters.
 */
using System;
using System.Collections.Generic;


namespace Lesenka.Bot
{
    public interface IBot : IDisposable
    {
        event EventHandler<LogTrace> TraceLog;
        event EventHandler<Order> OrderUpdate;
        event EventHandler<EventArgs> Reconnect;

        /// <summary>
        /// UnSubscribeBook takes the same symbol, keyWork and add values as this method.
        /// </summary>
        void SubscribeBook(string symbol, int keyWork, string add, Action<BookPrice> action);
        void UnSubscribeBook(string symbol, int keyWork, string add);

        void StartUserStream();

        SettingSymbolExchange GetSettingSymbol(string symbol);
        void StoreSettingSymbol(SettingSymbolExchange cfg);
        string GetNameUSD();
        Order PlaceOrderSpot(string symbol, OrderSide side, OrderType type, decimal quantity, string clientOrderId, decimal price, TimeInForce timeInForce);

        Order GetOrderSpot(string symbol, long orderId, string clientOrderId);
        Order CancelOrderSpot(string symbol, long orderId, string clientOrderId);

        /// <summary>
        /// There are two overloads: this one gives ask and bid separately, and the other gives a
        /// single mediumPrice value. Both report success as a bool.
        /// </summary>
        bool GetCurrentKurs(string symbol, out decimal askPrice, out decimal bidPrice, bool exception);

        bool GetCurrentKurs(string symbol, out decimal mediumPrice);



        bool GetBalance(out List<Balance> balanse);
        bool GetOpenOrders(out List<Order> orders);
        void SetMyOrders(List<Order> orders);

        void ClearExchangeInfo();

        SettingKomsa GetSettingKomsa(string symbol);
    }

    public enum KeyBirga
    {
        Binance,
        Hitbtc
    }

    public enum OrderSide
    {
        Buy,
        Sell
    }

    public enum TimeInForce
    {
        GoodTillCancel,
        ImmediateOrCancel,
        FillOrKill,
        GoodTillCrossing,
        GoodTillExpiredOrCanceled
    }



    /// <summary>
    /// Stored in Work_Job as a byte, so the order of the members is kept; the states an order is
    /// still alive in come before Canceled.
    /// </summary>
    public enum OrderStatus
    {
        /// <summary>
        /// With default numbering New is 0 and Canceled is 3, so inserting a member before the end
        /// shifts every stored byte after it.
        /// </summary>
        New,
        PartiallyFilled,
        Filled,
        Canceled,
        PendingCancel,
        Rejected,
        Expired,
        Insurance,
        Adl
    }

    public enum OrderType
    {
        Limit,
        Market,
        StopLoss,
        StopLossLimit,
        Stop,
        StopMarket,
        TakeProfit,
        TakeProfitMarket,
        TakeProfitLimit,
        LimitMaker,
        TrailingStopMarket,
        Liquidation
    }

    public enum ExecutionType
    {
        New,
        Canceled,
        Replaced,
        Rejected,
        Trade,
        Expired
    }
}
