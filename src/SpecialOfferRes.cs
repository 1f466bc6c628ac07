/*
 * Chooses one in-app purchase offer (welcome pack, upsell or sweeten-the-pot) and attaches
 * configured bundled gifts to the IAPManager product it returns. GetSpecialOffer picks a type from
 * GameConfig and stored user values, gates it with ShouldShowSpecialOffer, then loads the resource
 * instance to pick a product and caches the result. Static fields carry the current type, title
 * and expiration to other code; ClearCachedOffer resets the cache, type and expiration flag.
 * Tracking records purchase statistics that later selections read. The static constructor
 * subscribes SetupGifts to IAPInfoUpdatedEvent, so updated product info gets gift lists applied
 * again while an offer is cached.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using zIAPProduct = IAPManager.zIAPProduct;


public class SpecialOfferRes : SimpleRes<SpecialOfferRes>
{
    /// <summary>
    /// None marks no active offer; the other members count up from 0, so Upsell is 1 and
    /// WelcomePack is 2.
    /// </summary>
    public enum OfferType {None=-1, SweetenThePot=0, Upsell, WelcomePack}
    [Serializable]
    public class SpecialOfferByOfferType
    {
        public OfferType m_OfferType;
        public string m_TitleString;
        /// <summary>
        /// For sweeten and upsell, this list is indexed by the GameConfig values
        /// StoreSweetenOfferType and StoreUpsellOfferType; the welcome pack uses only the first
        /// product of the first set.
        /// </summary>
        public List<SpecialOfferSet> m_Offers;
    }
    [Serializable]
    public class SpecialOfferSet
    {
        /// <summary>
        /// Sweeten offers index this list by the user's BiggestPackPurchasedIndex; upsell offers
        /// scan it in order.
        /// </summary>
        public List<IAPAndGift> m_ProductIDs;
    }
    [Serializable]
    public class IAPAndGift
    {
        public string m_IAP;
        public List<IAPManager.zIAPProduct.BundledGift> m_Gifts;
    }

    public List<SpecialOfferByOfferType> m_SpecialOffers;
 
    /// <summary>
    /// While non-null, GetSpecialOffer returns it without reselecting and SetupGifts applies gifts
    /// again. A null selection leaves it null, so the next call selects again.
    /// </summary>
    private static IAPManager.zIAPProduct m_CachedSpecialOffer;

    public static OfferType m_CurrentOfferType = OfferType.None;
    /// <summary>
    /// Only the welcome pack sets an expiration, together with m_SpecialOfferHasExpiration.
    /// </summary>
    public static DateTime m_SpecialOfferExpiration = new DateTime();
    public static bool m_SpecialOfferHasExpiration = false;
    public static string m_SpecialOfferTitle = null; // this gets overwritten when selecting a special offer from this file.


    /// <summary>
    /// Runs before the first use of the class's static members, so the listener is registered only
    /// once the class is touched.
    /// </summary>
    static SpecialOfferRes()
    {
        ZEventSystem.AddListener<IAPInfoUpdatedEvent>(SetupGifts);
    }

    public static void SetupGifts(IAPInfoUpdatedEvent e)
    {
        // With nothing cached, incoming IAP info updates are ignored here.
        if (m_CachedSpecialOffer != null)
        {
            LoadInstance("SpecialOfferRes");
            instance.InstanceSetupGifts();
            ClearCache();
        }
    }

    private void InstanceSetupGifts()
    {
        // Gifts are set on every product in the configured set for sweeten and upsell types,
        // whichever product is cached; welcome pack entries fall through the switch untouched.
        foreach (SpecialOfferByOfferType offertype in m_SpecialOffers)
        {
            switch (offertype.m_OfferType)
            {
                case OfferType.SweetenThePot:
                    int biggestpackpurchasedindex_sweeten = GameConfig.getValue("StoreSweetenOfferType", 0);

                    foreach (IAPAndGift product in offertype.m_Offers[biggestpackpurchasedindex_sweeten].m_ProductIDs)
                    {
                        zIAPProduct productinfo = IAPManager.instance.getIAPProduct(product.m_IAP);
                        productinfo.bundledGifts = product.m_Gifts;

                        // The default of -1 means no override; a positive value replaces the
                        // quantity of every in-box PowerupFriend gift in the product.
                        int HammersGiftQuantity = GameConfig.getValue("NumberOfHammersInStoreSweetenOfferGiftBox", -1);
                        if (HammersGiftQuantity > 0)
                            foreach (zIAPProduct.BundledGift bundledgift in productinfo.bundledGifts)
                                if (bundledgift.m_InBox && bundledgift.m_GiftType == zFriendFlixUser.GiftTypes.PowerupFriend)
                                    bundledgift.m_Quantity = HammersGiftQuantity;
                    }
                    break;

                case OfferType.Upsell:
                    int biggestpackpurchasedindex_upsell = GameConfig.getValue("StoreUpsellOfferType", 0);

                    List<IAPAndGift> productlist = offertype.m_Offers[biggestpackpurchasedindex_upsell].m_ProductIDs;
                    zIAPProduct productinfo_upsell = null;
                    foreach (IAPAndGift product in productlist)
                    {
                        productinfo_upsell = IAPManager.instance.getIAPProduct(product.m_IAP);
                        productinfo_upsell.bundledGifts = product.m_Gifts;
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// Uses the first entry whose type matches; the title is set even if no product is found
    /// afterwards.
    /// </summary>
    zIAPProduct SelectSpecialOfferProduct(OfferType offertype)
    {
        SpecialOfferByOfferType specialoffertype = null;
        foreach (SpecialOfferByOfferType specialoffertype_Check in m_SpecialOffers)
            if (specialoffertype_Check.m_OfferType == offertype)
            {
                specialoffertype = specialoffertype_Check;
                break;
            }
            
        if (specialoffertype == null)
            return null;

        m_SpecialOfferTitle = specialoffertype.m_TitleString;
       
        switch (offertype)
        {
            case OfferType.SweetenThePot:
                int biggestpackpurchasedindex = GameConfig.getValue("StoreSweetenOfferType", 0);

                // Example: with config set 1 and stored index 2, the product is
                // m_Offers[1].m_ProductIDs[2]; if either index is out of range the result is null.
                int purchasedindex = zCurrentUser.instance.getInt("BiggestPackPurchasedIndex", 0);

                IAPAndGift product = null;
                if (specialoffertype.m_Offers.Count > biggestpackpurchasedindex)
                    if (specialoffertype.m_Offers[biggestpackpurchasedindex].m_ProductIDs.Count > purchasedindex)
                        product = specialoffertype.m_Offers[biggestpackpurchasedindex].m_ProductIDs[purchasedindex];

                if (product != null)
                {
                    zIAPProduct productinfo = IAPManager.instance.getIAPProduct(product.m_IAP);
                    productinfo.bundledGifts = product.m_Gifts;

                    int HammersGiftQuantity = GameConfig.getValue("NumberOfHammersInStoreSweetenOfferGiftBox", -1);
                    // Unlike InstanceSetupGifts, only the first matching in-box gift is changed
                    // before returning.
                    if (HammersGiftQuantity > 0)
                        foreach (zIAPProduct.BundledGift bundledgift in productinfo.bundledGifts)
                            if (bundledgift.m_InBox && bundledgift.m_GiftType == zFriendFlixUser.GiftTypes.PowerupFriend)
                            {
                                bundledgift.m_Quantity = HammersGiftQuantity;
                                return productinfo;
                            }

                    return productinfo;
                }
                else
                    return null;

            case OfferType.Upsell:
                // Returns the first product priced above the user's highest spend, with its gifts
                // attached. Example: prices 4.99, 9.99, 19.99 and highest spend 9.99 give the
                // 19.99 product. If none is higher, the last product is returned without gifts set
                // by this call; an empty list gives null.
                int waysOfferShown = GameConfig.getValue("StoreUpsellOfferType", 0);
                float highestamountspent = zCurrentUser.instance.getFloat("HighestAmountSpent", 0f);

                List<IAPAndGift> productlist = specialoffertype.m_Offers[waysOfferShown].m_ProductIDs;
                zIAPProduct productinfo_upsell = null;

                foreach (IAPAndGift product_Loop in productlist)
                {
                    productinfo_upsell = IAPManager.instance.getIAPProduct(product_Loop.m_IAP);
                    if (productinfo_upsell.dollars > highestamountspent)
                    {
                        productinfo_upsell.bundledGifts = product_Loop.m_Gifts;
                        return productinfo_upsell;
                    }
                }

                return productinfo_upsell;
                
            case OfferType.WelcomePack:
                if (zFriendFlixUser.hasProgressedToLevel(GameConfig.getValue("WelcomePackMinLevel", 8)))
                {
                    DateTime welcomepackoffer_showndate;
                    // The first showing stores now as the start date; later showings read it back,
                    // and a stored date in the future is reset to now.
                    if (!zCurrentUser.instance.getBool("HasOfferedWelcomePack", false))
                    {
                        welcomepackoffer_showndate = DateTime.Now;
                        zCurrentUser.instance.setBool("HasOfferedWelcomePack", true);
                        zCurrentUser.instance.setDate("WelcomePackOfferStartDate", DateTime.Now, FBUtil.GetDateFormat());
                    }
                    else
                    {
                        welcomepackoffer_showndate = zCurrentUser.instance.getDate("WelcomePackOfferStartDate", FBUtil.GetDateFormat(), DateTime.MinValue);
                        if (welcomepackoffer_showndate > DateTime.Now)
                        {
                            welcomepackoffer_showndate = DateTime.Now;
                            zCurrentUser.instance.setDate("WelcomePackOfferStartDate", DateTime.Now, FBUtil.GetDateFormat());
                        }
                    }
                    m_SpecialOfferHasExpiration = true;
                    // TimeSpan(days, hours, minutes, seconds): the duration is in hours, so a
                    // start at noon with the default 48 expires two days later at noon.
                    m_SpecialOfferExpiration = welcomepackoffer_showndate + new TimeSpan(0, GameConfig.getValue("WelcomePackDuration", 48), 0, 0);
                    string productID = specialoffertype.m_Offers[0].m_ProductIDs[0].m_IAP;
                    zIAPProduct productinfo_welcomepack = IAPManager.instance.getIAPProduct(productID);
                    return productinfo_welcomepack;
                }
                else
                    return null;

            default:
                return null;
        }
    }

    private static OfferType SelectOfferType()
    {
        // Welcome pack needs it enabled, a non-spender, and either no earlier offer or less than
        // WelcomePackDuration hours since it started. When OnlyWelcomePackUntilItIsOffered is true
        // the level is not checked here, but SelectSpecialOfferProduct still returns null below
        // WelcomePackMinLevel.
        if (GameConfig.getValue("EnableWelcomePack", true) && !zFriendFlixUser.isSpender(zCurrentUser.instance) && 
            (!zCurrentUser.instance.getBool("HasOfferedWelcomePack", false) ||
            (DateTime.Now - zCurrentUser.instance.getDate("WelcomePackOfferStartDate", FBUtil.GetDateFormat(), DateTime.MinValue)).TotalHours < GameConfig.getValue("WelcomePackDuration", 48)) &&
            (GameConfig.getValue("OnlyWelcomePackUntilItIsOffered", true) || zFriendFlixUser.hasProgressedToLevel(GameConfig.getValue("WelcomePackMinLevel", 8))))
            return OfferType.WelcomePack;
        else
        {
            int upsellweight = GameConfig.getValue("UpsellOfferTypeWeight", 1);
            int sweetenweight = GameConfig.getValue("SweetenOfferTypeWeight", 1);
            // Random.value can return 1, so it is clamped below 1. Example: upsell weight 1 and
            // sweeten weight 3 give a 0.25 threshold, about one upsell in four. With both weights
            // 0 the ratio is NaN, the comparison fails and SweetenThePot is chosen.
            float cointoss = UnityEngine.Random.value;
            if (cointoss == 1)
                cointoss = 0.999f;
            if (cointoss < ((float)upsellweight / (float)(upsellweight + sweetenweight)))
                return OfferType.Upsell;
            else
                return OfferType.SweetenThePot;
        }
    }

    private static bool ShouldShowSpecialOffer(OfferType considering)
    {
        if (considering == OfferType.WelcomePack)
            return true;

        // NeverShowSpecialOffer wins over AlwaysShowSpecialOffer, which defaults to true.
        if (GameConfig.getValue("NeverShowSpecialOffer", false))
            return false;
        
        if (GameConfig.getValue("AlwaysShowSpecialOffer", true))
            return true;

        int currentlevel = Game.Get.progressTracking.maxLevel.levelInfo.level;
        // Either trigger passing shows the offer and schedules both the next date and the next
        // level.
        if (DateTime.Now > LocalSaveData.getDate("NextBankSpecialOfferDate", DateTime.MinValue) || (currentlevel > LocalSaveData.getInt("NextBankSpecialOfferLevel", 0)))
        {
            // Unity's integer Random.Range excludes its maximum, so the defaults give 4 to 8 days
            // here and 12 to 23 levels below.
            int daysforward = UnityEngine.Random.Range(GameConfig.getValue("SpecialOfferFrequencyDaysMinimum", 4), GameConfig.getValue("SpecialOfferFrequencyDaysMaximum", 9));

            LocalSaveData.setDate("NextBankSpecialOfferDate", DateTime.Now + new TimeSpan(daysforward, 0, 0, 0), FBUtil.GetDateFormat());

            int currentlevelforward = UnityEngine.Random.Range(GameConfig.getValue("SpecialOfferFrequencyLevelsMinimum", 12), GameConfig.getValue("SpecialOfferFrequencyLevelsMaximum", 24));

            LocalSaveData.setInt("NextBankSpecialOfferLevel", currentlevel + currentlevelforward); 

            return true;
        }
        else
        {
            return false;
        }
    }

    public static zIAPProduct GetSpecialOffer()
    {
        if (m_CachedSpecialOffer != null)
            return m_CachedSpecialOffer;

        OfferType selectedtype = SelectOfferType();
        if (ShouldShowSpecialOffer(selectedtype))
        {
            m_CurrentOfferType = selectedtype;
            LoadInstance("SpecialOfferRes");
            // The type is recorded before the product is picked, so it stays set even when the
            // pick is null.
            zIAPProduct offer = instance.SelectSpecialOfferProduct(m_CurrentOfferType);
            m_CachedSpecialOffer = offer;
            ClearCache();
            return offer;
        }
        else
            return null;
    }

    public static void ClearCachedOffer()
    {
        m_CachedSpecialOffer = null;
        m_CurrentOfferType = OfferType.None;
        m_SpecialOfferHasExpiration = false;
    }

    /// <summary>
    /// The purchase index counts store-displayed products that come before the first product with
    /// the same m_QuantityBase. Example: A shown, B hidden, C shown, buying C gives index 1; with
    /// no match it equals the number of shown products.
    /// </summary>
    public static void Tracking(zIAPProduct purchasedproduct)
    {
        int purchasedindex = 0;
        for (int i = 0; i < IAPManager.instance.m_IAPProducts.Count; i++)
        {
            zIAPProduct product = IAPManager.instance.m_IAPProducts[i];
            if (product.m_QuantityBase == purchasedproduct.m_QuantityBase)
                break;
            else
                if (product.m_DisplayInStore)
                    purchasedindex++;
        }

        // The -1 default here lets a first purchase at index 0 be stored, while readers default to
        // 0.
        int currentindex = zCurrentUser.instance.getInt("BiggestPackPurchasedIndex", -1);
        if (purchasedindex > currentindex)
            zCurrentUser.instance.setInt("BiggestPackPurchasedIndex", purchasedindex);

        float highestamountspent = zCurrentUser.instance.getFloat("HighestAmountSpent", 0f);
        if (purchasedproduct.dollars > highestamountspent)
            zCurrentUser.instance.setFloat("HighestAmountSpent", purchasedproduct.dollars);

        // A welcome pack purchase drops the cached offer, so the next GetSpecialOffer selects
        // again.
        if (m_CurrentOfferType == OfferType.WelcomePack)
        {
            ClearCachedOffer();
        }
    }
}
