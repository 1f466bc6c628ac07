/*
 * Implements the AsyncLoadable shape on ZAssetBundleSystem for one asset, tracked by name.
 * LoadAsync records the name and the system's Reloading flag, then requests a load when the asset
 * is fetched but not yet loaded. Wait yields once per frame for as long as that condition holds.
 */
using System;
using System.Collections;
using UnityEngine;

public class zAssetBundleAsyncLoad : AsyncLoadable
{
    private string m_AssetName = string.Empty;
    private bool m_Reloading = false;

    //---------------------------------------------------------------------
    public UnityEngine.Object m_Asset
    {
        get
        {
            return ZAssetBundleSystem.Get(m_AssetName, false);
        }
    } // m_Asset

    //---------------------------------------------------------------------
    public int m_Priority
    {
        get
        {
            // Always 0; a value that is set goes to ZAssetBundleSystem and is not kept here.
            return 0;
        }
        set
        {
            ZAssetBundleSystem.SetPriority(m_AssetName, value);
        }
    } // m_Priority

    public void LoadAsync(string assetname)
    {
        m_AssetName = assetname;
        m_Reloading = ZAssetBundleSystem.Reloading;

        if (ZAssetBundleSystem.IsFetched(m_AssetName) && !ZAssetBundleSystem.IsLoaded(m_AssetName))
        {
            ZAssetBundleSystem.SetLoad(assetname, true);
        }
    }

    public IEnumerator Wait()
    {
        while (ZAssetBundleSystem.IsFetched(m_AssetName) && !ZAssetBundleSystem.IsLoaded(m_AssetName))
        {
            // 최초 로드가 부족하고 재 로드중이라면 로드 확장한다.
            if (m_Reloading)
            {
                // Re-reads Reloading and reissues SetLoad on each frame this branch runs.
                LoadAsync(m_AssetName);
            }

            yield return null;
        }
    } // Wait
} // class zAssetBundleAsyncLoad
