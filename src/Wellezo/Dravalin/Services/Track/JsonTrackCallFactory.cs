/*
 * Builds ITrackCall values backed by JSON. Each Create method makes a new JsonFragment, lets the
 * matching TrackUtils writer fill it from the arguments, and wraps it in a JsonTrackCall with a
 * fixed type string. FromString goes the other way for stored calls: it loads already-serialized
 * JSON text and keeps the given type. The type strings are what the storage classes write after
 * the comma of each stored line, so stored lines keep whatever spelling was current when they were
 * written.
 */
using System;
using Wellezo.Core.JsonUtil;
using Wellezo.Core.Util;
using Wellezo.Dravalin.Services.Common;
using Wellezo.Dravalin.Services.Track;

namespace Wellezo.Dravalin.Services.Track
{

    /// <summary>
    /// Creates track calls in JSON format.
    /// </summary>
    public class JsonTrackCallFactory : ITrackCallFactory
    {

        /// <summary>
        /// Neither argument is checked here. The source is handed to WriteSerialized as
        /// already-serialized JSON, and the type is kept verbatim, so a reloaded call carries
        /// exactly the tag it was stored with. Exceptions from malformed input reach the storage
        /// loaders, which skip that line.
        /// </summary>
        public ITrackCall FromString(string source, string type)
        {
            JsonFragment fragment = new JsonFragment();
            fragment.WriteSerialized(source);
            return new JsonTrackCall(fragment, type);
        }

        /// <summary>
        /// Only counter is required. The value, taxonomy, attribute and both sampling arguments are
        /// passed to TrackUtils.WriteCount as given, nulls included. Tagged "count".
        /// </summary>
        public ITrackCall CreateCountTrack(string counter, int? value = null, Taxonomy taxonomy = null, string attribute = null, bool? sampleByUser = null, double? sampleRate = null)
        {
            JsonFragment fragment = new JsonFragment();
            TrackUtils.WriteCount(fragment, counter, value, taxonomy, attribute, sampleByUser, sampleRate); 
            return new JsonTrackCall(fragment, "count");
        }

        /// <summary>
        /// Every argument may be null, both arrays included. WriteCountDetail receives them
        /// unchanged, and the result is tagged "countDetail".
        /// </summary>
        public ITrackCall CreateCountDetailTrack(string[] stringValues = null, int[] numberValues = null, bool? sampleByUser = null, double? sampleRate = null)
        {
            JsonFragment fragment = new JsonFragment();
            TrackUtils.WriteCountDetail(fragment, stringValues, numberValues, sampleByUser, sampleRate); 
            return new JsonTrackCall(fragment, "countDetail");
        }

        /// <summary>
        /// The PerfMetric is required and the rest are optional. Unlike CreateCountTrack, there is
        /// no attribute argument. Tagged "perf".
        /// </summary>
        public ITrackCall CreatePerfTrack(PerfMetric metric, int? value = null, Taxonomy taxonomy = null, bool? sampleByUser = null, double? sampleRate = null)
        {
            JsonFragment fragment = new JsonFragment();
            TrackUtils.WritePerf(fragment, metric, value, taxonomy, sampleByUser, sampleRate); 
            return new JsonTrackCall(fragment, "perf");
        }

        /// <summary>
        /// language is required; the two integer values, taxonomy and isChanged are optional.
        /// Tagged "language".
        /// </summary>
        public ITrackCall CreateLanguageTrack(string language, int? value1 = null, int? value2 = null, Taxonomy taxonomy = null, bool? isChanged = null)
        {
            JsonFragment fragment = new JsonFragment();
            TrackUtils.WriteLanguage(fragment, language, value1, value2, taxonomy, isChanged); 
            return new JsonTrackCall(fragment, "language");
        }

