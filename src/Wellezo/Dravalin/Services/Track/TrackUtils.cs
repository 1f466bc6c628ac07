/*
 * Fills a caller-supplied JsonFragment with the fields of one tracking event, with one static
 * Write method per event kind. Each method writes its required fields with json.Put directly and
 * sends optional ones through the private PutIfSet overloads, which skip null values and empty
 * strings, so an absent option leaves no key at all. A Taxonomy is flattened into five top-level
 * keys by WriteTaxonomy, or into override-prefixed keys by WriteOverrideTaxonomy. Many methods
 * also stamp clientDeviceTs from TimeUtil.CurrentTimestamp at the moment of the call. None of the
 * methods opens or closes an enclosing object, and the class keeps no state between calls.
 */
using System;
using System.Globalization;
using Wellezo.Core.Util;
using Wellezo.Core.JsonUtil;
using Wellezo.Dravalin.Services.Common;

namespace Wellezo.Dravalin.Services.Track
{
    /// <summary>
    /// Holds only static methods; each Write method adds keys to the given fragment in the order
    /// its statements run and returns nothing.
    /// </summary>
    public class TrackUtils
    {
        /// <summary>
        /// counter and clientDeviceTs are always written. value, attribute, sampleByUser,
        /// sampleRate and the taxonomy keys appear only when supplied. Because value and
        /// sampleByUser pass asString false, they are written as a JSON number and a JSON boolean,
        /// and an empty attribute string is treated like null and omitted.
        /// </summary>
        public static void WriteCount(JsonFragment json, string counter, int? value = null, Taxonomy taxonomy = null, string attribute = null, bool? sampleByUser = null, double? sampleRate = null)
        {
            json.Put("counter", counter);
            json.Put("clientDeviceTs", TimeUtil.CurrentTimestamp());
            // Widens int? to long? so the long? overload of PutIfSet handles it: a null stays null
            // and writes nothing, while 5 becomes 5L and is written as the number 5. The same
            // pattern recurs throughout the class for int? arguments.
            PutIfSet(json, "value", value == null ? (long?) null : value.Value, false);
            PutIfSet(json, "attribute", attribute);
            PutIfSet(json, "sampleByUser", sampleByUser, false);
            PutIfSet(json, "sampleRate", sampleRate);
            WriteTaxonomy(json, taxonomy);
        }
        
        /// <summary>
        /// Writes positional values under names from TrackServiceConstants: stringValues[i] goes
        /// under StringNames[i] and numberValues[i] under NumberNames[i], so {"a","b"} fills the
        /// keys StringNames[0] and StringNames[1]. Neither array may be longer than its name table,
        /// because indexing past the table throws IndexOutOfRangeException. These loops bypass
        /// PutIfSet, so null or empty strings are written exactly as given.
        /// </summary>
        public static void WriteCountDetail(JsonFragment json, string[] stringValues = null, int[] numberValues = null, bool? sampleByUser = null, double? sampleRate = null)
        {
            json.Put("clientDeviceTs", TimeUtil.CurrentTimestamp());
            PutIfSet(json, "sampleByUser", sampleByUser, false);
            PutIfSet(json, "sampleRate", sampleRate);

            if (stringValues != null)
            {
                for (int i = 0; i < stringValues.Length; i++)
                {
                    json.Put(TrackServiceConstants.StringNames[i], stringValues[i]);
                }
            }

            if (numberValues != null)
            {
                for (int i = 0; i < numberValues.Length; i++)
                {
                    json.Put(TrackServiceConstants.NumberNames[i], numberValues[i]);
                }
            }
        }
        
        /// <summary>
        /// Unlike most event writers, this one writes no clientDeviceTs. The metric is turned into
        /// its wire string by TrackEnums.StringValue.
        /// </summary>
        public static void WritePerf(JsonFragment json, PerfMetric metric, int? value = null, Taxonomy taxonomy = null, bool? sampleByUser = null, double? sampleRate = null)
        {
            json.Put("metric", TrackEnums.StringValue(metric));
            PutIfSet(json, "value", value == null ? (long?) null : value.Value, false);
            PutIfSet(json, "sampleByUser", sampleByUser, false);
            PutIfSet(json, "sampleRate", sampleRate);
            WriteTaxonomy(json, taxonomy);
        }

        /// <summary>
        /// language and clientDeviceTs are always written. value1 and value2 become JSON numbers
        /// and isChanged a JSON boolean, each only when it has a value.
        /// </summary>
        public static void WriteLanguage(JsonFragment json, string language, int? value1 = null, int? value2 = null, Taxonomy taxonomy = null, bool? isChanged = null)
        {
            json.Put("language", language);
            json.Put("clientDeviceTs", TimeUtil.CurrentTimestamp());
            PutIfSet(json, "value1", value1 == null ? (long?) null : value1.Value, false);
            PutIfSet(json, "value2", value2 == null ? (long?) null : value2.Value, false);
            PutIfSet(json, "isChanged", isChanged, false);
            WriteTaxonomy(json, taxonomy);
        }

