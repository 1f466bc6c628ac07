using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The UI manager, one for the app (UI/UIGlobal under the boot object). It keeps the stack of
/// popups and the list of modal dialogs, shows the system dialogs, the busy dialog, FTUE messages
/// and queued gift popups, opens the coin store, runs screen wipes and the fly-to-target and
/// tween animations that events ask for, and turns the back key into a "backbutton" message.
/// </summary>
public class UIGlobal : MonoBehaviour
{
	public enum RequiredPopupTypes
	{
		none,
		viralgate,
		puzzlesharing_requesthelp
	}

	/// <summary>
	/// Prefab paths (under Resources) and places that other screens use.
	/// </summary>
	[Serializable]
	public class ui
	{
		/// <summary>
		/// Parent for particle pops shown over the UI.
		/// </summary>
		public Transform m_ParticleTransform;
		public string m_GiftCollectPrefab;
		public string m_CoinStorePrefab;
	}

	/// <summary>
	/// The parts of the system dialog: title, message and either an OK button or yes and no
	/// buttons. The buttons send "systemdialog_ok", "systemdialog_yes" and "systemdialog_no".
	/// </summary>
	[Serializable]
	public class SystemDialog
	{
		public GameObject m_Root;
		public UILabel m_Title;
		public UILabel m_Message;
		public UIButtonZ m_OkButton;
		public UIButtonZ m_YesButton;
		public UIButtonZ m_NoButton;
	}

	/// <summary>
	/// A message box with one label, used for the busy dialog and FTUE messages. The FTUE
	/// message's button sends "ftue_dismiss".
	/// </summary>
	[Serializable]
	public class MessageBox
	{
		public GameObject m_Root;
		public UILabel m_Message;
	}

	public static UIGlobal instance { get; private set; }

	public ui m_UI = new ui();
	public UICamera m_PrimaryUICamera;
	public UIPanel m_PrimaryUIPanel;
	public SystemDialog m_SystemDialog = new SystemDialog();
	public MessageBox m_BusyDialog = new MessageBox();
	public MessageBox m_FTUEMessage = new MessageBox();
	/// <summary>
	/// Dims the screen under an FTUE message that asks for it.
	/// </summary>
	public GameObject m_FTUEDim;
	/// <summary>
	/// Covers the screen during a wipe between game states.
	/// </summary>
	public GameObject m_Wipe;
	public GameObject m_DebugMenu;
	/// <summary>
	/// Seconds before a busy dialog that is not immediate shows.
	/// </summary>
	public float m_BusyDelay = 0.5f;
	/// <summary>
	/// Seconds a popup's intro or outro takes; a popped popup is destroyed after it.
	/// </summary>
	public float m_PopupAnimTime = 0.4f;
	public float m_AnimateToTargetTime = 0.6f;

	/// <summary>
	/// The popup the map shows when the player next returns to it.
	/// </summary>
	public RequiredPopupTypes m_RequirePopupOnReturnToMap = RequiredPopupTypes.none;

	public bool inWipe { get; private set; }

	public static bool IsSystemDialogShowing
	{
		get { return instance != null && instance.m_CurrentDialog != null; }
	}

	private List<GameObject> m_Popups = new List<GameObject>();
	private List<GameObject> m_Modals = new List<GameObject>();
	private Queue<GiftParameters> m_Gifts = new Queue<GiftParameters>();
	private bool m_bShowingGifts;

	// Requests for the system dialog (DisplayOkSystemDialog or DisplayYesNoSystemDialog) wait
	// here while another one shows.
	private List<ZGameEvent> m_DialogQueue = new List<ZGameEvent>();
	private ZGameEvent m_CurrentDialog;
	private DisplayOkSystemDialog m_ReceiptWarning;
	private ShowConnectionRequiredEvent m_ConnectionRequired;

	private int m_nInputDisabled;
	private float m_fBackDisabledUntil;
	private UIButtonZ m_BackButton;

	private bool m_bBusyWanted;
	private bool m_bBusyBlocksInput;

