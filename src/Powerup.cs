/*
 * Serializable definition of one powerup's display, purchase and presentation data. It also offers
 * two lookups: the unlock count, which a config flag caps at one for pre-game powerups, and the
 * first level whose FTUE powerup list names this powerup.
 */
using System;
using System.Linq;
using UnityEngine;

[System.Serializable]
public class Powerup 
{
	//-----------------------------------------
	// Public Fields
	//-----------------------------------------
	public string m_DisplayName;
	public string m_Icon;
	public GameObject m_ButtonPrefab;
	public string m_Description;
	public string m_UnlockDesc;
	public string m_MtxID;
	public string m_CoinProductID;
	public GameObject m_Prefab;
	public GameObject m_PresPregame;
	public GameObject m_PresActivation;
	public GameObject m_PresActivationScreen;
	public string m_PresSelectFTUEText;
	public int m_UnlockCount;
	public bool m_PreGame;
	public zFriendFlixUser.GiftTypes m_GiftType;
	public bool m_Purchaseable;
	public bool m_IsTest;
	
	//-----------------------------------------
	// Public Functions
	//-----------------------------------------
	public int GetUnlockCount()
	{
		// The config flag defaults to false, so m_UnlockCount applies unless the flag is set.
		if(m_PreGame && GameConfig.getValue<bool>("PreGamePowerupFTUEAwardOnlyOne", false))
			return 1;
		return m_UnlockCount;
	}

	//looks for level at which the powerup belongs, returns the 1-based level number, or int.MaxValue if none
	public int findUnlockLevel
	{
		get
		{
			// Matching is on m_DisplayName, so the display name must equal the entry used in
			// ftuePowerupIDs; the first level in list order that contains it wins.
			var mylevel = Game.Get.progressTracking.levelList.FirstOrDefault(l => l.levelInfo.ftuePowerupIDs.Contains(m_DisplayName));;
			
			// A levelIndex of 4 yields 5.
			return (mylevel == null ? int.MaxValue : (mylevel.levelInfo.levelIndex+1));
		}
	}
}