        /// <summary>
        /// numFriends is a plain int, so a number is always passed to WriteNumFriends; only
        /// experimentName may be null. Tagged "numFriends".
        /// </summary>
        public ITrackCall CreateNumFriendsTrack(NumFriendsMetric metric, int numFriends, string experimentName = null)
        {
            JsonFragment fragment = new JsonFragment();
            TrackUtils.WriteNumFriends(fragment, metric, numFriends, experimentName); 
            return new JsonTrackCall(fragment, "numFriends");
        }

        /// <summary>
        /// The first eight arguments have no default and must be supplied; the thirteen after them
        /// default to null. All twenty-one go to WriteDemographic in the same order, tagged
        /// "demographic".
        /// </summary>
        public ITrackCall CreateDemographicTrack(int age, string firstName, string lastName, string userName, Gender gender, string email, string locale, string timezone, int? ageMax = null, int? ageMin = null, DateTime? birthdate = null, string city = null, string state = null, string country = null, string zip = null, string ip = null, string ipCountry = null, string phone = null, string pictureUrl = null, bool? emailStatus = null, string education = null)
        {
            JsonFragment fragment = new JsonFragment();
            TrackUtils.WriteDemographic(fragment, age, firstName, lastName, userName, gender, email, locale, timezone, ageMax, ageMin, birthdate, city, state, country, zip, ip, ipCountry, phone, pictureUrl, emailStatus, education); 
            return new JsonTrackCall(fragment, "demographic");
        }

        /// <summary>
        /// Every argument is optional, so CreateAuthTrack() with no arguments is valid and passes
        /// eight nulls to WriteAuth. Tagged "auth".
        /// </summary>
        public ITrackCall CreateAuthTrack(string authFlow = null, DateTime? authTime = null, string ip = null, bool? ssoStatus = null, Snuid? connectedSnUid = null, Snid? connectedSnid = null, Zid? connectedZid = null, string sessionId = null)
        {
            JsonFragment fragment = new JsonFragment();
            TrackUtils.WriteAuth(fragment, authFlow, authTime, ip, ssoStatus, connectedSnUid, connectedSnid, connectedZid, sessionId); 
            return new JsonTrackCall(fragment, "auth");
        }

        /// <summary>
        /// attribute and value1 are required strings; value2 and value3 are nullable longs, and
        /// value4 is an optional string. Tagged "associate".
        /// </summary>
        public ITrackCall CreateAssociateTrack(string attribute, string value1, Taxonomy taxonomy = null, long? value2 = null, long? value3 = null, string value4 = null)
        {
            JsonFragment fragment = new JsonFragment();
            TrackUtils.WriteAssociate(fragment, attribute, value1, taxonomy, value2, value3, value4); 
            return new JsonTrackCall(fragment, "associate");
        }

        /// <summary>
        /// All seven arguments are optional and are forwarded in order to WriteVisit. Tagged
        /// "visit".
        /// </summary>
        public ITrackCall CreateVisitTrack(bool? isActive = null, Taxonomy taxonomy = null, string channel = null, Zid? fromZid = null, Snid? fromSnid = null, DateTime? fromTs = null, int? externalSendId = null)
        {
            JsonFragment fragment = new JsonFragment();
            TrackUtils.WriteVisit(fragment, isActive, taxonomy, channel, fromZid, fromSnid, fromTs, externalSendId); 
            return new JsonTrackCall(fragment, "visit");
        }

        /// <summary>
        /// Both timestamps are required DateTime values; activeTime is typed as a nullable DateTime
        /// as well. Tagged "session".
        /// </summary>
        public ITrackCall CreateSessionTrack(DateTime startTs, DateTime endTs, DateTime? activeTime = null, Taxonomy taxonomy = null, string attribute1 = null)
        {
            JsonFragment fragment = new JsonFragment();
            TrackUtils.WriteSession(fragment, startTs, endTs, activeTime, taxonomy, attribute1); 
            return new JsonTrackCall(fragment, "session");
        }

