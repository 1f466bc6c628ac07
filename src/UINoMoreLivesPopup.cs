using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Out-of-lives popup offering a rewarded video, a refill purchase, asking friends or a photo for a
/// life. Panels are refreshed from current life state whenever lives change, except while a refill
/// purchase is in flight.
/// </summary>
public class UINoMoreLivesPopup : MonoBehaviour
{
	//references
	public UIButtonZ cancelButton;
	public GameObject m_MainBoard, m_HeartConfirmBoard;
	public GameObject livesTimer;
	public GameObject m_FullLives, m_DefaultGroup, m_WatchVideoGroup, m_UnlimitedHeartGroup, m_NotFullLives;
	public GameObject m_GoldenHeartPrefab;
	public UILabel m_LivesFullTimerLabel;
	public UILabel m_CurLives;
	public GameObject m_Heart;
	public GameObject m_Bank; // The bank which contains the life tap button and its header.

	bool m_bInProgressIAP = false;

	private bool m_bLoginDone;

	private UITimer m_pGoldenTimer;
	
	private UIPopupAnimator m_PopupAnimator;
	private ZEventBank m_EventBank;

	void OnEnable()
	{
		// Listeners are rebuilt on every enable and all removed on disable, so a disabled popup
		// never reacts to events.
		m_EventBank = new ZEventBank(
			ZEventBank.Listener<LivesUpdatedEvent>(OnLivesUpdatedEvent),
			ZEventBank.Listener<UIMessageEvent>(OnUIMessageEvent),
			ZEventBank.Listener<ShowCoinStoreEvent>(OnShowCoinStoreEvent),
			ZEventBank.Listener<HideCoinStoreEvent>(OnHideCoinStoreEvent)
		);
	}
	
	void OnDisable()
	{
		m_EventBank.RemoveAll();
	}

	private void OnShowCoinStoreEvent(ShowCoinStoreEvent e)
	{
		if (m_PopupAnimator != null)
		{
			// The popup is dismissed while the coin store is open and presented again on
			// HideCoinStoreEvent.
			m_PopupAnimator.Dismiss(true, false, true);
		}
	}
	
	private void OnHideCoinStoreEvent(HideCoinStoreEvent e)
	{
		if (m_PopupAnimator != null)
		{
			m_PopupAnimator.PresentRealtime();
		}
	}
	
	void OnLivesUpdatedEvent(LivesUpdatedEvent e)
	{
		// During a refill purchase the panels are left as they are; PurchaseRefillLivesCR
		// refreshes them itself on failure.
		if (m_bInProgressIAP == false)
			EnableDisableObjs();
	}

	/// <summary>
	/// Chooses which panels show: golden hearts hide every lives count group, full lives show the
	/// full label, otherwise either the video group or the default group.
	/// </summary>
	private void EnableDisableObjs()
	{
		bool bGoldenHearts = zFriendFlixUser.isGoldenHeartActive(zCurrentUser.instance);

		if (bGoldenHearts)
		{
			UIGlobal.setActiveSafe(m_FullLives, false);
			UIGlobal.setActiveSafe(m_LivesFullTimerLabel, false);
			UIGlobal.setActiveSafe(m_NotFullLives, false);

			if (m_UnlimitedHeartGroup != null)
			{
				// The golden timer is only looked up here, so it stays null until golden hearts
				// have been active at least once while this popup exists.
				m_pGoldenTimer = m_UnlimitedHeartGroup.GetComponentInChildren<UITimer>();
			}
		}
		else
		{
			m_LivesFullTimerLabel.text = Localization.Get("#Lives_Full");
			UIGlobal.setActiveSafe(m_LivesFullTimerLabel,Game.Get.progressTracking.life.maxed);
			
			// Standard Heart.
			if(Game.Get.progressTracking.life.maxed)
			{
				UIGlobal.setActiveSafe(m_FullLives, true);
				UIGlobal.setActiveSafe(m_NotFullLives, false);
			}
			else
			{
				UIGlobal.setActiveSafe(m_FullLives, false);
				UIGlobal.setActiveSafe(m_NotFullLives, true);

				bool bVideoOption = ShouldShowVideoOption();
				UIGlobal.setActiveSafe(m_WatchVideoGroup, bVideoOption);
				UIGlobal.setActiveSafe(m_DefaultGroup, !bVideoOption);
			}
		}
		
		UIGlobal.setActiveSafe(livesTimer, !Game.Get.progressTracking.life.maxed && !bGoldenHearts );
		
		// Set the lives value.
		UIGlobal.setLabelTextSafe(m_CurLives, Game.Get.progressTracking.life.lives.ToString());	

		UIGlobal.setActiveSafe( m_Heart, !bGoldenHearts );
		UIGlobal.setActiveSafe( m_UnlimitedHeartGroup, bGoldenHearts );

		// The timer is kept once found and is still updated after golden hearts end, even though
		// its group is hidden.
		if (m_pGoldenTimer != null)
		{
			m_pGoldenTimer.SetCountDownTo(zFriendFlixUser.getGoldenHeartTimeRemaining(zCurrentUser.instance));
		}
	}
		
