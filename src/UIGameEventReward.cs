/*
 * When enabled, fills the contents list with the gifts of the reward named m_RewardID from the
 * available event, and stops early when any piece is missing.
 */
using UnityEngine;

public class UIGameEventReward : MonoBehaviour
{
    public string m_RewardID;
	public UIPurchaseContentsList m_PurchaseContentsList;
	
	void OnEnable()
	{
		if ( m_PurchaseContentsList == null )
		{
			return;
		}

		GameEvent gameEvent = GameEventManager.get.availableEvent;
		if ( gameEvent == null || gameEvent.m_CustomRewards == null )
		{
			return;
		}

		CustomReward reward = gameEvent.m_CustomRewards.GetReward( m_RewardID );
		if ( reward == null )
		{
			return;
		}

		m_PurchaseContentsList.Setup( reward.gifts );
	}
}
