using UnityEngine;
using System.Collections;

/// <summary>
/// A powerup button (in the HUD, or shown in a buy confirmation): its name, count, lock and buy
/// state, kept up to date from PowerupInventoryEvent. Its button child sends "InGamePowerup".
/// PowerupButtonEnableEvent and EnableUsage turn it on and off; TryUnlockPresentation unlocks a
/// new powerup with its presentation.
/// </summary>
public class UIPowerup : MonoBehaviour
{
	public UILabel m_Name;
	public UILabel m_Count;
	public UISprite m_Icon;
	public GameObject m_Lock;
	/// <summary>
	/// Shown when the player has none and can buy some.
	/// </summary>
	public GameObject m_BuyGroup;
	public UIButton m_Button;
	/// <summary>
	/// The finger that points at the button during its tutorial.
	/// </summary>
	public GameObject m_TutorialArrow;
	public GameObject m_UnlockParticle;
	/// <summary>
	/// Seconds between the steps of the unlock presentation.
	/// </summary>
	public float m_UnlockStepTime = 0.5f;

	public PowerupInventoryEvent.Inventory inventory { get; private set; }

	private bool m_bUsable = true;
	private bool m_bPresentingUnlock;
	private ZEventBank m_EventBank;

	public void setup(PowerupInventoryEvent.Inventory inv)
	{
		inventory = inv;
		Refresh();
	}

	public void EnableUsage(bool bEnable)
	{
		m_bUsable = bEnable;
		UIGlobal.setButtonEnabledSafe(m_Button, bEnable);
	}

	public void EnableTutorial(bool bShow, bool bAnimate)
	{
		UIGlobal.setActiveSafe(m_TutorialArrow, bShow);
		if (bShow && bAnimate && m_TutorialArrow != null)
		{
			UITweener tween = m_TutorialArrow.GetComponent<UITweener>();
			if (tween != null)
				tween.PlayForward();
		}
	}

	/// <summary>
	/// Unlocks the powerup if it is still locked, presenting the unlock; nothing otherwise.
	/// </summary>
	public void TryUnlockPresentation()
	{
		if (inventory == null || m_bPresentingUnlock || !gameObject.activeInHierarchy)
			return;
		StartCoroutine(crUnlockPresentation());
	}

	protected virtual void OnEnable()
	{
		m_EventBank = new ZEventBank(
			ZEventBank.Listener<PowerupInventoryEvent>(OnPowerupInventoryEvent),
			ZEventBank.Listener<PowerupButtonEnableEvent>(OnPowerupButtonEnableEvent),
			ZEventBank.Listener<UIPowerupUnlockEvent>(OnUIPowerupUnlockEvent)
		);
		Refresh();
	}

	protected virtual void OnDisable()
	{
		m_EventBank.RemoveAll();
		m_bPresentingUnlock = false;
	}

	/// <summary>
	/// Only pregame buttons react to an unlock request; in game the puzzle calls
	/// TryUnlockPresentation on the button it teaches.
	/// </summary>
	protected virtual void OnUIPowerupUnlockEvent(UIPowerupUnlockEvent e)
	{
	}

	void OnPowerupInventoryEvent(PowerupInventoryEvent e)
	{
		Refresh();
	}

	void OnPowerupButtonEnableEvent(PowerupButtonEnableEvent e)
	{
		EnableUsage(e.enable);
	}

	IEnumerator crUnlockPresentation()
	{
		m_bPresentingUnlock = true;
		if (!NeedsUnlock())
		{
			m_bPresentingUnlock = false;
			yield break;
		}
		ZEventSystem.Raise(new UIPowerupUnlockPresentationEvent(UIPowerupUnlockPresentationEvent.types.Start));
		yield return new WaitForSeconds(m_UnlockStepTime);
		UIGlobal.setActiveSafe(m_UnlockParticle, true);
		ZEventSystem.Raise(new UIPowerupUnlockPresentationEvent(UIPowerupUnlockPresentationEvent.types.PlayUnlockParticle));
		yield return new WaitForSeconds(m_UnlockStepTime);
		inventory.Unlock();
		ZEventSystem.Raise(new UIPowerupUnlockPresentationEvent(UIPowerupUnlockPresentationEvent.types.UnlockPowerup));
		Refresh();
		yield return new WaitForSeconds(m_UnlockStepTime);
		UIGlobal.setActiveSafe(m_UnlockParticle, false);
		ZEventSystem.Raise(new UIPowerupUnlockPresentationEvent(UIPowerupUnlockPresentationEvent.types.End));
		m_bPresentingUnlock = false;
	}

	/// <summary>
	/// Whether the powerup's own unlock (with its free ones) has not happened yet.
	/// </summary>
	protected bool NeedsUnlock()
	{
		zUser user = zCurrentUser.instance;
		return user != null && !user.getBool("PowerupUnlocked_" + inventory.getID, false, UserDataStore.LocalAndServer);
	}

	protected virtual void Refresh()
	{
		if (inventory == null)
			return;
		Powerup powerup = inventory.getPowerup;
		bool bUnlocked = inventory.unlocked;
		int nCount = inventory.available;
		UIGlobal.setLabelTextSafe(m_Name, Localization.Get(powerup.m_DisplayName));
		UIGlobal.setLabelTextSafe(m_Count, nCount.ToString());
		UIGlobal.setActiveSafe(m_Count, bUnlocked && nCount > 0);
		UIGlobal.setSpriteNameSafe(m_Icon, powerup.m_Icon);
		UIGlobal.setActiveSafe(m_Lock, !bUnlocked);
		UIGlobal.setActiveSafe(m_BuyGroup, inventory.canBuy);
		UIGlobal.setButtonEnabledSafe(m_Button, m_bUsable && bUnlocked);
	}
}
