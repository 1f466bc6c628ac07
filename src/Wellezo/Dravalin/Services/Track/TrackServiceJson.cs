using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Wellezo.Core.JsonUtil;
using Wellezo.Core.Net;
using Wellezo.Core.Tasks;
using Wellezo.Core.Util;
using Wellezo.Core.ZLogger;
using Wellezo.Dravalin.Services.Common;
using JsonDict = System.Collections.Generic.Dictionary<string, object>;

namespace Wellezo.Dravalin.Services.Track
{
	/// <summary>
	/// The actual implementation of ITrackService for Unity
	/// </summary>
	public class TrackServiceJson : ITrackService
	{
		readonly IServiceClient serviceClient;
		readonly IDeviceInfoDetector deviceInfoDetector;
		private readonly JsonTrackCallFactory trackCallFactory;

		public TrackServiceJson(IServiceClient serviceClient, IDeviceInfoDetector deviceInfoDetector)
		{	
			this.serviceClient = serviceClient;
			this.deviceInfoDetector = deviceInfoDetector;
			// One factory is created per service instance and handed out by GetTrackCallFactory.
			// The multi and deferred methods rely on the calls it produces being JsonTrackCall.
			this.trackCallFactory = new JsonTrackCallFactory();
		}
		
		private static readonly Logger log = new Logger(typeof(TrackServiceJson));

		public ITrackCallFactory GetTrackCallFactory()
		{
			return this.trackCallFactory;
		}
		
		/// <summary>
		/// Server call helper
		/// </summary>
		/// <returns>Result</returns>
		/// <param name="url">URL.</param>
		/// <param name="request">Request.</param>	
		private Task<Result> ServiceCall(String url, JsonFragment request)
		{
			// Every single-event call goes through here. A 2xx body counts as success only when it
			// is exactly the text "true". Any other body, including "True" or whitespace around
			// it, becomes an error that carries the raw body.
			return
				this.serviceClient.RequestString(url, WebMethod.Post, request.ToString())
					.CallbackAndForwardErrors(task =>
					              {
										// Inside the success path the closure reads
										// task.Result.ResponseValue rather than its json argument.
										// Both come from the same response, so the comparison uses
										// the raw string value.
										return ServiceUtils.ExtractResponse<Result,String>(task.Result, json=> {
											String value = task.Result.ResponseValue;
											if (value == "true"){
												return Result.Success();
											}
							        
											return Result.Error(value, "Server returned unrecognized data for track call.");
										},
										(error)=>{
											// Transport and server errors skip the "true" check
											// entirely and go straight into the Result error.
											return Result.Error(error);
										});
									});
		}
		
		
		/// <summary>
		/// Logs multiple track calls. This should be preferred over multiple calls to each individual track log call as it is much more efficient on the client and server.
		/// </summary>
		/// <returns>A task with the results of sending the track calls</returns>
		/// <param name="trackCalls">List of track calls, obtained from the ITrackCallFactory</param>
		public Task<TrackMultiResult> LogMulti(IEnumerable<ITrackCall> trackCalls)
		{	
			var url = "/track/logMulti";
			
			var request = new JsonFragment();
			request.ObjectBegin();
			request.ObjectKey("data");
			request.ArrayBegin();
			var i = 0;
			// The foreach casts each item to JsonTrackCall. A different ITrackCall implementation
			// throws InvalidCastException while the request is being built, before anything is
			// sent. Calls should only come from GetTrackCallFactory.
			foreach (JsonTrackCall tc in trackCalls)
			{
				request.ObjectBegin();
				// The call's prebuilt JSON is spliced into a fresh object. "ztrackEvent" is then
				// added after it, so the server can tell which log type each entry in the mixed
				// batch is.
				request.Write(tc.Json);
				request.Put("ztrackEvent", tc.TrackType);
				request.ObjectEnd();
				// The counter i is incremented but never read. An empty enumeration still sends a
				// request, with an empty "data" array.
				i++;
			}
			request.ArrayEnd();
			// The standard props go once on the outer object, after the array, and not on each
			// entry. Every call in the batch shares one identity.
			WriteStandardProps(request);
			request.ObjectEnd();
			
			return
				this.serviceClient.RequestString(url, WebMethod.Post, request.ToString())
						.CallbackAndForwardErrors(task =>
				               {
									return ExtractTrackMultiResult(task.Result);
								});
		}
		
		private TrackMultiResult ExtractTrackMultiResult(ServiceClientResult<string> content)
		{
			return ServiceUtils.ExtractResponse<TrackMultiResult,string>(content, stringResponse=>{
				
				// The success body is expected to be a JSON array with one value per submitted
				// call, in order. If it is not an array, the cast gives null and .Count throws.
				var jsonResponse = Json.Deserialize(stringResponse) as List<object>;
				var resultList = new List<Boolean>(jsonResponse.Count);
				jsonResponse.ForEach(value=>{
					// Each element is turned to text and parsed as a boolean, so only
					// "true"/"True" text counts as success. Numbers, objects, null-like values and
					// unparsable text all become false. A null element throws on ToString.
					Boolean result = false;
					Boolean.TryParse(value.ToString(), out result);
					resultList.Add(result);
				});
				return new TrackMultiResult(resultList);
			}, (error, retryable)=>{
				return new TrackMultiResult(error, retryable);
			});
		}
		
		
		/// <summary>
		/// Logs a counter.
		/// </summary>
		/// <returns>A task with the result of logging the track call</returns>
		/// <param name="counter">Counter name</param>
		/// <param name="value">Counter value</param>
		/// <param name="taxonomy">Taxonomy</param>
		/// <param name="attribute">Attribute</param>
		/// <param name="sampleByUser">If true, count 100% of users</param>
		/// <param name="sampleRate">Sample rate, 0 to 100, 100 used if not specified</param> 
		public Task<Result> LogCount(String counter, int? value=null, Taxonomy taxonomy=null, string attribute=null, bool? sampleByUser=null, double? sampleRate=null)
		{	

			var request = new JsonFragment();
			request.ObjectBegin();
			// The counter fields are written first, so the standard props below are appended into
			// the same open object.
			TrackUtils.WriteCount(request, counter, value, taxonomy, attribute, sampleByUser, sampleRate);
			WriteStandardProps(request);
			request.ObjectEnd();
			
			var url = "/track/logCount";
			return ServiceCall(url, request);
		}
		
		
		
