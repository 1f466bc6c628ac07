/*
 * Raising a coin-purchase event makes each enabled bank button spawn its purchase effect at its
 * set position. Buttons listen only while enabled.
 */
using UnityEngine;

public class CoinPurchaseComplete : ZGameEvent {
	/// <summary>
	/// The handler below never reads this amount.
	/// </summary>
	public int m_nAddAmount;
	public CoinPurchaseComplete(int nAddAmount) {
		m_nAddAmount = nAddAmount;
	}
}

public class UIBankButton : MonoBehaviour {
	public GameObject m_PurchaseEffect;
	public Transform  m_PurchaseEffecPosition;
	void OnEnable() {
		ZEventSystem.AddListener<CoinPurchaseComplete>(OnCoinPurchaseComplete);
	}
	void OnDisable() {
		ZEventSystem.RemoveListener<CoinPurchaseComplete>(OnCoinPurchaseComplete);
		
	}
	void OnCoinPurchaseComplete(CoinPurchaseComplete e) {
		var newObject = Prefabber.Build(m_PurchaseEffect, m_PurchaseEffecPosition,true,false);
	}
}