        /// <summary>
        /// channel is required and the other three are optional. Tagged "install"; the send-key
        /// variant below is a separate track with its own tag.
        /// </summary>
        public ITrackCall CreateInstallTrack(string channel, string sendKey = null, Taxonomy taxonomy = null, int? externalSendId = null)
        {
            JsonFragment fragment = new JsonFragment();
            TrackUtils.WriteInstall(fragment, channel, sendKey, taxonomy, externalSendId); 
            return new JsonTrackCall(fragment, "install");
        }

        /// <summary>
        /// Neither argument has a default, so callers must pass externalSendId explicitly even when
        /// it is null. Tagged "installSendKey".
        /// </summary>
        public ITrackCall CreateInstallSendKeyTrack(string sendKey, int? externalSendId)
        {
            JsonFragment fragment = new JsonFragment();
            TrackUtils.WriteInstallSendKey(fragment, sendKey, externalSendId); 
            return new JsonTrackCall(fragment, "installSendKey");
        }

        /// <summary>
        /// The tag is "preInstall" with a capital I, while the send-key variant below uses
        /// "preinstallSendkey". Stored lines keep these exact spellings.
        /// </summary>
        public ITrackCall CreatePreInstallTrack(Taxonomy taxonomy = null)
        {
            JsonFragment fragment = new JsonFragment();
            TrackUtils.WritePreinstall(fragment, taxonomy); 
            return new JsonTrackCall(fragment, "preInstall");
        }

        /// <summary>
        /// Same parameter shape as CreateInstallSendKeyTrack, but written by WritePreinstallSendKey
        /// and tagged "preinstallSendkey".
        /// </summary>
        public ITrackCall CreatePreinstallSendkeyTrack(string sendKey, int? externalSendId)
        {
            JsonFragment fragment = new JsonFragment();
            TrackUtils.WritePreinstallSendKey(fragment, sendKey, externalSendId); 
            return new JsonTrackCall(fragment, "preinstallSendkey");
        }

        /// <summary>
        /// Takes no arguments. The fragment holds only what WriteUninstall writes, and is tagged
        /// "uninstall".
        /// </summary>
        public ITrackCall CreateUninstallTrack()
        {
            JsonFragment fragment = new JsonFragment();
            TrackUtils.WriteUninstall(fragment); 
            return new JsonTrackCall(fragment, "uninstall");
        }

        /// <summary>
        /// action and targetZidList have no defaults, though the array may still be passed as null;
        /// nine optional arguments follow. Tagged "social".
        /// </summary>
        public ITrackCall CreateSocialTrack(string action, Zid[] targetZidList, Taxonomy taxonomy = null, string actionObject = null, int? amount = null, string attribute1 = null, bool? sampleByUser = null, double? sampleRate = null, ClientId? targetClientId = null, int? targetGameId = null, Snid? targetSnid = null)
        {
            JsonFragment fragment = new JsonFragment();
            TrackUtils.WriteSocial(fragment, action, targetZidList, taxonomy, actionObject, amount, attribute1, sampleByUser, sampleRate, targetClientId, targetGameId, targetSnid); 
            return new JsonTrackCall(fragment, "social");
        }

        /// <summary>
        /// Both prior identifiers are non-nullable values, so they are always supplied. Tagged
        /// "socialNetworkTransition".
        /// </summary>
        public ITrackCall CreateSocialNetworkTransitionTrack(Snid priorSnid, Zid priorZid)
        {
            JsonFragment fragment = new JsonFragment();
            TrackUtils.WriteSocialNetworkTransition(fragment, priorSnid, priorZid); 
            return new JsonTrackCall(fragment, "socialNetworkTransition");
        }

        /// <summary>
        /// Two required strings passed straight to WriteMilestone. Tagged "milestone".
        /// </summary>
        public ITrackCall CreateMilestoneTrack(string milestone, string value)
        {
            JsonFragment fragment = new JsonFragment();
            TrackUtils.WriteMilestone(fragment, milestone, value); 
            return new JsonTrackCall(fragment, "milestone");
        }

