using System.Collections;
using System.Collections.Generic;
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

	/// <summary>
	/// The player's controls, hidden until the title animation has played.
	/// </summary>
	public GameObject[] m_Controls;

	private ZEventBank m_EventBank;
	private bool m_bAppUpdateShown;

	void OnEnable()
	{
		m_EventBank = new ZEventBank(
			ZEventBank.Listener<UIMessageEvent>(OnUIMessageEvent),
			ZEventBank.Listener<DRAVALINUserZidAvailableEvent>(OnUserZidAvailable),
			ZEventBank.Listener<GameConfigUpdatedEvent>(e => CheckForAppUpdate()));
	}

	void OnDisable()
	{
		m_EventBank.RemoveAll();
	}

	void Awake()
	{
		foreach (GameObject oControl in m_Controls)
			UIGlobal.setActiveSafe(oControl, false);
	}

	void Start()
	{
		ZEventSystem.Raise(new EnterTitleScreen());
		CheckForAppUpdate();
		StartCoroutine(crTitleAnim());
	}

	/// <summary>
	/// Plays the first title animation (in TitleAnims' random order) that the player and their
	/// local friends can fill: the player is the first actor, friends the next, nobody the rest.
	/// The controls come back when the animation's finish time has passed.
	/// </summary>
	IEnumerator crTitleAnim()
	{
		List<zUser> oUsers = new List<zUser> { zCurrentUser.instance };
		oUsers.AddRange(zCurrentUser.instance.getLocalFriends());
		foreach (TitleAnims.AnimInfo oInfo in TitleAnims.GetRandomizedAnimInfoList())
		{
			if (oInfo.m_MinimumRequiredUsers > oUsers.Count)
				continue;
			GameObject oPrefab = Prefabber.LoadGameObject("TitleAnims/" + oInfo.m_PrefabName);
			if (oPrefab == null)
				continue;
			GameObject oAnim = Prefabber.Build(oPrefab, transform, true);
			TitleAnimActor[] aActors = oAnim.GetComponentsInChildren<TitleAnimActor>(true);
			for (int i = 0; i < aActors.Length; ++i)
				aActors[i].SetupForZUser(i < oUsers.Count ? oUsers[i] : null);
			yield return new WaitForSeconds(oInfo.m_FinishTime);
			break;
		}
		foreach (GameObject oControl in m_Controls)
			UIGlobal.setActiveSafe(oControl, true);
	}

	/// <summary>
	/// The title's buttons, which a modal dialog (the update popup, the login gift) keeps from the player's finger
	/// as the map's and the puzzle's input are kept.
	/// </summary>
	void OnUIMessageEvent(UIMessageEvent e)
	{
		switch (e.buttonZ.m_ClickCommand)
		{
			case "play":
				if (!UIGlobal.instance.isModalDialogActive())
					ZEventSystem.Raise(new GameRequestStateEvent(Game.eStates.map, Game.eStates.map));
				break;
			case "facebook_login":
				if (zdkinit.instance != null && !zCurrentUser.instance.isLoggedIn() && !UIGlobal.instance.isModalDialogActive())
					zdkinit.instance.StartFBLogin();
				break;
			case "app_update":
				Application.OpenURL(zApplication.instance.m_AppStoreLink);
				break;
		}
	}

	/// <summary>
	/// A version newer than this one named by the config ("AppUpdateVersion") asks the player to
	/// update, once a title screen; below "AppUpdateRequiredVersion" the popup can't be closed.
	/// Checked when the title shows and again when the config changes (server values come later).
	/// </summary>
	void CheckForAppUpdate()
	{
		if (m_bAppUpdateShown || zApplication.ConvertVersionNumber(GameConfig.getValue<string>("AppUpdateVersion", ""), 0) <= zApplication.versionNumber)
			return;
		m_bAppUpdateShown = true;
		UIAppUpdatePopup.m_ForceUpdate = zApplication.ConvertVersionNumber(GameConfig.getValue<string>("AppUpdateRequiredVersion", ""), 0) > zApplication.versionNumber;
		UIGlobal.instance.showModalDialog(Prefabber.LoadGameObject("UI/AppUpdatePopup"));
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