		/// <summary>
		/// Logs multiple counts  This should be preferred over multiple calls to each individual track log call as it is much more efficient on the client and server.
		/// </summary>
		/// <returns>A task with the results of sending the track calls</returns>
		/// <param name="trackCalls">List of count track calls, obtained from the ITrackCallFactory</param>
		public Task<TrackMultiResult> LogMultiCount(IEnumerable<ITrackCall> trackCalls)
		{	
			var url = "/track/logMultiCount";
			
			var request = new JsonFragment();
			request.ObjectBegin();
			// This endpoint uses the key "logs" rather than "data", and the entries carry no
			// "ztrackEvent". It expects every call in the batch to be a count.
			request.ObjectKey("logs");
			request.ArrayBegin();
			var i = 0;
			// The same JsonTrackCall cast rule as LogMulti applies here. Non-count calls are not
			// rejected on the client side.
			foreach (JsonTrackCall tc in trackCalls)
			{
				request.ObjectBegin();
				request.Write(tc.Json);
				request.ObjectEnd();
				i++;
			}
			request.ArrayEnd();
			WriteStandardProps(request);
			request.ObjectEnd();
			
			return
				this.serviceClient.RequestString(url, WebMethod.Post, request.ToString())
						.CallbackAndForwardErrors(task =>{												
								return ExtractTrackMultiResult(task.Result);
				});
		}
		
		/// <summary>
		/// Logs a count detail
		/// </summary>
		/// <returns>A task with the result of logging the track call</returns>
		/// <param name="stringValues">String values. Each index represents an individual column value for a string value.</param>
		/// <param name="numberValues">Number values. Each index represents an individual column value for a number value.</param>
		/// <param name="sampleByUser">If true, count 100% of users</param>
		/// <param name="sampleRate">Sample rate, 0 to 100, 100 used if not specified</param>
		public Task<Result> LogCountDetail(string[] stringValues = null, int[] numberValues = null, bool? sampleByUser = null, double? sampleRate = null)
		{			
			var url = "/track/logCountDetail";
			
			var request = new JsonFragment();
			request.ObjectBegin();
			TrackUtils.WriteCountDetail(request, stringValues, numberValues, sampleByUser, sampleRate);
			WriteStandardProps(request);
			request.ObjectEnd();
			
			return ServiceCall(url, request);
		}
		
		/// <summary>
		/// Logs a performance metric
		/// </summary>
		/// <returns>A task with the result of logging the track call</returns>
		/// <param name="metric">The performance metric</param>
		/// <param name="value">The performance metric value</param>
		/// <param name="taxonomy">Taxonomy, if not specified will contain the app ID of the requesting ZSession</param>
		/// <param name="sampleByUser">If true, count 100% of users</param>
		/// <param name="sampleRate">Sample rate, 0 to 100, 100 used if not specified</param>
		public Task<Result> LogPerf(PerfMetric metric, int? value=null, Taxonomy taxonomy=null, bool? sampleByUser=null, double? sampleRate=null)
		{	
			var request = new JsonFragment();
			request.ObjectBegin();
			TrackUtils.WritePerf(request, metric, value, taxonomy, sampleByUser, sampleRate);
			WriteStandardProps(request);
			request.ObjectEnd();
			
			var url = "/track/logPerf";
			return ServiceCall(url, request);
		}
		
		/// <summary>
		/// Logs a language specification 
		/// </summary>
		/// <returns>A task with the result of logging the track call</returns>
		/// <param name="language">The language of the user</param>
		/// <param name="value1">Optional value, for the 2-letter ISO abbreviation for the platform's device locale</param>
		/// <param name="value2">Optional value, for the 5-character ISO name as declared by the user's browser header</param>
		/// <param name="taxonomy">Taxonomy, if not specified will contain the app ID of the requesting ZSession</param>
		/// <param name="isChanged">Whether the language is changed or not</param>
		public Task<Result> LogLanguage(String language, int? value1=null, int? value2=null, Taxonomy taxonomy=null, bool? isChanged=null)
		{	
			var url = "/track/logLanguage";
			
			var request = new JsonFragment();
			request.ObjectBegin();
			TrackUtils.WriteLanguage(request, language, value1, value2, taxonomy, isChanged);
			WriteStandardProps(request);
			request.ObjectEnd();
			
			return ServiceCall(url, request);
		}
		
		/// <summary>
		/// Logs the number of friends
		/// </summary>
		/// <returns>A task with the result of logging the track call</returns>
		/// <param name="metric">The friend relationship metric</param>
		/// <param name="numFriends">The number of friends</param>
		/// <param name="experimentName">The name of the user-friends service experiment</param>
		public Task<Result> LogNumFriends(NumFriendsMetric metric, int numFriends, string experimentName = null)
		{	
			var url = "/track/logNumFriends";
			var request = new JsonFragment();
			
			request.ObjectBegin();
			
			TrackUtils.WriteNumFriends(request, metric, numFriends, experimentName);
			WriteStandardProps(request);
			
			request.ObjectEnd();
			
			return ServiceCall(url, request);
		}
		
		/// <summary>
		/// Logs the demographic of the user
		/// </summary>
		/// <returns>A task with the result of logging the track call</returns>
		/// <param name="age">Age</param>
		/// <param name="firstName">Optional First Name</param>
		/// <param name="lastName">Optional Last Name</param>
		/// <param name="userName">Optional Username</param>
		/// <param name="gender">Optional Gender</param>
		/// <param name="email">Optional Email</param>
		/// <param name="locale">Optional Locale</param>
		/// <param name="timezone">Optional Timezone</param>
		/// <param name="ageMax">Age Max</param>
		/// <param name="ageMin">Age Min</param>
		/// <param name="birthdate">Birthdate</param>
		/// <param name="city">Optional City</param>
		/// <param name="state">Optional State</param>
		/// <param name="country">Optional Country</param>
		/// <param name="zip">Optional Zip</param>
		/// <param name="ip">Optional IP</param>
		/// <param name="ipCountry">Optional IP Country</param>
		/// <param name="phone">Optional Phone</param>
		/// <param name="pictureUrl">Optional Picture URL</param>
		/// <param name="emailStatus">Optional Email status</param>
		/// <param name="education">Optional Education</param>
		public Task<Result> LogDemographic(int age, String firstName, String lastName, String userName, 
			Gender gender, String email, String locale, String timezone, int? ageMax=null, int? ageMin=null,
			DateTime? birthdate=null, String city=null, String state=null, String country=null, String zip=null, 
			String ip=null, string ipCountry=null, string phone=null, string pictureUrl=null, 
			bool? emailStatus=null, string education=null)
		{	
			var url = "/track/logDemographic";
			var request = new JsonFragment();
			
			request.ObjectBegin();
			TrackUtils.WriteDemographic(request, age, firstName, lastName, userName, gender, email, locale, timezone, 
				ageMax, ageMin, birthdate, city, state, country, zip, ip, ipCountry, phone, pictureUrl, 
				emailStatus, education);
			
			WriteStandardProps(request);
			request.ObjectEnd();
			
			return ServiceCall(url, request);
		}
		
		
		/// <summary>
		/// Logs the authentication 
		/// </summary>
		/// <returns>A task with the result of logging the track call</returns>
		/// <param name="authFlow">Optional Auth Flow</param>
		/// <param name="authTime">Optional Auth Time</param>
		/// <param name="ip">Optional IP</param>
		/// <param name="ssoStatus">Optional SSO status</param>
		/// <param name="connectedSnUid">Optional Connected SnUid</param>
		/// <param name="connectedSnid">Optional Connected Snid</param>
		/// <param name="connectedZid">Optional Connected Zid</param>
		/// <param name="sessionId">Optional Session ID</param>
		public Task<Result> LogAuth(string authFlow=null, DateTime? authTime=null, string ip=null, bool? ssoStatus=null, 
				Snuid? connectedSnUid=null, Snid? connectedSnid=null, Zid? connectedZid=null, string sessionId=null)
		{		
			var url = "/track/logAuth";
			var request = new JsonFragment();
			
			request.ObjectBegin();
			TrackUtils.WriteAuth(request, authFlow, authTime, ip, ssoStatus, connectedSnUid, connectedSnid, connectedZid, sessionId);
			
			// LogAuth writes only "zid" and "clientId", not the full standard props. There is no
			// overrideSnid, primarySn or primaryZid in this payload.
			request.Put("zid", (serviceClient.Session.HasPlayerId == false) ? serviceClient.Session.Zid.ToString() : serviceClient.Session.PlayerId.ToString());
			request.Put("clientId", ((int)deviceInfoDetector.ClientId).ToString());
			
			request.ObjectEnd();
			
			return ServiceCall(url, request);
		}
		
