using UnityEngine;

/// <summary>
/// A pregame powerup button for the powerup m_PowerupID: the player taps it (its UIButtonZ sends
/// "buypowerup") to choose the powerup for the next puzzle, or to buy or unlock it. After a
/// won level (UIPowerupUnlockEvent for pregame) it presents its unlock once the level that brings
/// it has been reached.
/// </summary>
public class UIPowerupButton : UIPowerup
{
	public string m_PowerupID;
	/// <summary>
	/// Shown while the powerup is chosen for the next puzzle.
	/// </summary>
	public GameObject m_Selected;

	public PowerupInventoryEvent.Inventory GetInventory()
	{
		if (inventory == null && Game.Get != null && Game.Get.powerupInventory != null)
			setup(Game.Get.powerupInventory.getInv(m_PowerupID));
		return inventory;
	}

	protected override void OnEnable()
	{
		GetInventory();
		base.OnEnable();
	}

	protected override void OnUIPowerupUnlockEvent(UIPowerupUnlockEvent e)
	{
		if (e.inGame || GetInventory() == null || !NeedsUnlock())
			return;
		int nLevel = inventory.getPowerup.findUnlockLevel;
		if (nLevel != int.MaxValue && zFriendFlixUser.hasProgressedToLevel(nLevel))
			TryUnlockPresentation();
	}

	protected override void Refresh()
	{
		base.Refresh();
		UIGlobal.setActiveSafe(m_Selected, inventory != null && inventory.enabled);
	}
}
