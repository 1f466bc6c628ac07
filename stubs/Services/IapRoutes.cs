// Stand-in for the maker's purchase servers: the signed IAP catalog, product details and receipt validation, answering CatalogService and InAppPurchaseService in src.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace StandIn.Services
{
    /// <summary>
    /// "meco/v3/catalogs/{app}" answers the catalog this server holds with its HMAC-SHA256 digest
    /// (keyed with ClientSharedKey); "meco/v3/products" the store details of the asked product ids.
    /// "iap.../v3/transactions" POST validates a purchase: the receipt must carry a valid store
    /// signature (checked with StorePublicKey; none set refuses every receipt), name the product
    /// and order it is sent for and be a catalog product. GET lists the caller's validated
    /// purchases; ".../v3/failed_transactions" keeps the failures reported. The catalog, the key and
    /// the product details come from the IapCatalog.json shipped with the server unless a test
    /// gives others.
    /// </summary>
    public class IapRoutes : IRouteGroup
    {
        private const string CatalogPrefix = "meco/v3/catalogs/";
        private const string ProductsPath = "meco/v3/products";
        private const string TransactionsSuffix = "/v3/transactions";
        private const string FailedSuffix = "/v3/failed_transactions";

        public IapRoutes()
        {
            Catalog = new List<object>();
            Products = new List<object>();
            Transactions = new List<Dictionary<string, object>>();
            Failures = new List<Dictionary<string, object>>();
            using (Stream stream = typeof(IapRoutes).Assembly.GetManifestResourceStream("StandIn.Services.IapCatalog.json"))
            {
                var data = stream == null ? null : JsonText.Parse(new StreamReader(stream).ReadToEnd()) as Dictionary<string, object>;
                if (data != null)
                {
                    ClientSharedKey = data["client_shared_key"] as string;
                    Catalog = (List<object>)data["catalog"];
                    Products = (List<object>)data["products"];
                }
            }
        }

        /// <summary>
        /// The key the game checks the catalog's digest with (its ClientSharedKey).
        /// </summary>
        public string ClientSharedKey { get; set; }

        /// <summary>
        /// The store's public key (base64 SubjectPublicKeyInfo) that receipt signatures are checked
        /// with.
        /// </summary>
        public string StorePublicKey { get; set; }

        /// <summary>
        /// Catalog entries as the game reads them: id, game_sku_id, product_id, category...
        /// </summary>
        public List<object> Catalog { get; set; }

        /// <summary>
        /// Store details for "meco/v3/products": product_id, name, description, currency,
        /// display_price, price_amount.
        /// </summary>
        public List<object> Products { get; set; }

        /// <summary>
        /// The validated purchases: transaction_identifier, product_id, request_id, zid, os,
        /// occurred_at.
        /// </summary>
        public List<Dictionary<string, object>> Transactions { get; private set; }

        public List<Dictionary<string, object>> Failures { get; private set; }

        public ServiceResponse Handle(ServiceRequest request)
        {
            string path = request.Path.Replace("//", "/");
            if (request.Method == "GET" && path.StartsWith(CatalogPrefix, StringComparison.Ordinal))
            {
                string catalog = Canonical(Catalog);
                return new ServiceResponse(200, "application/json", "{\"catalog\":" + catalog + ",\"digest\":\"" + Digest(catalog) + "\"}");
            }
            if (request.Method == "GET" && path == ProductsPath)
            {
                return GetProducts(request);
            }
            if (!path.StartsWith("iap", StringComparison.Ordinal))
            {
                return null;
            }
            if (path.EndsWith(TransactionsSuffix, StringComparison.Ordinal))
            {
                return request.Method == "POST" ? Validate(request) : History(request);
            }
            if (path.EndsWith(FailedSuffix, StringComparison.Ordinal) && request.Method == "POST")
            {
                Failures.Add(request.JsonObject);
                request.Note = "failed purchase of " + request.Field("product_id") + ": " + request.Field("error_message");
                return ServiceResponse.Json(new Dictionary<string, object> { { "success", true } });
            }
            return null;
        }

        private ServiceResponse GetProducts(ServiceRequest request)
        {
            string ids;
            request.Query.TryGetValue("product_ids", out ids);
            var wanted = JsonText.Parse(ids) as List<object> ?? new List<object>();
            var products = Products.FindAll(p => p is Dictionary<string, object> && wanted.Contains(((Dictionary<string, object>)p)["product_id"]));
            return ServiceResponse.Json(new Dictionary<string, object> { { "products", products } });
        }

        private ServiceResponse Validate(ServiceRequest request)
        {
            string transactionId = request.Field("transaction_identifier");
            string productId = request.Field("product_id");
            string receiptData = request.Field("receipt_data");
            string error = CheckReceipt(receiptData, request.Field("receipt_signature"), transactionId, productId);
            request.Note = "receipt for " + productId + " (" + transactionId + "): " + (error ?? "valid");
            if (error != null)
            {
                return ServiceResponse.Json(new Dictionary<string, object> { { "success", false }, { "error_message", error } });
            }

            // A receipt sent again (a retry) is answered as before and not booked twice.
            if (!Transactions.Exists(t => (string)t["transaction_identifier"] == transactionId))
            {
                var device = request.JsonObject.ContainsKey("device") ? request.JsonObject["device"] as Dictionary<string, object> : null;
                object os = null;
                if (device != null)
                {
                    device.TryGetValue("os", out os);
                }
                Transactions.Add(new Dictionary<string, object>
                {
                    { "transaction_identifier", transactionId },
                    { "product_id", productId },
                    { "request_id", request.Field("request_id") },
                    { "zid", request.Zid },
                    { "os", os },
                    { "occurred_at", request.Time.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture) }
                });
            }
            return ServiceResponse.Json(new Dictionary<string, object> { { "success", true }, { "transaction_identifier", transactionId } });
        }

        /// <summary>
        /// Null when the receipt is good, else why not.
        /// </summary>
        private string CheckReceipt(string receiptData, string signature, string transactionId, string productId)
        {
            if (string.IsNullOrEmpty(receiptData) || string.IsNullOrEmpty(signature) || string.IsNullOrEmpty(StorePublicKey))
            {
                return "Receipt not signed";
            }
            try
            {
                using (RSA key = RSA.Create())
                {
                    key.ImportSubjectPublicKeyInfo(Convert.FromBase64String(StorePublicKey), out _);
                    if (!key.VerifyData(Encoding.UTF8.GetBytes(receiptData), Convert.FromBase64String(signature), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1))
                    {
                        return "Invalid receipt signature";
                    }
                }
            }
            catch (FormatException)
            {
                return "Invalid receipt signature";
            }
            catch (CryptographicException)
            {
                return "Invalid receipt signature";
            }
            var receipt = JsonText.Parse(receiptData) as Dictionary<string, object>;
            object value;
            if (receipt == null || !receipt.TryGetValue("orderId", out value) || (value as string) != transactionId
                || !receipt.TryGetValue("productId", out value) || (value as string) != productId)
            {
                return "Receipt does not match the transaction";
            }
            if (!Catalog.Exists(c => c is Dictionary<string, object> && (((Dictionary<string, object>)c)["product_id"] as string) == productId))
            {
                return "Unknown product";
            }
            return null;
        }

        private ServiceResponse History(ServiceRequest request)
        {
            int page = ReadInt(request, "page", 1);
            int perPage = ReadInt(request, "per_page", 100);
            var mine = Transactions.FindAll(t => (string)t["zid"] == request.Zid);
            var history = new List<object>();
            for (int i = Math.Max(0, (page - 1) * perPage); i < mine.Count && i < page * perPage; i++)
            {
                history.Add(mine[i]);
            }
            return ServiceResponse.Json(new Dictionary<string, object> { { "transaction_history", history } });
        }

        private static int ReadInt(ServiceRequest request, string name, int defaultValue)
        {
            string text;
            int value;
            return request.Query.TryGetValue(name, out text) && int.TryParse(text, out value) ? value : defaultValue;
        }

        private string Digest(string text)
        {
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(ClientSharedKey ?? string.Empty)))
            {
                return BitConverter.ToString(hmac.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", string.Empty);
            }
        }

        /// <summary>
        /// JSON text as the game's own writer gives it (no spaces; only quote, backslash and control
        /// characters escaped), since the game checks the digest against its rewriting of the list.
        /// </summary>
        private static string Canonical(object value)
        {
            var sb = new StringBuilder();
            Write(sb, value);
            return sb.ToString();
        }

        private static void Write(StringBuilder sb, object value)
        {
            if (value == null)
            {
                sb.Append("null");
            }
            else if (value is string)
            {
                sb.Append('"');
                foreach (char c in (string)value)
                {
                    switch (c)
                    {
                        case '"': sb.Append("\\\""); break;
                        case '\\': sb.Append("\\\\"); break;
                        case '\b': sb.Append("\\b"); break;
                        case '\f': sb.Append("\\f"); break;
                        case '\n': sb.Append("\\n"); break;
                        case '\r': sb.Append("\\r"); break;
                        case '\t': sb.Append("\\t"); break;
                        default:
                            if (c < ' ')
                            {
                                sb.Append("\\u").Append(((int)c).ToString("x4"));
                            }
                            else
                            {
                                sb.Append(c);
                            }
                            break;
                    }
                }
                sb.Append('"');
            }
            else if (value is bool)
            {
                sb.Append((bool)value ? "true" : "false");
            }
            else if (value is double)
            {
                sb.Append(((double)value).ToString("R", CultureInfo.InvariantCulture));
            }
            else if (value is Dictionary<string, object>)
            {
                sb.Append('{');
                bool first = true;
                foreach (var entry in (Dictionary<string, object>)value)
                {
                    sb.Append(first ? "" : ",");
                    first = false;
                    Write(sb, entry.Key);
                    sb.Append(':');
                    Write(sb, entry.Value);
                }
                sb.Append('}');
            }
            else if (value is List<object>)
            {
                sb.Append('[');
                bool first = true;
                foreach (object item in (List<object>)value)
                {
                    sb.Append(first ? "" : ",");
                    first = false;
                    Write(sb, item);
                }
                sb.Append(']');
            }
            else
            {
                sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            }
        }
    }
}