		/// <summary>
		/// Logs the visit
		/// </summary>
		/// <returns>A task with the result of logging the track call</returns>
		/// <param name="isActive">Optional Active Flag</param>
		/// <param name="taxonomy">Taxonomy, if not specified will contain the app ID of the requesting ZSession</param>
		/// <param name="channel">Optional Channel</param>
		/// <param name="fromZid">Optional From ZID</param>
		/// <param name="fromSnid">Optional From SNID</param>
		/// <param name="fromTs">Optional From Timestamp</param>
		/// <param name="externalSendId">Optional External send ID</param>
		public Task<Result> LogVisit(bool? isActive=null, Taxonomy taxonomy=null,
			string channel=null,
			Zid? fromZid=null, Snid? fromSnid=null, DateTime? fromTs=null,
			int? externalSendId=null)
		{	
			var url = "/track/logVisit";
			var request = new JsonFragment();
			
			request.ObjectBegin();
			
			TrackUtils.WriteVisit(request, isActive, taxonomy, channel, fromZid, fromSnid, fromTs, externalSendId);
			WriteStandardProps(request);
			
			request.ObjectEnd();
			
			return ServiceCall(url, request);
		}
		
		/// <summary>
		/// Logs the session 
		/// </summary>
		/// <returns>A task with the result of logging the track call</returns>
		/// <param name="startTs">Start Timestamp</param>
		/// <param name="endTs">End Timestamp</param>
		/// <param name="activeTime">Optional active time</param>
		/// <param name="taxonomy">Taxonomy, if not specified will contain the app ID of the requesting ZSession</param>
		/// <param name="attribute1">Optional attribute</param>
		public Task<Result> LogSession(DateTime startTs, DateTime endTs, 
			DateTime? activeTime=null, Taxonomy taxonomy=null, String attribute1=null)
		{	
			var url = "/track/logSession";
			var request = new JsonFragment();
			
			request.ObjectBegin();
			TrackUtils.WriteSession(request, startTs, endTs, activeTime, taxonomy, attribute1);
			
			WriteStandardProps(request);
			request.ObjectEnd();
			
			return ServiceCall(url, request);
		}
		
		
		/// <summary>
		/// Logs the install
		/// </summary>
		/// <returns>A task with the result of logging the track call</returns>
		/// <param name="channel">Distribution channel</param>
		/// <param name="sendKey">Optional Send key</param>
		/// <param name="taxonomy">Taxonomy, if not specified will contain the app ID of the requesting ZSession</param>
		/// <param name="externalSendId">Optional external send ID</param>
		public Task<Result> LogInstall(String channel, String sendKey=null, Taxonomy taxonomy=null, int? externalSendId=null)
		{	
			var url = "/track/logInstall";
			var request = new JsonFragment();
			
			request.ObjectBegin();
			TrackUtils.WriteInstall(request, channel, sendKey, taxonomy, externalSendId);
			
			WriteStandardProps(request);
			request.ObjectEnd();
			
			return ServiceCall(url, request);
		}
		
		/// <summary>
		/// Logs the preinstall
		/// </summary>
		/// <returns>A task with the result of logging the track call</returns>
		/// <param name="taxonomy">Taxonomy, if not specified will contain the app ID of the requesting ZSession</param>
		public Task<Result> LogPreInstall(Taxonomy taxonomy=null)
		{
			var url = "/track/logPreInstall";
			var request = new JsonFragment();
			
			request.ObjectBegin();
			TrackUtils.WritePreinstall(request, taxonomy);
			WriteStandardProps(request);
			request.ObjectEnd();
			
			return ServiceCall(url, request);
		}
		
		/// <summary>
		/// Logs the preinstall send key
		/// </summary>
		/// <returns>A task with the result of logging the track call</returns>
		/// <param name="sendKey">Send key</param>
		/// <param name="externalSendId">Optional external send ID</param>
		public Task<Result> LogPreinstallSendkey(string sendKey, int? externalSendId=null)
		{	
			var url = "/track/logPreinstallSendkey";
			var request = new JsonFragment();
			
			request.ObjectBegin();
			TrackUtils.WritePreinstallSendKey(request, sendKey, externalSendId);
			WriteStandardProps(request);
			request.ObjectEnd();
			
			return ServiceCall(url, request);
		}
		
		/// <summary>
		/// Logs the install send key
		/// </summary>
		/// <returns>A task with the result of logging the track call</returns>
		/// <param name="sendKey">Send key</param>
		/// <param name="externalSendId">Optional external send ID</param>
		public Task<Result> LogInstallSendKey(string sendKey, int? externalSendId=null)
		{
			var url = "/track/logInstallSendKey";
			var request = new JsonFragment();
			
			request.ObjectBegin();
			TrackUtils.WriteInstallSendKey(request, sendKey, externalSendId);
			WriteStandardProps(request);
			request.ObjectEnd();
			
			return ServiceCall(url, request);
		}
		
		/// <summary>
		/// Logs the uninstall
		/// </summary>
		/// <returns>A task with the result of logging the track call</returns>
		public Task<Result> LogUninstall()
		{
			var url = "/track/logUninstall";
			var request = new JsonFragment();
			
			request.ObjectBegin();
			TrackUtils.WriteUninstall(request);			
			WriteStandardProps(request);
			request.ObjectEnd();
			
			return ServiceCall(url, request);
		}
		
