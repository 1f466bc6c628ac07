/*
 * Declares an asynchronous tracking API. Each Log method reports one kind of event and returns a
 * Task of Result. LogMulti and LogMultiCount instead take many ITrackCall objects and return a
 * TrackMultiResult. Those ITrackCall objects come from the ITrackCallFactory returned by
 * GetTrackCallFactory, whose Create methods take the same arguments as the matching Log methods.
 * BuildSendKey and RebuildSendKey return a SendKeyResult, while the message and click methods
 * accept a sendKey string. The file also declares enums for friend-count and performance metrics,
 * payment providers and the causes of a dropped call.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Wellezo.Core.Util;
using Wellezo.Dravalin.Services.Common;

namespace Wellezo.Dravalin.Services.Track
{
    /// <summary>
    /// Every method returns a Task except GetTrackCallFactory, which returns its factory directly.
    /// </summary>
    public interface ITrackService
    {
        /// <summary>
        /// Only counter is required. Passing null for any other argument is the same as leaving it
        /// out, because null is each argument's default.
        /// </summary>
        Task<Result> LogCount(
            string counter,
            int? value = null,
            Taxonomy taxonomy = null,
            string attribute = null,
            bool? sampleByUser = null,
            double? sampleRate = null);

        Task<Result> LogCountDetail(
            string[] stringValues = null,
            int[] numberValues = null,
            bool? sampleByUser = null,
            double? sampleRate = null);

        Task<Result> LogPerf(
            PerfMetric metric,
            int? value = null,
            Taxonomy taxonomy = null,
            bool? sampleByUser = null,
            double? sampleRate = null);

        Task<Result> LogLanguage(
            string language,
            int? value1 = null,
            int? value2 = null,
            Taxonomy taxonomy = null,
            bool? isChanged = null);

        /// <summary>
        /// numFriends is a plain required int, and metric selects one of the four NumFriendsMetric
        /// members.
        /// </summary>
        Task<Result> LogNumFriends(
          NumFriendsMetric metric,
          int numFriends,
          string experimentName = null);

        /// <summary>
        /// The first eight arguments are required, including a non-nullable Gender. The remaining
        /// thirteen default to null.
        /// </summary>
        Task<Result> LogDemographic(
            int age,
            string firstName,
            string lastName,
            string userName,
            Gender gender,
            string email,
            string locale,
            string timezone,
            int? ageMax = null,
            int? ageMin = null,
            DateTime? birthdate = null,
            string city = null,
            string state = null,
            string country = null,
            string zip = null,
            string ip = null,
            string ipCountry = null,
            string phone = null,
            string pictureUrl = null,
            bool? emailStatus = null,
            string education = null);

        /// <summary>
        /// All eight parameters are optional, so LogAuth() with no arguments compiles and sends
        /// only nulls.
        /// </summary>
        Task<Result> LogAuth(
            string authFlow = null,
            DateTime? authTime = null,
            string ip = null,
            bool? ssoStatus = null,
            Snuid? connectedSnUid = null,
            Snid? connectedSnid = null,
            Zid? connectedZid = null,
            string sessionId = null);

        Task<Result> LogVisit(
            bool? isActive = null,
            Taxonomy taxonomy = null,
            string channel = null,
            Zid? fromZid = null,
            Snid? fromSnid = null,
            DateTime? fromTs = null,
            int? externalSendId = null);

        /// <summary>
        /// Only startTs and endTs are required. activeTime, taxonomy and attribute1 default to
        /// null.
        /// </summary>
        Task<Result> LogSession(
            DateTime startTs,
            DateTime endTs,
            DateTime? activeTime = null,
            Taxonomy taxonomy = null,
            string attribute1 = null);

        Task<Result> LogInstall(
            string channel,
            string sendKey = null,
            Taxonomy taxonomy = null,
            int? externalSendId = null);

        /// <summary>
        /// externalSendId defaults to null here, but ITrackCallFactory.CreateInstallSendKeyTrack
        /// makes callers pass it explicitly.
        /// </summary>
        Task<Result> LogInstallSendKey(
            string sendKey,
            int? externalSendId = null);

        Task<Result> LogPreInstall(
            Taxonomy taxonomy = null);

        /// <summary>
        /// As with LogInstallSendKey, externalSendId may be omitted here, but not in the factory
        /// method.
        /// </summary>
        Task<Result> LogPreinstallSendkey(
            string sendKey,
            int? externalSendId = null);

        /// <summary>
        /// This method takes no arguments.
        /// </summary>
        Task<Result> LogUninstall();

        Task<Result> LogAssociate(
            string attribute,
            string value1,
            Taxonomy taxonomy = null,
            long? value2 = null,
            long? value3 = null,
            string value4 = null);

        Task<Result> LogSocialNetworkTransition(
            Snid priorSnid,
            Zid priorZid);

        Task<Result> LogMilestone(
            string milestone,
            string value);

        Task<Result> LogLevel(
            int level);

        /// <summary>
        /// This method returns a SendKeyResult instead of a Result. Only channel is required; the
        /// other seven arguments are optional.
        /// </summary>
        Task<SendKeyResult> BuildSendKey(
            string channel,
            Taxonomy taxonomy = null,
            int? externalSendId = null,
            ClientId? fromClientId = null,
            ClientId? toClientId = null,
            int? toGameId = null,
            Snid? toSnid = null,
            Zid? toZid = null);

        /// <summary>
        /// Takes the existing key as sendKeyOld along with optional overrides. setNewSendTime is a
        /// nullable bool, so null, false and true are three distinct inputs.
        /// </summary>
        Task<SendKeyResult> RebuildSendKey(
            string sendKeyOld,
            string overrideChannel = null,
            Taxonomy overrideTaxonomy = null,
            int? overrideExternalSendId = null,
            string overrideKey1 = null,
            string overrideKey2 = null,
            string overrideKey3 = null,
            string overrideKey4 = null,
            string overrideKey5 = null,
            bool? setNewSendTime = null,
            ClientId? overrideFromClientId = null,
            ClientId? overrideToClientId = null,
            int? overrideToGameId = null,
            Snid? overrideToSnid = null,
            Zid? overrideToZid = null);

        /// <summary>
        /// sendKey and status are required, while toZidList is optional; LogMessage reverses this
        /// and requires the list.
        /// </summary>
        Task<Result> LogMessageSendKey(
            string sendKey,
            string status,
            Zid[] toZidList = null);

        /// <summary>
        /// toZidList and channel are required, and sendKey is optional. The overrideKey1 to
        /// overrideKey5 arguments match those of RebuildSendKey.
        /// </summary>
        Task<Result> LogMessage(
            Zid[] toZidList,
            string channel,
            string sendKey = null,
            string overrideKey1 = null,
            string overrideKey2 = null,
            string overrideKey3 = null,
            string overrideKey4 = null,
            string overrideKey5 = null,
            DateTime? overrideFromTime = null,
            int? overrideExternalSendId = null,
            Taxonomy overrideTaxonomy = null,
            ClientId? overrideToClientId = null,
            int? overrideToGameId = null,
            Snid? overrideToSnid = null,
            string status = null);

        /// <summary>
        /// sendKey is required here, unlike in LogMessageClick, where all sixteen parameters are
        /// optional.
        /// </summary>
        Task<Result> LogMessageClickSendKey(
            string sendKey,
            string clickType1 = null,
            string clickType2 = null,
            string clickType3 = null,
            Snid? sendPrimarySnid = null,
            Zid? sendPrimaryZid = null);

        /// <summary>
        /// Since every parameter defaults to null, LogMessageClick() with no arguments is a valid
        /// call.
        /// </summary>
        Task<Result> LogMessageClick(
            string sendKey = null,
            string overrideChannel = null,
            string overrideKey1 = null,
            string overrideKey2 = null,
            string overrideKey3 = null,
            string overrideKey4 = null,
            string overrideKey5 = null,
            string clickType1 = null,
            string clickType2 = null,
            string clickType3 = null,
            Taxonomy overrideTaxonomy = null,
            int? overrideExternalSendId = null,
            Snid? overrideFromSnid = null,
            Zid? overrideFromZid = null,
            Snid? sendPrimarySnid = null,
            Zid? sendPrimaryZid = null);

        /// <summary>
        /// action and targetZidList are required, and the target list is an array, so one call can
        /// name several Zid values.
        /// </summary>
        Task<Result> LogSocial(
            string action,
            Zid[] targetZidList,
            Taxonomy taxonomy = null,
            string actionObject = null,
            int? amount = null,
            string attribute1 = null,
            bool? sampleByUser = null,
            double? sampleRate = null,
            ClientId? targetClientId = null,
            int? targetGameId = null,
            Snid? targetSnid = null);

        /// <summary>
        /// The first twenty parameters are identical to LogGoodsUse. This method adds itemCode and
        /// imageUrl where LogGoodsUse has useType.
        /// </summary>
        Task<Result> LogGoodsPurchase(
            string goodsName,
            GoodsType goodsType,
            GoodsSubtype goodsSubtype,
            Taxonomy taxonomy = null,
            int? amount1 = null,
            int? totalAmount = null,
            string currency1 = null,
            string currency2 = null,
            string currency3 = null,
            string currency4 = null,
            string currencyFlow = null,
            int? value1 = null,
            int? value2 = null,
            int? value3 = null,
            int? value4 = null,
            int? paidAmount = null,
            int? paidBalance = null,
            int? freeAmount = null,
            int? freeBalance = null,
            double? sampleRate = null,
            string itemCode = null,
            string imageUrl = null);

        Task<Result> LogGoodsUse(
            string goodsName,
            GoodsType goodsType,
            GoodsSubtype goodsSubtype,
            Taxonomy taxonomy = null,
            int? amount1 = null,
            int? totalAmount = null,
            string currency1 = null,
            string currency2 = null,
            string currency3 = null,
            string currency4 = null,
            string currencyFlow = null,
            int? value1 = null,
            int? value2 = null,
            int? value3 = null,
            int? value4 = null,
            int? paidAmount = null,
            int? paidBalance = null,
            int? freeAmount = null,
            int? freeBalance = null,
            double? sampleRate = null,
            string useType = null);

        /// <summary>
        /// amount1 and currency1 are required. amount2 to amount4, currency2 to currency4 and
        /// totalAmount are nullable.
        /// </summary>
        Task<Result> LogEconomy(
            int amount1,
            string currency1,
            Taxonomy taxonomy = null,
            string currency2 = null,
            string currency3 = null,
            string currency4 = null,
            string currencyFlow = null,
            int? amount2 = null,
            int? amount3 = null,
            int? amount4 = null,
            int? totalAmount = null);

        /// <summary>
        /// provider is required and must be one of the eleven Provider members declared below.
        /// </summary>
        Task<Result> LogPayment(
            int amount1,
            string currency1,
            Provider provider,
            string transId = null,
            string status = null,
            string kingdom = null,
            string phylum = null,
            int? amount2 = null);

        Task<Result> LogUserAgent(
            string userAgent,
            string browser = null,
            string version = null,
            string os = null,
            string locale = null);

        /// <summary>
        /// Both this method and GetSandboxAndAnalyticsFlow take a single appId and return an
        /// AnalyticsFlowResult.
        /// </summary>
        Task<AnalyticsFlowResult> GetAnalyticsFlow(
            string appId);

        Task<AnalyticsFlowResult> GetSandboxAndAnalyticsFlow(
            string appId);

        /// <summary>
        /// Accepts any IEnumerable of calls, such as those built by the factory from
        /// GetTrackCallFactory, and reports through one TrackMultiResult.
        /// </summary>
        Task<TrackMultiResult> LogMulti(
            IEnumerable<ITrackCall> trackCalls);

        /// <summary>
        /// This method has the same types as LogMulti; only its parameter name, track, differs.
        /// </summary>
        Task<TrackMultiResult> LogMultiCount(IEnumerable<ITrackCall> track);

        /// <summary>
        /// Both frequencies are plain required ints. The result type is DeferredTrackResult rather
        /// than Result.
        /// </summary>
        Task<DeferredTrackResult> InitDeferredTrack(int batchUpdateFrequency ,int batchFlushFrequency);
        /// <summary>
        /// Takes a batchKey string together with the calls and returns a plain Result.
        /// </summary>
        Task<Result> SetDeferredTrack(string batchKey,IEnumerable<ITrackCall> trackCalls);

        /// <summary>
        /// The returned factory builds the ITrackCall objects that LogMulti, LogMultiCount and
        /// SetDeferredTrack consume.
        /// </summary>
        ITrackCallFactory GetTrackCallFactory();
    }

	/// <summary>
	/// The six members take implicit values 0 to 5 in declaration order, so inserting a member
	/// shifts the value of every member after it.
	/// </summary>
	public enum TrackCallDroppedCause
	{
		QueueSizeExceeded,
		MaxRetriesReached,
		Canceled,
		/// <summary>
		/// Three separate flood-control causes distinguish calls sent, calls queued and batches
		/// sent.
		/// </summary>
		CallsSentMaxFloodControl,
		CallsQueuedMaxFloodControl,
		BatchesSentMaxFloodControl
	}

	/// <summary>
	/// The four members are numbered 0 to 3 in declaration order.
	/// </summary>
	public enum NumFriendsMetric
	{
		NumNeighbor,
		NumSnFriends,
		NumFriendsWithApp,
		NumNonFriendNeighbors
	}

	/// <summary>
	/// The nine members run from Api at 0 to Timing at 8, following declaration order.
	/// </summary>
	public enum PerfMetric
	{
		Api,
		Fps,
		Bandwidth,
		MemUsage,
		Transition,
		Request,
		Load,
		Error,
		Timing
	}

	/// <summary>
	/// The eleven providers run from Android at 0 to Tmobile at 10. The trailing comma is legal and
	/// adds no member.
	/// </summary>
	public enum Provider
	{
		Android,
		Att,
		FbCredits,
		GameCard,
		GlobalCollect,
		Itunes,
		Offerpal,
		Paymentech,
		PaypalEco,
		Sprint,
		Tmobile,
	}
}
