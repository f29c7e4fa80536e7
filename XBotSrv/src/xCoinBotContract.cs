/*
 * Declares a WCF service contract for a REST endpoint, where WebGet or WebInvoke maps each
 * operation to a URI template. Most operations exchange JSON and return a Responce. The exceptions
 * are Ver, which returns a raw stream; TestConnected, which returns a plain string; and
 * ApiKeyUpdate, which returns the ApiKey. ApiKeyGetTable and GetUpdateState take no body yet still
 * use POST.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using TypeLib;

namespace XBotSrv
{
	[ServiceContract]
	public interface xCoinBotContract
	{
		#region Restful


		/// <summary>
		/// A Stream result is written to the response as is, so the Xml format settings here do not
		/// shape its body.
		/// </summary>
		[OperationContract]
		[WebGet(UriTemplate = "Ver", RequestFormat = WebMessageFormat.Xml,
			ResponseFormat = WebMessageFormat.Xml, BodyStyle = WebMessageBodyStyle.Bare)]
		System.IO.Stream Ver();

		[OperationContract]
		[WebInvoke(UriTemplate = "RunToServer", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json, Method = "POST")]
		Responce RunToServer( SerializableDictionary<String,String> par );

		[OperationContract]
		[WebInvoke(UriTemplate = "SetData", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json, Method = "POST")]
		Responce SetData(DataUser data);

		[OperationContract]
		[WebGet(UriTemplate = "TestConnected", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
		String TestConnected();

		[OperationContract]
		[WebInvoke(UriTemplate = "ApiKeyGetTable", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json, Method = "POST")]
		Responce ApiKeyGetTable();

		[OperationContract]
		[WebInvoke(UriTemplate = "ApiKeyUpdate", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json, Method = "POST")]
		ApiKey ApiKeyUpdate(ApiKey apiKey);


		[OperationContract]
		[WebInvoke(UriTemplate = "GetUpdateState", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json, Method = "POST")]
		Responce GetUpdateState();

		/// <summary>
		/// The {idBot} path segment binds by name to the idBot string parameter.
		/// </summary>
		[OperationContract]
		[WebGet(UriTemplate = "GetBot/{idBot}", ResponseFormat = WebMessageFormat.Json, RequestFormat = WebMessageFormat.Json)]
		Responce GetBot( String idBot );

		#endregion;

	}

}