		/// <summary>
		/// Logs the association between an attribute and a value 
		/// </summary>
		/// <returns>A task with the result of logging the track call</returns>
		/// <param name="attribute">Attribute key</param>
		/// <param name="value1">Attribute value. Can be a Zid.</param>
		/// <param name="taxonomy">Taxonomy, if not specified will contain the app ID of the requesting ZSession</param>
		/// <param name="value2">Optional Attribute Value</param>
		/// <param name="value3">Optional Attribute Value</param>
		/// <param name="value4">Optional Attribute Value</param>
		public Task<Result> LogAssociate(string attribute, string value1, Taxonomy taxonomy=null,
			long? value2=null, long? value3=null, string value4=null)
		{  
			var url = "/track/logAssociate";
			var request = new JsonFragment();
			
			request.ObjectBegin();
			TrackUtils.WriteAssociate(request, attribute, value1, taxonomy, value2, value3, value4);
			WriteStandardProps(request);
			request.ObjectEnd();
			
			return ServiceCall(url, request);
		}
		
		/// <summary>
		/// Logs the transition of a network 
		/// </summary>
		/// <returns>A task with the result of logging the track call</returns>
		/// <param name="priorSnid">The network that is being transitioned to</param>
		/// <param name="priorZid">The previous ZID that will be transitioned to the newly being sent ZID.</param>
		public Task<Result> LogSocialNetworkTransition(Snid priorSnid, Zid priorZid)
		{	
			var url = "/track/logSocialNetworkTransition";
			var request = new JsonFragment();
			
			request.ObjectBegin();
			TrackUtils.WriteSocialNetworkTransition(request, priorSnid, priorZid);
			
			// This one also writes "zid" and "clientId" plus primarySn and primaryZid, but not
			// overrideSnid. The prior network and Zid come from the arguments, while the current
			// ones come from the session.
			request.Put("zid", (serviceClient.Session.HasPlayerId == false) ? serviceClient.Session.Zid.ToString() : serviceClient.Session.PlayerId.ToString());
			request.Put("clientId", ((int)deviceInfoDetector.ClientId).ToString());
			request.Put("primarySn", (int)serviceClient.Session.Snid);
			// The session Zid must be numeric text. long.Parse throws FormatException or
			// OverflowException otherwise, and that propagates out of the method synchronously.
			request.Put("primaryZid", long.Parse(serviceClient.Session.Zid.ToString()));
			
			request.ObjectEnd();
			
			return ServiceCall(url, request);
		}
		
		/// <summary>
		/// Logs a milestone
		/// </summary>
		/// <returns>A task with the result of logging the track call</returns>
		/// <param name="milestone">Milestone.</param>
		/// <param name="value">Milestone value</param>
		public Task<Result> LogMilestone(String milestone, String value)
		{	
			var url = "/track/logMilestone";
			var request = new JsonFragment();
			
			request.ObjectBegin();
			TrackUtils.WriteMilestone(request, milestone, value);
			WriteStandardProps(request);
			request.ObjectEnd();
			
			return ServiceCall(url, request);
		}
		
		/// <summary>
		/// Logs the user's level
		/// </summary>
		/// <returns>A task with the result of logging the track call</returns>
		/// <param name="level">Level</param>
		public Task<Result> LogLevel(int level)
		{	
			var url = "/track/logLevel";
			var request = new JsonFragment();
			
			request.ObjectBegin();
			TrackUtils.WriteLevel(request, level);
			WriteStandardProps(request);
			request.ObjectEnd();
			
			return ServiceCall(url, request);
		}
		
		/// <summary>
		/// Builds a send key using the specified channel along with the following optional parameters 
		/// </summary>
		/// <returns>A task with the result of logging the track call</returns>
		/// <param name="channel">Channel</param>
		/// <param name="taxonomy">Taxonomy, if not specified will contain the app ID of the requesting ZSession</param>
		/// <param name="externalSendId">Optional external Send ID</param>
		/// <param name="fromClientId">Optional From Client ID</param>
		/// <param name="toClientId">Optional To Client ID</param>
		/// <param name="toGameId">Optional To Game ID</param>
		/// <param name="toSnid">Optional To SNID</param>
		/// <param name="toZid">Optional To ZID</param>
		public Task<SendKeyResult> BuildSendKey(
			String channel, 
			Taxonomy taxonomy=null, 
			int? externalSendId=null,
			ClientId? fromClientId=null, ClientId? toClientId=null, 
			int? toGameId=null, Snid? toSnid=null, Zid? toZid=null)
		{	
			var url = "/track/buildSendKey";
			var request = new JsonFragment();
			
			request.ObjectBegin();
			TrackUtils.WriteBuildSendKey(request, channel, taxonomy, externalSendId, fromClientId, toClientId, toGameId, toSnid, toZid);
			
			// Send-key building carries only "zid" and "clientId". Its response is a send key
			// string, not the "true" acknowledgement, so it does not go through ServiceCall.
			request.Put("zid", (serviceClient.Session.HasPlayerId == false) ? serviceClient.Session.Zid.ToString() : serviceClient.Session.PlayerId.ToString());
			request.Put("clientId", ((int)deviceInfoDetector.ClientId).ToString());
			
			request.ObjectEnd();
			
			return
				this.serviceClient.RequestString(url, WebMethod.Post, request.ToString())
					.CallbackAndForwardErrors(task=>{
											return ExtractSendKeyResult(task.Result);
								});
				
		}
		
		private SendKeyResult ExtractSendKeyResult(ServiceClientResult<string> content)
		{
			// The send key is the raw response body. A body that parses as a boolean, "true" or
			// "false", means no key was produced, and the result is built with a null key. Any
			// other text, including the empty string, is treated as the key itself, even though
			// the local variable is named error.
			return ServiceUtils.ExtractResponse<SendKeyResult, string>(content, stringResponse=>{
				
				var error = stringResponse;
				
				Boolean resultBool = false;
				var parsed = Boolean.TryParse(error, out resultBool);
				if (parsed)
				{
					// The typed null local picks the string constructor overload. A bare null
					// literal could be ambiguous with the error overload.
					String noSendKey = null;
					return new SendKeyResult(noSendKey);			
				}
				return new SendKeyResult(error);
			}, error=>{
				return new SendKeyResult(error);
			});
		}
		
