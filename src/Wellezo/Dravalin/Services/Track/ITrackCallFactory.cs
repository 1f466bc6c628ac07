/*
 * Builds ITrackCall objects, one Create method per kind of tracking event, so that several calls
 * can be gathered and handed over together. Each Create method has the same parameter names and
 * types as the matching single-event Log method on ITrackService.
 * ITrackService.GetTrackCallFactory returns an instance of this factory. LogMulti, LogMultiCount
 * and SetDeferredTrack on that service accept the calls it builds as an IEnumerable. Required
 * arguments come first, and every optional argument defaults to null, so an omitted value reaches
 * the implementation as null rather than as zero or an empty string.
 */
using Wellezo.Dravalin.Services.Common;

namespace Wellezo.Dravalin.Services.Track
{
    /// <summary>
    /// No member here builds or rebuilds send keys, and none reads analytics flows; those
    /// operations exist only on ITrackService.
    /// </summary>
    public interface ITrackCallFactory
    {
        /// <summary>
        /// This is the one member that takes untyped input: both the event data and its kind arrive
        /// as plain strings, so the compiler cannot check that they match any of the typed Create
        /// methods.
        /// </summary>
        ITrackCall FromString(string source, string type);
        /// <summary>
        /// sampleByUser and sampleRate also appear on CreateCountDetailTrack, CreatePerfTrack and
        /// CreateSocialTrack. The two goods methods take sampleRate alone.
        /// </summary>
        ITrackCall CreateCountTrack(string counter, int? value = null, Taxonomy taxonomy = null, string attribute = null, bool? sampleByUser = null, double? sampleRate = null);
        /// <summary>
        /// Every parameter is optional, so CreateCountDetailTrack() with no arguments is a valid
        /// call that passes four nulls.
        /// </summary>
        ITrackCall CreateCountDetailTrack(string[] stringValues = null, int[] numberValues = null, bool? sampleByUser = null, double? sampleRate = null);
        ITrackCall CreatePerfTrack(PerfMetric metric, int? value = null, Taxonomy taxonomy = null, bool? sampleByUser = null, double? sampleRate = null);
        ITrackCall CreateLanguageTrack(string language, int? value1 = null, int? value2 = null, Taxonomy taxonomy = null, bool? isChanged = null);
        ITrackCall CreateNumFriendsTrack(NumFriendsMetric metric, int numFriends, string experimentName = null);
        /// <summary>
        /// The first eight arguments are required, and gender is a non-nullable Gender, so a value
        /// must always be chosen. birthdate is a separate nullable DateTime alongside the int age.
        /// </summary>
        ITrackCall CreateDemographicTrack(int age, string firstName, string lastName, string userName, Gender gender, string email, string locale, string timezone, int? ageMax = null, int? ageMin = null, System.DateTime? birthdate = null, string city = null, string state = null, string country = null, string zip = null, string ip = null, string ipCountry = null, string phone = null, string pictureUrl = null, bool? emailStatus = null, string education = null);
        ITrackCall CreateAuthTrack(string authFlow = null, System.DateTime? authTime = null, string ip = null, bool? ssoStatus = null, Snuid? connectedSnUid = null, Snid? connectedSnid = null, Zid? connectedZid = null, string sessionId = null);
        ITrackCall CreateAssociateTrack(string attribute, string value1, Taxonomy taxonomy = null, long? value2 = null, long? value3 = null, string value4 = null);
        ITrackCall CreateVisitTrack(bool? isActive = null, Taxonomy taxonomy = null, string channel = null, Zid? fromZid = null, Snid? fromSnid = null, System.DateTime? fromTs = null, int? externalSendId = null);
        ITrackCall CreateSessionTrack(System.DateTime startTs, System.DateTime endTs, System.DateTime? activeTime = null, Taxonomy taxonomy = null, string attribute1 = null);
        ITrackCall CreateInstallTrack(string channel, string sendKey = null, Taxonomy taxonomy = null, int? externalSendId = null);
        /// <summary>
        /// Unlike ITrackService.LogInstallSendKey, externalSendId has no default here, so callers
        /// must pass it explicitly, even if only as null.
        /// </summary>
        ITrackCall CreateInstallSendKeyTrack(string sendKey, int? externalSendId);
        ITrackCall CreatePreInstallTrack(Taxonomy taxonomy = null);
        /// <summary>
        /// Like CreateInstallSendKeyTrack, this method requires externalSendId to be written out,
        /// although it may be null.
        /// </summary>
        ITrackCall CreatePreinstallSendkeyTrack(string sendKey, int? externalSendId);
        /// <summary>
        /// This method takes no arguments, so every uninstall call it builds starts from the same
        /// input.
        /// </summary>
        ITrackCall CreateUninstallTrack();
        ITrackCall CreateSocialTrack(string action, Zid[] targetZidList, Taxonomy taxonomy = null, string actionObject = null, int? amount = null, string attribute1 = null, bool? sampleByUser = null, double? sampleRate = null, ClientId? targetClientId = null, int? targetGameId = null, Snid? targetSnid = null);
        /// <summary>
        /// Both arguments are non-nullable, so a transition call always carries a prior Snid and a
        /// prior Zid.
        /// </summary>
        ITrackCall CreateSocialNetworkTransitionTrack(Snid priorSnid, Zid priorZid);
        ITrackCall CreateMilestoneTrack(string milestone, string value);
        ITrackCall CreateLevelTrack(int level);
        /// <summary>
        /// The first twenty parameters match CreateGoodsUseTrack. Only the tail differs: itemCode
        /// and imageUrl here, useType there.
        /// </summary>
        ITrackCall CreateGoodsPurchaseTrack(string goodsName, GoodsType goodsType, GoodsSubtype goodsSubtype, Taxonomy taxonomy = null, int? amount1 = null, int? totalAmount = null, string currency1 = null, string currency2 = null, string currency3 = null, string currency4 = null, string currencyFlow = null, int? value1 = null, int? value2 = null, int? value3 = null, int? value4 = null, int? paidAmount = null, int? paidBalance = null, int? freeAmount = null, int? freeBalance = null, double? sampleRate = null, string itemCode = null, string imageUrl = null);
        ITrackCall CreateGoodsUseTrack(string goodsName, GoodsType goodsType, GoodsSubtype goodsSubtype, Taxonomy taxonomy = null, int? amount1 = null, int? totalAmount = null, string currency1 = null, string currency2 = null, string currency3 = null, string currency4 = null, string currencyFlow = null, int? value1 = null, int? value2 = null, int? value3 = null, int? value4 = null, int? paidAmount = null, int? paidBalance = null, int? freeAmount = null, int? freeBalance = null, double? sampleRate = null, string useType = null);
        ITrackCall CreateEconomyTrack(int amount1, string currency1, Taxonomy taxonomy = null, string currency2 = null, string currency3 = null, string currency4 = null, string currencyFlow = null, int? amount2 = null, int? amount3 = null, int? amount4 = null, int? totalAmount = null);
        ITrackCall CreatePaymentTrack(int amount1, string currency1, Provider provider, string transId = null, string status = null, string kingdom = null, string phylum = null, int? amount2 = null);
        ITrackCall CreateUserAgentTrack(string userAgent, string browser = null, string version = null, string os = null, string locale = null);
        /// <summary>
        /// toZidList and channel are required. Most of the override arguments share their names and
        /// types with the parameters of ITrackService.RebuildSendKey.
        /// </summary>
        ITrackCall CreateMessageTrack(Zid[] toZidList, string channel, string sendKey = null, string overrideKey1 = null, string overrideKey2 = null, string overrideKey3 = null, string overrideKey4 = null, string overrideKey5 = null, System.DateTime? overrideFromTime = null, int? overrideExternalSendId = null, Taxonomy overrideTaxonomy = null, ClientId? overrideToClientId = null, int? overrideToGameId = null, Snid? overrideToSnid = null, string status = null);
        ITrackCall CreateMessageClickSendKeyTrack(string sendKey, string clickType1 = null, string clickType2 = null, string clickType3 = null, Snid? sendPrimarySnid = null, Zid? sendPrimaryZid = null);
        ITrackCall CreateMessageClickTrack(string sendKey = null, string overrideChannel = null, string overrideKey1 = null, string overrideKey2 = null, string overrideKey3 = null, string overrideKey4 = null, string overrideKey5 = null, string clickType1 = null, string clickType2 = null, string clickType3 = null, Taxonomy overrideTaxonomy = null, int? overrideExternalSendId = null, Snid? overrideFromSnid = null, Zid? overrideFromZid = null, Snid? sendPrimarySnid = null, Zid? sendPrimaryZid = null);
        /// <summary>
        /// toZidList is optional here, whereas CreateMessageTrack requires it.
        /// </summary>
        ITrackCall CreateMessageSendKeyTrack(string sendKey, string status, Zid[] toZidList = null);
    }
}