        /// <summary>
        /// A single required int. Tagged "level".
        /// </summary>
        public ITrackCall CreateLevelTrack(int level)
        {
            JsonFragment fragment = new JsonFragment();
            TrackUtils.WriteLevel(fragment, level); 
            return new JsonTrackCall(fragment, "level");
        }

        /// <summary>
        /// goodsName, goodsType and goodsSubtype are required. Nineteen optional arguments follow
        /// and reach WriteGoodsPurchase in the same order. Tagged "goodsPurchase".
        /// </summary>
        public ITrackCall CreateGoodsPurchaseTrack(string goodsName, GoodsType goodsType, GoodsSubtype goodsSubtype, Taxonomy taxonomy = null, int? amount1 = null, int? totalAmount = null, string currency1 = null, string currency2 = null, string currency3 = null, string currency4 = null, string currencyFlow = null, int? value1 = null, int? value2 = null, int? value3 = null, int? value4 = null, int? paidAmount = null, int? paidBalance = null, int? freeAmount = null, int? freeBalance = null, double? sampleRate = null, string itemCode = null, string imageUrl = null)
        {
            JsonFragment fragment = new JsonFragment();
            TrackUtils.WriteGoodsPurchase(fragment, goodsName, goodsType, goodsSubtype, taxonomy, amount1, totalAmount, currency1, currency2, currency3, currency4, currencyFlow, value1, value2, value3, value4, paidAmount, paidBalance, freeAmount, freeBalance, sampleRate, itemCode, imageUrl); 
            return new JsonTrackCall(fragment, "goodsPurchase");
        }

        /// <summary>
        /// Shares the goods-purchase parameter list up to sampleRate, then ends with useType
        /// instead of itemCode and imageUrl. Tagged "goodsUse".
        /// </summary>
        public ITrackCall CreateGoodsUseTrack(string goodsName, GoodsType goodsType, GoodsSubtype goodsSubtype, Taxonomy taxonomy = null, int? amount1 = null, int? totalAmount = null, string currency1 = null, string currency2 = null, string currency3 = null, string currency4 = null, string currencyFlow = null, int? value1 = null, int? value2 = null, int? value3 = null, int? value4 = null, int? paidAmount = null, int? paidBalance = null, int? freeAmount = null, int? freeBalance = null, double? sampleRate = null, string useType = null)
        {
            JsonFragment fragment = new JsonFragment();
            TrackUtils.WriteGoodsUse(fragment, goodsName, goodsType, goodsSubtype, taxonomy, amount1, totalAmount, currency1, currency2, currency3, currency4, currencyFlow, value1, value2, value3, value4, paidAmount, paidBalance, freeAmount, freeBalance, sampleRate, useType); 
            return new JsonTrackCall(fragment, "goodsUse");
        }

        /// <summary>
        /// amount1 and currency1 are required. currency2 to currency4, amount2 to amount4,
        /// currencyFlow and totalAmount are optional. Tagged "economy".
        /// </summary>
        public ITrackCall CreateEconomyTrack(int amount1, string currency1, Taxonomy taxonomy = null, string currency2 = null, string currency3 = null, string currency4 = null, string currencyFlow = null, int? amount2 = null, int? amount3 = null, int? amount4 = null, int? totalAmount = null)
        {
            JsonFragment fragment = new JsonFragment();
            TrackUtils.WriteEconomy(fragment, amount1, currency1, taxonomy, currency2, currency3, currency4, currencyFlow, amount2, amount3, amount4, totalAmount); 
            return new JsonTrackCall(fragment, "economy");
        }

        /// <summary>
        /// amount1, currency1 and provider are required; the rest default to null. Tagged
        /// "payment".
        /// </summary>
        public ITrackCall CreatePaymentTrack(int amount1, string currency1, Provider provider, string transId = null, string status = null, string kingdom = null, string phylum = null, int? amount2 = null)
        {
            JsonFragment fragment = new JsonFragment();
            TrackUtils.WritePayment(fragment, amount1, currency1, provider, transId, status, kingdom, phylum, amount2); 
            return new JsonTrackCall(fragment, "payment");
        }

