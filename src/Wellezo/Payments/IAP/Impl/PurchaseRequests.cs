using System;
using System.Collections.Generic;
using System.Globalization;
using Wellezo.Core.JsonUtil;
using Wellezo.Core.Util;
using Wellezo.Payments.Database;

namespace Wellezo.Payments.IAP.Impl
{
    /// <summary>
    /// The purchase requests not yet finished. Save writes them to the local database and Load
    /// reads them back after a restart, joined again to the items of the current catalog.
    /// </summary>
    public class PurchaseRequests
    {
        private const string RecordName = "purchase_requests";

        private readonly InAppPurchase inAppPurchase;
        private readonly List<PurchaseRequest> requests = new List<PurchaseRequest>();

        public PurchaseRequests(InAppPurchase inAppPurchase)
        {
            this.inAppPurchase = inAppPurchase;
        }

        public PurchaseRequest Find(Predicate<PurchaseRequest> match)
        {
            lock (requests)
            {
                return requests.Find(match);
            }
        }

        public void Add(PurchaseRequest request)
        {
            lock (requests)
            {
                requests.Add(request);
            }
        }

        public void Delete(PurchaseRequest request)
        {
            Delete(r => r == request);
        }

        /// <summary>
        /// Removes every matching request and saves the rest when any was removed.
        /// </summary>
        public void Delete(Predicate<PurchaseRequest> match)
        {
            int removed;
            lock (requests)
            {
                removed = requests.RemoveAll(match);
            }
            if (removed > 0)
            {
                Save();
            }
        }

        public void Save()
        {
            var records = new List<object>();
            lock (requests)
            {
                foreach (var request in requests)
                {
                    records.Add(new Dictionary<string, object>
                    {
                        { "request_id", request.RequestId },
                        { "product_id", request.PurchasableItem.ProductId },
                        { "metadata", request.Metadata },
                        { "start_time", request.StartTime.ToString("o", CultureInfo.InvariantCulture) }
                    });
                }
            }
            LocalDatabase.Write(RecordName, Json.Serialize(records));
        }

        /// <summary>
        /// Replaces the requests with the saved ones. A request whose product the catalog no longer
        /// has is dropped.
        /// </summary>
        public void Load()
        {
            string text = LocalDatabase.Read(RecordName);
            var records = text == null ? null : Json.Deserialize(text) as List<object>;
            lock (requests)
            {
                requests.Clear();
                records.SafeForEach<Dictionary<string, object>>(record =>
                {
                    PurchasableItem item;
                    string productId = record.GetString("product_id");
                    if (productId == null || !inAppPurchase.PurchasableItemsByProductId.TryGetValue(productId, out item))
                    {
                        return;
                    }
                    var request = new PurchaseRequest(record.GetString("request_id"), item, record.GetDictionary("metadata"));
                    DateTime startTime;
                    if (DateTime.TryParse(record.GetString("start_time"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out startTime))
                    {
                        request.StartTime = startTime;
                    }
                    requests.Add(request);
                });
            }
        }
    }
}