	void Start()
	{
		m_PopupAnimator = GetComponent<UIPopupAnimator>();

		EnableDisableObjs();
	}
	
	/// <summary>
	/// The video is offered only if a rewarded ad is available, the feature is on, the player has
	/// reached the minimum level and fewer than the per-session number of videos were watched.
	/// Spenders default to 0 videos, so they never see it unless config raises that value.
	/// </summary>
	private bool ShouldShowVideoOption()
	{
		if (!AdSystemGame.IsAvailable(ZAdProvider.EAdTypes.Rewarded))
		{
			return false;
		}
		
		bool bConverted = (GameConfig.Get.IsConverted && !GameConfig.Get.IsLapsedPayer);
		bool bEnabled = GameConfig.getValue<bool>("EnableVideoForLife", true);

		int nMinLevel = GameConfig.getValue<int>("VideoForLifeMinLevel", 45);
		int nVideoCount = bConverted ? GameConfig.getValue<int>("VideoForLifeVideosPerSessionSpender", 0) : GameConfig.getValue<int>("VideoForLifeVideosPerSession", 2);

		int nSessionLength = GameConfig.getValue<int>("VideoForLifePlaySessionLength", 180);
		int nSessionCooldown = GameConfig.getValue<int>("VideoForLifeSessionCooldown", 180);

		DateTime xLastSessionStart = LocalSaveData.getDate("VideoForLifeLastSessionStart", DateTime.MinValue);
		int nVideosThisSession = LocalSaveData.getInt("VideoForLifeVideosThisSession", 0);

		if (!bEnabled)
		{
			return false;
		}
		
		if (Game.Get.progressTracking.maxLevel.levelInfo.level < nMinLevel)
		{
			return false; // Player is too new to have easy access to videos.
		}

		// A session spans its length plus a cooldown: with the 180 and 180 defaults, the counter
		// resets once 360 minutes have passed since the recorded session start. A missing date is
		// DateTime.MinValue, which always resets.
		if ((DateTime.Now - xLastSessionStart).TotalMinutes > nSessionLength + nSessionCooldown)
		{
			// The last session finished, reset the counter.
			LocalSaveData.setInt("VideoForLifeVideosThisSession", 0);
			nVideosThisSession = 0;
		}

		if (nVideosThisSession >= nVideoCount)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Only Success and SuccessReward grant the life; any other result leaves the popup and
	/// counters unchanged.
	/// </summary>
	private void OnRewardedVideoFinished(string sProviderName, int nRewardType, ZAdProvider.EAdResults eResult)
	{
		if (eResult == ZAdProvider.EAdResults.SuccessReward || eResult == ZAdProvider.EAdResults.Success)
		{
			bool bConverted = (GameConfig.Get.IsConverted && !GameConfig.Get.IsLapsedPayer);
			int nVideoCount = bConverted ? GameConfig.getValue<int>("VideoForLifeVideosPerSessionSpender", 0) : GameConfig.getValue<int>("VideoForLifeVideosPerSession", 2);
			int nSessionLength = GameConfig.getValue<int>("VideoForLifePlaySessionLength", 180);

			int nVideosThisSession = LocalSaveData.getInt("VideoForLifeVideosThisSession", 0);

			// Don't shot the original popup, we'll show a new popup when the lives are awarded.
			UIGlobal.setActiveSafe(m_MainBoard, false);
			UIGlobal.setActiveSafe(m_HeartConfirmBoard, true);

			nVideosThisSession++;
			LocalSaveData.setInt("VideoForLifeVideosThisSession", nVideosThisSession);
			// The session start is recorded with the first video, so the window runs from then
			// rather than from the last video.
			if (nVideosThisSession == 1)
			{
				// Started a new session, set the date.
				LocalSaveData.setDate("VideoForLifeLastSessionStart", DateTime.Now, FBUtil.GetDateFormat());
			}

			// Backdating by the session length means the reset check above passes once the
			// cooldown alone has elapsed. With the 180 defaults, the next video is available 180
			// minutes after the limit is hit. The exact equality check skips this when the limit
			// is 0.
			if (nVideosThisSession == nVideoCount)
			{
				// Session limit reached, backdate the session start so the cooldown begins now.
				DateTime xFakeSessionStart = DateTime.Now - new TimeSpan(0, nSessionLength, 0);
				LocalSaveData.setDate("VideoForLifeLastSessionStart", xFakeSessionStart, FBUtil.GetDateFormat());
			}
			
			Game.Get.progressTracking.life.GiftedLife(1);
			EnableDisableObjs();
		}
	}

	void OnUIMessageEvent(UIMessageEvent e)
	{
		switch (e.buttonZ.m_ClickCommand)
		{
		case "ask friend":
			StartCoroutine(AskFriendsCR());
			break;
				
		case "buy lives":

			// Set before the purchase starts so lives events during the purchase do not redraw the
			// panels; PurchaseRefillLivesCR clears it when done.
			m_bInProgressIAP = true;
			StartCoroutine(PurchaseRefillLivesCR("refilllives"));
			break;

		case "videoLife":

			AdSystemGame.PlayRewarded(-1, OnRewardedVideoFinished);
			break;

		case "photoLife":
			UILocalFriendsList.m_IncentivizedLocalFriend = true;
			zFriendFlixUser.instance.LifeForPhotoAccept(); 

			ZEventSystem.Raise(new GameRequestStateEvent(Game.eStates.photobooth, Game.eStates.map));
			break;

		case "cancel_nomorelives_simple":
			SendUIMessage("cancel lives");
				break;
			}
	}

	private IEnumerator PurchaseRefillLivesCR(string sID)
	{
		CPurchaseResult oPurchaseResult = new CPurchaseResult();

		yield return StartCoroutine(CoinPurchaseProducts.instance.tryPurchaseProductCR(sID, oPurchaseResult));

		// On success the refill is credited, then the popup is closed by raising a click of the
		// cancel button.
		bool bSuccess = oPurchaseResult.m_oPurchaseResult == CoinPurchaseProducts.PurchaseResult.Success;
		if (bSuccess)
		{
			Game.Get.progressTracking.life.BuyLives("BuyLives", oPurchaseResult.m_nTotalPurchaseCents);

			zCurrentUser.instance.save(UserDataStore.LocalAndServer); // Save to server for conversion tracking.
			zCurrentUser.instance.setDate("LastBoughtOutOfLives", DateTime.Now, FBUtil.GetDateFormat(), UserDataStore.LocalAndServer);

			ZEventSystem.Raise(new UIMessageEvent(cancelButton));
			ZEventSystem.Raise<RefillMapHearts>( new RefillMapHearts() );
		}
		else
		{
			// Since we'll exit out from the outer levels, we need to reenable these buttons here.
			EnableDisableObjs();
		}

		m_bInProgressIAP = false;
	}

	void sendAppRequestCallback(bool bSucceeded, int nInvited, string sResponse)
	{
		// Any invited friend closes the popup. Zero invites shows the connection prompt only if
		// the request also failed.
		if (nInvited > 0)
		{
			zSocial.instance.displayFacebookReqeuestSentBanner(nInvited, 0.6f);

			if (cancelButton != null)
			{
				ZEventSystem.Raise(new UIMessageEvent(cancelButton));
			}
		}
		else
		{
			if (bSucceeded == false)
			{
				ZEventSystem.Raise( new ShowConnectionRequiredEvent() );
			}
		}
	}

	void SendUIMessage(string clickCommand)
	{
		var go = new GameObject("UIMessageObject");
		go.transform.parent = this.transform;
		var button = go.AddComponent<UIButtonZ>();
		button.m_ClickCommand = clickCommand;

		//There seemed to be some timing issue when just sending the message directly.
		//If we simulate a click by calling the button component that already exists, we are able to process
		//new Ui messages as expected. I'm hesitant to mess with something that works, so I've just added an intermidiate step
		//of creating the game object and having a button there to call the event.
		//(I didn't really want to create a slew of buttons for our various conditions on this popup... not scalable at all)
		button.simulateClick();
	}

	/// <summary>
	/// Logs in first if the network is reachable. Afterwards it stops if the popup was closed
	/// during login. In a puzzle it sends the request directly; elsewhere it hands off to the "ask
	/// friends for life" command.
	/// </summary>
	IEnumerator AskFriendsCR()
	{
		if (!zCurrentUser.instance.isLoggedIn())
		{
			if (Application.internetReachability == NetworkReachability.NotReachable)
			{
				// user is not logged in, and cannot log in
				ZEventSystem.Raise( new ShowConnectionRequiredEvent() );
			}
			else
			{
				// user is not logged in, login then continue
				using (var oLoginHelper = new UIShare.LoginHelper())
				{
					yield return StartCoroutine(oLoginHelper.Login());
				}
			}
		}

		// Login can take long enough for the popup to be closed, so nothing is sent for a
		// dismissed popup.
		if (!UIGlobal.instance.IsActive(this.gameObject))
		{
			yield break;
		}

		if (zCurrentUser.instance.isLoggedIn())
		{
			if (Game.Get.gameState == Game.eStates.puzzle)
			{
				zFriendFlixUser.sendAppRequestForGift(null, zFriendFlixUser.GiftTypes.life, 1, sendAppRequestCallback);
			}
			else
			{
				var button = new UIButtonZ();
				button.m_ClickCommand = "ask friends for life";
				ZEventSystem.Raise(new UIMessageEvent(button));
			}
		}
	}
}
