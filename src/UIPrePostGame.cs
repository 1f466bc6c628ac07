/*
 * Declares the star event raised during the post-game star presentation and the pre/post-game
 * popup subclass that runs it. On Start, a coroutine reads the star count and star score
 * thresholds from either the selected level or the active custom puzzle context. On success it
 * counts the score label up through each threshold, turning each earned star on, then counts on to
 * the final score. In pregame it raises the powerup unlock event one frame later instead. The
 * photo-moment overrides hold the label at the final score and scale the earned photo stars in and
 * out.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIPostGameStarEvent : ZGameEvent
{
	public state curState;
	public int nStarCount;
    /// <summary>
    /// nStarCount carries the star index for PostGameCreate and zero for Start and Stop.
    /// </summary>
    public UIPostGameStarEvent(state s, int StarCount) { curState = s; nStarCount = StarCount; }

    public enum state
    {
        PostGameCreate          ,
        PostGameStart           ,
        PostGameStop            ,
    }

}

public class UIPrePostGame : UIPrePostFailCommon
{
    public Transform[] m_Stars;
    public GameObject[] m_StarPrefabs;
	public GameObject[] m_StarsOn;
    public GameObject m_HighScoresPrefab;
    public GameObject m_RateThisLevelGroup;
    public int IncrementScoreBy = 100;

    private int     m_nFinalScore = 0;
	private int 	m_nFinalStars = 0;
	private bool	m_bForceFinalScore = false;

	#region Datastore
	
	protected override void OnEnable ()
	{
		base.OnEnable();
		
		// Added beside the base class's event bank, so both handlers run for each presentation;
		// this one turns forced FTUE on at Start and off at End.
		ZEventSystem.AddListener<UIPowerupUnlockPresentationEvent>( OnUIPowerupUnlockPresentationEvent );
	}
	
	protected override void OnDisable ()
	{
		base.OnDisable ();
		
		ZEventSystem.RemoveListener<UIPowerupUnlockPresentationEvent>( OnUIPowerupUnlockPresentationEvent );
	}	
		
	private void OnUIPowerupUnlockPresentationEvent( UIPowerupUnlockPresentationEvent e) 
	{
        switch (e.type)
        {
            case UIPowerupUnlockPresentationEvent.types.Start:
                UIGlobal.instance.forceInFTUE(true);
                break;

            case UIPowerupUnlockPresentationEvent.types.End:
                UIGlobal.instance.forceInFTUE(false);
                break;
        }
        
	}

    protected override void Awake()
    {
        base.Awake();

        // The label starts at zero before the star coroutine counts it up.
        UIGlobal.setLabelTextSafe(m_scoreLabel, "0");

        if (m_RateThisLevelGroup != null)
        {
            bool showRateThisLevel = GameConfig.getValue<bool>("ShowRateThisLevel", true);
            m_RateThisLevelGroup.SetActive(showRateThisLevel);
        }

        // High scores are built only for regular levels, not inside a puzzle context.
        if (m_HighScoresPrefab != null && Game.Get.puzzleContext == null)
        {
            Prefabber.Build(m_HighScoresPrefab, transform, true);
        }        
    }

    #endregion

	#region Win Animation

	void Start ()
    {
        StartCoroutine(crStarPres());
	}
	void BuildWinAnim(int nStars, int nLevelIndex)
	{
		int nLevelID = nLevelIndex+1;
		// The level ID is one-based; a null prefab leaves m_PostgameAnim unset.
		GameObject PickedPGA = PostGameAnims.Get.GetRandomPrefab(nStars, nLevelID);
        if (PickedPGA != null)
        {
            m_PostgameAnim = Prefabber.Build(PickedPGA, this.gameObject.transform, true);
        }
    }

    IEnumerator crStarPres()
	{
        int nStars = 0;
		int nLevelIndex = 0;
		List<int> starScores = null;
		
		PuzzleContext puzzleContext = Game.Get.puzzleContext;
		if( puzzleContext == null )
		{
			// Pregame shows the stars already stored for the level; after a puzzle it uses the
			// stars just earned.
			nStars = mode == eMode.pregame ? Game.Get.progressTracking.GetLevel().stars : (int)Puzzle.get.progressEvent.starLevel;
			nLevelIndex = Game.Get.selectedLevelIndex;
			LevelInfo levelInfo = Game.Get.selected;
			starScores = levelInfo.starScores;
		}
		else
		{
			nLevelIndex = puzzleContext.activeCustomLevelInfo.levelIndex;
			// Custom level progress is indexed by levelIndex.
			nStars = puzzleContext.customLevelProgress[ nLevelIndex ].stars;
			starScores = puzzleContext.activeCustomLevelInfo.starScores;
		}
		
		m_nFinalStars = nStars;
		
        int nScore = 0;
        if(mode == eMode.success)
        {
            nScore = Puzzle.get.progressEvent.score;
            m_nFinalScore = nScore;
            // Only build PostGame animation if we completed the level.
			BuildWinAnim(nStars, nLevelIndex);            
        }
        
        int nPrevScore = 0;
		// starScores, m_Stars and m_StarPrefabs each need at least nStars entries.
		for( int i = 0; i < nStars; ++i )
        {
			if(mode == eMode.success)
            {
				List<int> scores = starScores;
				
				// Animate star fill
				yield return StartCoroutine( crRunScore( nPrevScore, scores[i], 1 ) );

                nPrevScore = scores[i];

                ZEventSystem.Raise(new UIPostGameStarEvent(UIPostGameStarEvent.state.PostGameCreate,i));
            }

            // Turn off default star
            m_Stars[i].GetChild(0).gameObject.SetActive(false);

			// The star's first child was hidden and the earned-star prefab is built in its place;
			// its particles are turned off on low-memory devices.
			GameObject go = Prefabber.Build( m_StarPrefabs[ i ], m_Stars[ i ], true );
			ParticleSystem fx = go.GetComponentInChildren<ParticleSystem>();
            if( fx != null )
            {
				UIGlobal.setActiveSafe( fx.gameObject, !zApplication.isLowMemoryDevice );
			}
		}
		
		// The final count starts without waiting, so PostGameStop is raised while it may still
		// run. In fail mode both scores are zero.
		if( mode != eMode.pregame )
		{
			// run win score
			StartCoroutine( crRunScore( nPrevScore, nScore, 1 ) );
		}
        else
		{
			yield return null;	// to give crStarPres before the others kick in (prevents a race between the UIPowerupTutorial showing to early
        	ZEventSystem.Raise(new UIPowerupUnlockEvent(false));
		}
		
        ZEventSystem.Raise(new UIPostGameStarEvent(UIPostGameStarEvent.state.PostGameStop, 0));
	}
	
	/// <summary>
	/// Each frame, the label moves from nScore0 toward nScore1 as AIUtils.Ratio maps game time into
	/// progress, and it ends on nScore1. While m_bForceFinalScore is set, it shows the final score
	/// instead. Time.time stops while sharing sets timeScale to zero, so counting pauses then.
	/// </summary>
	IEnumerator crRunScore( int nScore0, int nScore1, float fTime )
	{
		float fs0 = (float)nScore0;
		float fs1 = (float)nScore1;
		
		ZEventSystem.Raise(new UIPostGameStarEvent(UIPostGameStarEvent.state.PostGameStart, 0));
		
		float fStart = Time.time;
		while( true )
		{
			float fRatio = AIUtils.Ratio( Time.time, fStart, fStart + fTime );

			if ( m_bForceFinalScore )
			{
				SetScore( m_nFinalScore );
			}
			else
			{
				SetScore( (int)Mathf.Lerp( fs0, fs1, Mathf.Min( 1, fRatio ) ) );
			}
			
			if( fRatio >= 1 )
			{
				SetScore( nScore1 );
				break;
			}
			
			yield return null;
		}
    }

    private void SetScore(int nScore)
    {
		// N0 groups thousands, so 12345 shows as 12,345 in English cultures.
		UIGlobal.setLabelTextSafe(m_scoreLabel, nScore.ToString("N0"));
    }

	protected override void PreparePhotoMomentCapture()
	{
		base.PreparePhotoMomentCapture();

		SetScore( m_nFinalScore );
		
		// Keeps any count still running showing the final score during capture.
		m_bForceFinalScore = true;
        SetPhotoStarsEnabled(true);
	}

	protected override void EndPhotoMomentCapture ()
	{
		base.EndPhotoMomentCapture ();
		
		m_bForceFinalScore = false;
        SetPhotoStarsEnabled(false);		
	}

	private void SetPhotoStarsEnabled(bool bEnable)
	{
		if( m_StarsOn != null )
        {
            for (int i = 0; i < m_StarsOn.Length; ++i)
            {
                if (m_StarsOn[i] != null)
                {
                    // When enabling, only the first m_nFinalStars entries scale to one; the rest,
                    // and every entry on disable, shrink to zero.
                    bool bScaleOn = bEnable && (i < m_nFinalStars);
                    Vector3 scale = (bScaleOn ? Vector3.one : Vector3.zero);
                    m_StarsOn[i].transform.localScale = scale;
                }
            }
        }
	}

	#endregion
}
