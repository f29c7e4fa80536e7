/*
 * Calls a remote xCoinBot web service over WCF's WebHttpBinding. XCoinBotSrv exposes one shared
 * XCoinBotService, whose ServiceContainer tracks the service address and whether it is reachable.
 * Each request method checks that flag, opens a fresh channel factory on the current URL, attaches
 * an HS256-signed Bearer JWT and a language header inside an OperationContextScope, makes one
 * request and closes the factory. On any exception the factory is aborted, the error logged and a
 * new connection check started, and the caller gets false, -1 or nothing instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using System.Threading;
using TypeLib;
using TypeLib.ServiceTelvoRa;
using HttpRequestMessageProperty = System.ServiceModel.Channels.HttpRequestMessageProperty;
using HttpResponseMessageProperty = System.ServiceModel.Channels.HttpResponseMessageProperty;

namespace Lesenka
{
    /// <summary>
    /// Holds the shared service instance; its constructor does nothing.
    /// </summary>
    public class XCoinBotSrv
    {
        public XCoinBotSrv() : base()
        {
        }
    
        /// <summary>
        /// Created once per application domain, when XCoinBotSrv is first touched, so the
        /// ServiceContainer is built a single time.
        /// </summary>
        public static readonly XCoinBotService Srv = new XCoinBotService();
    }
    
    public class XCoinBotService
    {
        /// <summary>
        /// HS256 signing key used by every request in this class.
        /// </summary>
        private const string JwtSecret = "JWT_SECRET_PLACEHOLDER";

        /// <summary>
        /// Returns the container's last known reachability without sending a request.
        /// </summary>
        public bool LastConnect()
        {
            return _srv.Connect;
        }
        public string CurrentUrl()
        {
            return _srv.CurrentUrl();
        }
    
        private readonly ServiceContainer _srv;
        /// <summary>
        /// If building the container throws, the error is only logged and _srv is left null.
        /// </summary>
        public XCoinBotService()
        {
            Dbg _log = new Dbg(null);
            try
            {
                // TestConnect is handed to the container as its probe for whether the address
                // answers.
                _srv = new ServiceContainer(TelvoRa.AdressTelvoRa(), "5123/XComBot", true, 
                    "srvXComBot", new ServiceContainer.TestConnect(TestConnect));
            }
            catch (Exception ex)
            {
                _log.SendLogExept(ex);
            }
        }
        public string ErrorConnectionText()
        {
            return "Отсутствует связь со службой !!! " + TelvoRaAllService.Description(53);
        }
        /// <summary>
        /// Reports reachable only when the TestConnected request downloads and returns exactly the
        /// text Connected; any exception counts as unreachable.
        /// </summary>
        private bool TestConnect(string adress)
        {
            try
            {
                GetParam<string> answer = new GetParam<string>(adress, "TestConnected");
                return answer.DownloadOk && answer.Data == "Connected";
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Timeouts are in seconds; the default receive timeout is 60 * 10 = 600 seconds. The
        /// caller owns the returned factory and has to Close it after use or Abort it on failure,
        /// as every method here does.
        /// </summary>
        private WebChannelFactory<XBotSrv.xCoinBotContract> GetChannel(int openTime = 60, int closeTime = 60,
            int sendTime = 60, int receiveTime = 60 * 10)
        {
            WebHttpBinding myBinding = new WebHttpBinding
            {
    
                OpenTimeout = TimeSpan.FromSeconds(openTime),
                CloseTimeout = TimeSpan.FromSeconds(closeTime),
                SendTimeout = TimeSpan.FromSeconds(sendTime),
                ReceiveTimeout = TimeSpan.FromSeconds(receiveTime),
            };
            myBinding.Security.Mode = WebHttpSecurityMode.None;
            myBinding.Security.Transport.ClientCredentialType = HttpClientCredentialType.None;
            // Message size and reader quotas are raised to int.MaxValue so large replies, such as
            // a DataTable serialized to XML, are not rejected by the default limits.
            myBinding.MaxReceivedMessageSize = int.MaxValue;
            myBinding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            myBinding.ReaderQuotas.MaxArrayLength = int.MaxValue;
    
            // The URL is read from the container on each call, so a changed address is picked up
            // by the next request.
            return new WebChannelFactory<XBotSrv.xCoinBotContract>(myBinding, new Uri(this._srv.CurrentUrl()));
        }
    
        //Получить таблицу ключей активных
        public bool ApiKeyGetTable(long idBot, string saltSignR, out DataTable dt, int openTime = 10,
            int closeTime = 5, int sendTime = 10, int receiveTime = 10)
        {
            Dbg _log = new Dbg(null);
            // Assigned before the try so the out parameter is set on every path; failures leave
            // the caller an empty table.
            dt = new DataTable();
            WebChannelFactory<XBotSrv.xCoinBotContract> channelFactory = null;
            try
            {
                // Failing fast here skips the network call; the throw lands in the catch below,
                // which also starts a new check.
                if (!this._srv.Connect) throw new Exception(ErrorConnectionText());
                Responce data;
                channelFactory = GetChannel(openTime, closeTime, sendTime,
                    receiveTime);
                XBotSrv.xCoinBotContract proxyClient = channelFactory.CreateChannel();
                // The scope makes OperationContext.Current belong to this channel, so the header
                // set inside it travels with the request made inside it; the using blocks dispose
                // the scope before the proxy.
                using (proxyClient as IDisposable)
                using (new OperationContextScope(proxyClient as IContextChannel))
                {
                    //Проверка авторизации
                    Dictionary<string, object> payload = new Dictionary<string, object>();
                    payload.Add("idBot", idBot);
                    payload.Add("saltSignR", saltSignR);
                    // The token carries idBot and saltSignR as its claims.
                    string s = JWT.JsonWebToken.Encode(payload, JwtSecret, JWT.JwtHashAlgorithm.HS256);
                    s = "Bearer " + s;
    
                    // Authorization gets the Bearer token; Accept-LanguageMess carries the current
                    // culture name plus a comma, for example ru-RU,.
                    OperationContext.Current.OutgoingMessageProperties[HttpRequestMessageProperty.Name] =
                        new HttpRequestMessageProperty()
                        {
                            Headers = { { "Authorization", s }, { "Accept-LanguageMess", CultureInfo.CurrentCulture.Name+"," } }
                        };
    
                    data = proxyClient.ApiKeyGetTable();
                }
    
                channelFactory.Close();
                // A negative Code is treated as failure and the table stays empty; otherwise
                // CodeDescr is deserialized from XML into the table.
                if (data.Code < 0) return false;
                dt = MyXml.XmlToObject<DataTable>(data.CodeDescr);
                return true;
            }
            catch (Exception e)
            {
                // Abort rather than Close, because a faulted factory may throw on Close; the null
                // check covers a throw before the factory exists.
                channelFactory?.Abort();
                _log.SendLogExept(e);
                // Starts a new reachability check, passing 1000 * 60 = 60000.
                _srv.StartCheck(1000 * 60);
                return false;
            }
        }
    
        //Изменить ключ
        public int ApiKeyUpdate(long idBot, string saltSignR, XBotSrv.ApiKey apiKey, int openTime = 10,
            int closeTime = 5, int sendTime = 10, int receiveTime = 10)
        {
            Dbg _log = new Dbg(null);
            WebChannelFactory<XBotSrv.xCoinBotContract> channelFactory = null;
            try
            {
                if (!this._srv.Connect) throw new Exception(ErrorConnectionText());
                XBotSrv.ApiKey data;
    
                channelFactory = GetChannel(openTime, closeTime, sendTime,
                    receiveTime);
                XBotSrv.xCoinBotContract proxyClient = channelFactory.CreateChannel();
                using (proxyClient as IDisposable)
                using (new OperationContextScope(proxyClient as IContextChannel))
                {
                    //Проверка авторизации
                    Dictionary<string, object> payload = new Dictionary<string, object>();
                    payload.Add("idBot", idBot);
                    payload.Add("saltSignR", saltSignR);
                    string s = JWT.JsonWebToken.Encode(payload, JwtSecret, JWT.JwtHashAlgorithm.HS256);
                    s = "Bearer " + s;
    
                    OperationContext.Current.OutgoingMessageProperties[HttpRequestMessageProperty.Name] =
                        new HttpRequestMessageProperty
                        {
                            Headers = {{"Authorization", s}, { "Accept-LanguageMess", CultureInfo.CurrentCulture.Name+"," }}
                        };
    
                    data = proxyClient.ApiKeyUpdate(apiKey);
                }
    
                channelFactory.Close();
                // Returns the keyApi of the ApiKey the server sends back; -1 signals a local
                // failure.
                return data.keyApi;
            }
            catch (Exception e)
            {
                channelFactory?.Abort();
                _log.SendLogExept(e);
                _srv.StartCheck(1000 * 60);
                return -1;
            }
        }
    
        //Получить состояние
        public int GetUpdateState(long idBot, string saltSignR, int openTime = 10, int closeTime = 5, int sendTime = 10,
            int receiveTime = 10)
        {
            Dbg _log = new Dbg(null);
            WebChannelFactory<XBotSrv.xCoinBotContract> channelFactory = null;
            try
            {
                if (!this._srv.Connect) throw new Exception(ErrorConnectionText());
                int data;
    
                channelFactory = GetChannel(openTime, closeTime, sendTime,
                    receiveTime);
                XBotSrv.xCoinBotContract proxyClient = channelFactory.CreateChannel();
                using (proxyClient as IDisposable)
                using (new OperationContextScope(proxyClient as IContextChannel))
                {
                    //Проверка авторизации
                    Dictionary<string, object> payload = new Dictionary<string, object>();
                    payload.Add("idBot", idBot);
                    payload.Add("saltSignR", saltSignR);
                    string s = JWT.JsonWebToken.Encode(payload, JwtSecret, JWT.JwtHashAlgorithm.HS256);
                    s = "Bearer " + s;
    
                    OperationContext.Current.OutgoingMessageProperties[HttpRequestMessageProperty.Name] =
                        new HttpRequestMessageProperty
                        {
                            Headers = { { "Authorization", s }, { "Accept-LanguageMess", CultureInfo.CurrentCulture.Name+"," } }
                        };
    
                    // Only the Code of the reply is kept, so a reply Code of -1 looks the same to
                    // the caller as a failed call.
                    data = proxyClient.GetUpdateState().Code;
                }
    
                channelFactory.Close();
                return data;
            }
            catch (Exception e)
            {
                channelFactory?.Abort();
                _log.SendLogExept(e);
                _srv.StartCheck(1000 * 60);
                return -1;
            }
        }
    
        //Отправить данные пользователя
        public void SetData(XBotSrv.DataUser data, long idBot, string saltSignR, int openTime = 10, int closeTime = 5,
            int sendTime = 10, int receiveTime = 10)
        {
            Dbg _log = new Dbg(null);
            WebChannelFactory<XBotSrv.xCoinBotContract> channelFactory = null;
            try
            {
                if (!this._srv.Connect) throw new Exception(ErrorConnectionText());
    
                channelFactory = GetChannel(openTime, closeTime, sendTime,
                    receiveTime);
                XBotSrv.xCoinBotContract proxyClient = channelFactory.CreateChannel();
                using (proxyClient as IDisposable)
                using (new OperationContextScope(proxyClient as IContextChannel))
                {
                    //Проверка авторизации
                    Dictionary<string, object> payload = new Dictionary<string, object>();
                    payload.Add("idBot", idBot);
                    payload.Add("saltSignR", saltSignR);
                    string s = JWT.JsonWebToken.Encode(payload, JwtSecret, JWT.JwtHashAlgorithm.HS256);
                    s = "Bearer " + s;
    
                    OperationContext.Current.OutgoingMessageProperties[HttpRequestMessageProperty.Name] =
                        new HttpRequestMessageProperty
                        {
                            Headers = { { "Authorization", s }, { "Accept-LanguageMess", CultureInfo.CurrentCulture.Name+"," } }
                        };
    
                    // Nothing comes back; callers cannot tell whether the data arrived, as
                    // failures are only logged.
                    proxyClient.SetData(data);
                }
    
                channelFactory.Close();
            }
            catch (Exception e)
            {
                channelFactory?.Abort();
                _log.SendLogExept(e);
                _srv.StartCheck(1000 * 60);
            }
        }
    
        /// <summary>
        /// Writes the command name into the dictionary and returns at once; the send runs on a
        /// thread-pool thread, so its errors never reach the caller. The same dictionary instance
        /// is used there, so changing it after this call can change what is sent.
        /// </summary>
        public void RunToAdminServer(SerializableDictionary<string, string> obj, string command)
        {
            obj.SetParameter("CommandForServer", command);
            ThreadPool.QueueUserWorkItem(RunToServer, obj);
        }
        private void RunToServer(object obj)
        {
            Dbg _log = new Dbg(null);
            WebChannelFactory<XBotSrv.xCoinBotContract> channelFactory = null;
            try
            {
                if (!this._srv.Connect) throw new Exception(ErrorConnectionText());
                // Five-second limits for open, close, send and receive keep a background send from
                // holding a pool thread for long.
                channelFactory = GetChannel(5, 5, 5, 5);
                XBotSrv.xCoinBotContract proxyClient = channelFactory.CreateChannel();
                using (proxyClient as IDisposable)
                using (new OperationContextScope(proxyClient as IContextChannel))
                {
                    // The queued state is the dictionary passed by RunToAdminServer; the whole
                    // dictionary, command included, becomes the token's payload as well as the
                    // request body.
                    SerializableDictionary<string, string> dict = (SerializableDictionary<string, string>) obj;
                    //Отправить на сервер
    
                    string sendToken = JWT.JsonWebToken.Encode(dict, JwtSecret,
                        JWT.JwtHashAlgorithm.HS256);
                    sendToken = "Bearer " + sendToken;
                    OperationContext.Current.OutgoingMessageProperties[HttpRequestMessageProperty.Name] =
                        new HttpRequestMessageProperty
                        {
                            Headers = { { "Authorization", sendToken }, { "Accept-LanguageMess", CultureInfo.CurrentCulture.Name+"," } }
                        };
    
                    proxyClient.RunToServer(dict);
                }
    
                channelFactory.Close();
            }
            catch (Exception e)
            {
                channelFactory?.Abort();
                _log.SendLogExept(e);
                _srv.StartCheck(1000 * 60);
            }
        }
    }
}
