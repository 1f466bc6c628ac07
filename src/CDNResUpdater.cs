/*
 * Fetches, loads and imports a fixed set of asset bundles in the background. On Start, and again
 * after each manifest update completes, a coroutine marks every bundle for fetch with its
 * priority. Each frame it moves fetched bundles into loading and imports every loaded resource
 * that is a CDNImportable. A manifest update starting stops the coroutine, so a restart begins the
 * fetch over from scratch.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CDNResUpdater : MonoBehaviour
{
    Coroutine m_UpdateRoutine;
    ZEventBank m_EventBank;
    /// <summary>
    /// Each row is bundle config key, backup bundle name, resource class name and fetch priority;
    /// the other methods index these four columns by row.
    /// </summary>
    object[,] m_ResToUpdate = new object[,] {
            /* AssetBundle Key                      , AssetBundle Backup DLC Name    , Class Name             , Priority */
            { "CharactersAssetBundle"               , "characters"                   , "CharacterRes"         ,  0 },
            { "PostGameAnimsAssetBundle"            , "postgameanims"                , "PostGameAnims"        ,  -10 },
            { "LoadingHintResAssetBundle"           , "loadinghints",                  "LoadingHintRes"       ,  0 },
            { "BoardEntryAssetBundle"               , "boardentries"                 , "BoardEntryLookup"     ,  0 },
    };

    private void Start()
    {
        m_UpdateRoutine = StartCoroutine(crCheckForUpdates());
    }
    private void OnEnable()
    {
        // Listeners are registered while enabled and removed in OnDisable.
        m_EventBank = new ZEventBank(
            ZEventBank.Listener<ZAssetBundleManifestUpdateStart>(OnZAssetBundleManifestUpdateStart),
            ZEventBank.Listener<ZAssetBundleManifestUpdateComplete>(OnZAssetBundleManifestUpdateComplete)
            );
    }
    private void OnDisable()
    {
        m_EventBank.RemoveAll();
    }
    void OnZAssetBundleManifestUpdateStart(ZAssetBundleManifestUpdateStart e)
    {
        StopCoroutine(m_UpdateRoutine);
    }
    void OnZAssetBundleManifestUpdateComplete(ZAssetBundleManifestUpdateComplete e)
    {
        m_UpdateRoutine = StartCoroutine(crCheckForUpdates());
    }
    /// <summary>
    /// Reads the config value named by column 0, passing the backup name from column 1 as the
    /// second argument.
    /// </summary>
    string GetAssetBundle(int i)
    {
        return GameConfig.getValue<string>((m_ResToUpdate[i, 0] as string), (m_ResToUpdate[i, 1] as string));
    }
    /// <summary>
    /// For example, if the bundle resolves to "characters", the path is "characters/CharacterRes".
    /// </summary>
    string GetResPath(int i)
    {
        return (string)GetAssetBundle(i) + "/" + (string)m_ResToUpdate[i, 2];
    }
    int GetPriority(int i)
    {
        return (int)m_ResToUpdate[i, 3];
    }
    /// <summary>
    /// Each row index moves from fetching to loading and is then dropped once imported. The loop
    /// yields a frame per pass until both lists are empty.
    /// </summary>
    IEnumerator crCheckForUpdates()
    {
        List<int> fetching = new List<int>();
        List<int> loading = new List<int>();
        
        for (int i = 0; i < m_ResToUpdate.GetLength(0); i++)
        {
            fetching.Add(i);

            ZAssetBundleSystem.SetFetch(GetAssetBundle(i), true);
            ZAssetBundleSystem.SetPriority(GetAssetBundle(i), GetPriority(i));
        }

        while (fetching.Count > 0 || loading.Count > 0)
        {
                    for (int i = 0; i < fetching.Count; i++)
                    {
                        if (ZAssetBundleSystem.IsFetched(GetAssetBundle(fetching[i])))
                        {
                            int fetched = fetching[i];
                            // An index stays in fetching, and is retried next frame, until the
                            // load request is accepted.
                            if (ZAssetBundleSystem.SetLoad(GetResPath(fetched),true))
                            {
                                // The index is decremented after RemoveAt so the element shifted
                                // into this slot is not skipped.
                                fetching.RemoveAt(i); // once loaded, remove from files to load, this way we know everything we have loaded as we go.
                                --i;
                                loading.Add(fetched);
                            }
                        }
                    }

                    for (int i = 0; i < loading.Count; i++)
                    {
                        if (ZAssetBundleSystem.IsLoaded(GetResPath(loading[i])))
                        {
                            int loaded = loading[i];


                            // Some Types needs to be imported, filter the right ones
                            CDNImportable res = ZAssetBundleSystem.Get(GetResPath(loaded), false) as CDNImportable;
                            if(res != null)
                            {
                                loading.RemoveAt(i); // once loaded, remove from files to load, this way we know everything we have loaded as we go.
                                --i;
                                res.Import();
                            }
                            else
                            {
                                // A loaded resource that is not importable is requested again and
                                // stays in loading.
                                ZAssetBundleSystem.SetLoad(GetResPath(loaded), true);
                            }

                        }
                    }


                    // Polling is spread over frames.
                    yield return null;
        }

    }
}
