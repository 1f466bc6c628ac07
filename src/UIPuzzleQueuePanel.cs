using UnityEngine;

/// <summary>
/// The in-puzzle powerup panel; its check is reset when a powerup is taken back from the board or
/// runs out.
/// </summary>
public class UIPuzzleQueuePanel : MonoBehaviour
{
	/// <summary>bEnableButtons lets the powerup buttons be used again.</summary>
	public void ResetPowerupCheck(bool bEnableButtons)
	{
		ZEventSystem.Raise(new PowerupButtonEnableEvent(bEnableButtons));
	}
}
