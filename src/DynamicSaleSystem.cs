/*
 * Picks at most one time-limited store sale from downloaded sale files and tracks how often the
 * user has bought it. Once game config loads, per-sale purchase records are read from user data. A
 * coroutine then waits for the app language before BuildSales decodes each cached JSON file and
 * keeps the first one that yields a valid sale. A sale's dates come either from its stored record
 * or from its JSON, and its products come either from a fixed list or from an upsell search based
 * on the user's highest spend. GetCurrentAvailableSale gates the built sale on time, bundle fetch
 * state and purchase limit, and SalePurchased updates the record and raises an event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public class DynamicSaleSystem : MonoBehaviour
{
    /// <summary>
    /// Raised by SalePurchased after every purchase, carrying the ID of the sale that was bought,
    /// whether or not a stored record was found for it.
    /// </summary>
    public class SaleProductPurchasedEvent : ZGameEvent
    {
        public SaleProductPurchasedEvent(string sSaleID)
        {
            SaleID = sSaleID;
        }

        public string SaleID { get; private set; }
    }

    /// <summary>
    /// Persistent record of one sale the user has seen. It keeps the dates fixed on first sight and
    /// the purchase count, so a duration-based sale keeps its original window across sessions.
    /// </summary>
    private class StoredSaleInfo
    {
        private const string SALE_ID_KEY = "SaleID";
        private const string TIMES_PURCHASED_KEY = "TimesPurchased";
        private const string START_DATE_KEY = "StartDate";
        private const string END_DATE_KEY = "EndDate";

        /// <summary>
        /// Used the first time a sale is seen, so the count starts at zero.
        /// </summary>
        public StoredSaleInfo(string sSaleID, DateTime oStartDate, DateTime oEndDate)
        {
            this.SaleID = sSaleID;
            this.TimesPurchased = 0;
            this.StartDate = oStartDate;
            this.EndDate = oEndDate;
        }

        /// <summary>
        /// Rebuilds a record from the hashtable written by Serialize. Missing keys give an empty ID
        /// and a count of 0, and the date parses are given DateTime.MinValue as their fallback.
        /// </summary>
        public StoredSaleInfo(Hashtable oHashtable)
        {
            this.SaleID = oHashtable.ExtractValue(SALE_ID_KEY, string.Empty);
            this.TimesPurchased = oHashtable.ExtractValue(TIMES_PURCHASED_KEY, 0);
            this.StartDate = NetworkTime.ParseDateTime(oHashtable.ExtractValue(START_DATE_KEY, string.Empty), DateTime.MinValue);
            this.EndDate = NetworkTime.ParseDateTime(oHashtable.ExtractValue(END_DATE_KEY, string.Empty), DateTime.MinValue);
        }

        public string SaleID
        {
            get;
            set;
        }

        public int TimesPurchased
        {
            get;
            set;
        }

        public DateTime StartDate
        {
            get;
            set;
        }

        public DateTime EndDate
        {
            get;
            set;
        }

        /// <summary>
        /// Produces the hashtable that the hashtable constructor reads back, with dates written
        /// through NetworkTime so both directions use the same format.
        /// </summary>
        public Hashtable Serialize()
        {
            Hashtable oHashtable = new Hashtable();
            oHashtable[SALE_ID_KEY] = this.SaleID;
            oHashtable[TIMES_PURCHASED_KEY] = this.TimesPurchased;
            oHashtable[START_DATE_KEY] = NetworkTime.DateTimeToString(this.StartDate);
            oHashtable[END_DATE_KEY] = NetworkTime.DateTimeToString(this.EndDate);

            return oHashtable;
        }
    }
    /// <summary>
    /// Immutable view of the one sale built from a sale file. All dates are held in UTC, which the
    /// UtcNow comparisons below rely on.
    /// </summary>
    public class Sale
    {
        public Sale(string sSaleID, string sAnalyticsID, DateTime oStartDate, DateTime oEndDate, bool bShowSimplifiedTimer, int nSimplifiedTimeMin, int nMaxPurchases, string sPrefabName, string sButtonPrefabName, bool bRequireDynamicPrefab, List<string> oProducts, Dictionary<string, string> oStringsDict)
        {
            this.SaleID = sSaleID;
            this.AnalyticsID = sAnalyticsID;
            this.StartDate = oStartDate;
            this.EndDate = oEndDate;
            this.ShowSimplifiedTimer = bShowSimplifiedTimer;
            this.SimplifiedTimeMin = nSimplifiedTimeMin;
            this.MaxPurchases = nMaxPurchases;
            this.PrefabName = sPrefabName;
            this.ButtonPrefabName = sButtonPrefabName;
            this.RequireDynamicPrefab = bRequireDynamicPrefab;
            this.Products = oProducts;
            this.Strings = oStringsDict;
        }

        public string SaleID { get; private set; }
        public string AnalyticsID { get; private set; }
        public DateTime StartDate { get; private set; }
        public DateTime EndDate { get; private set; }
        public bool ShowSimplifiedTimer { get; private set; }
        public int SimplifiedTimeMin { get; private set; }
        public int MaxPurchases { get; private set; }
        public string PrefabName { get; private set; }
        public string ButtonPrefabName { get; private set; }
        public bool RequireDynamicPrefab { get; private set; }
        /// <summary>
        /// Holds the list passed to the constructor, which the upsell path has already sorted by
        /// price in the configured order.
        /// </summary>
        public List<string> Products;

        /// <summary>
        /// The bundle name is the first '/'-separated segment of PrefabName; for example,
        /// "bundleA/cardPrefab" gives "bundleA", and a name with no slash is returned whole. It is
        /// null when there is no prefab name.
        /// </summary>
        public string AssetBundleName
        {
            get
            {
                if (!string.IsNullOrEmpty(PrefabName))
                {
                    string[] arrPrefabNameSplit = PrefabName.Split('/');
                    if (arrPrefabNameSplit != null && arrPrefabNameSplit.Length > 0)
                    {
                        return arrPrefabNameSplit[0];
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// MaxPurchases of 0 or below means no cap; the JSON default of 1 allows a single purchase.
        /// </summary>
        public bool AllowInfinitePurchases
        {
            get
            {
                return MaxPurchases < 1;
            }
        }

        public bool HasStarted
        {
            get
            {
                return DateTime.UtcNow > StartDate;
            }
        }

        public bool HasEnded
        {
            get
            {
                return DateTime.UtcNow > EndDate;
            }
        }

        /// <summary>
        /// Becomes negative once EndDate has passed.
        /// </summary>
        public TimeSpan TimeRemaining
        {
            get
            {
                //Avoid possible icky time difference issues by checking between utc times
                return EndDate.Subtract(DateTime.UtcNow);
            }
        }

        private Dictionary<string, string> Strings { get; set; }

        /// <summary>
        /// Looks up a localized prefab string built by ExtractStrings; an unknown key returns null,
        /// not an empty string.
        /// </summary>
        public string GetString(string sKey)
        {
            string sResultString;
            if (this.Strings.TryGetValue(sKey, out sResultString))
            {
                return sResultString;
            }

            return null;
        }
    }

    /// <summary>
    /// Key under which the JSON array of StoredSaleInfo hashtables is kept in user data.
    /// </summary>
    private const string DYNAMIC_SALES_STORED_SALE_INFO_KEY = "DynamicSales_StoredSaleInfo";
    private const UserDataStore DYNAMIC_SALES_STORED_SALE_INFO_DATA_STORE = UserDataStore.Local;
    /// <summary>
    /// Cap on remembered sales; BuildSale drops the oldest records before adding a new one beyond
    /// this.
    /// </summary>
    private const int MAX_STORED_SALE_INFOS = 10;

    private const string DYNAMIC_SALE_FILE_INFO_NAME = "DynamicSaleInfo";
    private const string DEFAULT_LANGUAGE = "English";

    /// <summary>
    /// Decoded text of each sale file, keyed by asset handler file key. It is filled by
    /// LoadFileData and trimmed when the file tracker reports removals.
    /// </summary>
    private Dictionary<string, string> m_DownloadedSaleFiles = new Dictionary<string, string>();
    /// <summary>
    /// The single sale chosen by the last BuildSales, or null when none qualified.
    /// </summary>
    private Sale m_oCurrentSale;

    /// <summary>
    /// Null until OnGameConfigLoaded runs, so any lookup before then would fail; building sales is
    /// only started after it is loaded.
    /// </summary>
    private List<StoredSaleInfo> m_oStoredSaleInfoList;

    private AssetHandler.FileTracker m_FileTracker;
    private ZEventBank m_EventBank;

    public static DynamicSaleSystem instance
    {
        get;
        private set;
    }

    /// <summary>
    /// Registers the instance, defers loading until game config is available, and starts listening
    /// for asset handler changes so new or removed sale files update the cache.
    /// </summary>
    void Awake()
    {
        instance = this;
        GameConfig.ExecuteAfterLoad(OnGameConfigLoaded);
        m_EventBank = new ZEventBank(
            ZEventBank.Listener<AssetHandlerEvent>(this.OnAssetHandlerEvent));

    }

    /// <summary>
    /// Unhooks the asset handler listener so events no longer reach a destroyed object.
    /// </summary>
    void OnDestroy()
    {
        if (m_EventBank != null)
        {
            m_EventBank.RemoveAll();
        }
    }

    /// <summary>
    /// A sale is offered only if it has started, has not ended, and its prefab bundle is either not
    /// needed or already fetched. It must also have a stored record, be under its purchase cap and
    /// have products. For example, MaxPurchases 1 with TimesPurchased 1 returns null.
    /// </summary>
    public Sale GetCurrentAvailableSale()
    {
        if (m_oCurrentSale != null &&
            m_oCurrentSale.HasStarted &&
            !m_oCurrentSale.HasEnded &&
            (string.IsNullOrEmpty(m_oCurrentSale.PrefabName) || !m_oCurrentSale.RequireDynamicPrefab || ZAssetBundleSystem.IsFetched(m_oCurrentSale.PrefabName)))
        {
            StoredSaleInfo oStoredSaleInfo = GetStoredSaleInfo(m_oCurrentSale.SaleID);
            if (oStoredSaleInfo != null &&
                (m_oCurrentSale.AllowInfinitePurchases || oStoredSaleInfo.TimesPurchased < m_oCurrentSale.MaxPurchases) &&
                m_oCurrentSale.Products.Count > 0)
            {
                return m_oCurrentSale;
            }
        }

        return null;
    }

    /// <summary>
    /// Increments and persists the purchase count, which later makes GetCurrentAvailableSale stop
    /// offering a capped sale.
    /// </summary>
    public void SalePurchased(Sale oSale)
    {
        StoredSaleInfo oStoredSaleInfo = GetStoredSaleInfo(oSale.SaleID);
        if (oStoredSaleInfo != null)
        {
            oStoredSaleInfo.TimesPurchased++;
            SaveStoredSaleInfos();
        }

        ZEventSystem.Raise(new SaleProductPurchasedEvent(oSale.SaleID));
    }

    /// <summary>
    /// Records must be loaded before building, because BuildSale and TryGetStartAndEndDates look
    /// them up.
    /// </summary>
    private void OnGameConfigLoaded()
    {
        LoadStoredSaleInfos();

        StartCoroutine(WaitForLanguageAndBuildSales());
    }

    /// <summary>
    /// The tracker is created lazily on the first event. Removed files are dropped from the cache
    /// and added files are decoded into it, but the current sale is not rebuilt here.
    /// </summary>
    void OnAssetHandlerEvent(AssetHandlerEvent e)
    {
        m_FileTracker = m_FileTracker ?? new AssetHandler.FileTracker(DYNAMIC_SALE_FILE_INFO_NAME);

        foreach (var sRemoved in m_FileTracker.Removes())
        {
            m_DownloadedSaleFiles.Remove(sRemoved);
        }

        foreach (var sAdded in m_FileTracker.Adds())
        {
            LoadFileData(sAdded);
        }
    }

    /// <summary>
    /// Reloads every sale file the asset handler currently holds, overwriting cached text with the
    /// same key.
    /// </summary>
    private void GetDataFromExistingFiles()
    {
        var arrFileKeys = AssetHandler.GetFileKeys(DYNAMIC_SALE_FILE_INFO_NAME);
        foreach (string sFileKey in arrFileKeys)
        {
            LoadFileData(sFileKey);
        }
    }

    /// <summary>
    /// Any file that cannot be read, decompressed or decoded is deleted from the asset handler and
    /// left out of the cache. The string passed to delete is not used by it.
    /// </summary>
    private void LoadFileData(string sKey)
    {
        Action<string> delete = (ex) => { AssetHandler.DeleteFile(sKey); };

        var raw = AssetHandler.GetFile(sKey);
        if (raw == null)
        {
            delete("null raw file");
            return;
        }

        var buffer = ZCompression.Decompress(raw, raw.Length);
        if (buffer == null)
        {
            delete("null decompressed file");
            return;
        }

        using (var file = new MemoryStream(buffer))
        {
            try
            {
                // The content is decoded as UTF-8, so localized text keeps its characters.
                m_DownloadedSaleFiles[sKey] = Encoding.UTF8.GetString(file.ToArray());
            }
            catch (Exception ex)
            {
                delete(StringUtils.Truncate(ex.ToString(), 64));
            }
        }
    }

    /// <summary>
    /// Polls once per frame, because ExtractStrings needs the language code to pick localized text.
    /// </summary>
    IEnumerator WaitForLanguageAndBuildSales()
    {
        while (zApplication.instance.languageCode == null)
        {
            yield return null;
        }

        BuildSales();
    }

    /// <summary>
    /// Turns off fetching of the previous sale's bundle so a replaced sale stops pulling its
    /// assets.
    /// </summary>
    private void ClearSales()
    {
        if (m_oCurrentSale != null)
        {
            //Make sure to uncheck our current sales bundle because we're clearing our sales
            string sCurrentBundleName = m_oCurrentSale.AssetBundleName;
            if (!string.IsNullOrEmpty(sCurrentBundleName))
            {
                ZAssetBundleSystem.SetFetch(sCurrentBundleName, false);
            }
        }
        m_oCurrentSale = null;
    }

    /// <summary>
    /// Rebuilds from scratch each call. It clears the old sale, exits if config is missing or the
    /// player is below the required level, then refreshes the file cache and keeps the first file,
    /// in dictionary enumeration order, that produces a sale.
    /// </summary>
    public void BuildSales()
    {
        // Make sure we clear our sales info everytime we start a build
        ClearSales();

        if (!GameConfig.isLoaded)
        {
            return;
        }

        //Don't show a sale to the user if they haven't reached the required level
        int nRequiredLevel = GameConfig.getValue("DynamicSalesRequiredLevel", 13);
        // The level index is zero-based, so with the default of 13 the player needs a last
        // completed level index of at least 12.
        if (zFriendFlixUser.lastCompletedLevelIndex < nRequiredLevel - 1)
        {
            return;
        }

        GetDataFromExistingFiles();

        foreach (var oKeyValuePair in m_DownloadedSaleFiles)
        {
            BuildSale(oKeyValuePair.Value);
            if (m_oCurrentSale != null)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Decodes one sale file's JSON and, if it has an ID, an analytics ID, valid dates, an
    /// unexpired window and at least one product, sets m_oCurrentSale. Any failure returns quietly
    /// and leaves the current sale null.
    /// </summary>
    private void BuildSale(string sCurrentSales)
    {
        if (string.IsNullOrEmpty(sCurrentSales))
        {
            return;
        }

        Hashtable oCurrentSales = ZMiniJSON.Decode(sCurrentSales, ZMiniJSON.EJSONNumberDecoding.eDecodeAsDouble) as Hashtable;
        if (oCurrentSales == null)
        {
            return;
        }

        string sSaleID = oCurrentSales.ExtractValue("SaleID", string.Empty);
        if (string.IsNullOrEmpty(sSaleID))
        {
            return;
        }

        string sAnalyticsID = oCurrentSales.ExtractValue("AnalyticsID", string.Empty);
        if (string.IsNullOrEmpty(sAnalyticsID))
        {
            return;
        }

        DateTime oStartDate;
        DateTime oEndDate;
        DateTime dtSoftEndDate;
        if (TryGetStartAndEndDates(oCurrentSales, sSaleID, out oStartDate, out oEndDate, out dtSoftEndDate))
        {
            // DateTime.TryParse gives an unspecified kind for strings with no offset, and
            // ToUniversalTime treats those as local time; without this flag the parsed values are
            // used as UTC.
            bool bUseLocalTime = oCurrentSales.ExtractValue("UseLocalTime", false);
            if (bUseLocalTime)
            {
                oStartDate = oStartDate.ToUniversalTime();
                oEndDate = oEndDate.ToUniversalTime();
                dtSoftEndDate = dtSoftEndDate.ToUniversalTime();
            }

            //Only show the sale if we haven't past the sales end or soft end date (used to expire the card image)
            if (DateTime.UtcNow <= oEndDate && DateTime.UtcNow <= dtSoftEndDate)
            {
                string sPrefabName = oCurrentSales.ExtractValue("PrefabName", string.Empty);
                string sButtonPrefabName = oCurrentSales.ExtractValue("ButtonPrefabName", string.Empty);
                bool bRequireDynamicPrefab = oCurrentSales.ExtractValue("RequireDynamicPrefab", true);
                int nMaxPurchases = oCurrentSales.ExtractValue("MaxPurchases", 1);

                Dictionary<string, string> oStringDict = ExtractStrings(oCurrentSales);

                bool bShowSimplifiedTimer = oCurrentSales.ExtractValue("ShowSimplifiedTimer", true);
                int nSimplifiedTimeMin = oCurrentSales.ExtractValue("SimplifiedTimeMin", 24);

                List<string> oProducts = this.ExtractProducts(oCurrentSales);
                if (oProducts != null && oProducts.Count >= 1)
                {
                    StoredSaleInfo oStoredSaleInfo = GetStoredSaleInfo(sSaleID);
                    if (oStoredSaleInfo == null)
                    {
                        //If this is the first time we have seen the sale then add it to our stored sale infos
                        if (m_oStoredSaleInfoList.Count >= MAX_STORED_SALE_INFOS)
                        {
                            m_oStoredSaleInfoList.RemoveRange(0, (m_oStoredSaleInfoList.Count - MAX_STORED_SALE_INFOS) + 1);
                        }

                        m_oStoredSaleInfoList.Add(new StoredSaleInfo(sSaleID, oStartDate, oEndDate));
                        SaveStoredSaleInfos();
                    }

                    // Saved dates are the ones used here, so a duration-based sale keeps the
                    // window fixed when it was first seen.
                    m_oCurrentSale = new Sale(sSaleID, sAnalyticsID, oStartDate, oEndDate, bShowSimplifiedTimer, nSimplifiedTimeMin, nMaxPurchases, sPrefabName, sButtonPrefabName, bRequireDynamicPrefab, oProducts, oStringDict);

                    // Set our newly downloaded asset bundle to fetch so that we actually go fetch it.
                    string sBundleName = m_oCurrentSale.AssetBundleName;
                    if (!string.IsNullOrEmpty(sBundleName))
                    {
                        ZAssetBundleSystem.SetFetch(sBundleName, true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// A stored record takes priority over the JSON dates, and in that case the soft end equals the
    /// end date. Otherwise the "Dates" block chooses a method by name, and any unknown method or
    /// missing data returns false.
    /// </summary>
    private bool TryGetStartAndEndDates(Hashtable oCurrentSales, string sSaleID, out DateTime oStartDate, out DateTime oEndDate, out DateTime oSoftEndDate)
    {
        oStartDate = DateTime.MinValue;
        oEndDate = DateTime.MinValue;
        oSoftEndDate = DateTime.MinValue;

        StoredSaleInfo oStoredSaleInfo = GetStoredSaleInfo(sSaleID);
        if (oStoredSaleInfo != null)
        {
            oStartDate = oStoredSaleInfo.StartDate;
            oEndDate = oStoredSaleInfo.EndDate;
            oSoftEndDate = oEndDate;

            return true;
        }
        else
        {
            Hashtable oDates = oCurrentSales.ExtractValue("Dates", (Hashtable)null);
            if (oDates == null)
            {
                return false;
            }

            string sMethod = oDates.ExtractValue("Method", (string)null);
            Hashtable oData = oDates.ExtractValue("Data", (Hashtable)null);
            if (oData == null)
            {
                return false;
            }

            switch (sMethod)
            {
                case "StartAndEndDates":
                    {
                        if (!TryGetStartAndEndDates_StartAndEndDateMethod(oData, out oStartDate, out oEndDate))
                        {
                            return false;
                        }
                        break;
                    }
                case "DurationAndHardEndDate":
                    {
                        if (!TryGetStartAndEndDates_DurationAndHardEndDateMethod(oData, out oStartDate, out oEndDate))
                        {
                            return false;
                        }
                        break;
                    }
                default:
                    {
                        return false;
                    }
            }

            // A missing or unparsable SoftEndDate falls back to the end date, so it never cuts the
            // sale short on its own.
            string sSoftEndDate = oData.ExtractValue("SoftEndDate", string.Empty);
            if (string.IsNullOrEmpty(sSoftEndDate) || !DateTime.TryParse(sSoftEndDate, out oSoftEndDate))
            {
                oSoftEndDate = oEndDate;
            }

            return true;
        }
    }

    /// <summary>
    /// Both strings must parse; an empty or malformed date fails the whole method.
    /// </summary>
    private bool TryGetStartAndEndDates_StartAndEndDateMethod(Hashtable oData, out DateTime oStartDate, out DateTime oEndDate)
    {
        oStartDate = DateTime.MinValue;
        oEndDate = DateTime.MinValue;

        string sStartDate = oData.ExtractValue("StartDate", string.Empty);
        string sEndDate = oData.ExtractValue("EndDate", string.Empty);

        if (!DateTime.TryParse(sStartDate, out oStartDate) || !DateTime.TryParse(sEndDate, out oEndDate))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// The sale runs from now for DurationHours, but never past HardEndDate. For example, with 48
    /// hours and a hard end 24 hours away, the end becomes the hard end date. A negative duration,
    /// the default when missing, fails.
    /// </summary>
    private bool TryGetStartAndEndDates_DurationAndHardEndDateMethod(Hashtable oData, out DateTime oStartDate, out DateTime oEndDate)
    {
        oStartDate = DateTime.MinValue;
        oEndDate = DateTime.MinValue;

        //Get the duration
        int nDurationHours = oData.ExtractValue("DurationHours", -1);
        if (nDurationHours < 0)
        {
            return false;
        }


        //Get the hard end date
        DateTime oHardEndDate;
        string sHardEndDate = oData.ExtractValue("HardEndDate", string.Empty);
        if (!DateTime.TryParse(sHardEndDate, out oHardEndDate))
        {
            return false;
        }


        //Figure the current start and end dates
        oStartDate = DateTime.UtcNow;
        oEndDate = DateTime.UtcNow.AddHours(nDurationHours);

        //Override the calculated end date if it's passed the hard end date
        if (oEndDate > oHardEndDate)
        {
            oEndDate = oHardEndDate;
        }

        return true;
    }

    /// <summary>
    /// Dispatches on the "Method" name of the "SaleProducts" block; a missing block, missing data
    /// or unknown method gives null, which stops the sale from being built.
    /// </summary>
    private List<string> ExtractProducts(Hashtable oCurrentSales)
    {
        Hashtable oSaleProducts = oCurrentSales.ExtractValue("SaleProducts", (Hashtable)null);
        if (oSaleProducts == null)
        {
            return null;
        }

        string sMethod = oSaleProducts.ExtractValue("Method", (string)null);
        Hashtable oData = oSaleProducts.ExtractValue("Data", (Hashtable)null);
        if (oData == null)
        {
            return null;
        }


        switch (sMethod)
        {
            case "ProductList":
                {
                    return ExtractProducts_ProductList(oData);
                }
            case "Upsell":
                {
                    return ExtractProducts_Upsell(oData);
                }
            default: { return null; }
        }
    }

    /// <summary>
    /// Keeps only the string entries of "Products" in their given order. A missing list gives an
    /// empty list, which BuildSale treats as no products.
    /// </summary>
    private List<string> ExtractProducts_ProductList(Hashtable oData)
    {
        List<string> oProducts = new List<string>();

        ArrayList oProductsArrayList = oData.ExtractValue("Products", (ArrayList)null);
        if (oProductsArrayList != null)
        {
            for (int nProductIndex = 0; nProductIndex < oProductsArrayList.Count; nProductIndex++)
            {
                string sProductSku = oProductsArrayList[nProductIndex] as string;
                if (sProductSku != null)
                {
                    oProducts.Add(oProductsArrayList[nProductIndex] as string);
                }
            }
        }

        return oProducts;
    }

    /// <summary>
    /// Picks NumberOfProducts products around a target price of the user's highest spend plus
    /// UpsellAmount. The first pick is the priciest product not above the target, further picks
    /// step up and then down by about ProductPriceDistance, and if not enough are found it returns
    /// null.
    /// </summary>
    private List<string> ExtractProducts_Upsell(Hashtable oData)
    {
        //Extract what we need out of our data hashtable
        double fUpsellAmount;
        if (!oData.TryExtractValue("UpsellAmount", out fUpsellAmount))
        {
            return null;
        }

        double fProductPriceDistance;
        oData.TryExtractValue("ProductPriceDistance", out fProductPriceDistance);

        int nNumberOfProducts = oData.ExtractValue("NumberOfProducts", 1);
        if (nNumberOfProducts < 1)
        {
            return null;
        }

        string sSortOrder = oData.ExtractValue("SortOrder", "Ascending");
        // Any value other than "Ascending" gives a descending order.
        bool bAscending = sSortOrder == "Ascending";

        ArrayList oAvailableProductSkus = oData.ExtractValue("AvailableProducts", (ArrayList)null);
        if (oAvailableProductSkus == null)
        {
            return null;
        }


        //The users current highest spend amount is what our upsell will be calculated off
        int nUserAmountSpentInCents = Mathf.RoundToInt(zCurrentUser.instance.getFloat("HighestAmountSpent", 0f, UserDataStore.LocalAndServer) * 100f);

        //The price we will try to start the upsell at
        int nTargetProductPriceInCents = nUserAmountSpentInCents + (int)(fUpsellAmount * 100d);


        //Turn our string skus of our available products into actual products
        List<IAPManager.zIAPProduct> oAvailableSaleProducts = new List<IAPManager.zIAPProduct>();
        // SKUs that IAPManager does not know are skipped, so they never reach the price search.
        for (int nProductSkuIndex = 0; nProductSkuIndex < oAvailableProductSkus.Count; nProductSkuIndex++)
        {
            IAPManager.zIAPProduct oProduct = IAPManager.instance.getIAPProduct(oAvailableProductSkus[nProductSkuIndex] as string);
            if (oProduct != null)
            {
                oAvailableSaleProducts.Add(oProduct);
            }
        }


        //Sort all of our available products by price
        oAvailableSaleProducts.Sort((a, b) => { return a.priceCents - b.priceCents; });


        //Find the most appropriate product for our start price
        int nUpsellProductStartIndex = FindMostAppropriateProductForPrice(oAvailableSaleProducts, nTargetProductPriceInCents, 0, true);
        if (nUpsellProductStartIndex < 0)
        {
            return null;
        }


        //Setup our upsell products list
        List<IAPManager.zIAPProduct> oUpsellProducts = new List<IAPManager.zIAPProduct>();
        oUpsellProducts.Add(oAvailableSaleProducts[nUpsellProductStartIndex]);

        //Calculate our price distance
        int nProductPriceDistance = (int)(fProductPriceDistance * 100);

        // The upward pass runs first and fills as many slots as it can. The downward pass fills
        // only the slots left over, since each pass's loop starts from the current list size.
        AddUpsellProducts(oUpsellProducts, oAvailableSaleProducts, nUpsellProductStartIndex, nNumberOfProducts, nProductPriceDistance, true);
        AddUpsellProducts(oUpsellProducts, oAvailableSaleProducts, nUpsellProductStartIndex, nNumberOfProducts, -nProductPriceDistance, false);

        // For example, with 3 wanted, a distance of 10.00 and prices 199, 499, 999, 1999 and 4999
        // from a start at 999: up adds 1999 and stops at 4999, and down with target -1 from index
        // 1 picks 199, giving three.
        if (oUpsellProducts.Count != nNumberOfProducts)
        {
            return null;
        }

        if (bAscending)
        {
            oUpsellProducts.Sort((a, b) => { return a.priceCents - b.priceCents; });
        }
        else
        {
            oUpsellProducts.Sort((a, b) => { return b.priceCents - a.priceCents; });
        }


        //Turn our upsell products back into a list of skus
        List<string> oProductSkus = new List<string>();
        for (int nUpsellProductIndex = 0; nUpsellProductIndex < oUpsellProducts.Count; nUpsellProductIndex++)
        {
            oProductSkus.Add(oUpsellProducts[nUpsellProductIndex].m_Identifier);
        }


        return oProductSkus;
    }

    /// <summary>
    /// Walks away from the start product one step at a time. Each step targets the last picked
    /// price plus nPriceDistance, which is negative for the downward pass, and searches only
    /// indices beyond the last pick in the walking direction. It stops early when nothing fits.
    /// </summary>
    private void AddUpsellProducts(List<IAPManager.zIAPProduct> oUpsellProducts, List<IAPManager.zIAPProduct> oAvailableSaleProducts, int nProductStartIndex, int nNumberOfProducts, int nPriceDistance, bool bForward)
    {
        int nCurrentProductIndex = nProductStartIndex;
        int nTargetPrice = oAvailableSaleProducts[nProductStartIndex].priceCents + nPriceDistance;
        for (int nProductIndex = oUpsellProducts.Count; nProductIndex < nNumberOfProducts; nProductIndex++)
        {
            int nNextProductIndex = nCurrentProductIndex + (bForward ? 1 : -1);
            nCurrentProductIndex = FindMostAppropriateProductForPrice(oAvailableSaleProducts, nTargetPrice, nNextProductIndex, bForward);

            if (nCurrentProductIndex < 0)
            {
                break;
            }

            oUpsellProducts.Add(oAvailableSaleProducts[nCurrentProductIndex]);
            nTargetPrice = oAvailableSaleProducts[nCurrentProductIndex].priceCents + nPriceDistance;
        }

    }

    private int FindMostAppropriateProductForPrice(List<IAPManager.zIAPProduct> oProducts, int nPrice, int nStartIndex, bool bForward = true)
    {
        //Just loop through the products until we find the closest one.
        //We can't use binary searching here because in this case we don't want to just find a price match. We wan't to find the most
        //appropriate match for the given price.  E.G. Given a starting price of $10, we can't just do a binary search and hope to find
        //the $10 product. Instead, we need to find whatever product that is immediately before that product so that we don't end up
        //showing a product that is less than our target price. 
        int nResultIndex = -1;
        // Forward keeps the last index whose price is at or below nPrice, which in an ascending
        // list is the priciest product not above it.
        if (bForward)
        {
            for (int nProductIndex = nStartIndex; nProductIndex < oProducts.Count; nProductIndex++)
            {
                if (oProducts[nProductIndex].priceCents <= nPrice)
                {
                    nResultIndex = nProductIndex;
                }
            }
        }
        else
        {
            for (int nProductIndex = nStartIndex; nProductIndex >= 0; nProductIndex--)
            {
                if (oProducts[nProductIndex].priceCents >= nPrice)
                {
                    nResultIndex = nProductIndex;
                }
            }
        }

        return nResultIndex;
    }

    /// <summary>
    /// Builds the localized text for the sale prefab from "PrefabStrings" entries of the form
    /// StringID plus a NewString table keyed by language name. Entries without an ID or text are
    /// skipped, and a later entry with the same ID overwrites an earlier one.
    /// </summary>
    private Dictionary<string, string> ExtractStrings(Hashtable oCurrentSales)
    {
        Dictionary<string, string> oStringsDict = new Dictionary<string, string>();

        ArrayList oPrefabStrings = oCurrentSales.ExtractValue("PrefabStrings", (ArrayList)null);
        if (oPrefabStrings != null)
        {
            string sLanguageKey = GetLanguageKey();
            for (int nPrefabStringsIndex = 0; nPrefabStringsIndex < oPrefabStrings.Count; nPrefabStringsIndex++)
            {
                Hashtable oString = oPrefabStrings[nPrefabStringsIndex] as Hashtable;
                if (oString != null)
                {
                    string sKey = oString.ExtractValue("StringID", string.Empty);
                    if (!string.IsNullOrEmpty(sKey))
                    {
                        Hashtable oNewString = oString.ExtractValue("NewString", (Hashtable)null);
                        if (oNewString != null)
                        {
                            string sValue = ExtractText(oNewString, sLanguageKey);
                            if (!string.IsNullOrEmpty(sValue))
                            {
                                oStringsDict[sKey] = sValue;
                            }
                        }
                    }
                }
            }
        }

        return oStringsDict;
    }

    /// <summary>
    /// Maps the app's language code to the language name used as keys in NewString tables; an
    /// unknown code leaves the result null.
    /// </summary>
    private string GetLanguageKey()
    {
        string sLanguageKey = null;
        zApplication.instance.languages.TryGetValue(zApplication.instance.languageCode, out sLanguageKey);

        return sLanguageKey;
    }

    /// <summary>
    /// Falls back to the English entry when the current language has no text, and returns an empty
    /// string if neither exists.
    /// </summary>
    private string ExtractText(Hashtable oHashtable, string sLanguageKey)
    {
        string sReturnString = oHashtable.ExtractValue(sLanguageKey, string.Empty);
        if (string.IsNullOrEmpty(sReturnString))
        {
            //Default to English if there it's not there for our language
            if (sLanguageKey != DEFAULT_LANGUAGE)
            {
                sReturnString = oHashtable.ExtractValue(DEFAULT_LANGUAGE, string.Empty);
            }
        }

        return sReturnString;
    }

    /// <summary>
    /// Linear search by ID, returning the first match, or null when the sale has never been
    /// recorded.
    /// </summary>
    private StoredSaleInfo GetStoredSaleInfo(string sSaleID)
    {
        for (int nStoredSaleInfoIndex = 0; nStoredSaleInfoIndex < m_oStoredSaleInfoList.Count; nStoredSaleInfoIndex++)
        {
            if (m_oStoredSaleInfoList[nStoredSaleInfoIndex].SaleID == sSaleID)
            {
                return m_oStoredSaleInfoList[nStoredSaleInfoIndex];
            }
        }

        return null;
    }

    private void LoadStoredSaleInfos()
    {
        m_oStoredSaleInfoList = LoadStoredSaleInfos(zCurrentUser.instance);
    }

    /// <summary>
    /// Reads the JSON array from local or server user data. Non-hashtable entries are skipped, and
    /// empty or undecodable data yields an empty list, not null.
    /// </summary>
    private List<StoredSaleInfo> LoadStoredSaleInfos(zUser oUser)
    {
        List<StoredSaleInfo> oStoredSaleInfoList = new List<StoredSaleInfo>();

        string sStoredSaleInfo = oUser.getString(DYNAMIC_SALES_STORED_SALE_INFO_KEY, string.Empty, UserDataStore.LocalAndServer);
        if (!string.IsNullOrEmpty(sStoredSaleInfo))
        {
            ArrayList oHashtableList = ZMiniJSON.Decode(sStoredSaleInfo, ZMiniJSON.EJSONNumberDecoding.eDecodeAsDouble) as ArrayList;
            if (oHashtableList != null)
            {
                for (int nHashtableIndex = 0; nHashtableIndex < oHashtableList.Count; nHashtableIndex++)
                {
                    Hashtable oHashtable = oHashtableList[nHashtableIndex] as Hashtable;
                    if (oHashtable != null)
                    {
                        oStoredSaleInfoList.Add(new StoredSaleInfo(oHashtable));
                    }
                }
            }
        }

        return oStoredSaleInfoList;
    }

    public void MergeStoredSaleInfos(zUser localUser, zUser fromParse)
    {
        //Don't need to merge anything here. We are just tracking how many times the user has purchased the sale.
        //We will just carry over what we already have here so that users aren't able to just find extra purchaes by starting a new game.
    }

    /// <summary>
    /// Writes the records into the user object, then saves it to local storage only.
    /// </summary>
    private void SaveStoredSaleInfos()
    {
        SerializeStoredSaleInfos();
        zCurrentUser.instance.save(UserDataStore.Local);
    }

    /// <summary>
    /// An empty list writes nothing, leaving whatever value is already stored under the key.
    /// </summary>
    private void SerializeStoredSaleInfos()
    {
        if (m_oStoredSaleInfoList.Count > 0)
        {
            ArrayList oSerializedStoredSaleInfoList = new ArrayList();
            for (int nStoredSaleInfoIndex = 0; nStoredSaleInfoIndex < m_oStoredSaleInfoList.Count; nStoredSaleInfoIndex++)
            {
                oSerializedStoredSaleInfoList.Add(m_oStoredSaleInfoList[nStoredSaleInfoIndex].Serialize());
            }

            zCurrentUser.instance.setString(DYNAMIC_SALES_STORED_SALE_INFO_KEY, ZMiniJSON.Encode(oSerializedStoredSaleInfoList, false), DYNAMIC_SALES_STORED_SALE_INFO_DATA_STORE);
        }
    }
}