		/// <summary>
		/// Rebuilds a send key 
		/// </summary>
		/// <returns>A task with the result of building a new sendkey</returns>
		/// <param name="sendKeyOld">Send key</param>
		/// <param name="overrideChannel">Override channel</param>
		/// <param name="overrideTaxonomy">Override taxonomy</param>
		/// <param name="overrideExternalSendId">Override external send ID</param>
		/// <param name="overrideKey1">Override key 1</param>
		/// <param name="overrideKey2">Override key 2</param>
		/// <param name="overrideKey3">Override key 3</param>
		/// <param name="overrideKey4">Override key 4</param>
		/// <param name="overrideKey5">Override key 5</param>
		/// <param name="setNewSendTime">Optionally reset the send time</param>
		/// <param name="overrideFromClientId">Override from client ID</param>
		/// <param name="overrideToClientId">Override to client ID</param>
		/// <param name="overrideToGameId">Override to game ID</param>
		/// <param name="overrideToSnid">Override to SNID</param>
		/// <param name="overrideToZid">Override to ZID</param>
		public Task<SendKeyResult> RebuildSendKey(string sendKeyOld, 
			string overrideChannel=null, Taxonomy overrideTaxonomy=null, int? overrideExternalSendId=null, 
			string overrideKey1=null, string overrideKey2=null, string overrideKey3=null, string overrideKey4=null, string overrideKey5=null,
			bool? setNewSendTime=null,
			ClientId? overrideFromClientId=null, ClientId? overrideToClientId=null, int? overrideToGameId=null, Snid? overrideToSnid=null, Zid? overrideToZid=null)
		{		
			var url = "/track/rebuildSendKey";
			var request = new JsonFragment();
			
			request.ObjectBegin();	
			TrackUtils.WriteRebuildSendKey(request, sendKeyOld,
				overrideChannel, overrideTaxonomy, overrideExternalSendId,
				overrideKey1, overrideKey2, overrideKey3, overrideKey4, overrideKey5,
				setNewSendTime,
				overrideFromClientId, overrideToClientId,overrideToGameId, overrideToSnid, overrideToZid);
			
			// As in BuildSendKey, only "zid" and "clientId" go with the override fields. The old
			// key is passed through untouched for the server to rebuild.
			request.Put("zid", (serviceClient.Session.HasPlayerId == false) ? serviceClient.Session.Zid.ToString() : serviceClient.Session.PlayerId.ToString());
			request.Put("clientId", ((int)deviceInfoDetector.ClientId).ToString());
			
			request.ObjectEnd();
			
			return
				this.serviceClient.RequestString(url, WebMethod.Post, request.ToString())
					.CallbackAndForwardErrors(task =>
					{  
						return ExtractSendKeyResult(task.Result);
					});
		}
		
		/// <summary>
		/// Logs a message using a sendKey 
		/// </summary>
		/// <returns>A task with the result of logging the track call</returns>
		/// <param name="sendKey">Prebuilt sendKey</param>
		/// <param name="status">Message status</param>
		/// <param name="toZidList">Optional list of Zids that are the recipients of this track call</param>
		public Task<Result> LogMessageSendKey(string sendKey, string status, Zid[] toZidList=null)
		{	
			var url = "/track/logMessageSendKey";
			var request = new JsonFragment();
			
			request.ObjectBegin();
			TrackUtils.WriteMessageSendKey(request, sendKey, status, toZidList);
			
			// The sender's identity goes under "fromPrimarySn"/"fromPrimaryZid" rather than the
			// standard "primarySn"/"primaryZid" names, and no "zid" is written. This payload
			// therefore does not match WriteStandardProps.
			request.Put("clientId", ((int)deviceInfoDetector.ClientId).ToString());
			request.Put("fromPrimarySn", (int)serviceClient.Session.Snid);
			request.Put("fromPrimaryZid",  long.Parse(serviceClient.Session.Zid.ToString()));
			request.Put("overrideSnid", 18.ToString());
			
			request.ObjectEnd();
			
			return ServiceCall(url, request);
		}
		
		/// <summary>
		/// Logs a message 
		/// </summary>
		/// <returns>A task with the result of logging the track call</returns>
		/// <param name="toZidList">To zid list</param>
		/// <param name="channel">Channel</param>
		/// <param name="sendKey">Optional Send key</param>
		/// <param name="overrideKey1">Optional override key 1</param>
		/// <param name="overrideKey2">Optional override key 2</param>
		/// <param name="overrideKey3">Optional override key 3</param>
		/// <param name="overrideKey4">Optional override key 4</param>
		/// <param name="overrideKey5">Optional override key 5</param>
		/// <param name="overrideFromTime">Optional override from time</param>
		/// <param name="overrideExternalSendId">Optional override external send ID</param>
		/// <param name="overrideTaxonomy">Taxonomy, if not specified will contain the app ID of the requesting ZSession</param>
		/// <param name="overrideToClientId">Optional override to client ID</param>
		/// <param name="overrideToGameId">Optional override to game ID</param>
		/// <param name="overrideToSnid">Optional override to SNID</param>
		/// <param name="status">Status</param>
		public Task<Result> LogMessage(Zid[] toZidList, string channel,
			string sendKey = null, string overrideKey1 = null, string overrideKey2 = null, string overrideKey3 = null, string overrideKey4 = null, string overrideKey5 = null,
			DateTime? overrideFromTime = null, int? overrideExternalSendId = null, Taxonomy overrideTaxonomy = null, ClientId? overrideToClientId = null, int? overrideToGameId = null, Snid? overrideToSnid = null, String status = null)
		{		
			var url = "/track/logMessage";
			var request = new JsonFragment();
			
			request.ObjectBegin();
			TrackUtils.WriteMessage(request, toZidList, channel, sendKey, overrideKey1, overrideKey2, overrideKey3, overrideKey4, overrideKey5, overrideFromTime, overrideExternalSendId, overrideTaxonomy, overrideToClientId, overrideToGameId, overrideToSnid, status);
			
			request.Put("zid", (serviceClient.Session.HasPlayerId == false) ? serviceClient.Session.Zid.ToString() : serviceClient.Session.PlayerId.ToString());
			request.Put("clientId", ((int)deviceInfoDetector.ClientId).ToString());
			// LogMessage combines "zid"/"clientId"/"overrideSnid" with the from-primary pair
			// instead of calling WriteStandardProps, which would use the primary key names.
			request.Put("overrideSnid", 18.ToString());
			request.Put("fromPrimarySn", (int)serviceClient.Session.Snid);
			request.Put("fromPrimaryZid",  long.Parse(serviceClient.Session.Zid.ToString()));
			
			request.ObjectEnd();
			
			return ServiceCall(url, request);
		}
		
		/// <summary>
		/// Logs a message click using a send key 
		/// </summary>
		/// <returns>A task with the result of logging the track call</returns>
		/// <param name="sendKey">Send key</param>
		/// <param name="clickType1">Optional click type 1</param>
		/// <param name="clickType2">Optional click type 2</param>
		/// <param name="clickType3">Optional click type 3</param>
		/// <param name="sendPrimarySnid">Optional Snid for sending primary</param>
		/// <param name="sendPrimaryZid">Optional Zid for sending primary</param>
		public Task<Result> LogMessageClickSendKey(string sendKey, string clickType1=null, string clickType2=null, string clickType3=null,
		    Snid? sendPrimarySnid = null, Zid? sendPrimaryZid = null)
		{		
			var url = "/track/logMessageClickSendKey";
			var request = new JsonFragment();
			
			request.ObjectBegin();
			TrackUtils.WriteMessageClickSendKey(request, sendKey, clickType1, clickType2, clickType3, sendPrimarySnid, sendPrimaryZid);
			
			// The standard props come first, then "targetPrimarySn"/"targetPrimaryZid" are added
			// from the same session. The clicking user is recorded both as primary and as target.
			WriteStandardProps(request);
			
			request.Put("targetPrimarySn", (int)serviceClient.Session.Snid);
			request.Put("targetPrimaryZid",  long.Parse(serviceClient.Session.Zid.ToString()));
			request.ObjectEnd();
			
			return ServiceCall(url, request);
		}
		
