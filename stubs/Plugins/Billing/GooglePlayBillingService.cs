// Stand-in for the Play store's billing service (the Java side that the SDK's GooglePlayStore calls through JNI), written from its callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

namespace StandIn.Billing
{
    /// <summary>
    /// One billing connection, made by new AndroidJavaObject("com.wellezo.payments.GooglePlayBillingService",
    /// callbackObjectName). Calls answer on a later frame by a message to the callback object, as
    /// the native plug-in does. The store's state (products, owned purchases, whether purchases get
    /// paid) is GooglePlayBilling's.
    /// </summary>
    [JavaClass("com.wellezo.payments.GooglePlayBillingService")]
    public class GooglePlayBillingService : IJavaObject
    {
        private readonly string m_sCallbackObject;

        public GooglePlayBillingService(object[] args)
        {
            m_sCallbackObject = args != null && args.Length > 0 ? args[0] as string : null;
        }

        public object Call(string methodName, object[] args)
        {
            string sArg = args != null && args.Length > 0 ? args[0] as string : null;
            switch (methodName)
            {
                case "bindService":
                    Answer("OnIAPInitializationCallback", new Dictionary<string, object> { { "status", true } });
                    return true;
                case "unbindService":
                    return null;
                case "getItemSkus":
                    Answer("OnIAPGetProductsCallback", GetSkus(sArg));
                    return null;
                case "purchase":
                    Answer("OnIAPPurchaseCallback", GooglePlayBilling.Purchase(Read(sArg)));
                    return null;
                case "consume":
                    GooglePlayBilling.Consume(Text(Read(sArg), "purchase_token"));
                    return null;
                case "getPurchases":
                    Answer("OnIAPRestorePurchaseCallback", new Dictionary<string, object> { { "status", true }, { "purchases", GooglePlayBilling.OwnedPurchases() } });
                    return null;
                default:
                    return null;
            }
        }

        private static Dictionary<string, object> GetSkus(string sProductIds)
        {
            var aProducts = new List<object>();
            try
            {
                foreach (string sId in JsonSerializer.Deserialize<List<string>>(sProductIds ?? "[]"))
                {
                    Dictionary<string, object> oProduct = GooglePlayBilling.FindProduct(sId);
                    if (oProduct != null)
                        aProducts.Add(oProduct);
                }
            }
            catch (JsonException)
            {
                return new Dictionary<string, object> { { "status", false } };
            }
            return new Dictionary<string, object> { { "status", true }, { "products", aProducts } };
        }

        private void Answer(string sMethod, Dictionary<string, object> oAnswer)
        {
            VendorLoop.Send(m_sCallbackObject, sMethod, JsonSerializer.Serialize(oAnswer));
        }

        private static JsonElement Read(string sJson)
        {
            try
            {
                using (JsonDocument oDoc = JsonDocument.Parse(sJson ?? "{}"))
                    return oDoc.RootElement.Clone();
            }
            catch (JsonException)
            {
                return default(JsonElement);
            }
        }

        internal static string Text(JsonElement oJson, string sName)
        {
            JsonElement oValue;
            return oJson.ValueKind == JsonValueKind.Object && oJson.TryGetProperty(sName, out oValue) && oValue.ValueKind == JsonValueKind.String
                ? oValue.GetString() : null;
        }
    }
}