        /// <summary>
        /// Only userAgent is required; browser, version, os and locale default to null. Tagged
        /// "userAgent".
        /// </summary>
        public ITrackCall CreateUserAgentTrack(string userAgent, string browser = null, string version = null, string os = null, string locale = null)
        {
            JsonFragment fragment = new JsonFragment();
            TrackUtils.WriteUserAgent(fragment, userAgent, browser, version, os, locale); 
            return new JsonTrackCall(fragment, "userAgent");
        }

        /// <summary>
        /// toZidList and channel are required. Thirteen optional send-key, override and status
        /// arguments follow and are forwarded in order to WriteMessage. Tagged "message".
        /// </summary>
        public ITrackCall CreateMessageTrack(Zid[] toZidList, string channel, string sendKey = null, string overrideKey1 = null, string overrideKey2 = null, string overrideKey3 = null, string overrideKey4 = null, string overrideKey5 = null, DateTime? overrideFromTime = null, int? overrideExternalSendId = null, Taxonomy overrideTaxonomy = null, ClientId? overrideToClientId = null, int? overrideToGameId = null, Snid? overrideToSnid = null, string status = null)
        {
            JsonFragment fragment = new JsonFragment();
            TrackUtils.WriteMessage(fragment, toZidList, channel, sendKey, overrideKey1, overrideKey2, overrideKey3, overrideKey4, overrideKey5, overrideFromTime, overrideExternalSendId, overrideTaxonomy, overrideToClientId, overrideToGameId, overrideToSnid, status); 
            return new JsonTrackCall(fragment, "message");
        }

        /// <summary>
        /// sendKey is required and the click types and primary ids are optional. Tagged
        /// "messageClickSendKey".
        /// </summary>
        public ITrackCall CreateMessageClickSendKeyTrack(string sendKey, string clickType1 = null, string clickType2 = null, string clickType3 = null, Snid? sendPrimarySnid = null, Zid? sendPrimaryZid = null)
        {
            JsonFragment fragment = new JsonFragment();
            TrackUtils.WriteMessageClickSendKey(fragment, sendKey, clickType1, clickType2, clickType3, sendPrimarySnid, sendPrimaryZid); 
            return new JsonTrackCall(fragment, "messageClickSendKey");
        }

        /// <summary>
        /// All sixteen arguments are optional, sendKey included, unlike the send-key variant above.
        /// Tagged "messageClick".
        /// </summary>
        public ITrackCall CreateMessageClickTrack(string sendKey = null, string overrideChannel = null, string overrideKey1 = null, string overrideKey2 = null, string overrideKey3 = null, string overrideKey4 = null, string overrideKey5 = null, string clickType1 = null, string clickType2 = null, string clickType3 = null, Taxonomy overrideTaxonomy = null, int? overrideExternalSendId = null, Snid? overrideFromSnid = null, Zid? overrideFromZid = null, Snid? sendPrimarySnid = null, Zid? sendPrimaryZid = null)
        {
            JsonFragment fragment = new JsonFragment();
            TrackUtils.WriteMessageClick(fragment, sendKey, overrideChannel, overrideKey1, overrideKey2, overrideKey3, overrideKey4, overrideKey5, clickType1, clickType2, clickType3, overrideTaxonomy, overrideExternalSendId, overrideFromSnid, overrideFromZid, sendPrimarySnid, sendPrimaryZid); 
            return new JsonTrackCall(fragment, "messageClick");
        }

        /// <summary>
        /// sendKey and status are required, and the recipient list is optional. Tagged
        /// "messageSendKey".
        /// </summary>
        public ITrackCall CreateMessageSendKeyTrack(string sendKey, string status, Zid[] toZidList = null)
        {
            JsonFragment fragment = new JsonFragment();
            TrackUtils.WriteMessageSendKey(fragment, sendKey, status, toZidList); 
            return new JsonTrackCall(fragment, "messageSendKey");
        }

    }

}