		/// <summary>
		/// Logs a message click call
		/// </summary>
		/// <returns>A task with the result of logging the track call</returns>
		/// <param name="sendKey">Optional send key</param>
		/// <param name="overrideChannel">Optional override channel</param>
		/// <param name="overrideKey1">Optional override key 1</param>
		/// <param name="overrideKey2">Optional override key 2</param>
		/// <param name="overrideKey3">Optional override key 3</param>
		/// <param name="overrideKey4">Optional override key 4</param>
		/// <param name="overrideKey5">Optional override key 5</param>
		/// <param name="clickType1">Optional click type 1</param>
		/// <param name="clickType2">Optional click type 2</param>
		/// <param name="clickType3">Optional click type 3</param>
		/// <param name="overrideTaxonomy">Optional override taxonomy</param>
		/// <param name="overrideExternalSendId">Optional override external send ID</param>
		/// <param name="overrideFromSnid">Optional override from SNID</param>
		/// <param name="overrideFromZid">Optional override from ZID</param>
		/// <param name="sendPrimarySnid">Optional Snid for sending primary</param>
		/// <param name="sendPrimaryZid">Optional Zid for sending primary</param>
		public Task<Result> LogMessageClick(string sendKey=null, string overrideChannel=null,
            string overrideKey1=null, string overrideKey2=null, string overrideKey3=null, string overrideKey4=null, string overrideKey5=null,
            string clickType1=null, string clickType2=null, string clickType3=null, Taxonomy overrideTaxonomy=null, int? overrideExternalSendId=null,
            Snid? overrideFromSnid=null, Zid? overrideFromZid=null,
            Snid? sendPrimarySnid = null, Zid? sendPrimaryZid = null)
		{		
			var url = "/track/logMessageClick";
			var request = new JsonFragment();
			
			request.ObjectBegin();
			TrackUtils.WriteMessageClick(request, sendKey, overrideChannel, overrideKey1, overrideKey2, overrideKey3, overrideKey4, overrideKey5, clickType1, clickType2, clickType3,
			overrideTaxonomy, overrideExternalSendId, overrideFromSnid, overrideFromZid, sendPrimarySnid, sendPrimaryZid);
			
			// "overrideSnid" is written twice in this object, here and again below. Whatever the
			// JSON reader does with duplicate keys, both copies carry the same value "18".
			request.Put("overrideSnid", 18.ToString());
			request.Put("zid", (serviceClient.Session.HasPlayerId == false) ? serviceClient.Session.Zid.ToString() : serviceClient.Session.PlayerId.ToString());
			request.Put("clientId", ((int)deviceInfoDetector.ClientId).ToString());
	        
			// The session identity is sent as the click target. The sender side comes only from
			// the optional sendPrimary/overrideFrom arguments.
			request.Put("targetPrimarySn", (int)serviceClient.Session.Snid);
			request.Put("targetPrimaryZid",  long.Parse(serviceClient.Session.Zid.ToString()));
			request.Put("overrideSnid", 18.ToString());
			
			request.ObjectEnd();
			
			return ServiceCall(url, request);
		}
		
		
		/// <summary>
		/// Logs a social call
		/// </summary>
		/// <returns>A task with the result of logging the track call</returns>
		/// <param name="action">Action being taking</param>
		/// <param name="targetZidList">Targeted player</param>
		/// <param name="taxonomy">Taxonomy, if not specified will contain the app ID of the requesting ZSession</param>
		/// <param name="actionObject">Optional Action object</param>
		/// <param name="amount">Amount</param>
		/// <param name="attribute1">Optional attribute</param>
		/// <param name="sampleByUser">If true, count 100% of users</param>
		/// <param name="sampleRate">Sample rate, 0 to 100, 100 used if not specified</param>
		/// <param name="targetClientId">Optional Target Client ID</param>
		/// <param name="targetGameId">Optional Target Game ID</param>
		/// <param name="targetSnid">Optional Target SNID</param>
		public Task<Result> LogSocial(String action, Zid[] targetZidList, Taxonomy taxonomy = null, string actionObject = null, int? amount = null,
		        string attribute1 = null, bool? sampleByUser = null, double? sampleRate = null,
		        ClientId? targetClientId = null, int? targetGameId = null, Snid? targetSnid = null)
		{		
			var url = "/track/logSocial";
			var request = new JsonFragment();
			
			request.ObjectBegin();
			TrackUtils.WriteSocial(request, action, targetZidList,  taxonomy, actionObject, amount, attribute1, sampleByUser, sampleRate, targetClientId, targetGameId, targetSnid);
			WriteStandardProps(request);
			request.ObjectEnd();
			
			return ServiceCall(url, request);
		}
		
		
		
		/// <summary>
		/// Logs a goods purchase
		/// </summary>
		/// <returns>A task with the result of logging the track call</returns>
		/// <param name="goodsName">Goods name</param>
		/// <param name="goodsType">Goods type</param>
		/// <param name="goodsSubtype">Goods subtype</param>
		/// <param name="taxonomy">Taxonomy, if not specified will contain the app ID of the requesting ZSession</param>
		/// <param name="amount1">Optional amount 1</param>
		/// <param name="totalAmount">Optional total amount</param>
		/// <param name="currency1">Optional currency 1</param>
		/// <param name="currency2">Optional currency 2</param>
		/// <param name="currency3">Optional currency 3</param>
		/// <param name="currency4">Optional currency 4</param>
		/// <param name="currencyFlow">Optional currency flow</param>
		/// <param name="value1">Optional value 1</param>
		/// <param name="value2">Optional value 2</param>
		/// <param name="value3">Optional value 3</param>
		/// <param name="value4">Optional value 4</param>
		/// <param name="paidAmount">Optional paid amount</param>
		/// <param name="paidBalance">Optional paid balance</param>
		/// <param name="freeAmount">Optional free amount</param>
		/// <param name="freeBalance">Optional free balance</param>
		/// <param name="sampleRate">Optional sample rate</param>
		/// <param name="itemCode">Optional item code</param>
		/// <param name="imageUrl">Optional Image URL</param>
		public Task<Result> LogGoodsPurchase(string goodsName, GoodsType goodsType, GoodsSubtype goodsSubtype,
			Taxonomy taxonomy = null, int? amount1 = null, int? totalAmount = null, string currency1 = null,
			string currency2 = null, string currency3 = null, string currency4 = null, string currencyFlow = null,
			int? value1 = null, int? value2 = null, int? value3 = null, int? value4 = null, int? paidAmount = null,
			int? paidBalance = null, int? freeAmount = null, int? freeBalance = null, double? sampleRate = null, 
			string itemCode = null, string imageUrl = null)
		{	
			var url = "/track/logGoodsPurchase";
			var request = new JsonFragment();
			
			request.ObjectBegin();
			TrackUtils.WriteGoodsPurchase(request, goodsName, goodsType, goodsSubtype, taxonomy, amount1, totalAmount, currency1, currency2, currency3, currency4, currencyFlow, value1, value2, value3, value4, paidAmount, paidBalance, freeAmount, freeBalance, sampleRate, itemCode, imageUrl);
			WriteStandardProps(request);
			request.ObjectEnd();
			
			return ServiceCall(url, request);
		}
		
		
		
