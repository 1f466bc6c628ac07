/*
 * Picks the gold sprite settings for a quantity from a list of entries, each holding a minimum
 * count.
 */
using UnityEngine;
using System.Collections.Generic;

public class GoldSpriteRes : SimpleRes<GoldSpriteRes> 
{
    [System.Serializable]
    public class GoldSpriteInfo
    {
        public int m_MinCount;
        public string m_SpriteName;
        public bool m_ShowFX;
    }

    public List<GoldSpriteInfo> m_Infos;

    public static GoldSpriteInfo GetGoldSpriteInfo(int quantity)
    {
        LoadInstance("GoldSpriteRes");
        GoldSpriteInfo resultInfo = instance.InstanceGetGoldSpriteInfo(quantity);
        return resultInfo;
    }

    public GoldSpriteInfo InstanceGetGoldSpriteInfo(int quantity)
    {
        int bestMatchIndex = -1;
        GoldSpriteInfo resultInfo = null;

        foreach (GoldSpriteInfo info in m_Infos)
        {
            // Keeps the entry with the largest m_MinCount strictly below quantity, whatever the
            // list order. With minimums 0, 10 and 50, a quantity of 10 selects the 0 entry and 11
            // selects the 10 entry. Since the running best starts at -1, negative minimums never
            // match, and a quantity of 0 returns null.
            if (info.m_MinCount > bestMatchIndex && info.m_MinCount < quantity)
            {
                bestMatchIndex = info.m_MinCount;
                resultInfo = info;
            }
        }

        return resultInfo;
    }
}
