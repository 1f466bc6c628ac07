// Stand-in for the Play store's billing back end: its products, the purchases it made and the key it signs them with.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace StandIn.Billing
{
    /// <summary>
    /// The store behind GooglePlayBillingService. It answers every purchase UNPAID (the purchase is
    /// not made) until a test's own call SetPaying(true); nothing else turns paying on. A paid
    /// purchase is signed (RSA, SHA-1) with the store's key, whose public half (PublicKey) the
    /// purchase server must be given to validate it, and stays owned until consumed.
    /// </summary>
    public static class GooglePlayBilling
    {
        // The store's answer codes.
        private const int ResultItemUnavailable = 4;
        private const int ResultError = 6;
        private const int ResultItemAlreadyOwned = 7;

        private static readonly object ms_oLock = new object();
        private static readonly RSA ms_oKey = RSA.Create(2048);
        private static readonly List<Dictionary<string, object>> ms_aOwned = new List<Dictionary<string, object>>();
        private static List<Dictionary<string, object>> ms_aProducts;
        private static bool ms_bPaying;
        private static long ms_nOrders;

        /// <summary>
        /// The test's own call: true makes the store pay for the purchases asked from then on,
        /// false answers them unpaid again.
        /// </summary>
        public static void SetPaying(bool bPaying)
        {
            lock (ms_oLock)
                ms_bPaying = bPaying;
        }

        /// <summary>
        /// The public half of the signing key, base64 (X.509 SubjectPublicKeyInfo, the form of a
        /// Play licence key).
        /// </summary>
        public static string PublicKey
        {
            get { return Convert.ToBase64String(ms_oKey.ExportSubjectPublicKeyInfo()); }
        }

        /// <summary>
        /// The receipts (purchase data JSON) of the purchases paid and not consumed yet.
        /// </summary>
        public static List<string> Owned
        {
            get
            {
                lock (ms_oLock)
                    return ms_aOwned.ConvertAll(p => (string)p["purchase_data"]);
            }
        }

        /// <summary>
        /// Forgets the purchases made and answers unpaid again.
        /// </summary>
        public static void Reset()
        {
            lock (ms_oLock)
            {
                ms_aOwned.Clear();
                ms_bPaying = false;
            }
        }

        /// <summary>
        /// The store's details of a product ("Products.json" shipped with the stand-in), or null.
        /// </summary>
        internal static Dictionary<string, object> FindProduct(string sProductId)
        {
            lock (ms_oLock)
            {
                if (ms_aProducts == null)
                    ms_aProducts = LoadProducts();
                return ms_aProducts.Find(p => (string)p["product_id"] == sProductId);
            }
        }

        internal static Dictionary<string, object> Purchase(JsonElement oRequest)
        {
            string sProductId = GooglePlayBillingService.Text(oRequest, "product_id");
            if (FindProduct(sProductId) == null)
                return Refusal(ResultItemUnavailable, "Item unavailable");
            lock (ms_oLock)
            {
                if (ms_aOwned.Exists(p => (string)p["product_id"] == sProductId))
                    return Refusal(ResultItemAlreadyOwned, "Item already owned");
                if (!ms_bPaying)
                    return Refusal(ResultError, "The purchase was not paid");

                ms_nOrders++;
                var oReceipt = new Dictionary<string, object>
                {
                    { "orderId", "GPA." + ms_nOrders.ToString("0000-0000-0000", CultureInfo.InvariantCulture) },
                    { "productId", sProductId },
                    { "purchaseTime", DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() },
                    { "purchaseState", 0 },
                    { "developerPayload", GooglePlayBillingService.Text(oRequest, "developer_payload") },
                    { "purchaseToken", Guid.NewGuid().ToString("N") }
                };
                string sData = JsonSerializer.Serialize(oReceipt);
                byte[] aSignature = ms_oKey.SignData(Encoding.UTF8.GetBytes(sData), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
                var oPurchase = new Dictionary<string, object>
                {
                    { "status", true },
                    { "product_id", sProductId },
                    { "purchase_token", oReceipt["purchaseToken"] },
                    { "purchase_data", sData },
                    { "signature", Convert.ToBase64String(aSignature) }
                };
                ms_aOwned.Add(oPurchase);
                return oPurchase;
            }
        }

        internal static void Consume(string sPurchaseToken)
        {
            lock (ms_oLock)
                ms_aOwned.RemoveAll(p => (string)p["purchase_token"] == sPurchaseToken);
        }

        internal static List<object> OwnedPurchases()
        {
            lock (ms_oLock)
            {
                return ms_aOwned.ConvertAll<object>(p => new Dictionary<string, object>
                {
                    { "purchase_data", p["purchase_data"] },
                    { "signature", p["signature"] }
                });
            }
        }

        private static Dictionary<string, object> Refusal(int nCode, string sMessage)
        {
            return new Dictionary<string, object> { { "status", false }, { "response_code", nCode }, { "message", sMessage } };
        }

        private static List<Dictionary<string, object>> LoadProducts()
        {
            var aProducts = new List<Dictionary<string, object>>();
            using (Stream oStream = typeof(GooglePlayBilling).Assembly.GetManifestResourceStream("StandIn.Billing.Products.json"))
            {
                if (oStream == null)
                    return aProducts;
                using (JsonDocument oDoc = JsonDocument.Parse(oStream))
                {
                    foreach (JsonElement oItem in oDoc.RootElement.EnumerateArray())
                    {
                        var oProduct = new Dictionary<string, object>();
                        foreach (JsonProperty oProp in oItem.EnumerateObject())
                            oProduct[oProp.Name] = oProp.Value.ValueKind == JsonValueKind.Number ? (object)oProp.Value.GetInt64() : oProp.Value.GetString();
                        aProducts.Add(oProduct);
                    }
                }
            }
            return aProducts;
        }
    }
}