		/// <summary>
		/// Logs a goods use
		/// </summary>
		/// <returns>A task with the result of logging the track call</returns>
		/// <param name="goodsName">Goods name</param>
		/// <param name="goodsType">Goods type</param>
		/// <param name="goodsSubtype">Goods subtype</param>
		/// <param name="taxonomy">Taxonomy, if not specified will contain the app ID of the requesting ZSession</param>
		/// <param name="amount1">Optional amount 1</param>
		/// <param name="totalAmount">Optional total amount</param>
		/// <param name="currency1">Optional currency 1</param>
		/// <param name="currency2">Optional currency 2</param>
		/// <param name="currency3">Optional currency 3</param>
		/// <param name="currency4">Optional currency 4</param>
		/// <param name="currencyFlow">Optional currency flow</param>
		/// <param name="value1">Optional value 1</param>
		/// <param name="value2">Optional value 2</param>
		/// <param name="value3">Optional value 3</param>
		/// <param name="value4">Optional value 4</param>
		/// <param name="paidAmount">Optional paid amount</param>
		/// <param name="paidBalance">Optional paid balance</param>
		/// <param name="freeAmount">Optional free amount</param>
		/// <param name="freeBalance">Optional free balance</param>
		/// <param name="sampleRate">Optional sample rate</param>
		/// <param name="useType">Optional use type</param>
		public Task<Result> LogGoodsUse(string goodsName, GoodsType goodsType, GoodsSubtype goodsSubtype,
			Taxonomy taxonomy = null, int? amount1 = null, int? totalAmount = null, string currency1 = null,
			string currency2 = null, string currency3 = null, string currency4 = null, string currencyFlow = null, int? value1 = null, int? value2 = null,
			int? value3 = null, int? value4 = null, int? paidAmount = null, int? paidBalance = null,
			int? freeAmount = null, int? freeBalance = null, double? sampleRate = null, string useType = null)
		{
			var url = "/track/logGoodsUse";
			var request = new JsonFragment();
			
			request.ObjectBegin();
			TrackUtils.WriteGoodsUse(request, goodsName, goodsType, goodsSubtype, taxonomy, amount1, totalAmount, currency1, currency2, currency3, currency4, currencyFlow, value1, value2, value3, value4, paidAmount, paidBalance, freeAmount, freeBalance, sampleRate, useType);
			WriteStandardProps(request);
			request.ObjectEnd();
			
			return ServiceCall(url, request);
		}
		
		/// <summary>
		/// Logs an economy action
		/// </summary>
		/// <returns>A task with the result of logging the track call</returns>
		/// <param name="amount1">Amount 1</param>
		/// <param name="currency1">Currency 1</param>
		/// <param name="taxonomy">Taxonomy, if not specified will contain the app ID of the requesting ZSession</param>
		/// <param name="currency2">Optional currency 2</param>
		/// <param name="currency3">Optional currency 3</param>
		/// <param name="currency4">Optional currency 4</param>
		/// <param name="currencyFlow">Optional currency flow</param>
		/// <param name="amount2">Optional amount 2</param>
		/// <param name="amount3">Optional amount 3</param>
		/// <param name="amount4">Optional amount 4</param>
		/// <param name="totalAmount">Optional total amount</param>
		public Task<Result> LogEconomy(int amount1, string currency1, Taxonomy taxonomy=null, string currency2=null, string currency3=null, string currency4=null, string currencyFlow=null, int? amount2=null, int? amount3=null, int? amount4=null, int? totalAmount=null)
		{	
			var url = "/track/logEconomy";
			var request = new JsonFragment();
			
			request.ObjectBegin();
			TrackUtils.WriteEconomy(request, amount1, currency1, taxonomy, currency2, currency3, currency4, currencyFlow, amount2, amount3, amount4, totalAmount);
			WriteStandardProps(request);
			request.ObjectEnd();
			
			return ServiceCall(url, request);
		}
		
		/// <summary>
		/// Logs a payment
		/// </summary>
		/// <returns>A task with the result of logging the track call</returns>
		/// <param name="amount1">Amount 1</param>
		/// <param name="currency1">Currency 1</param>
		/// <param name="provider">Provider</param>
		/// <param name="transId">Optional transaction ID</param>
		/// <param name="status">Optional status</param>
		/// <param name="kingdom">Optional kingdom</param>
		/// <param name="phylum">Optional phylum</param>
		/// <param name="amount2">Optional amount 2</param>
		public Task<Result> LogPayment(int amount1, string currency1, Provider provider, string transId = null, string status = null,
		        string kingdom = null, string phylum = null, int? amount2 = null)
		{		
			var url = "/track/logPayment";
			var request = new JsonFragment();
			
			request.ObjectBegin();
			TrackUtils.WritePayment(request, amount1, currency1, provider, transId, status, kingdom, phylum, amount2);
			WriteStandardProps(request);
			request.ObjectEnd();
			
			return ServiceCall(url, request);
		}

