using System.Collections;
using UnityEngine;

/// <summary>
/// The title and login screen (Game state login): the player starts with "play" or connects to
/// Facebook with "facebook_login". The first Facebook login earns a reward ("LoginRewardCoins"
/// coins, shown with GameRes' incentivized login popup); m_DisplayingLoginReward is true while
/// that popup is up.
/// </summary>
public class Login : MonoBehaviour
{
	public static bool m_DisplayingLoginReward { get; private set; }

	private ZEventBank m_EventBank;

	void OnEnable()
	{
		m_EventBank = new ZEventBank(
			ZEventBank.Listener<UIMessageEvent>(OnUIMessageEvent),
			ZEventBank.Listener<DRAVALINUserZidAvailableEvent>(OnUserZidAvailable));
	}

	void OnDisable()
	{
		m_EventBank.RemoveAll();
	}

	void Start()
	{
		ZEventSystem.Raise(new EnterTitleScreen());
	}

	void OnUIMessageEvent(UIMessageEvent e)
	{
		switch (e.buttonZ.m_ClickCommand)
		{
			case "play":
				ZEventSystem.Raise(new GameRequestStateEvent(Game.eStates.map, Game.eStates.map));
				break;
			case "facebook_login":
				if (zdkinit.instance != null && !zCurrentUser.instance.isLoggedIn())
					zdkinit.instance.StartFBLogin();
				break;
		}
	}

	void OnUserZidAvailable(DRAVALINUserZidAvailableEvent e)
	{
		if (e.IsFBZid && !zCurrentUser.instance.getBool("HasReceivedLoginReward", false))
			StartCoroutine(crLoginReward());
	}

	IEnumerator crLoginReward()
	{
		int nCoins = GameConfig.getValue("LoginRewardCoins", 0);
		zCurrentUser.instance.setBool("HasReceivedLoginReward", true);
		zCurrentUser.instance.save(UserDataStore.LocalAndServer);
		if (nCoins <= 0)
			yield break;
		m_DisplayingLoginReward = true;
		GiftParameters oGift = new GiftParameters(zFriendFlixUser.GiftTypes.Coins, nCoins, "#Login_Reward_Title");
		oGift.m_Source = "FacebookLogin";
		GameRes oRes = Game.Get != null ? Game.Get.GetComponent<GameRes>() : null;
		if (oRes != null && !string.IsNullOrEmpty(oRes.m_IncentivizedLoginPrefab))
			oGift.m_DisplayPrefab = oRes.m_IncentivizedLoginPrefab;
		yield return StartCoroutine(oGift.crShow());
		m_DisplayingLoginReward = false;
	}
}
