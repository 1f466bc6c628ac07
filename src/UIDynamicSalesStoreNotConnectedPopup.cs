/*
 * Setup stores the callback and starts a coroutine that checks whether the IAP manager is ready to
 * purchase and, if not, rechecks every five seconds; once it is ready, the callback runs a single
 * time.
 */
using UnityEngine;
using System.Collections;

public class UIDynamicSalesStoreNotConnectedPopup : MonoBehaviour
{
	// Sub components.
	public GameObject m_BillingNotSupportedLabel;
	public GameObject m_ConnectingToStoreLabel;
	public GameObject m_LoadingIcon;
	public UIButtonZ m_ButtonZ;

	public delegate void OnConnectedToStoreDelegate();
	OnConnectedToStoreDelegate m_OnConnectedToStoreCallback;

	/// <summary>
	/// Method to be called when this window opens.
	/// </summary>
	/// <param name="oCallback"></param>
	public void Setup(OnConnectedToStoreDelegate oCallback)
	{		
		m_OnConnectedToStoreCallback = oCallback;

		StartCoroutine(UpdateStateCR());
	}

	private IEnumerator UpdateStateCR()
	{
		// The check runs before the first wait, so a store that is already ready fires the
		// callback inside the Setup call itself.
		while (IAPManager.instance.isReadyToPurchase() == false)
		{
			yield return new WaitForSeconds(5.0f);
		}

		m_OnConnectedToStoreCallback();

		yield break;
	}
}