	private DisplayFTUEEvent m_FTUE;
	private bool m_bForceInFTUE;

	private GameObject m_CoinStore;

	private ZEventBank m_EventBank;

	#region Unity
	void Awake()
	{
		instance = this;
		GameObject goBack = new GameObject("BackButton");
		goBack.transform.SetParent(transform, false);
		m_BackButton = goBack.AddComponent<UIButtonZ>();
		m_BackButton.m_ClickCommand = "backbutton";
		setActiveSafe(m_SystemDialog.m_Root, false);
		setActiveSafe(m_BusyDialog.m_Root, false);
		setActiveSafe(m_FTUEMessage.m_Root, false);
		setActiveSafe(m_FTUEDim, false);
		setActiveSafe(m_Wipe, false);
	}

	void OnDestroy()
	{
		if (instance == this)
			instance = null;
	}

	void OnEnable()
	{
		m_EventBank = new ZEventBank(
			ZEventBank.Listener<DisplayOkSystemDialog>(OnDisplayOkSystemDialog),
			ZEventBank.Listener<DisplayYesNoSystemDialog>(OnDisplayYesNoSystemDialog),
			ZEventBank.Listener<DisplayDialogEvent>(OnDisplayDialogEvent),
			ZEventBank.Listener<ShowConnectionRequiredEvent>(OnShowConnectionRequiredEvent),
			ZEventBank.Listener<ShowBusyDialogEvent>(OnShowBusyDialogEvent),
			ZEventBank.Listener<DisplayFTUEEvent>(OnDisplayFTUEEvent),
			ZEventBank.Listener<DismissFTUE>(OnDismissFTUE),
			ZEventBank.Listener<UIMessageEvent>(OnUIMessageEvent),
			ZEventBank.Listener<ClosePopupEvent>(OnClosePopupEvent),
			ZEventBank.Listener<StartCoinStoreEvent>(OnStartCoinStoreEvent),
			ZEventBank.Listener<ShowCoinStoreEvent>(OnShowCoinStoreEvent),
			ZEventBank.Listener<RequestRemoveCoinStoreEvent>(OnRequestRemoveCoinStoreEvent),
			ZEventBank.Listener<AnimateToTargetEvent>(OnAnimateToTargetEvent),
			ZEventBank.Listener<ZTweenerEvent>(OnZTweenerEvent),
			ZEventBank.Listener<GameStateBeginTransition>(OnGameStateBeginTransition),
			ZEventBank.Listener<GameStateEvent>(OnGameStateEvent),
			ZEventBank.Listener<DismissScreenWipe>(OnDismissScreenWipe)
		);
	}