        /// <summary>
        /// numFriends is required and is written even when it is zero. experimentName is the only
        /// optional field, and an empty name is omitted just like null.
        /// </summary>
        public static void WriteNumFriends(JsonFragment json, NumFriendsMetric metric, int numFriends, string experimentName = null)
        {
            json.Put("metric", TrackEnums.StringValue(metric));
            json.Put("numFriends", numFriends);
            json.Put("clientDeviceTs", TimeUtil.CurrentTimestamp());
            PutIfSet(json, "experimentName", experimentName);
        }

        /// <summary>
        /// The eight leading fields go through json.Put directly, so a null firstName or email is
        /// handed to the fragment as is rather than skipped. The trailing optional fields are
        /// dropped when null or empty. ageMax and ageMin use asString true, so 30 is written as the
        /// string "30", whereas age stays a number.
        /// </summary>
        public static void WriteDemographic(JsonFragment json, int age, string firstName, string lastName, string userName, Gender gender, string email, string locale, string timezone, int? ageMax = null, int? ageMin = null, DateTime? birthdate = null, string city = null, string state = null, string country = null, string zip = null, string ip = null, string ipCountry = null, string phone = null, string pictureUrl = null, bool? emailStatus = null, string education = null)
        {
            json.Put("age", age);
            json.Put("firstName", firstName);
            json.Put("lastName", lastName);
            json.Put("userName", userName);
            json.Put("gender", TrackEnums.StringValue(gender));
            json.Put("email", email);
            json.Put("locale", locale);
            json.Put("timezone", timezone);
            json.Put("clientDeviceTs", TimeUtil.CurrentTimestamp());

            PutIfSet(json, "ageMax", ageMax == null ? (long?) null : ageMax.Value, true);
            PutIfSet(json, "ageMin", ageMin == null ? (long?) null : ageMin.Value, true);
            PutIfSet(json, "city", city);
            PutIfSet(json, "state", state);
            PutIfSet(json, "country", country);
            PutIfSet(json, "zip", zip);
            PutIfSet(json, "ip", ip);
            PutIfSet(json, "ipCountry", ipCountry);
            PutIfSet(json, "phone", phone);
            PutIfSet(json, "pictureUrl", pictureUrl);
            PutIfSet(json, "emailStatus", emailStatus, false);
            PutIfSet(json, "education", education);

            // The date is formatted with the invariant culture, so the digits and separators don't
            // depend on the machine's locale; 5 March 2001 becomes "2001-03-05". The time of day
            // is discarded.
            if (birthdate.HasValue)
            {
                json.Put("birthdate", birthdate.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Every field is optional, so calling this with all arguments null adds nothing, and no
        /// clientDeviceTs is written. authTime is converted through TimeUtil.DateTimeToTimestamp by
        /// the DateTime? overload. ssoStatus true is written as the string "true", connectedSnid as
        /// a number, and connectedZid as its ToString text.
        /// </summary>
        public static void WriteAuth(JsonFragment json, string authFlow = null, DateTime? authTime = null, string ip = null, bool? ssoStatus = null, Snuid? connectedSnUid = null, Snid? connectedSnid = null, Zid? connectedZid = null, string sessionId = null)
        {
            PutIfSet(json, "authFlow", authFlow);
            PutIfSet(json, "authTime", authTime);
            PutIfSet(json, "ssoStatus", ssoStatus, true);
            PutIfSet(json, "ip", ip);
            PutIfSet(json, "connectedSnUid", connectedSnUid);
            PutIfSet(json, "connectedSnid", connectedSnid, false);
            PutIfSet(json, "connectedZid", connectedZid, true);
            PutIfSet(json, "sessionId", sessionId);
        }

        /// <summary>
        /// attribute and value1 are always written, even when null. value2 and value3 are already
        /// long?, so they go straight to the numeric overload, while value4 is skipped when empty.
        /// </summary>
        public static void WriteAssociate(JsonFragment json, string attribute, string value1, Taxonomy taxonomy = null, long? value2 = null, long? value3 = null, string value4 = null)
        {
            json.Put("attribute", attribute);
            json.Put("value1", value1);
            json.Put("clientDeviceTs", TimeUtil.CurrentTimestamp());
            WriteTaxonomy(json, taxonomy);
            PutIfSet(json, "value2", value2, false);
            PutIfSet(json, "value3", value3, false);
            PutIfSet(json, "value4", value4);
        }

        /// <summary>
        /// Adds only two keys and no timestamp. The prior Snid is cast to its integer value and
        /// written under value2, and the prior Zid's ToString text is written under value3;
        /// WriteAssociate also uses these two key names for its optional values.
        /// </summary>
        public static void WriteSocialNetworkTransition(JsonFragment json, Snid priorSnid, Zid priorZid)
        {
            json.Put("value2", (int) priorSnid);
            json.Put("value3", priorZid.ToString());
        }

        /// <summary>
        /// fromZid is written as a string because of asString true, while fromSnid is written as a
        /// number. fromTs becomes a timestamp via TimeUtil.DateTimeToTimestamp.
        /// </summary>
        public static void WriteVisit(JsonFragment json, bool? isActive = null, Taxonomy taxonomy = null, string channel = null, Zid? fromZid = null, Snid? fromSnid = null, DateTime? fromTs = null, int? externalSendId = null)
        {
            json.Put("clientDeviceTs", TimeUtil.CurrentTimestamp());
            PutIfSet(json, "channel", channel);
            PutIfSet(json, "isActive", isActive, false);
            PutIfSet(json, "fromZid", fromZid, true);
            PutIfSet(json, "fromSnid", fromSnid, false);
            PutIfSet(json, "fromTs", fromTs);
            PutIfSet(json, "externalSendId", externalSendId == null ? (long?) null : externalSendId.Value, false);
            WriteTaxonomy(json, taxonomy);
        }

        /// <summary>
        /// startTs and endTs are required and are converted with TimeUtil.DateTimeToTimestamp, the
        /// same conversion the DateTime? overload applies to activeTime. No check is made that
        /// endTs comes after startTs.
        /// </summary>
        public static void WriteSession(JsonFragment json, DateTime startTs, DateTime endTs, DateTime? activeTime = null, Taxonomy taxonomy = null, string attribute1 = null)
        {
            json.Put("startTs", TimeUtil.DateTimeToTimestamp(startTs));
            json.Put("endTs", TimeUtil.DateTimeToTimestamp(endTs));
            json.Put("clientDeviceTs", TimeUtil.CurrentTimestamp());
            PutIfSet(json, "attribute1", attribute1);
            PutIfSet(json, "activeTime", activeTime);
            WriteTaxonomy(json, taxonomy);
        }

        /// <summary>
        /// channel is always written, even when null. sendKey is optional here, unlike in
        /// WriteInstallSendKey, where it is required.
        /// </summary>
        public static void WriteInstall(JsonFragment json, string channel, string sendKey = null, Taxonomy taxonomy = null, int? externalSendId = null)
        {
            json.Put("channel", channel);
            json.Put("clientDeviceTs", TimeUtil.CurrentTimestamp());
            WriteTaxonomy(json, taxonomy);
            PutIfSet(json, "externalSendId", externalSendId == null ? (long?) null : externalSendId.Value, false);
            PutIfSet(json, "sendKey", sendKey);
        }

        /// <summary>
        /// Writes the timestamp plus any non-empty taxonomy levels; with a null taxonomy only
        /// clientDeviceTs is added.
        /// </summary>
        public static void WritePreinstall(JsonFragment json, Taxonomy taxonomy = null)
        {
            json.Put("clientDeviceTs", TimeUtil.CurrentTimestamp());
            WriteTaxonomy(json, taxonomy);
        }

        /// <summary>
        /// sendKey is always written, even when null or empty, and externalSendId is added only
        /// when it has a value.
        /// </summary>
        public static void WritePreinstallSendKey(JsonFragment json, string sendKey, int? externalSendId)
        {
            json.Put("sendKey", sendKey);
            json.Put("clientDeviceTs", TimeUtil.CurrentTimestamp());
            PutIfSet(json, "externalSendId", externalSendId == null ? (long?) null : externalSendId.Value, false);
        }

        /// <summary>
        /// Has the same body as WritePreinstallSendKey; only the method used to record the event
        /// differs.
        /// </summary>
        public static void WriteInstallSendKey(JsonFragment json, string sendKey, int? externalSendId)
        {
            json.Put("sendKey", sendKey);
            json.Put("clientDeviceTs", TimeUtil.CurrentTimestamp());
            PutIfSet(json, "externalSendId", externalSendId == null ? (long?) null : externalSendId.Value, false);
        }

        /// <summary>
        /// Writes only the timestamp, since this event carries no other fields.
        /// </summary>
        public static void WriteUninstall(JsonFragment json)
        {
            json.Put("clientDeviceTs", TimeUtil.CurrentTimestamp());
        }

        /// <summary>
        /// milestone and value bypass PutIfSet, so they are written even when null or empty.
        /// </summary>
        public static void WriteMilestone(JsonFragment json, string milestone, string value)
        {
            json.Put("milestone", milestone);
            json.Put("value", value);
            json.Put("clientDeviceTs", TimeUtil.CurrentTimestamp());
        }

        /// <summary>
        /// level is written as a number together with the timestamp.
        /// </summary>
        public static void WriteLevel(JsonFragment json, int level)
        {
            json.Put("level", level);
            json.Put("clientDeviceTs", TimeUtil.CurrentTimestamp());
        }

        /// <summary>
        /// Writes no clientDeviceTs. toZid uses asString false, so its ToString text is parsed with
        /// Int64.Parse and written as a number, and that parse throws if the text is not an
        /// integer. fromClientId and toClientId are written as their int values.
        /// </summary>
        public static void WriteBuildSendKey(JsonFragment json, string channel, Taxonomy taxonomy = null, int? externalSendId = null, ClientId? fromClientId = null, ClientId? toClientId = null, int? toGameId = null, Snid? toSnid = null, Zid? toZid = null)
        {
            json.Put("channel", channel);
            WriteTaxonomy(json, taxonomy); 
            PutIfSet(json, "externalSendId", externalSendId == null ? (long?) null : externalSendId.Value, false);
            PutIfSet(json, "fromClientId", fromClientId, false);
            PutIfSet(json, "toClientId", toClientId, false);
            PutIfSet(json, "toGameId", toGameId == null ? (long?) null : toGameId.Value, false);
            PutIfSet(json, "toSnid", toSnid, false);
            PutIfSet(json, "toZid", toZid, false);
        }

        /// <summary>
        /// sendKeyOld is required. Every other argument is an optional override written under an
        /// override-prefixed key, and the override taxonomy is flattened into overrideKingdom
        /// through overrideGenus. setNewSendTime is written as a JSON boolean, and overrides left
        /// null produce no key.
        /// </summary>
        public static void WriteRebuildSendKey(JsonFragment json, string sendKeyOld, string overrideChannel = null, Taxonomy overrideTaxonomy = null, int? overrideExternalSendId = null, string overrideKey1 = null, string overrideKey2 = null, string overrideKey3 = null, string overrideKey4 = null, string overrideKey5 = null, bool? setNewSendTime = null, ClientId? overrideFromClientId = null, ClientId? overrideToClientId = null, int? overrideToGameId = null, Snid? overrideToSnid = null, Zid? overrideToZid = null)
        {
            json.Put("sendKeyOld", sendKeyOld);
            WriteOverrideTaxonomy(json, overrideTaxonomy); 
            PutIfSet(json, "overrideChannel", overrideChannel);
            PutIfSet(json, "overrideExternalSendId", overrideExternalSendId == null ? (long?) null : overrideExternalSendId.Value, false);
            PutIfSet(json, "setNewSendTime", setNewSendTime, false);
            PutIfSet(json, "overrideKey1", overrideKey1);
            PutIfSet(json, "overrideKey2", overrideKey2);
            PutIfSet(json, "overrideKey3", overrideKey3);
            PutIfSet(json, "overrideKey4", overrideKey4);
            PutIfSet(json, "overrideKey5", overrideKey5);
            PutIfSet(json, "overrideFromClientId", overrideFromClientId, false);
            PutIfSet(json, "overrideToClientId", overrideToClientId, false);
            PutIfSet(json, "overrideToGameId", overrideToGameId == null ? (long?) null : overrideToGameId.Value, false);
            PutIfSet(json, "overrideToSnid", overrideToSnid, false);
            PutIfSet(json, "overrideToZid", overrideToZid, false);
        }

        /// <summary>
        /// sendKey and status are always written. A null toZidList omits that key entirely, while
        /// an empty array still writes the key with an empty JSON array.
        /// </summary>
        public static void WriteMessageSendKey(JsonFragment json, string sendKey, string status, Zid[] toZidList = null)
        {
            json.Put("sendKey", sendKey);
            json.Put("status", status);
            json.Put("clientDeviceTs", TimeUtil.CurrentTimestamp());
            if (toZidList != null)
            {
                // ObjectKey, ArrayBegin, the element writes and ArrayEnd must stay paired and in
                // this order to form a keyed array. Each Zid is written as its ToString text, not
                // as a number.
                json.ObjectKey("toZidList");
                json.ArrayBegin();
                for (int i = 0; i < toZidList.Length; i++)
                {
                    json.Write(toZidList [i].ToString());
                }
                json.ArrayEnd();
            }
        }

        /// <summary>
        /// targetZidList is read through .Length without a null check, so a null list throws
        /// NullReferenceException; pass an empty array when there are no targets. Like WritePerf,
        /// this method writes no clientDeviceTs.
        /// </summary>
        public static void WriteSocial(JsonFragment json, string action, Zid[] targetZidList, Taxonomy taxonomy = null, string actionObject = null, int? amount = null, string attribute1 = null, bool? sampleByUser = null, double? sampleRate = null, ClientId? targetClientId = null, int? targetGameId = null, Snid? targetSnid = null)
        {
            json.Put("action", action);
            json.ObjectKey("targetZidList");
            json.ArrayBegin();
            for (int i = 0; i < targetZidList.Length; i++)
            {
                json.Write(targetZidList [i].ToString());
            }
            json.ArrayEnd();
            PutIfSet(json, "amount", amount == null ? (long?) null : amount.Value, false);
            PutIfSet(json, "actionObject", actionObject);
            PutIfSet(json, "attribute1", attribute1);
            PutIfSet(json, "sampleByUser", sampleByUser, false);
            PutIfSet(json, "sampleRate", sampleRate);
            PutIfSet(json, "targetClientId", targetClientId, false);
            PutIfSet(json, "targetGameId", targetGameId == null ? (long?) null : targetGameId.Value, false);
            PutIfSet(json, "targetSnid", targetSnid, false);
            WriteTaxonomy(json, taxonomy);
        }
        
        /// <summary>
        /// Shared body of WriteGoodsPurchase and WriteGoodsUse, each of which appends its own keys
        /// after this runs. goodsName and the two enum strings are always written; the int? amounts
        /// and balances are widened to long? and written as numbers only when set. The subtype goes
        /// under the key goodsSubType, and no clientDeviceTs is written.
        /// </summary>
        private static void WriteGoods(JsonFragment json, string goodsName, GoodsType goodsType, GoodsSubtype goodsSubtype, Taxonomy taxonomy = null, int? amount1 = null, int? totalAmount = null, string currency1 = null, string currency2 = null, string currency3 = null, string currency4 = null, string currencyFlow = null, int? value1 = null, int? value2 = null, int? value3 = null, int? value4 = null, int? paidAmount = null, int? paidBalance = null, int? freeAmount = null, int? freeBalance = null, double? sampleRate = null)
        {
            json.Put("goodsName", goodsName);
            json.Put("goodsType", TrackEnums.StringValue(goodsType));
            json.Put("goodsSubType", TrackEnums.StringValue(goodsSubtype));
            PutIfSet(json, "amount1", amount1 == null ? (long?) null : amount1.Value, false);
            PutIfSet(json, "totalAmount", totalAmount == null ? (long?) null : totalAmount.Value, false);
            PutIfSet(json, "currency1", currency1);
            PutIfSet(json, "currency2", currency2);
            PutIfSet(json, "currency3", currency3);
            PutIfSet(json, "currency4", currency4);
            PutIfSet(json, "currencyFlow", currencyFlow);
            PutIfSet(json, "sampleRate", sampleRate);
            PutIfSet(json, "value1", value1 == null ? (long?) null : value1.Value, false);
            PutIfSet(json, "value2", value2 == null ? (long?) null : value2.Value, false);
            PutIfSet(json, "value3", value3 == null ? (long?) null : value3.Value, false);
            PutIfSet(json, "value4", value4 == null ? (long?) null : value4.Value, false);
            PutIfSet(json, "paidAmount", paidAmount == null ? (long?) null : paidAmount.Value, false);
            PutIfSet(json, "paidBalance", paidBalance == null ? (long?) null : paidBalance.Value, false);
            PutIfSet(json, "freeAmount", freeAmount == null ? (long?) null : freeAmount.Value, false);
            PutIfSet(json, "freeBalance", freeBalance == null ? (long?) null : freeBalance.Value, false);
            WriteTaxonomy(json, taxonomy);
        }

        /// <summary>
        /// Adds itemCode, and imageUrl under the snake_case key image_url, after the shared goods
        /// keys; both are skipped when empty.
        /// </summary>
        public static void WriteGoodsPurchase(JsonFragment json, string goodsName, GoodsType goodsType, GoodsSubtype goodsSubtype, Taxonomy taxonomy = null, int? amount1 = null, int? totalAmount = null, string currency1 = null, string currency2 = null, string currency3 = null, string currency4 = null, string currencyFlow = null, int? value1 = null, int? value2 = null, int? value3 = null, int? value4 = null, int? paidAmount = null, int? paidBalance = null, int? freeAmount = null, int? freeBalance = null, double? sampleRate = null, string itemCode = null, string imageUrl = null)
        {
            WriteGoods(json, goodsName, goodsType, goodsSubtype, taxonomy, amount1, totalAmount, currency1, currency2, currency3, currency4, currencyFlow, value1, value2, value3, value4, paidAmount, paidBalance, freeAmount, freeBalance, sampleRate);
            PutIfSet(json, "itemCode", itemCode);
            PutIfSet(json, "image_url", imageUrl);
        }

        /// <summary>
        /// Adds only useType after the shared goods keys, and skips it when empty.
        /// </summary>
        public static void WriteGoodsUse(JsonFragment json, string goodsName, GoodsType goodsType, GoodsSubtype goodsSubtype, Taxonomy taxonomy = null, int? amount1 = null, int? totalAmount = null, string currency1 = null, string currency2 = null, string currency3 = null, string currency4 = null, string currencyFlow = null, int? value1 = null, int? value2 = null, int? value3 = null, int? value4 = null, int? paidAmount = null, int? paidBalance = null, int? freeAmount = null, int? freeBalance = null, double? sampleRate = null, string useType = null)
        {
            WriteGoods(json, goodsName, goodsType, goodsSubtype, taxonomy, amount1, totalAmount, currency1, currency2, currency3, currency4, currencyFlow, value1, value2, value3, value4, paidAmount, paidBalance, freeAmount, freeBalance, sampleRate);
            PutIfSet(json, "useType", useType);
        }

        /// <summary>
        /// amount1 and currency1 are always written, even when zero or null, and the remaining
        /// currencies and amounts are optional. No relation between totalAmount and the individual
        /// amounts is checked.
        /// </summary>
        public static void WriteEconomy(JsonFragment json, int amount1, string currency1, Taxonomy taxonomy = null, string currency2 = null, string currency3 = null, string currency4 = null, string currencyFlow = null, int? amount2 = null, int? amount3 = null, int? amount4 = null, int? totalAmount = null)
        {
            json.Put("amount1", amount1);
            json.Put("currency1", currency1);
            json.Put("clientDeviceTs", TimeUtil.CurrentTimestamp());
            PutIfSet(json, "totalAmount", totalAmount == null ? (long?) null : totalAmount.Value, false);
            PutIfSet(json, "currency2", currency2);
            PutIfSet(json, "currency3", currency3);
            PutIfSet(json, "currency4", currency4);
            PutIfSet(json, "currencyFlow", currencyFlow);
            PutIfSet(json, "amount2", amount2 == null ? (long?) null : amount2.Value, false);
            PutIfSet(json, "amount3", amount3 == null ? (long?) null : amount3.Value, false);
            PutIfSet(json, "amount4", amount4 == null ? (long?) null : amount4.Value, false);
            WriteTaxonomy(json, taxonomy);
        }

        /// <summary>
        /// kingdom and phylum are taken here as plain strings rather than as a Taxonomy. They go
        /// through the string overload, so empty values are omitted just as WriteTaxonomy would
        /// omit them.
        /// </summary>
        public static void WritePayment(JsonFragment json, int amount1, string currency1, Provider provider, string transId = null, string status = null, string kingdom = null, string phylum = null, int? amount2 = null)
        {
            json.Put("amount1", amount1);
            json.Put("currency1", currency1);
            json.Put("provider", TrackEnums.StringValue(provider));
            json.Put("clientDeviceTs", TimeUtil.CurrentTimestamp());
            PutIfSet(json, "transId", transId);
            PutIfSet(json, "status", status);
            PutIfSet(json, "kingdom", kingdom);
            PutIfSet(json, "phylum", phylum);
            PutIfSet(json, "amount2", amount2 == null ? (long?) null : amount2.Value, false);
        }

        /// <summary>
        /// Only userAgent is required, and no timestamp is written; the browser, version, os and
        /// locale keys appear only when non-empty.
        /// </summary>
        public static void WriteUserAgent(JsonFragment json, string userAgent, string browser = null, string version = null, string os = null, string locale = null)
        {
            json.Put("userAgent", userAgent);
            PutIfSet(json, "browser", browser);
            PutIfSet(json, "version", version);
            PutIfSet(json, "os", os);
            PutIfSet(json, "locale", locale);
        }

        /// <summary>
        /// toZidList is read through .Length without a null check, so it must not be null, and its
        /// array is written first, before channel. overrideFromTime becomes a timestamp via the
        /// DateTime? overload, and the override taxonomy keys are written last.
        /// </summary>
        public static void WriteMessage(JsonFragment json, Zid[] toZidList, string channel, string sendKey = null, string overrideKey1 = null, string overrideKey2 = null, string overrideKey3 = null, string overrideKey4 = null, string overrideKey5 = null, DateTime? overrideFromTime = null, int? overrideExternalSendId = null, Taxonomy overrideTaxonomy = null, ClientId? overrideToClientId = null, int? overrideToGameId = null, Snid? overrideToSnid = null, string status = null)
        {
            json.ObjectKey("toZidList");
            json.ArrayBegin();
            for (int i = 0; i < toZidList.Length; i++)
            {
                json.Write(toZidList [i].ToString());
            }
            json.ArrayEnd();
            json.Put("channel", channel);
            json.Put("clientDeviceTs", TimeUtil.CurrentTimestamp());
            PutIfSet(json, "sendKey", sendKey);
            PutIfSet(json, "overrideKey1", overrideKey1);
            PutIfSet(json, "overrideKey2", overrideKey2);
            PutIfSet(json, "overrideKey3", overrideKey3);
            PutIfSet(json, "overrideKey4", overrideKey4);
            PutIfSet(json, "overrideKey5", overrideKey5);
            PutIfSet(json, "overrideFromTime", overrideFromTime);
            PutIfSet(json, "overrideExternalSendId", overrideExternalSendId == null ? (long?) null : overrideExternalSendId.Value, false);
            PutIfSet(json, "overrideToClientId", overrideToClientId, false);
            PutIfSet(json, "overrideToGameId", overrideToGameId == null ? (long?) null : overrideToGameId.Value, false);
            PutIfSet(json, "overrideToSnid", overrideToSnid, false);
            PutIfSet(json, "status", status);
            WriteOverrideTaxonomy(json, overrideTaxonomy);
        }

        /// <summary>
        /// The sendPrimarySnid argument is written under the key sendPrimarySn. Both it and
        /// sendPrimaryZid are written as numbers, with the Zid first passing through Int64.Parse.
        /// </summary>
        public static void WriteMessageClickSendKey(JsonFragment json, string sendKey, string clickType1 = null, string clickType2 = null, string clickType3 = null, Snid? sendPrimarySnid = null, Zid? sendPrimaryZid = null)
        {
            json.Put("sendKey", sendKey);
            json.Put("clientDeviceTs", TimeUtil.CurrentTimestamp());
            PutIfSet(json, "clickType1", clickType1);
            PutIfSet(json, "clickType2", clickType2);
            PutIfSet(json, "clickType3", clickType3);
            PutIfSet(json, "sendPrimarySn", sendPrimarySnid, false);
            PutIfSet(json, "sendPrimaryZid", sendPrimaryZid, false);
        }

        /// <summary>
        /// Every argument is optional, sendKey included, so only clientDeviceTs is certain to be
        /// written. overrideFromZid and sendPrimaryZid go through Int64.Parse, and the Snid
        /// argument uses the same sendPrimarySn key spelling as WriteMessageClickSendKey.
        /// </summary>
        public static void WriteMessageClick(JsonFragment json, string sendKey = null, string overrideChannel = null, string overrideKey1 = null, string overrideKey2 = null, string overrideKey3 = null, string overrideKey4 = null, string overrideKey5 = null, string clickType1 = null, string clickType2 = null, string clickType3 = null, Taxonomy overrideTaxonomy = null, int? overrideExternalSendId = null, Snid? overrideFromSnid = null, Zid? overrideFromZid = null, Snid? sendPrimarySnid = null, Zid? sendPrimaryZid = null)
        {
            json.Put("clientDeviceTs", TimeUtil.CurrentTimestamp());
            PutIfSet(json, "sendKey", sendKey);
            PutIfSet(json, "overrideChannel", overrideChannel);
            PutIfSet(json, "overrideKey1", overrideKey1);
            PutIfSet(json, "overrideKey2", overrideKey2);
            PutIfSet(json, "overrideKey3", overrideKey3);
            PutIfSet(json, "overrideKey4", overrideKey4);
            PutIfSet(json, "overrideKey5", overrideKey5);
            PutIfSet(json, "clickType1", clickType1);
            PutIfSet(json, "clickType2", clickType2);
            PutIfSet(json, "clickType3", clickType3);
            PutIfSet(json, "overrideExternalSendId", overrideExternalSendId == null ? (long?) null : overrideExternalSendId.Value, false);
            PutIfSet(json, "overrideFromSnid", overrideFromSnid, false);
            PutIfSet(json, "overrideFromZid", overrideFromZid, false);
            PutIfSet(json, "sendPrimarySn", sendPrimarySnid, false);
            PutIfSet(json, "sendPrimaryZid", sendPrimaryZid, false);
            WriteOverrideTaxonomy(json, overrideTaxonomy);
        }

        /// <summary>
        /// A null taxonomy writes nothing. Otherwise each of the five levels is written only when
        /// non-empty, so a Taxonomy with just Kingdom and Genus set yields two keys.
        /// </summary>
        private static void WriteTaxonomy(JsonFragment json, Taxonomy taxonomy)
        {
            if (taxonomy != null)
            {
                PutIfSet(json, "kingdom", taxonomy.Kingdom);
                PutIfSet(json, "phylum", taxonomy.Phylum);
                PutIfSet(json, "class", taxonomy.Class);
                PutIfSet(json, "family", taxonomy.Family);
                PutIfSet(json, "genus", taxonomy.Genus);
            }
        }

        /// <summary>
        /// Uses the same skipping rules as WriteTaxonomy but prefixes each key with override, so
        /// Family is written as overrideFamily.
        /// </summary>
        private static void WriteOverrideTaxonomy(JsonFragment json, Taxonomy overrideTaxonomy)
        {
            if (overrideTaxonomy != null)
            {
                PutIfSet(json, "overrideKingdom", overrideTaxonomy.Kingdom);
                PutIfSet(json, "overridePhylum", overrideTaxonomy.Phylum);
                PutIfSet(json, "overrideClass", overrideTaxonomy.Class);
                PutIfSet(json, "overrideFamily", overrideTaxonomy.Family);
                PutIfSet(json, "overrideGenus", overrideTaxonomy.Genus);
            }
        }

        /// <summary>
        /// The PutIfSet overloads are where an optional value turns into a key. Each writes nothing
        /// for null, and the overload chosen for the argument's type decides the JSON form. With
        /// asString true a number is written as its decimal text, so 42 becomes "42"; with false it
        /// is written as the number 42.
        /// </summary>
        private static void PutIfSet(JsonFragment json, string key, long? value, bool asString = false)
        {
            if (value != null)
            {
                if (asString)
                {
                    json.Put(key, value.Value.ToString());
                }
                else
                {
                    json.Put(key, value.Value);
                }
            }
        }

        /// <summary>
        /// With asString true the boolean becomes the literal string "true" or "false" rather than
        /// a JSON boolean; WriteAuth uses this form for ssoStatus.
        /// </summary>
        private static void PutIfSet(JsonFragment json, string key, bool? value, bool asString = false)
        {
            if (value != null)
            {
                if (asString)
                {
                    json.Put(key, value.Value ? "true" : "false");
                }
                else
                {
                    json.Put(key, value.Value);
                }
            }
        }

        /// <summary>
        /// A double is written as a number whenever it has a value; this overload has no string
        /// form.
        /// </summary>
        private static void PutIfSet(JsonFragment json, string key, double? value)
        {
            if (value != null)
            {
                json.Put(key, value.Value);
            }
        }

        /// <summary>
        /// Empty strings count as unset just like null, so an empty value can never be sent through
        /// this path.
        /// </summary>
        private static void PutIfSet(JsonFragment json, string key, string value)
        {
            if (!String.IsNullOrEmpty(value))
            {
                json.Put(key, value);
            }
        }

        /// <summary>
        /// Dates are converted with TimeUtil.DateTimeToTimestamp, the same conversion WriteSession
        /// applies to its required start and end times.
        /// </summary>
        private static void PutIfSet(JsonFragment json, string key, DateTime? value)
        {
            if (value != null)
            {
                json.Put(key, TimeUtil.DateTimeToTimestamp(value.Value));
            }
        }

        /// <summary>
        /// A Snuid is written only as its ToString text; this overload has no numeric form.
        /// </summary>
        private static void PutIfSet(JsonFragment json, string key, Snuid? value)
        {
            if (value != null)
            {
                json.Put(key, value.Value.ToString());
            }
        }

        /// <summary>
        /// The Snid is cast to int, so its numeric code is what gets written, either as decimal
        /// text or as a number.
        /// </summary>
        private static void PutIfSet(JsonFragment json, string key, Snid? value, bool asString = false)
        {
            if (value != null)
            {
                if (asString)
                {
                    json.Put(key, ((int) value.Value).ToString());
                }
                else
                {
                    json.Put(key, (int) value.Value);
                }
            }
        }

        /// <summary>
        /// The numeric form parses the Zid's ToString text with Int64.Parse, so that text must be
        /// an integer within long range. Otherwise a FormatException or OverflowException is
        /// thrown.
        /// </summary>
        private static void PutIfSet(JsonFragment json, string key, Zid? value, bool asString = false)
        {
            if (value != null)
            {
                if (asString)
                {
                    json.Put(key, value.Value.ToString());
                }
                else
                {
                    json.Put(key, Int64.Parse(value.Value.ToString()));
                }
            }
        }

        /// <summary>
        /// A ClientId follows the same rules as a Snid: it is cast to int and then written as text
        /// or as a number.
        /// </summary>
        private static void PutIfSet(JsonFragment json, string key, ClientId? value, bool asString = false)
        {
            if (value != null)
            {
                if (asString)
                {
                    json.Put(key, ((int) value.Value).ToString());
                }
                else
                {
                    json.Put(key, (int) value.Value);
                }
            }
        }
    }
}
