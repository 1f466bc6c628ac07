/// <summary>
/// This game's user rules on top of zFriendFlixUser: which gifts may be handed out now.
/// </summary>
public class zSybeZoUser : zFriendFlixUser
{
	/// <summary>
	/// The powerup definitions (a Powerups asset).
	/// </summary>
	public const string POWERUPS_RESOURCE = "Powerups";

	/// <summary>
	/// A powerup may be given once the level that introduces it is reached; golden hearts only
	/// while none are running; everything else always.
	/// </summary>
	public static bool isGiftAllowed(GiftTypes eType)
	{
		if (eType == GiftTypes.invalid)
			return false;
		if (eType == GiftTypes.UnlimitedHeart)
			return !isGoldenHeartActive(zCurrentUser.instance);
		Powerups oPowerups = UnityEngine.Resources.Load<Powerups>(POWERUPS_RESOURCE);
		if (oPowerups == null || oPowerups.m_Powerups == null || Game.Get == null || Game.Get.progressTracking == null)
			return true;
		foreach (Powerup oPowerup in oPowerups.m_Powerups)
		{
			if (oPowerup.m_GiftType == eType)
				return hasProgressedToLevel(oPowerup.findUnlockLevel);
		}
		return true;
	}
}
