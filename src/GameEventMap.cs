/*
 * Runs the event level map screen. On Start it builds the UI, fills a PuzzleContext from the
 * active event and sets up the level map. Each frame it returns to the main map if the active
 * event is gone or over, and lets the level map open rewards with SaveProgress as the callback. It
 * also carries out a queued exit once no popup is showing, and hides its UI while a popup is open.
 * Button messages arrive through the event bank and are routed by ProcessMessage.
 */
using UnityEngine;

public class GameEventMap : MonoBehaviour
{
    public CustomLevelMap m_LevelMap;

    [Header("UI")]
    public string m_uiPrefabName;
    GameObject m_ui;
    string m_uiOutOfLivesPopupPath;
    public string m_uiTreasurePopupPath;
    GameObject m_uiTreasurePopupPrefab;
    public string m_uiInfoPopupPath;
    GameObject m_uiInfoPopupPrefab;

    PuzzleContext m_PuzzleContext;
	bool m_QueueExit;
	ZEventBank m_EventBank;

	void Start()
    {
		// Expects an active event that has already built its progression and rewards.
		GameEvent gameEvent = GameEventManager.get.activeEvent;

		// BuildUI runs first so the popup paths and prefabs are loaded before Setup uses them.
		BuildUI();

		m_PuzzleContext = new PuzzleContext();
		m_PuzzleContext.customProgression = gameEvent.m_CustomProgression;
		m_PuzzleContext.activeEvent = gameEvent;
        m_PuzzleContext.restaurantOverride = gameEvent.m_CustomProgression.defaultBackground;

		m_PuzzleContext.customLevelProgress = gameEvent.m_Progress.levels;
        m_PuzzleContext.modeName = "Event";
        m_PuzzleContext.modeInstanceName = gameEvent.m_Data.m_Name;

		// The level and reward lists are passed by reference, so they are the same objects held in
		// the event's m_Progress.
		m_LevelMap.Setup( m_PuzzleContext, gameEvent.m_CustomProgression, gameEvent.m_CustomRewards, gameEvent.m_Progress.levels, gameEvent.m_Progress.rewards, m_uiOutOfLivesPopupPath, m_uiTreasurePopupPrefab );
    }

	void OnEnable()
	{
		m_EventBank = new ZEventBank(
			ZEventBank.Listener<UIMessageEvent>( OnUIMessageEvent )
		);
	}

	void OnDisable()
	{
		if ( m_ui != null )
		{
			ZDestroy.Destroy( m_ui );
		}

		m_EventBank.RemoveAll();
	}

    void Update()
    {
		UpdateEventOver();
        UpdateRewards();

		if ( m_QueueExit )
		{
			if ( !m_LevelMap.ShowingPopup() )
			{
				ProcessMessage( "cancel" );
			}
		}

		// The main UI is hidden while any map popup shows and restored when none does.
		if ( m_ui.activeSelf && m_LevelMap.ShowingPopup() )
		{
			m_ui.SetActive( false );
		}
		if ( !m_ui.activeSelf && !m_LevelMap.ShowingPopup() )
		{
			m_ui.SetActive( true );
		}
	}

	void BuildUI()
	{
        GameObject uiPrefab = Prefabber.LoadGameObject( m_uiPrefabName );
        if(uiPrefab)
        {
            m_ui = UIPrefabber.Build( uiPrefab );
        }

        // init the other ui
        UICustomMap uiCustomMap = GetComponent<UICustomMap>();
        if ( uiCustomMap != null )
        {
			uiCustomMap.Setup( m_LevelMap );
            // This path is set only when a UICustomMap is present; without one Setup receives
            // null.
            m_uiOutOfLivesPopupPath = uiCustomMap.m_UI.m_OutOfLives;
        }

        m_uiTreasurePopupPrefab = Prefabber.LoadGameObject( m_uiTreasurePopupPath );
        m_uiInfoPopupPrefab = Prefabber.LoadGameObject( m_uiInfoPopupPath );
	}

	void OnUIMessageEvent( UIMessageEvent e )
	{
		ProcessMessage( e.buttonZ.m_ClickCommand, e.buttonZ.m_IntData, e.buttonZ.m_ButtonLocation );
	}

	void ProcessMessage( string m, int nData = 0, string sButtonLocation = "" )
	{
		switch ( m )
		{
			case "info":
				if ( !m_LevelMap.ShowingPopup() )
                {
                    m_LevelMap.ShowPopup( m_uiInfoPopupPrefab );
                }
                break;
			case "collect_reward":
				ProcessMessage( "cancel" );
				break;
            case "backbutton":
            // Cancel closes an open popup first. Only when no popup is open does it clear the
            // active event and request the map state. collect_reward goes through this same path.
            case "cancel":
				if ( m_LevelMap.ShowingPopup() )
				{
					m_LevelMap.HidePopup();
				}
				else
				{
					GameEventManager.get.activeEvent = null;

					ZEventSystem.Raise(
						new GameRequestStateEvent(
                            Game.eStates.map,
                            Game.eStates.map
                            )
						);
				}
				break;
		}
	}

	void UpdateEventOver()
	{
		GameEvent gameEvent = GameEventManager.get.activeEvent;
		if ( gameEvent == null || gameEvent.IsOver() )
		{
			GameEventManager.get.activeEvent = null;
            ZEventSystem.Raise(
                new GameRequestStateEvent(
                    Game.eStates.map,
                    Game.eStates.map
                    )
                );
		}
	}

    void UpdateRewards()
    {
		m_LevelMap.TryOpenRewards( SaveProgress );
    }

    /// <summary>
    /// When all rewards are unlocked, logs the completion, increments completedCount and queues an
    /// exit that Update carries out once popups close. Progress is saved in every case.
    /// </summary>
    void SaveProgress()
    {
		GameEvent gameEvent = GameEventManager.get.activeEvent;
		if ( gameEvent.IsComplete() )
		{
			string catAnalytics = "Engagement";
			string verbAnalytics = "GameEvent";
			string subjectAnalytics = "Completed";
			Analytics.LogEventUP( catAnalytics, verbAnalytics, null, subjectAnalytics, new SOList
			{
				{ "EventName", GameEventManager.get.availableEvent.m_Data.m_Name }
			} );

            Analytics.TrackCount("game_event", 1,"completed", GameEventManager.get.availableEvent.m_Data.m_Name, null, null, null, null);

            gameEvent.m_Progress.completedCount ++;
            m_QueueExit = true;
        }
        gameEvent.SaveProgress();
    }
}