		/// <summary>
		/// Logs the User Agent
		/// </summary>
		/// <returns>A task with the result of logging the track call</returns>
		/// <param name="userAgent">User Agent</param>
		/// <param name="browser">Optional Browser</param>
		/// <param name="version">Optional Version</param>
		/// <param name="os">Optional OS</param>
		/// <param name="locale">Optional Locale</param>
		public Task<Result> LogUserAgent(string userAgent, string browser=null, string version=null, string os=null, string locale=null)
		{	
			var url = "/track/logUserAgent";
			var request = new JsonFragment();
			
			request.ObjectBegin();
			TrackUtils.WriteUserAgent(request, userAgent, browser, version, os, locale);
			WriteStandardProps(request);
			request.ObjectEnd();
			
			return ServiceCall(url, request);
		}
		
		
		/// <summary>
		/// Initializes a new deferred track batch by requesting a batch key from the TRACK service. Use the batch key with SetDeferredTrack to update your deferred track batch.
		/// </summary>
		/// <returns>The deferred track.</returns>
		/// <param name="batchUpdateFrequency">The desired sending frequency (in seconds) of the batch.</param>
		/// <param name="batchFlushFrequency">The desired check frequency (in seconds) of the batch.</param>
		public Task<DeferredTrackResult> InitDeferredTrack(int batchUpdateFrequency, int batchFlushFrequency)
		{	 
				
			var url = "/track/initDeferredTrack";
			// This request is a dictionary sent through RequestJson rather than a JsonFragment.
			// Key order is not significant, and the frequencies go as JSON numbers while zid and
			// clientId go as strings.
			var request = new JsonDict {
					{"batchUpdateFrequency", batchUpdateFrequency},
					{"batchFlushFrequency", batchFlushFrequency},
					{"zid", (serviceClient.Session.HasPlayerId == false) ? serviceClient.Session.Zid.ToString() : serviceClient.Session.PlayerId.ToString()},
					{"clientId", ((int)deviceInfoDetector.ClientId).ToString()}
			};
				
			return
				this.serviceClient.RequestJson(url, WebMethod.Post, request)
					.CallbackAndForwardErrors(task =>
					{
						return ServiceUtils.ExtractResponse<DeferredTrackResult, JsonDict>(task.Result, json => {
							// A success response must contain a string "data" field holding the
							// batch key. If it is missing or not a string, GetStringOrThrow throws
							// inside the continuation instead of returning an error result.
							var batchKey = CollectionsUtil.GetStringOrThrow(json, "data");
							return new DeferredTrackResult(batchKey);
						}, error => {
							return new DeferredTrackResult(error);
						});
					});
		}

		/// <summary>
		/// Sets the next batch of track calls that are to be deferred. You must have a current batch (as obtained from InitDeferredTrack)
		/// </summary>
		/// <returns>The deferred track result</returns>
		/// <param name="batchKey">The current batch key with which to update</param>
		/// <param name="trackCalls">A enumeration of track calls to defer</param>
		public Task<Result> SetDeferredTrack(string batchKey, IEnumerable<ITrackCall> trackCalls)
		{ 
			var url = "/track/setDeferredTrack";
			var request = new JsonFragment();
			request.ObjectBegin();
			request.Put("batchKey", batchKey);
			request.ObjectKey("batchedTrackCalls");
			request.ArrayBegin();			
			// Each deferred call is wrapped as { callback, params }. The callback name is
			// "track.log" plus the track type with its first letter uppercased, so TrackType
			// "count" gives "track.logCount". An empty TrackType throws IndexOutOfRangeException
			// at [0].
			foreach (JsonTrackCall tc in trackCalls)
			{
				request.ObjectBegin();			//for the batch call
				request.Put("callback", "track.log"+Char.ToUpperInvariant(tc.TrackType[0])+tc.TrackType.Substring(1));
				request.ObjectKey("params");
				request.ObjectBegin();
				// The call's JSON goes inside "params". Unlike the immediate multi calls, the
				// standard props are not written per call, and only "zid" and "clientId" are added
				// to the outer object.
				request.Write(tc.Json);
				request.ObjectEnd();
				request.ObjectEnd();
			}
			request.ArrayEnd();
			request.Put("zid", (serviceClient.Session.HasPlayerId == false) ? serviceClient.Session.Zid.ToString() : serviceClient.Session.PlayerId.ToString());
			request.Put("clientId", ((int)deviceInfoDetector.ClientId).ToString());
			request.ObjectEnd();
			return ServiceCall(url, request);
		}
		
		/// <summary>
		/// Gets the analytics flow of an application
		/// </summary>
		/// <returns>A task with the result of getting the analytics flow</returns>
		/// <param name="appId">Application ID</param>
		public Task<AnalyticsFlowResult> GetAnalyticsFlow(String appId)
		{
			var url = "/track/getAnalyticsFlow";
			return GetAnalyticsFlow(appId, url);
		}
		
		public Task<AnalyticsFlowResult> GetSandboxAndAnalyticsFlow(String appId)
		{
			var url = "/track/getSandboxAndAnalyticsFlow";
			return GetAnalyticsFlow(appId, url);
		}
		
		/// <summary>
		/// Shared by both public flow lookups, which differ only in URL. Only the appId is sent,
		/// with no session identity.
		/// </summary>
		private Task<AnalyticsFlowResult> GetAnalyticsFlow(String appId,string url)
		{
			var request = new JsonDict {
					{"appId", appId},
			};
			
			return
				this.serviceClient.RequestJson(url, WebMethod.Post, request)
					.CallbackAndForwardErrors(task =>
					{
						return ServiceUtils.ExtractResponse<AnalyticsFlowResult, JsonDict>(task.Result, json => {
							// Missing fields degrade instead of throwing. With no "data", no
							// "analyticsFlow" or no "isSandbox", the result has a null flow and
							// isSandbox false. The plain analytics-flow endpoint may never send
							// "isSandbox", in which case it is always false there.
							var data = CollectionsUtil.GetDictionaryOrDefault(json, "data");
							var result = CollectionsUtil.GetString(data, "analyticsFlow", null);
							bool isSandbox = CollectionsUtil.GetBool(data, "isSandbox", false);
							return new AnalyticsFlowResult(result, isSandbox);
						}, error => {
							return new AnalyticsFlowResult(error);
						});
					});

		}
		
		/// <summary>
		/// Appends the identity fields shared by most track calls. It must run after the event
		/// fields are written and before ObjectEnd, since it writes keys into the object that is
		/// still open. "zid" is the player ID when the session has one and falls back to the
		/// session Zid otherwise. "primaryZid" is always the session Zid, parsed to a long, so the
		/// two can differ. Zid.ToString() must yield a string that long.Parse accepts, or this
		/// throws before any request is sent.
		/// </summary>
		private void WriteStandardProps(JsonFragment request)
		{
			// The override SN ID is sent as the string "18", while "primarySn" below is sent as a
			// number. The two types are kept apart on purpose here and should stay that way.
			request.Put("overrideSnid", 18.ToString());
			request.Put("primarySn", (int)serviceClient.Session.Snid);
			request.Put("primaryZid", long.Parse(serviceClient.Session.Zid.ToString()));
			// This player-ID-else-Zid rule is repeated verbatim in LogAuth, BuildSendKey,
			// RebuildSendKey, LogMessage, LogMessageClick, LogSocialNetworkTransition,
			// InitDeferredTrack and SetDeferredTrack. Any change to it has to be made in every one
			// of those places.
			request.Put("zid", (serviceClient.Session.HasPlayerId == false) ? serviceClient.Session.Zid.ToString() : serviceClient.Session.PlayerId.ToString());
			// The client ID is sent as the decimal text of the enum's underlying int, for example
			// "7", not as the enum's name.
			request.Put("clientId", ((int)deviceInfoDetector.ClientId).ToString());
		}
	}
}
