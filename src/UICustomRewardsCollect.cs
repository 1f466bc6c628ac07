/*
 * Passes a reward's gifts to the assigned contents-list component, or does nothing if none is
 * assigned.
 */
using UnityEngine;

public class UICustomRewardsCollect : MonoBehaviour
{
    public UIPurchaseContentsList m_PurchaseContentsList;

    public void Setup(CustomReward reward)
    {
        // When no list is assigned, the reward is never read.
        if (m_PurchaseContentsList != null)
        {
            m_PurchaseContentsList.Setup(reward.gifts);
        }
    }
}
