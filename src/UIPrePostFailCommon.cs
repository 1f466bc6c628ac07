/*
 * Drives the popup shown before a puzzle and after it ends. Awake picks one of three modes from
 * the current puzzle state and shows only the matching panel. While the popup is enabled, an event
 * bank routes button messages, powerup unlock presentations and popup present/dismiss events to
 * this class. In pregame, ambient characters walk in on a timer that pauses while any unlock
 * presentation runs. Share commands freeze time and hide share objects until NoThanks restores
 * them. Powerup commands open a confirmation popup, and confirming it starts a coin purchase
 * coroutine that clears the selection and pops the popup on success. Subclasses extend the
 * lifecycle methods and the photo-moment hooks.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIPrePostFailCommon : MonoBehaviour
{
    /// <summary>
    /// Pool the pregame ambient loop copies from whenever its working list runs out; each entry
    /// needs at least two TweenPosition children, because the second one is the one played.
    /// </summary>
    public List<GameObject> BaseAmbientCharacters = new List<GameObject>();
    /// <summary>
    /// Working copy of BaseAmbientCharacters; each character shown is removed, so every entry
    /// appears once before the list is refilled.
    /// </summary>
    private List<GameObject> TempAmbientCharaters = new List<GameObject>();
    
    public GameObject m_PreGame;     // Game over n' Play!
    public GameObject m_Success;     // You done it!
    public GameObject m_Fail;        // You failed the recipe.
    public Transform[] m_Powerups;
    public GameObject m_PowerupButton;
    public GameObject m_ConfirmPowerupPrefab;
    public GameObject m_PregamePowerupExtraMovesDisplay;

    public UILabel m_scoreLabel;
    public Collider m_PlayButtonCollider;

    public List<GameObject> m_DisableForShareObjects;
    public GameObject m_AnimPieces;
    
    public GameObject m_ShareButton;
    public GameObject m_SnapAnytimeButton;
    public GameObject m_ScreenShotPlane;
    public GameObject m_Flash;
    public GameObject m_Dimmer;

    /// <summary>
    /// Confirmation popup currently pushed for a purchase, or null; while it is set, buypowerup
    /// opens no other, and destroyPurchasePowerup resets it.
    /// </summary>
    GameObject m_ConfirmPowerupInstance = null;
    /// <summary>
    /// Inventory picked by the last buypowerup; confirmBuyPowerup buys it, and a successful
    /// purchase clears it.
    /// </summary>
    PowerupInventoryEvent.Inventory m_selected;
    
    public enum eMode
    {
        pregame,
        success,
        fail
        
    }

    private const string SnapAnytimeKey = "Share/Post Game Snap Anytime";

    public eMode mode                       { get; private set; }
    public bool  isRetry                    { get; private set; }

    /// <summary>
    /// Number of unlock presentations now running; ambient characters only enter while it is zero,
    /// so each Start must be matched by an End.
    /// </summary>
    private int  m_HoldAmbientCharacters    = 0;

    protected GameObject m_PostgameAnim;
    
    private ZEventBank m_EventBank;


    private Texture2D m_ShareScreenshot = null;

    /// <summary>
    /// Set when this popup's own animator is dismissed; a later present event refreshes the render
    /// queue only once this is true.
    /// </summary>
    private bool m_bHasBeenDismissed = false;

    #region Datastore
    protected virtual void Awake()
    {

        // With no puzzle, or on a retry, the popup opens as pregame, and isRetry is true only in
        // the retry case. Otherwise the puzzle's goalAchieved picks success or fail.
        if (Puzzle.get == null || (Puzzle.get != null && Puzzle.get.isRetry))
        {
            mode = eMode.pregame;
            isRetry = Puzzle.get != null;
        }
        else
        {
            mode = Puzzle.get.progressEvent.goalAchieved ? eMode.success : eMode.fail;
        }

        // Only the panel for the chosen mode is active.
        UIGlobal.setActiveSafe(m_PreGame, mode == eMode.pregame);
        UIGlobal.setActiveSafe(m_Success, mode == eMode.success);
        UIGlobal.setActiveSafe(m_Fail, mode == eMode.fail);

        if (mode == eMode.pregame)
        {
            bool isEnable = false;
            UIGlobal.setActiveSafe(m_PregamePowerupExtraMovesDisplay, isEnable); 
        }

        // The popup name is puzzle_ plus the mode, e.g. puzzle_fail.
        Analytics.TrackPopup(gameObject, "puzzle_" + mode.ToString());        
    }		
	
	protected virtual void OnEnable()
    {
        // Rebuilt on every enable; OnDisable removes all of these listeners, so the handlers only
        // run while the component is enabled.
        m_EventBank = new ZEventBank(new ZEventBank.ListenerSet[]
        {
            ZEventBank.Listener<UIMessageEvent>(OnUIMessageEvent),            
            ZEventBank.Listener<UIPowerupUnlockPresentationEvent>(OnUIPowerupUnlockPresentationEvent),
            ZEventBank.Listener<AnimatorEvent>(OnAnimatorEvent),
            ZEventBank.Listener<UIPopupAnimator.PresentEvent>(OnPopupAnimatorPresentEvent),
            ZEventBank.Listener<UIPopupAnimator.DismissEvent>(OnPopupAnimatorDismissEvent)
        });

        // Ambient characters are skipped on low-memory devices.
        if (!zApplication.isLowMemoryDevice)
        {
            StartCoroutine(StartPrePostAmbientCharacters());
        }

        // When read here, the debug key defaults to true.
        if ((m_SnapAnytimeButton != null) && DebugMenu.GetBool(SnapAnytimeKey, true))
        {
            m_SnapAnytimeButton.SetActive(true);
        }
        
        if (m_ShareButton != null)
        {
            m_ShareButton.SetActive(true);
        }
    }
    
    protected virtual void OnDisable()
    {
        // Pairs with the bank built in OnEnable; the PointsTally sound is stopped with a 0.2
        // second fade.
        m_EventBank.RemoveAll();

		zAudioController.Stop("PointsTally", 0.2f);
    }

    private void OnUIPowerupUnlockPresentationEvent( UIPowerupUnlockPresentationEvent e) 
    {
        switch( e.type )
        {
            case UIPowerupUnlockPresentationEvent.types.Start:
                // Holds back ambient characters and disables the play button for the length of the
                // presentation.
                ++m_HoldAmbientCharacters;
                if ( m_PlayButtonCollider != null )
                {
                    m_PlayButtonCollider.enabled = false;
                }
                break;

            case UIPowerupUnlockPresentationEvent.types.End:
                --m_HoldAmbientCharacters;
                if ( m_PlayButtonCollider != null )
                {
                    m_PlayButtonCollider.enabled = true;
                }
                break;
        }

    }

    #endregion

    // enable or disable all the share objects
    private void SetShareObjectsEnabled(bool bEnable)
    {
        // Each entry is toggled without a null check, so the list and its entries must be set.
        foreach (GameObject obj in m_DisableForShareObjects)
        {
            obj.SetActive(bEnable);
        }

        if (m_AnimPieces != null)
        {
            // Inactive children are included, so animations on hidden pieces are toggled too.
            ActiveAnimation[] activeAnims = m_AnimPieces.GetComponentsInChildren<ActiveAnimation>(true);
            for (int index = 0; index < activeAnims.Length; ++index)
            {
                activeAnims[index].enabled = bEnable;
            }
        }
    }


    #region UI Message

    private void OnUIMessageEvent(UIMessageEvent e)
    {
        // Commands come from the clicked button's m_ClickCommand; any other command is ignored.
        switch (e.buttonZ.m_ClickCommand)
        {
            case "sharephotomoment":
                if (m_ScreenShotPlane != null)
                {
                    // adjust screen plane to window proportion
                    Vector3 screenShotPlaneScale = m_ScreenShotPlane.transform.localScale;
                    // Width is the height times the screen aspect ratio, e.g. a 1920x1080 screen
                    // with y scale 1 gives x of about 1.78.
                    screenShotPlaneScale.x = screenShotPlaneScale.y * ((float)Screen.width / (float)Screen.height);
                    m_ScreenShotPlane.transform.localScale = screenShotPlaneScale;

                    m_ScreenShotPlane.SetActive(true);

                    // The photo moment goes on to the score share only when the plane exists;
                    // without a plane, nothing is shared.
                    goto case "sharescore";
                }
                break;

			case "sharescore":
				// Reads the score from the current puzzle, so this command needs one; the level
				// shown is one-based.
				int lastScore = Puzzle.get.progressEvent.score;
				int lastLevel = Game.Get.selectedLevelIndex + 1;
				string appLink = zApplication.instance.m_AppStoreLink;
				string appName = Localization.Get("#UI_GameTitle");
				string shareText = string.Format(Localization.Get("#Share_HighScore_Msg"), lastScore.ToString("N0"),
					lastLevel.ToString(), appLink);
				
				// Time stays frozen and share-hidden objects stay off until NoThanks undoes both.
				Time.timeScale = 0;
				SetShareObjectsEnabled(false);
				ZEventSystem.Raise(new ShareMessageEvent("PostGameShare", ShareMessageEvent.MsgType.choose, null, appName, shareText));
				break;
			
			case "NoThanks":
				// Undoes the share setup: restores the time scale, re-enables share objects and
				// hides the screenshot plane.
				StartCoroutine(UIShare.crForceTimeScale(1f, 15)); // give a bunch of frames, in case something is blocking, so not to trigger instant timeout.
				SetShareObjectsEnabled(true);
                if (m_ScreenShotPlane != null)
                {
                    m_ScreenShotPlane.SetActive(false);
                }
                break;

            
            
            case "buypowerup":
                {
                    // ensure we don't present the IAP action if there is another modal dialog open
                    bool isTopPopup = false;
                    // Only pregame sets the flag: from the modal check, or on a retry from whether
                    // any popup is on top. In success or fail it stays false, and the purchase
                    // flow below runs only while the flag is false.
                    if (mode == eMode.pregame && !isRetry) { isTopPopup = !UIGlobal.instance.isModalDialogActive(); }
                    if (mode == eMode.pregame && isRetry) { isTopPopup = (UIGlobal.instance.topPopup() == null); }

                    if (!isTopPopup)
                    {
                        
                        // A confirmation already open blocks a second one.
                        if (m_ConfirmPowerupInstance == null)
                        {
                            // retrieve which Powerup the user desires
                            PowerupInventoryEvent.Inventory powerupInventory = e.buttonZ.GetComponent<UIPowerupButton>().GetInventory();

                            m_selected = powerupInventory;

                            // Powerups that can be bought, or are still locked, get the
                            // confirmation popup; an owned powerup is only toggled.
                            if (powerupInventory.canBuy || !powerupInventory.unlocked)
                            {
                                m_ConfirmPowerupInstance = UIPrefabber.Build(m_ConfirmPowerupPrefab);

                                UIPowerup powerup = m_ConfirmPowerupInstance.GetComponentInChildren<UIPowerup>();
                                if (powerup != null)
                                {
                                    powerup.setup(powerupInventory);
                                }

                                UIGlobal.instance.pushPopup(m_ConfirmPowerupInstance, false);
                            }
                            else
                            {
                                powerupInventory.toggleEnabled();    // this will load the powerup
                            }
                        }

                        
                    }
                    break;
                }
            
            case "cancelbuypowerup":
            case "backbutton":
                {
                    // remove popup
                    if (m_ConfirmPowerupInstance != null)
                    {
                        // Cancel and back close only the confirmation popup that this class
                        // opened.
                        destroyPurchasePowerup();                        
                    }
                    break;
                }
            
            
            case "confirmBuyPowerup":
                {
                    
                    if (m_selected != null)
                    {
                        // Buys by the selected powerup's coin product ID; the coroutine reads
                        // m_selected again when it runs.
                        StartCoroutine(BuyPowerUpCR(m_selected.getPowerup.m_CoinProductID));
                    }
                        
                    break;
                }
        }
    }

    private IEnumerator BuyPowerUpCR(string sID)
    {
        CPurchaseResult oPurchaseResult = new CPurchaseResult();

        CoinPurchaseProduct oProduct = CoinPurchaseProducts.instance.getProduct(sID);
        // An unknown product, or a selection cleared by then, ends the coroutine with no purchase.
        if(oProduct == null || m_selected == null)
        {
            yield break;
        }       

        CParseWalletModifierSpend oModifier = new CParseWalletBuyPowerUpsModifier(oProduct, m_selected);
        // Waits for the purchase coroutine to fill oPurchaseResult before reading it.
        yield return StartCoroutine(CoinPurchaseProducts.instance.tryPurchaseProductCR(sID, oPurchaseResult, oModifier));     

        bool bSuccess = (oPurchaseResult.m_oPurchaseResult == CoinPurchaseProducts.PurchaseResult.Success);
        powerupPurchaseCompleted(bSuccess, oPurchaseResult.m_nTotalPurchaseCents);
    }   

    /// <summary>
    /// On failure nothing changes: the confirmation popup stays open and the selection is kept for
    /// another try.
    /// </summary>
    private void powerupPurchaseCompleted(bool bSuccess, int nTotalPurchaseCents)
    {
        if (bSuccess)
        {
            m_selected.buy(false, nTotalPurchaseCents);
            m_selected = null;
            
            destroyPurchasePowerup();
        }
    }    

    /// <summary>
    /// Pops whichever popup is on top and clears the handle, so buypowerup can open a new
    /// confirmation.
    /// </summary>
    private void destroyPurchasePowerup()
    {
        UIGlobal.instance.popPopup();
        m_ConfirmPowerupInstance = null;
    } 
    #endregion
    #region Misc

    IEnumerator StartPrePostAmbientCharacters()
    {
        // Only pregame runs the loop; other modes end the coroutine at once.
        if (mode == eMode.pregame)
        {
            yield return new WaitForSeconds(2.0f);
            while (true)
            {
                // After a first 2 second wait, a character is tried every 5 to 8 seconds.
                yield return new WaitForSeconds(UnityEngine.Random.Range(5f, 8f));
                if ( m_HoldAmbientCharacters == 0 )
                {
                    if (TempAmbientCharaters.Count <= 0)
                    {
                        TempAmbientCharaters = new List<GameObject>(BaseAmbientCharacters);
                        // An empty base list ends the loop for good.
                        if (TempAmbientCharaters.Count == 0)
                            break;
                    }

                    int nCharacers = UnityEngine.Random.Range(0, TempAmbientCharaters.Count);

                    TempAmbientCharaters[nCharacers].SetActive(true);

                    TweenPosition[] TweenMove = TempAmbientCharaters[nCharacers].GetComponentsInChildren<TweenPosition>();
                    foreach (TweenPosition Tween in TweenMove)
                    {
                        Tween.ResetToBeginning();
                    }

                    // All tweens are reset, then only the second one plays forward.
                    TweenMove[1].PlayForward();

                    // Removing the shown character keeps it from repeating until every character
                    // has appeared.
                    TempAmbientCharaters.RemoveAt(nCharacers);
                    ZEventSystem.Raise(new UIPreGameFriendEnterExitEvent());
                }
            }
        }
    }

    public void OnDisableFriend()
    {

    }

    public void FinishEntryAnimation()
    {
        StartCoroutine(FinishEntryAnimationCR());
    }

    /// <summary>
    /// Raises the enter/exit event 1.5 seconds after FinishEntryAnimation is called.
    /// </summary>
    IEnumerator FinishEntryAnimationCR()
    {
        yield return new WaitForSeconds(1.5f);
        ZEventSystem.Raise(new UIPreGameFriendEnterExitEvent());
    }

    #endregion

    #region Animator/Event System

    void OnAnimatorEvent(AnimatorEvent e)
    {
        if (DebugMenu.GetBool(SnapAnytimeKey, true)) return;
    }
    
    protected virtual void PreparePhotoMomentCapture()
    {
        
        SetShareObjectsEnabled(false);
        
    }
    /// <summary>
    /// Reverses PreparePhotoMomentCapture and also shows the share button again.
    /// </summary>
    protected virtual void EndPhotoMomentCapture()
    {
        SetShareObjectsEnabled(true);
        if (m_ShareButton != null)
        {
            m_ShareButton.SetActive(true);
        }                
    }	
    
	/// <summary>
	/// Waits for the end of the frame so ReadPixels copies the fully rendered screen into a new
	/// RGB24 texture. Apply's second argument drops the CPU-side copy. The texture is shown on the
	/// plane, the flash fires, a cutscene freeze is raised, and EndPhotoMomentCapture restores the
	/// share objects.
	/// </summary>
	IEnumerator crCaptureScreenshotToTexture()
    {
		yield return new WaitForEndOfFrame();

		m_ShareScreenshot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
		m_ShareScreenshot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
		m_ShareScreenshot.Apply(true, true);

        if (m_ScreenShotPlane != null)
        {
            m_ScreenShotPlane.GetComponent<Renderer>().material.mainTexture = m_ShareScreenshot;
        }

		if( m_Flash != null )
		{
            m_Flash.SetActive(true);
		}
		
		ZEventSystem.Raise( new CutsceneFreeze() );

        EndPhotoMomentCapture();
	}
	
	void OnPopupAnimatorPresentEvent(UIPopupAnimator.PresentEvent e)
	{
		// re-enable the animating pieces
		if ((e.m_pPopupAnimator.gameObject == this.gameObject) && m_bHasBeenDismissed)
		{
			if (m_AnimPieces != null)
			{
				RenderQueueOverride queueOverride = m_AnimPieces.GetComponent<RenderQueueOverride>();
                if (queueOverride != null)
                {
                    queueOverride.ForceUpdate();
                }
			}
		}
	}
	
	void OnPopupAnimatorDismissEvent(UIPopupAnimator.DismissEvent e)
	{
		if (e.m_pPopupAnimator.gameObject == this.gameObject)
		{
            m_bHasBeenDismissed = true;
		}
	}


    #endregion

    /// <summary>
    /// Registers the snap-anytime debug toggle with a default of false.
    /// </summary>
    public static void AddDebugMenuEntries()
    {
        DebugMenu.AddBool(SnapAnytimeKey, false );
    }
}