	void OnDisable()
	{
		m_EventBank.RemoveAll();
	}

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
			BackButton();
	}
	#endregion

	#region Static helpers
	public static void setActiveSafe(GameObject go, bool bActive)
	{
		if (go != null && go.activeSelf != bActive)
			go.SetActive(bActive);
	}

	public static void setActiveSafe(Component c, bool bActive)
	{
		if (c != null)
			setActiveSafe(c.gameObject, bActive);
	}

	public static void setLabelTextSafe(UILabel label, string sText)
	{
		if (label != null)
			label.text = sText;
	}

	public static void setButtonEnabledSafe(UIButton button, bool bEnabled)
	{
		if (button != null)
			button.isEnabled = bEnabled;
	}

	public static void setSpriteNameSafe(UISprite sprite, string sSpriteName)
	{
		if (sprite != null)
			sprite.spriteName = sSpriteName;
	}

	/// <summary>
	/// The text of the key args[0], with the other args put in its {0}, {1}... places.
	/// </summary>
	public static string Localize(params string[] args)
	{
		if (args == null || args.Length == 0)
			return string.Empty;
		string sText = Localization.Get(args[0]);
		if (args.Length == 1)
			return sText;
		object[] aArgs = new object[args.Length - 1];
		Array.Copy(args, 1, aArgs, 0, aArgs.Length);
		return string.Format(sText, aArgs);
	}

	/// <summary>
	/// Destroys the children of go (at the end of the frame, as Destroy does).
	/// </summary>
	public static void DestroyChildren(GameObject go)
	{
		if (go == null)
			return;
		foreach (Transform child in go.transform)
		{
			ZDestroy.Destroy(child.gameObject);
		}
	}
	#endregion

	#region Popups and modal dialogs
	/// <param name="pop">Plays the popup's intro.</param>
	public void pushPopup(GameObject go, bool pop = true)
	{
		if (go == null)
			return;
		m_Popups.Remove(go);
		m_Popups.Add(go);
		if (pop)
			playIntro(go);
	}

	/// <summary>
	/// Takes the top popup off the stack.
	/// </summary>
	/// <param name="pop">Plays its outro first.</param>
	/// <param name="bDestroy">Destroys it (after the outro).</param>
	public void popPopup(bool pop = true, bool bDestroy = true)
	{
		GameObject go = topPopup();
		if (go == null)
			return;
		m_Popups.Remove(go);
		if (pop)
			playOutro(go, false, true, Time.timeScale == 0.0f);
		if (bDestroy)
		{
			m_Modals.Remove(go);
			ZDestroy.Destroy(go, pop ? m_PopupAnimTime : 0.0f, true);
		}
	}

	public GameObject topPopup()
	{
		m_Popups.RemoveAll(go => go == null);
		return m_Popups.Count > 0 ? m_Popups[m_Popups.Count - 1] : null;
	}

	/// <summary>
	/// Builds a dialog and keeps it as modal until removeModalDialog.
	/// </summary>
	public GameObject showModalDialog(GameObject prefab)
	{
		GameObject go = UIPrefabber.Build(prefab);
		setModalDialog(go);
		return go;
	}

	public void setModalDialog(GameObject go)
	{
		if (go != null && !m_Modals.Contains(go))
			m_Modals.Add(go);
	}

	public void removeModalDialog(GameObject go, bool bDestroy = true)
	{
		if (go == null)
			return;
		m_Modals.Remove(go);
		if (bDestroy)
		{
			m_Popups.Remove(go);
			ZDestroy.Destroy(go);
		}
	}

	/// <summary>
	/// Closes a modal popup that was also pushed on the popup stack, whether or not it is on top.
	/// </summary>
	public void closeModalPopup(GameObject go)
	{
		if (topPopup() == go)
			popPopup(false);
		removeModalDialog(go);
	}

	/// <summary>
	/// Whether a modal dialog or a system dialog is showing.
	/// </summary>
	public bool isModalDialogActive()
	{
		m_Modals.RemoveAll(go => go == null);
		return IsSystemDialogShowing || m_Modals.Exists(go => go.activeInHierarchy);
	}

	public void destroyModalsAndPopups()
	{
		foreach (GameObject go in m_Modals)
			ZDestroy.Destroy(go);
		foreach (GameObject go in m_Popups)
			ZDestroy.Destroy(go);
		m_Modals.Clear();
		m_Popups.Clear();
		m_CoinStore = null;
	}

	/// <summary>
	/// Whether a popup is still showing.
	/// </summary>
	public bool IsActive(GameObject go)
	{
		return go != null && go.activeInHierarchy;
	}

	/// <summary>
	/// Presents a popup through its UIPopupAnimator, or just shows it.
	/// </summary>
	public void playIntro(GameObject go)
	{
		if (go == null)
			return;
		UIPopupAnimator animator = go.GetComponent<UIPopupAnimator>();
		if (animator == null)
		{
			setActiveSafe(go, true);
			return;
		}
		animator.m_fTime = m_PopupAnimTime;
		if (Time.timeScale == 0.0f)
			animator.PresentRealtime();
		else
			animator.Present();
	}

	/// <summary>
	/// Dismisses a popup through its UIPopupAnimator (see UIPopupAnimator.Dismiss), or just hides
	/// it when bDeactivate.
	/// </summary>
	public void playOutro(GameObject go, bool bRealClick, bool bDeactivate, bool bRealtime)
	{
		if (go == null)
			return;
		UIPopupAnimator animator = go.GetComponent<UIPopupAnimator>();
		if (animator != null)
		{
			animator.m_fTime = m_PopupAnimTime;
			animator.Dismiss(bRealClick, bDeactivate, bRealtime);
		}
		else if (bDeactivate)
		{
			setActiveSafe(go, false);
		}
	}

	void OnClosePopupEvent(ClosePopupEvent e)
	{
		GameObject go = e.popup;
		if (go == null)
			return;
		if (topPopup() == go)
		{
			popPopup();
			return;
		}
		m_Popups.Remove(go);
		removeModalDialog(go);
	}
	#endregion

	#region Input and back button
	/// <summary>
	/// Turns UI input off and on; calls nest, so input comes back after as many true as false.
	/// </summary>
	public void EnableInput(bool bEnable)
	{
		m_nInputDisabled = Mathf.Max(0, m_nInputDisabled + (bEnable ? -1 : 1));
		if (m_PrimaryUICamera != null)
			m_PrimaryUICamera.enabled = inputEnabled;
	}

	public bool inputEnabled { get { return m_nInputDisabled == 0; } }

	/// <summary>
	/// Ignores the back key for a while, e.g. while a popup opens.
	/// </summary>
	public void disableBackbutton(float fSeconds)
	{
		m_fBackDisabledUntil = Mathf.Max(m_fBackDisabledUntil, Time.realtimeSinceStartup + fSeconds);
	}

	/// <summary>
	/// The back key answers the system dialog, closes a tap-to-dismiss FTUE message or the coin
	/// store, and otherwise sends "backbutton".
	/// </summary>
	private void BackButton()
	{
		if (!inputEnabled || Time.realtimeSinceStartup < m_fBackDisabledUntil)
			return;

		DisplayYesNoSystemDialog yesNo = m_CurrentDialog as DisplayYesNoSystemDialog;
		if (yesNo != null)
		{
			if (yesNo.backIsNo)
				CloseSystemDialog(false);
			return;
		}
		if (m_CurrentDialog != null)
		{
			CloseSystemDialog(true);
			return;
		}
		if (m_FTUE != null && m_FTUE.tapToDismiss)
		{
			CloseFTUE();
			return;
		}
		if (m_CoinStore != null && topPopup() == m_CoinStore)
		{
			CloseCoinStore();
			return;
		}
		m_BackButton.simulateClick();
	}

	void OnUIMessageEvent(UIMessageEvent e)
	{
		if (e.buttonZ == null)
			return;
		switch (e.buttonZ.m_ClickCommand)
		{
		case "systemdialog_ok":
		case "systemdialog_yes":
			CloseSystemDialog(true);
			break;
		case "systemdialog_no":
			CloseSystemDialog(false);
			break;
		case "ftue_dismiss":
			if (m_FTUE != null && m_FTUE.tapToDismiss)
				CloseFTUE();
			break;
		case "cancel coin store":
			// The coin store's cancel button; a screen under the store (the puzzle's out-of-moves offer) stays.
			if (m_CoinStore != null && IsUnder(e.buttonZ.transform, m_CoinStore.transform))
				CloseCoinStore();
			break;
		}
	}

	private static bool IsUnder(Transform t, Transform tParent)
	{
		for (; t != null; t = t.parent)
		{
			if (t == tParent)
				return true;
		}
		return false;
	}
	#endregion

	#region System dialogs
	void OnDisplayOkSystemDialog(DisplayOkSystemDialog e)
	{
		QueueDialog(e);
	}

	void OnDisplayYesNoSystemDialog(DisplayYesNoSystemDialog e)
	{
		QueueDialog(e);
	}

	void OnDisplayDialogEvent(DisplayDialogEvent e)
	{
		QueueDialog(new DisplayOkSystemDialog(string.Empty, e.message));
	}

	void OnShowConnectionRequiredEvent(ShowConnectionRequiredEvent e)
	{
		m_ConnectionRequired = e;
		QueueDialog(new DisplayOkSystemDialog(Localization.Get("#Connection_Required_Title"), Localization.Get("#Connection_Required_Desc"), string.Empty, OnConnectionRequiredClosed));
	}

	void OnConnectionRequiredClosed()
	{
		ShowConnectionRequiredEvent e = m_ConnectionRequired;
		m_ConnectionRequired = null;
		if (e != null && e.onDismissed != null)
			e.onDismissed();
	}

	/// <summary>
	/// Tells the player that a purchase is waiting for the store's receipt check.
	/// </summary>
	public void ShowReceiptValidationWarningdDialog()
	{
		if (m_ReceiptWarning != null)
			return;
		m_ReceiptWarning = new DisplayOkSystemDialog(Localization.Get("#Thank_You"), Localization.Get("#IAP_PurchaseAwaitingValidation"));
		QueueDialog(m_ReceiptWarning);
	}

	public void CloseReceiptValidationWarningDialog()
	{
		if (m_ReceiptWarning == null)
			return;
		if (m_CurrentDialog == m_ReceiptWarning)
			CloseSystemDialog(true);
		else
			m_DialogQueue.Remove(m_ReceiptWarning);
		m_ReceiptWarning = null;
	}

	private void QueueDialog(ZGameEvent e)
	{
		m_DialogQueue.Add(e);
		if (m_CurrentDialog == null)
			ShowNextDialog();
	}

	private void ShowNextDialog()
	{
		if (m_DialogQueue.Count == 0)
			return;
		m_CurrentDialog = m_DialogQueue[0];
		m_DialogQueue.RemoveAt(0);

		SystemDialog d = m_SystemDialog;
		DisplayYesNoSystemDialog yesNo = m_CurrentDialog as DisplayYesNoSystemDialog;
		DisplayOkSystemDialog ok = m_CurrentDialog as DisplayOkSystemDialog;
		setLabelTextSafe(d.m_Title, yesNo != null ? yesNo.title : ok.title);
		setLabelTextSafe(d.m_Message, yesNo != null ? yesNo.message : ok.message);
		setActiveSafe(d.m_OkButton, yesNo == null);
		setActiveSafe(d.m_YesButton, yesNo != null);
		setActiveSafe(d.m_NoButton, yesNo != null);
		if (yesNo != null)
		{
			SetButtonText(d.m_YesButton, yesNo.yesText);
			SetButtonText(d.m_NoButton, yesNo.noText);
		}
		else
		{
			SetButtonText(d.m_OkButton, ok.okText);
		}
		setActiveSafe(d.m_Root, true);
	}

	private static void SetButtonText(UIButtonZ button, string sText)
	{
		if (button != null && !string.IsNullOrEmpty(sText))
			setLabelTextSafe(button.GetComponentInChildren<UILabel>(), sText);
	}

	/// <summary>
	/// Closes the system dialog with the answer (true for OK or yes), runs its callback, raises
	/// DialogDismissed and shows the next queued dialog.
	/// </summary>
	private void CloseSystemDialog(bool bYes)
	{
		ZGameEvent e = m_CurrentDialog;
		if (e == null)
			return;
		m_CurrentDialog = null;
		if (e == m_ReceiptWarning)
			m_ReceiptWarning = null;
		setActiveSafe(m_SystemDialog.m_Root, false);

		DisplayYesNoSystemDialog yesNo = e as DisplayYesNoSystemDialog;
		DisplayOkSystemDialog ok = e as DisplayOkSystemDialog;
		if (yesNo != null && yesNo.callback != null)
			yesNo.callback(bYes);
		else if (ok != null && ok.callback != null)
			ok.callback();

		ZEventSystem.Raise(new DialogDismissed());
		if (m_CurrentDialog == null)
			ShowNextDialog();
	}

	public void CloseDebugMenu()
	{
		setActiveSafe(m_DebugMenu, false);
	}
	#endregion

	#region Busy dialog
	void OnShowBusyDialogEvent(ShowBusyDialogEvent e)
	{
		m_bBusyWanted = e.show;
		if (e.show)
		{
			if (e.blockInput && !m_bBusyBlocksInput)
			{
				m_bBusyBlocksInput = true;
				EnableInput(false);
			}
			if (e.immediate)
				SetBusyShowing(true);
			else
				StartCoroutine(crShowBusyDelayed());
		}
		else
		{
			if (m_bBusyBlocksInput)
			{
				m_bBusyBlocksInput = false;
				EnableInput(true);
			}
			SetBusyShowing(false);
		}
	}

	IEnumerator crShowBusyDelayed()
	{
		float fEnd = Time.realtimeSinceStartup + m_BusyDelay;
		while (Time.realtimeSinceStartup < fEnd)
			yield return null;
		if (m_bBusyWanted)
			SetBusyShowing(true);
	}

	private void SetBusyShowing(bool bShow)
	{
		setActiveSafe(m_BusyDialog.m_Root, bShow);
	}
	#endregion

	#region FTUE
	/// <summary>
	/// Whether an FTUE message shows or FTUE mode was forced on.
	/// </summary>
	public bool isInFTUE()
	{
		return m_FTUE != null || m_bForceInFTUE;
	}

	public void forceInFTUE(bool bForce)
	{
		m_bForceInFTUE = bForce;
	}

	void OnDisplayFTUEEvent(DisplayFTUEEvent e)
	{
		m_FTUE = e;
		setLabelTextSafe(m_FTUEMessage.m_Message, e.message);
		setActiveSafe(m_FTUEDim, e.dim);
		setActiveSafe(m_FTUEMessage.m_Root, true);
	}

	void OnDismissFTUE(DismissFTUE e)
	{
		CloseFTUE();
	}

	private void CloseFTUE()
	{
		if (m_FTUE == null)
			return;
		m_FTUE = null;
		setActiveSafe(m_FTUEMessage.m_Root, false);
		setActiveSafe(m_FTUEDim, false);
		ZEventSystem.Raise(new DialogDismissed());
	}
	#endregion

	#region Gifts
	public void EnqueueGift(GiftParameters parameters)
	{
		if (parameters != null)
			m_Gifts.Enqueue(parameters);
	}

	/// <summary>
	/// Shows the queued gift popups one after another (on this object) and gives a routine that
	/// ends when they are all done; starting it is optional.
	/// </summary>
	public IEnumerator ShowQueuedGifts()
	{
		if (!m_bShowingGifts && m_Gifts.Count > 0)
		{
			m_bShowingGifts = true;
			StartCoroutine(crShowGifts());
		}
		return crWaitForGifts();
	}

	IEnumerator crShowGifts()
	{
		while (m_Gifts.Count > 0)
		{
			yield return StartCoroutine(m_Gifts.Dequeue().crShow());
		}
		m_bShowingGifts = false;
	}

	IEnumerator crWaitForGifts()
	{
		while (m_bShowingGifts)
			yield return null;
	}
	#endregion

	#region Coin store
	void OnStartCoinStoreEvent(StartCoinStoreEvent e)
	{
		ZEventSystem.Raise(new ShowCoinStoreEvent(true));
	}

	void OnShowCoinStoreEvent(ShowCoinStoreEvent e)
	{
		if (m_CoinStore != null || m_UI == null)
			return;
		GameObject prefab = Prefabber.LoadGameObject(m_UI.m_CoinStorePrefab);
		if (prefab == null)
			return;
		m_CoinStore = showModalDialog(prefab);
		pushPopup(m_CoinStore);
	}

	void OnRequestRemoveCoinStoreEvent(RequestRemoveCoinStoreEvent e)
	{
		CloseCoinStore();
	}

	private void CloseCoinStore()
	{
		GameObject go = m_CoinStore;
		if (go == null)
			return;
		m_CoinStore = null;
		m_Modals.Remove(go);
		if (topPopup() == go)
		{
			popPopup();
		}
		else
		{
			m_Popups.Remove(go);
			ZDestroy.Destroy(go);
		}
		ZEventSystem.Raise(new HideCoinStoreEvent());
	}
	#endregion

	#region Screen wipe
	void OnGameStateBeginTransition(GameStateBeginTransition e)
	{
		inWipe = true;
		setActiveSafe(m_Wipe, true);
	}

	void OnGameStateEvent(GameStateEvent e)
	{
		EndWipe();
	}

	void OnDismissScreenWipe(DismissScreenWipe e)
	{
		EndWipe();
	}

	private void EndWipe()
	{
		if (!inWipe)
			return;
		inWipe = false;
		setActiveSafe(m_Wipe, false);
		ZEventSystem.Raise(new WipeDoneEvent());
	}
	#endregion

	#region Animations
	void OnAnimateToTargetEvent(AnimateToTargetEvent e)
	{
		StartCoroutine(crAnimateToTarget(e, e.onPuzzle));
	}

	/// <summary>
	/// Flies e.go from e.tStart to e.tEnd (following it if it moves), under e.tParent. On arrival
	/// its AnimationConnector gets "AnimateToTargetReachedTargetEvent" and
	/// AnimateToTargetCompleteEvent is raised; a frame later e.done turns true and the object is
	/// destroyed if e.destroyWhenDone.
	/// </summary>
	/// <param name="bOnPuzzle">Start and end are on the puzzle: the object takes the puzzle's layer.</param>
	public IEnumerator crAnimateToTarget(AnimateToTargetEvent e, bool bOnPuzzle = false)
	{
		e.onPuzzle = bOnPuzzle;
		GameObject go = e.go;
		if (go == null)
		{
			e.done = true;
			yield break;
		}

		AnimationConnector ac = go.GetComponent<AnimationConnector>();
		if (ac == null)
			ac = go.AddComponent<AnimationConnector>();
		e.animationConnector = ac;

		Transform t = go.transform;
		if (e.tParent != null)
		{
			t.SetParent(e.tParent, true);
			if (bOnPuzzle)
				NGUITools.SetLayer(go, e.tParent.gameObject.layer);
		}
		Vector3 vStart = e.tStart != null ? e.tStart.position : t.position;
		Vector3 vEnd = e.tEnd != null ? e.tEnd.position : vStart;
		Vector3 vScale = e.scaleIn || t.localScale == Vector3.zero ? Vector3.one : t.localScale;

		float fTime = 0.0f;
		while (fTime < m_AnimateToTargetTime)
		{
			if (go == null)
			{
				e.done = true;
				yield break;
			}
			float u = fTime / m_AnimateToTargetTime;
			if (e.tEnd != null)
				vEnd = e.tEnd.position;
			t.position = Vector3.Lerp(vStart, vEnd, Ease(u));
			if (e.scaleIn)
				t.localScale = vScale * Mathf.Clamp01(u * 4.0f);
			yield return null;
			fTime += Time.deltaTime;
		}
		if (go != null)
		{
			if (e.tEnd != null)
				vEnd = e.tEnd.position;
			t.position = vEnd;
			t.localScale = vScale;
			ac.AnimEvent("AnimateToTargetReachedTargetEvent");
		}
		ZEventSystem.Raise(new AnimateToTargetCompleteEvent(go, e.tEnd));

		// One frame for those waiting on the event to read the connector.
		yield return null;
		e.done = true;
		if (e.destroyWhenDone && go != null)
			ZDestroy.Destroy(go);
	}

	/// <summary>
	/// Smooth start and stop for 0..1.
	/// </summary>
	private static float Ease(float u)
	{
		u = Mathf.Clamp01(u);
		return u * u * (3.0f - 2.0f * u);
	}

	void OnZTweenerEvent(ZTweenerEvent e)
	{
		StartCoroutine(crTween(e));
	}

	IEnumerator crTween(ZTweenerEvent e)
	{
		float fTime = 0.0f;
		while (fTime < e.time && e.go != null)
		{
			e.setter(e.go, Vector3.Lerp(e.from, e.to, Ease(fTime / e.time)));
			yield return null;
			fTime += Time.deltaTime;
		}
		if (e.go != null)
			e.setter(e.go, e.to);
		e.done = true;
	}
	#endregion
}
