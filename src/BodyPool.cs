/*
 * Builds pools of character body prefabs and hands out bodies with a head attached. Build adds one
 * pool per distinct prefab and never adds a duplicate: generic bodies unlocked up to a level, plus
 * the bodies named by each non-chef character type. The GetBody overloads fall through one another
 * from the most specific request to the least: a character type resolves to a body asset name, an
 * asset name or prefab is matched against pools, and when nothing matches, the gender-based
 * overload picks the least-used generic pool that fits the head. Heads come from the shared head
 * pool unless the caller supplies one, and a user's equipped outfit can replace the pooled body
 * entirely.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class BodyPool
{

    public BodyPool()
    {
        pools = new List<ZPool>();
    }

    /// <summary>
    /// Every entry has a distinct prefab, because Build checks for an existing pool before adding.
    /// Pools tagged CharacterType.None are the generic bodies chosen by gender.
    /// </summary>
    public List<ZPool> pools { get; private set; }

    /// <summary>
    /// First unlock level not yet scanned, so repeated Build calls only add assets from newly
    /// reached levels.
    /// </summary>
    int nUnlocked = 0;

    int m_LastPick;

    /// <summary>
    /// Adds pools and never removes any, so calling it again for a higher level extends the
    /// existing set.
    /// </summary>
    public void Build(int nLevel)
    {

        var assets = Game.Get.m_BodyAssets.Where(a => a.m_UnlockLevel.InRange(nUnlocked, nLevel)).ToList();

        // For example, after Build(3) this is 4, so a later Build(5) queries the range starting at
        // 4.
        nUnlocked = Mathf.Max(nUnlocked, nLevel + 1); // next level
        foreach (var ba in assets)
        {
            // we can get away with caching this as we won't build until we
            // are able to fetch all needed bundles in advance.
            var pf = (GameObject)Resources.Load("CharBodies/" + ba.m_AssetName);
       
            // Two assets can share a prefab, so a pool is added only if no existing pool already
            // wraps it.
            bool bHasThisPool = false;
            foreach (var pl in pools)
            {
                if (pl.m_prefab == pf)
                {
                    bHasThisPool = true;
                    break;
                }
            }
            if (bHasThisPool)
            {
                continue;
            }

            // Generic pools are tagged CharacterType.None, which is what GetBodyPool filters on.
            pools.Add(new BodyBase.Pool(pf,Game.Get.tBodiesAndHeads, 1, CharacterType.None));
        }


        foreach ( var ct in CharacterRes.Get.CharacterTypes)
        {

            var ch = CharacterRes.Get.GetCharacter(ct);
            // Chef characters and unresolved types get no dedicated pool.
            if (ch == null || ch.m_Type == CharacterType.Chef)
            {
                continue;
            }

            GameObject pf = Prefabber.Load<GameObject>(ch.m_BodyResource);

           
            bool bHasThisPool = false;
            foreach(var pl in pools)
            {
                if (pl.m_prefab == pf)
                {
                    bHasThisPool = true;
                    break;
                }
            }
            if (bHasThisPool)
            {
                continue;
            }

            pools.Add(new BodyBase.Pool(pf, Game.Get.tBodiesAndHeads, 1, ch.m_Type));
           
        } 
        // The shuffle randomises pool order, which affects the first match found by the GetBody
        // overloads.
        pools.Shuffle();
    }

    /// <summary>
    /// Resolves the character's body asset name and passes it to the string overload. The head
    /// comes from the head pool's character head if there is one, otherwise from the character's
    /// default guest head prefab.
    /// </summary>
    public Actor GetBody(Transform tAnchor, CharacterType characterType, HeadUse intendedUse = HeadUse.defaultUse )
    {

        // try get the specific head for this character type first.
        HeadBase pSpecificHead = Game.Get.headPool.GetCharacterHead(characterType);
        GameObject pfBodyWhenUsingSpecificHead = null; // the body prefab that goes with the pSpecificHead head.
        if (pSpecificHead == null )
        {
            // try grab the default guest head that matches this character, and build a head from that.
            string sResource = ChefGuestHeads.Get.GetGuestHeadResource(CharacterRes.GetCharacterDefaultHead(characterType));
            // The loaded prefab is passed as the head prefab to attach, despite the variable's
            // name; if the resource is empty, the head pool supplies the head instead.
            if (!string.IsNullOrEmpty(sResource))
            {
                pfBodyWhenUsingSpecificHead = Prefabber.Load<GameObject>(sResource);
            }
           
        }
     
        return GetBody(tAnchor, ChefGuestHeads.Get.GetCharacterBodyResource(characterType), intendedUse, pfBodyWhenUsingSpecificHead, pSpecificHead);
    }
    /// <summary>
    /// Uses the first pool whose prefab is exactly pfSpecific and gives it a pooled head of the
    /// body's gender; with no matching pool it falls back to the generic gender-based body.
    /// </summary>
    public Actor GetBody(Transform tAnchor, GameObject pfSpecific,HeadUse intendedUse = HeadUse.defaultUse)
    {
        foreach(ZPool zPool in pools)
        {
            if ( zPool.m_prefab == pfSpecific)
            {
                BodyBase pSpecfic = (BodyBase)zPool.Get();
                pSpecfic.Anchor(tAnchor);
                Actor pActorSpecific = pSpecfic.GetComponent<Actor>();
                pActorSpecific.AttachHead(Game.Get.headPool.GetHead(pSpecfic.m_Type, null, intendedUse), true);
                return pActorSpecific;
            }
        }

        return GetBody(tAnchor,intendedUse);
    }

    /// <summary>
    /// Looks for a pool whose prefab name matches assetName, or matches the part after the first
    /// slash. For example, "female/BodyA" matches a prefab named "BodyA". A null assetName matches
    /// no pool.
    /// </summary>
    public Actor GetBody(Transform tAnchor, string assetName, HeadUse intendedUse = HeadUse.defaultUse, GameObject pfSpecificHead = null, HeadBase headBase = null)
    {
        BodyBase body = null;
        foreach (ZPool zPool in pools)
        {
            if (zPool.m_prefab.name != assetName)
            {
                // asset names will come as "gender/asset" from when they point to another bundle, but once we have
                // our bundles they exist in the same bundle and just get their name without the folder path.
                // that said, we should make it handle both cases. flip flop as needed.
                if ( assetName != null && assetName.Contains('/') )
                {
                    if (zPool.m_prefab.name != assetName.Split('/')[1] )
                    {
                        continue;
                    }
                }
                else
                {
                    continue;
                }
            }
           
            body = (BodyBase) zPool.Get();
            break;
        }
        // No pool matched, so a standalone body is built from CharBodies resources or Prefabber.
        // This body does not come from a pool.
        if (body == null && assetName != null)
        {
            GameObject pf = (GameObject)Resources.Load("CharBodies/" + assetName);
            if ( pf == null )
            {
                pf = Prefabber.LoadGameObject(assetName);
            }
            if (pf != null)
            {
                GameObject b = Prefabber.Build(pf, tAnchor, false);
                if ( b != null)
                {
                    body = b.GetComponent<BodyBase>();
                }
            }
        }

        if (body != null)
        {
            body.Anchor(tAnchor);
            Actor pActor = body.GetComponent<Actor>();
            // The head is chosen in this order: the supplied headBase, then a head built from
            // pfSpecificHead at the neck at this actor's head scale, then a pooled head matching
            // the body's gender.
            if (headBase == null)
            {
                // if the caller provides a head prefab to attach this body to,
                // we won't get a head, and just attach that provided head.
                if (pfSpecificHead != null)
                {
                   GameObject head = pActor.Attach(pfSpecificHead, Body.Attachment.joints.neck_joint, pActor.m_HeadScale, false);
                   headBase = head.GetComponent<HeadBase>();

                }
                else
                {

                  headBase = Game.Get.headPool.GetHead(body.m_Type, null, intendedUse);
                }
            }

            pActor.AttachHead(headBase,true);
            return pActor;
        }

        // Reached when no body could be found or built. The supplied head, if any, is passed on so
        // the generic body still gets it.
        return GetBody(tAnchor, intendedUse, eGender.nuetral, null, headBase);
    }
    /// <summary>
    /// Uses the supplied head or takes a pooled one by gender and optional local ID. The head's
    /// user can then override the body with an equipped friend outfit, which is built standalone
    /// and returned early with the optional hat replacing all head accessories.
    /// </summary>
    public Actor GetBody(Transform tAnchor, HeadUse intendedUse = HeadUse.defaultUse, eGender type = eGender.nuetral, string sForceLocalID=null, HeadBase pForSpecificHead = null)
    {

        // create a head if needed.
        HeadBase pSpecificHead = null;
        if (pForSpecificHead != null)
        {
            pSpecificHead = pForSpecificHead;
        }
        else
        {
            pSpecificHead = Game.Get.headPool.GetHead(type, sForceLocalID, intendedUse);
           
        }

        if ( pSpecificHead.m_User != null )
        {
            // check for a user override body/outfit
            ChefShopManager.ChefOutfit.Variation variation = ChefShopManager.Get.GetEquippedOutfitVariation(pSpecificHead.m_User);
            if ( variation != null )
            {
                if (variation.m_FriendOutfitPrefabName != null)
                {
                    GameObject pOverrideBody = Resources.Load<GameObject>(variation.m_FriendOutfitPrefabName);
                    if (pOverrideBody != null)
                    {
                        GameObject pfod = Prefabber.Build(pOverrideBody, tAnchor, false);
                        BodyBase bb = pfod.GetComponent<BodyBase>();
                        bb.Anchor(tAnchor);
                        Actor ap = pfod.GetComponent<Actor>();
                        ap.AttachHead(pSpecificHead, true);
                        if (variation.m_HatPrefabName != null)
                        {
                            GameObject hat = Resources.Load<GameObject>(variation.m_HatPrefabName);
                            if (hat != null)
                            {
                                pSpecificHead.RemoveAllAccessaries();
                                pSpecificHead.AddAccessary(hat);
                            }
                        }

                        return ap;
                    }
                }
            }
        }

        // get the body pool that matches the sex of this head
        ZPool bodyPool = GetBodyPool(pSpecificHead.m_Type);

        // create a body if needed.
        BodyBase specfic = null;
     
        // A caller-supplied head gets a freshly built copy of the pool's peeked body rather than a
        // pooled instance, so the pool's in-use count does not change.
        if( pForSpecificHead != null )
        {
            // make sure we're getting the right pool peeked, and a body that can fit this head.
            BodyBase body = (BodyBase)bodyPool.Peek();
            GameObject testBody = Prefabber.Build(body.gameObject, tAnchor, false);
            specfic = testBody.GetComponent<BodyBase>();
            Actor testActor = specfic.GetComponent<Actor>();
        }
        else
        {
          specfic = (BodyBase)bodyPool.Get();
        }

        specfic.Anchor(tAnchor);
        Actor pActorSpecific = specfic.GetComponent<Actor>();
        pActorSpecific.AttachHead(pSpecificHead, true);
        return pActorSpecific;
    }
    /// <summary>
    /// Only considers generic pools whose first body is neutral or matches the given gender. It
    /// keeps the pools with the highest cost score, which means the fewest in use, and picks one at
    /// random.
    /// </summary>
    private ZPool GetBodyPool( eGender type)
    {

        // if we use multiple bodies per sex, this needs to return the body pool thats least in use/favorit
        int nLowestCost = int.MinValue;
        List<int> lowestCost = new List<int>();

        for (int i = 0; i < pools.Count; i++)
        {
            ZPool zPool = pools[i];

            if ((zPool as BodyBase.Pool).m_CharacterType != CharacterType.None)
            {
                continue;
            }


            // The first pooled body serves as a sample for the whole pool's gender.
            BodyBase bb = (BodyBase)zPool.First();
            if (bb.m_Type != eGender.nuetral)
            {
                if (bb.m_Type != type)
                {
                    continue;
                }
            }
            // weight each pool params
            int nCost = 0;

            // For example, pools with 2, 0 and 0 bodies in use score -2000, 0 and 0, so the last
            // two tie and one of them is chosen after shuffling.
            nCost -= zPool.inuse * 1000;



            if (nCost > nLowestCost)
            {
                nLowestCost = nCost;
                lowestCost.Clear();
            }
            if (nCost == nLowestCost)
            {
                lowestCost.Add(i);
            }

        }
        // choose lowest cost from all pools.
        if (lowestCost.Count > 0)
        {
            lowestCost.Shuffle();
            return pools[lowestCost[0]];
        }
        // With no generic pool fitting the gender, any pool is picked at random, including
        // character-specific ones.
        return pools[Random.Range(0, pools.Count)];
    }
    /// <summary>
    /// Returns the prefab of the pool GetBodyPool selects, so repeated calls may return different
    /// prefabs.
    /// </summary>
    public GameObject GetPrefabToMatchHead( HeadBase pSpecificHead )
    {
        ZPool bodyPool = GetBodyPool(pSpecificHead.m_Type);
        return bodyPool.m_prefab;
    }

    /// <summary>
    /// Gets a body, by the given asset first and then generically, hides its own head and attaches
    /// headPrefab at the neck at scale 1. It then connects the body's mouth-flap driver to the new
    /// head's jaw, matches skin colour, and for a known friend replaces the head's accessories with
    /// their equipped hat.
    /// </summary>
    public Actor buildAndAttachHead(Transform tAnchor, GameObject headPrefab, out GameObject newHead, string sFriendID = null, string specificBodyAsset = null)
    {
        Actor actor = null;
        if (specificBodyAsset != null)
        {
            actor = GetBody(tAnchor,specificBodyAsset);
        }
        if (actor == null)
        {
            actor = GetBody(tAnchor);
        }
        actor.hideHead();
        newHead = actor.Attach(headPrefab, Body.Attachment.joints.neck_joint, 1f, false);
        // The jaw is connected only when both the body driver and the head finder exist.
        MouthFlapDriverFinder hmouth = newHead.GetComponentInChildren<MouthFlapDriverFinder>();
        MouthFlapDriver bmouth = actor.GetComponent<MouthFlapDriver>();
        if (bmouth != null && hmouth != null)
        {
            bmouth.SetJaw(hmouth.transform);
        }
        actor.UpdateSkinColor(newHead.GetComponent<HeadBase>());

        if (sFriendID != null)
        {
            zUser pUser = zUserManager.instance.getUser(sFriendID);

            if (pUser != null)
            {
                ChefShopManager.ChefOutfit.Variation variation = ChefShopManager.Get.GetEquippedOutfitVariation(pUser);
                if (variation != null)
                {
                    if (variation.m_HatPrefabName != null)
                    {
                        GameObject hat = Resources.Load<GameObject>(variation.m_HatPrefabName);
                        if (hat != null)
                        {
                            HeadBase hb = newHead.GetComponent<HeadBase>();
                            if (hb != null)
                            {
                                hb.RemoveAllAccessaries();
                                hb.AddAccessary(hat);
                            }
                        }
                    }
                }
            }
        }

       
        return actor;
    }
}
