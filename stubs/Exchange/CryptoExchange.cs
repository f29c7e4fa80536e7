// Stands in for the outside library CryptoExchange.Net (not served by any registry here): the credentials, options,
// call results and socket base that the Binance.Net and HitBTC.Net stand-ins and their callers use. Written from the
// callers (BotBinance.cs, BotHitbtc.cs, Futures.cs); the work is done by ExchangeStandIn.Market.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CryptoExchange.Net.Authentication;
using CryptoExchange.Net.Logging;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Sockets;
using ExchangeStandIn;

namespace CryptoExchange.Net.Authentication
{
  public class ApiCredentials
  {
    internal readonly string Key;
    public ApiCredentials(string key, string secret) { Key = key; }
  }
}

namespace CryptoExchange.Net.Logging
{
  public enum LogVerbosity { Debug }
}

namespace CryptoExchange.Net.Objects
{
  /// <summary>Options shared by every client of the stand-in libraries; only the credentials change what a call does.</summary>
  public class ClientOptions
  {
    public ApiCredentials ApiCredentials { get; set; }
    public LogVerbosity LogVerbosity { get; set; }
    public List<TextWriter> LogWriters { get; set; }
    public string BaseAddress { get; set; }
  }

  public class Error
  {
    public int? Code { get; }
    public string Message { get; }
    internal Error(int? code, string message) { Code = code; Message = message; }
    public override string ToString() => Code == null ? Message : $"{Code}: {Message}";
  }

  public class CallResult<T>
  {
    public T Data { get; }
    public Error Error { get; }
    public bool Success => Error == null;
    internal CallResult(T data, Error error) { Data = data; Error = error; }
  }

  public class WebCallResult<T> : CallResult<T>
  {
    internal WebCallResult(T data, Error error) : base(data, error) { }
  }

  internal static class Api
  {
    /// <summary>
    /// Runs one call against the market. A call on the account needs credentials with a key; an error the market
    /// answers becomes the result's Error (its code passed through codeMap for exchanges that number them otherwise).
    /// </summary>
    internal static WebCallResult<T> Run<T>(ClientOptions options, bool signed, Func<T> call, Func<int, int> codeMap = null)
    {
      try
      {
        if (signed && string.IsNullOrEmpty(options?.ApiCredentials?.Key))
          throw new MarketException(-2015, "No API key: this call needs credentials.");
        return new WebCallResult<T>(call(), null);
      }
      catch (MarketException e)
      {
        return new WebCallResult<T>(default, new Error(codeMap?.Invoke(e.Code) ?? e.Code, e.Message));
      }
    }
  }
}

namespace CryptoExchange.Net.Sockets
{
  /// <summary>
  /// One stream: its updates run one after another on the stream's own background thread, never inside the call that
  /// caused them.
  /// </summary>
  public class UpdateSubscription
  {
    internal readonly string Symbol;
    internal readonly Action<Sym> OnBook;
    internal readonly Action<OrderEvent> OnOrder;
    private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();

    internal UpdateSubscription(string symbol, Action<Sym> onBook, Action<OrderEvent> onOrder)
    {
      Symbol = symbol; OnBook = onBook; OnOrder = onOrder;
      new Thread(() =>
                 {
                   foreach (var update in _queue.GetConsumingEnumerable())
                   {
                     try { update(); }
                     catch (Exception e) { Console.Error.WriteLine($"Stream handler failed: {e}"); }
                   }
                 }) { IsBackground = true, Name = "Exchange stream " + (symbol ?? "user") }.Start();
    }

    internal void Post(Action update)
    {
      try { _queue.Add(update); }
      catch (InvalidOperationException) { } // closed meanwhile
    }

    internal void Close()
    {
      Market.Unlisten(this);
      _queue.CompleteAdding();
    }
  }
}

namespace CryptoExchange.Net
{
  public abstract class SocketClient : IDisposable
  {
    private readonly List<UpdateSubscription> _subscriptions = new List<UpdateSubscription>();

    /// <summary>check runs first and may refuse the stream with a MarketException.</summary>
    internal WebCallResult<UpdateSubscription> Subscribe(string symbol, Action<Sym> onBook, Action<OrderEvent> onOrder, Action check = null,
                                                         Func<int, int> codeMap = null, bool snapshot = false)
    {
      return Api.Run(null, false, () =>
                                  {
                                    check?.Invoke();
                                    var subscription = Market.Listen(symbol, onBook, onOrder, snapshot);
                                    lock (_subscriptions) _subscriptions.Add(subscription);
                                    return subscription;
                                  }, codeMap);
    }

    public Task UnsubscribeAll()
    {
      lock (_subscriptions)
      {
        foreach (var subscription in _subscriptions) subscription.Close();
        _subscriptions.Clear();
      }
      return Task.CompletedTask;
    }

    public void Dispose() => UnsubscribeAll();
  }
}
