/*
 * Turns game events into sound and music: OnEnable subscribes one handler per event type to a
 * ZEventBank, OnDisable removes them all, and each handler plays, stops or pauses named clips
 * through the static zAudioController. Piece-drop bounces are not played as they arrive; they are
 * folded into one SDropInfo record, and Update turns that record into at most one drop sound per
 * frame. A few flags carry music state between handlers: bMapMusic tells which track to bring back
 * after an application pause, and m_CutsceneHold keeps music off after a cutscene asked for
 * silence. Mute settings come from LocalSaveData and are applied as either zero or the stored
 * volumes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GameAudioScript : MonoBehaviour
{
	bool bTacoFilled = false;
	bool bMapMusic = false;
	bool bTallying = false;
    int nDoggySpawnCount = 1;
    int nDoggyExplodeCount = 1;
    int nSteamPot = 1;

	/// <summary>
	/// Set between the session-began and session-ended events; while true, application pause and
	/// resume events leave audio alone.
	/// </summary>
	bool m_bInHelpshiftSession = false;

	/// <summary>
	/// Replaced in Awake by the controller's levels; every later unmute restores these captured
	/// values.
	/// </summary>
	float m_sfxVolume = 100f;
	float m_MusicVolume = 100f;

	private static List<int> ms_pOctaveSteps = new List<int>() { 2, 2, 1, 2, 2, 2, 1};

	// Drop info window/delay to smooth audio playback.
	private SDropInfo m_oLastDropInfo = new SDropInfo();

	// EventBank functions.
	private ZEventBank m_EventBank;

	/// <summary>
	/// Kept so the goal-achieved presentation can stop this part before part two starts; null until
	/// the moves banner has played.
	/// </summary>
	zAudioController.zAudioItem m_BakeSalePart1;

	void OnEnable ()
	{
		// Clears drop data left over from before the component was last disabled, so the first
		// Update after enabling plays no stale drop sound.
		m_oLastDropInfo.Reset();
		// Each Listener pairs an event type with its handler; the bank holds these registrations
		// until OnDisable calls RemoveAll.
		m_EventBank = new ZEventBank (new ZEventBank.ListenerSet [] {
            ZEventBank.Listener<PlaySoundEvent> (OnPlaySoundEvent),
			ZEventBank.Listener<PuzzlePieceMotionEvent> (OnPuzzlePieceMotionEvent),
			ZEventBank.Listener<PieceSelectionEvent> (OnPieceSelectionEvent),
			ZEventBank.Listener<PreDestroyBlockEvent> (OnPreDestroyBlockEvent),
			ZEventBank.Listener<DestroyBlockEvent> (OnDestroyBlockEvent),
			ZEventBank.Listener<CreateSpecialPieceEvent> (OnCreateSpecialPiece),
			ZEventBank.Listener<ClimberEvent> (OnClimberEvent),
			ZEventBank.Listener<CollectibleUpdateEvent> (OnCollectibleUpdateEvent),
			ZEventBank.Listener<BoardSpotEvent> (OnBoardSpotEvent),
			ZEventBank.Listener<RemainingMovesBannerEvent> (OnRemainingMovesBannerEvent),
			ZEventBank.Listener<UIMessageEvent> (OnUIMessageEvent),
			ZEventBank.Listener<UIPostGameStarEvent> (OnUIPostGameStarEvent),
			ZEventBank.Listener<PuzzlePresentationEvent> (OnPuzzlePresentationEvent),
			ZEventBank.Listener<InboxNotificationEvent> (OnInboxNotificationEvent),
			ZEventBank.Listener<UIPowerupUnlockPresentationEvent> (OnUIPowerupUnlockPresentationEvent),
			ZEventBank.Listener<AnimatorEvent> (OnAnimatorEvent),
			ZEventBank.Listener<UIPreGameFriendEnterExitEvent> (OnUIPreGameFriendEnterExitEvent),
			ZEventBank.Listener<MasterChefAnimateOnOff> (OnMasterChefAnimateOnOff),
			ZEventBank.Listener<EnterMapEvent> (OnEnterMapEvent),
			ZEventBank.Listener<EnterTitleScreen> (OnEnterTitleScreen),
			ZEventBank.Listener<CustomerEnterEvent> (OnCustomerEnterEvent),
			ZEventBank.Listener<EnterCutsceneStartTitleMusicEvent> (OnEnterCutsceneEvent),
			ZEventBank.Listener<IcePushStartEvent> (OnIcePushStartEvent),
			ZEventBank.Listener<IcePushStopEvent> (OnIcePushStopEvent),
			ZEventBank.Listener<ToggleMusicEvent> (OnToggleMusicEvent),
			ZEventBank.Listener<ToggleSfxEvent> (OnToggleSfxEvent),
			ZEventBank.Listener<CutsceneFreeze> (OnCutsceneFreeze),
			ZEventBank.Listener<RefillMapHearts> (OnRefillMapHearts),
			ZEventBank.Listener<CoinPurchaseComplete> (OnCoinPurchaseComplete),
			ZEventBank.Listener<ApplicationPauseEvent> (OnApplicationPauseEvent),
			ZEventBank.Listener<GameStateEndingEvent> (OnGameStateEndingEvent),
			ZEventBank.Listener<ConveyorBeltEvent> (OnConveyorBeltEvent),
			ZEventBank.Listener<IceBlockEvent> (OnIceBlockEvent),
            ZEventBank.Listener<DailyRewardEvents>(OnDailyRewardEvents),
            ZEventBank.Listener<DisplayBannerNotification>(OnDisplayBannerNotification),
            ZEventBank.Listener<SelectPlay> (OnSelectPlay),
			ZEventBank.Listener<StarEarnedEvent> (OnStarEarnedEvent),
            ZEventBank.Listener<CameraShakeEvent> (OnCameraShakeEvent),
            ZEventBank.Listener<PuzzleMoveCompleteEvent> (OnPuzzleMoveCompleteEvent),
            ZEventBank.Listener<PieceBombStartEvent>(OnPieceBombStartEvent),
            ZEventBank.Listener<PieceBombDetonateEvent>(OnPieceBombDetonateEvent),
			ZEventBank.Listener<zHelpshift.SessionBeganEvent> (OnHelpshiftSessionBeganEvent),
			ZEventBank.Listener<zHelpshift.SessionEndedEvent> (OnHelpshiftSessionEndedEvent),
			ZEventBank.Listener<PathFollowerEvent> (OnPathFollowerEvent),
			ZEventBank.Listener<PuzzlePauseSoundEvent> (OnPuzzlePauseSoundEvent),
		});
	}

	void OnDisable ()
	{
		m_EventBank.RemoveAll();
	}

	/// <summary>
	/// The event carries nothing used here; the current setting is re-read from LocalSaveData,
	/// defaulting to enabled when nothing is saved.
	/// </summary>
	void OnToggleMusicEvent(ToggleMusicEvent e) {
		bool bEnable = LocalSaveData.getBool("EnableMusic", true);
		EnableMusic(bEnable);
	}

	void OnToggleSfxEvent(ToggleSfxEvent e) {
		bool bEnable = LocalSaveData.getBool("EnableSfx", true);
		EnableSfx(bEnable);
	}

	/// <summary>
	/// Muting sets the channel volume to 0 and unmuting restores the level captured in Awake, not
	/// whatever level the controller held just before.
	/// </summary>
	void EnableSfx(bool bEnable){
		zAudioController.SetAudioSFXVolume(!bEnable ? 0 : m_sfxVolume);
	}
	void EnableMusic(bool bEnable) {
		zAudioController.SetAudioMusicVolume(!bEnable ? 0 : m_MusicVolume);
	}

	// Use this for initialization
	void Awake ()
	{
		//load settings from AudioController
		m_MusicVolume = zAudioController.GetAudioMusicVolume();
		// Both levels are captured before the Enable calls below push them back to the controller,
		// so the script starts unmuted at the controller's own volumes.
		m_sfxVolume = zAudioController.GetAudioSFXVolume();

		//start off to override audio controller settings on startup
		EnableMusic(true);
		EnableSfx(true);

		// LocalLoad is passed as a callback to ExecuteAfterLoad, so the saved mute flags are
		// applied there rather than in Awake; until it runs, both channels play at the captured
		// volumes.
		WelmeRa.PlayerPrefs.ExecuteAfterLoad(LocalLoad);
	}

	void LocalLoad()
	{
		//local settings for mute
		EnableMusic(LocalSaveData.getBool("EnableMusic", true));
		EnableSfx(LocalSaveData.getBool("EnableSfx", true));
	}

	/// <summary>
	/// Its handler pauses every sound when m_Pause is true and unpauses them when false, unlike an
	/// application pause, which stops and destroys them.
	/// </summary>
	public class PuzzlePauseSoundEvent : ZGameEvent
	{
		public bool m_Pause;

		public PuzzlePauseSoundEvent(bool pause)
		{
			m_Pause = pause;
		}
	}

	void OnPlaySoundEvent(PlaySoundEvent e)
	{
		zAudioController.Play(e.soundName, 1.0f, 0.0f, 0.0f);
	}

	/// <summary>
	/// Only bounceUpdate events are handled. A mainly horizontal direction just sets the sideways
	/// flag; a vertical bounce may raise the stored speed and edge flag, which PlaySounds consumes
	/// in the next Update.
	/// </summary>
	void OnPuzzlePieceMotionEvent(PuzzlePieceMotionEvent e)
	{
		switch(e.type){
		case PuzzlePieceMotionEvent.types.bounceUpdate:
			// Ignore sideways bounces.
			if (Mathf.Abs(e.dir.x) > Mathf.Abs(e.dir.y)) {
				m_oLastDropInfo.m_bSideWays = true;
			} else {
				// Get info for use in PlaySounds later.
				bool bMotion = true;
				bool bSurface = false;
				PuzzlePiece oPP = e.pp;

				// Skip during clipping.
				if(oPP.IsScrollClipped){
					return;
				}

				// Get if target spot is moving and if bottom of scroll location.
				if(oPP.boardSpotNearest != null){
					// Looks at the spot in the next row (row + 1). A missing or off-board spot
					// counts as a surface hit; a piece there that is still moving, or stopped less
					// than 0.2 s ago, clears bMotion so this bounce records nothing.
					CRPair pBelow = new CRPair(oPP.boardSpotNearest.coordinates);
					pBelow.row = pBelow.row + 1;
					BoardSpot oSpotBelow = Puzzle.get.GetBoardSpot(pBelow);

					if(oSpotBelow != null){
						if(oSpotBelow.offBoard){
							bSurface = true;
						}else if(oSpotBelow.puzzlePiece != null){
							if(oSpotBelow.puzzlePiece.IsMoving){
								bMotion = false;
							}else if(oSpotBelow.puzzlePiece.m_bTimeSinceWasMovingUpdate && oSpotBelow.puzzlePiece.m_fTimeSinceWasMoving < 0.2f){
								// This check fixes double sounds playing.
								bMotion = false;
							}
						}
					}else{
						bSurface = true;
					}
				}

				// Save off info;
				if(bMotion){
					// Keeps the largest speed and ORs the edge flag, so bounces in one frame
					// collapse: speeds 5 and 11 with no edge leave 11, giving a single far-drop
					// sound. m_oLastDropInfo is a struct field, so these writes change the stored
					// record; copying it to a local first would lose them.
					m_oLastDropInfo.m_fSpeed = Mathf.Max(e.speed, m_oLastDropInfo.m_fSpeed);
					m_oLastDropInfo.m_bHitEdge = m_oLastDropInfo.m_bHitEdge || bSurface;
				}
			}
			break;
		}
	}

	void Update()
	{
		// Fire sounds after updates complete.
		m_oLastDropInfo.PlaySounds();
	}

	void OnGameStateEndingEvent( GameStateEndingEvent e ){
		if (e.ending == Game.eStates.puzzle){
			// Only the puzzle state ending stops and destroys effects; other ending states leave
			// audio untouched.
			zAudioController.StopSFXAndDestroy();
		}
	}

	void OnPieceSelectionEvent(PieceSelectionEvent e)
	{
		switch (e.type)
		{
			case PieceSelectionEvent.EType.swap:
				zAudioController.Play("PuzzlePieceSwap", 1f, 0, 0);
				break;

			case PieceSelectionEvent.EType.swapReturn:
				zAudioController.Play("PuzzlePieceSwapFail", 1f, 0, 0);
				break;
			case PieceSelectionEvent.EType.failed:
				break;

			default:
				break;
		}
	}

	void OnPreDestroyBlockEvent(PreDestroyBlockEvent e)
	{

	}

	void OnDestroyBlockEvent(DestroyBlockEvent e)
	{
		string sSoundPlayed = string.Empty;

		// A cascadeCount of 0 plays the plain match clip; higher counts pick a numbered cascade
		// clip, Cascade2 upward.
		if(e.cascadeCount == 0) {
			zAudioController.Play("DestroyMatchBlock", 1f, 0, 0);
			sSoundPlayed = "DestroyMatchBlock";
		}else{
			//play cascade sound
			int nNumber = e.cascadeCount+1;

			//if more than 7, make it play cascade 4, 5, 6, 7
			if (nNumber > 7){
				// Keeps the clip number within 4..7 once past 7: count 7 gives 8 → 4, count 8
				// gives 9 → 5, count 11 gives 12 → 4 again. Counts 1 to 6 map straight to
				// Cascade2..Cascade7.
				nNumber = ((nNumber-4) % 4) + 4;
			}

			zAudioController.Play("Cascade"+nNumber, 1f, 0, 0);
			sSoundPlayed = "Cascade"+nNumber;
		}

		//Play 2 cascades if it matches multiple destroyed.
		if (e.doubler){
			// The doubler flag replays the same clip name 0.1 s later through a coroutine, so the
			// two copies do not start together.
			StartCoroutine(PlayDelayed(sSoundPlayed, 0.1f));
		}
	}

	void OnCreateSpecialPiece(CreateSpecialPieceEvent e)
	{
		zAudioController.Play("PuzzlePieceMerge", 1f, 0, 0);

	}

	/// <summary>
	/// Counts below 1 play nothing. The rate is 2^((n−1)/12), one equal-tempered semitone per step:
	/// n = 1 gives 1.0 and n = 13 gives 2.0. Play may return null, so the rate is set only on a
	/// real item.
	/// </summary>
	void PlaySelectionSound(int nCount)
	{
		if (nCount <= 0) {
			return;
		}

		zAudioController.zAudioItem sound = zAudioController.Play("PuzzlePieceSelect", 1f, 0, 0);
		if (sound != null) {
			sound.SetRate(Mathf.Pow(2, (nCount-1)/12.0f));
		}
	}

	void OnClimberEvent(ClimberEvent e)
	{
		switch (e.action) 
		{
			case ClimberEvent.eActions.jump:
				zAudioController.Play("GeneralWhoosh", 1f, 0, 0);
				break;

			default:
				break;
		}
	}

	void OnBoardSpotEvent(BoardSpotEvent e)
	{
		switch (e.action)
		{
			case BoardSpotEvent.eAction.hit:
				// A null prefab, or a prefab name not listed below, plays nothing.
				if (e.prefab != null)
				{
					switch (e.prefab.name)
					{
						case "pf_ice1":
							zAudioController.Play("WaferBreak01", 1f, 0, 0);
							break;

						case "pf_ice2":
							zAudioController.Play("WaferBreak02", 1f, 0, 0);
							break;

						case "pf_Blocker1":
							zAudioController.Play("Blocker01", 1f, 0, 0);
							break;

						case "pf_Blocker2":
							zAudioController.Play("Blocker02", 1f, 0, 0);
							break;

						default:
							break;
					}
				}
				break;

			case BoardSpotEvent.eAction.CaseHit:
				zAudioController.Play("Ice01Break", 1f, 0, 0);
				break;

			default:
				break;
		}
	}

	/// <summary>
	/// Animation events arrive as plain strings; a name that matches no case is ignored, so
	/// renaming an event in an animation silently drops its sound.
	/// </summary>
	void OnAnimatorEvent(AnimatorEvent e)
	{
		switch(e.animatorEvent){
		case "IntroParticleOn":
			zAudioController.Play("GameIntroCook", 1.0f, 0, 0);
			break;
		case "IntroParticleOff":
			zAudioController.Play("GameIntroPresent", 1.0f, 0, 0);
			break;
		case "PuzzleIntro_SlideOn":
			zAudioController.Play("IntroBoardSlide", 1.0f, 0, 0);
			break;
		case "PuzzleIntro_SlideOff":
			zAudioController.Stop("IntroBoardSlide", 0.3f);
			break;
		case "PuzzleIntro_Collide":
			zAudioController.Play("IntroCollide", 1.0f, 0, 0);
			break;
		case "PuzzleIntro_FootDrop":
            zAudioController.Play("IntroBoardOnFoot", 1.0f, 0, 0);
			break;
		case "WinAnim_3StarJump":
			zAudioController.Play("3StarJump", 1.0f, 0, 0);
			break;
		case "run_start":
			zAudioController.Play("GeneralRun", 1.0f, 0, 0);
			break;
		case "run_stop":
			zAudioController.Stop("GeneralRun",0.0f);
			break;
		case "collide":
			zAudioController.Play("GeneralCollide", 1.0f, 0, 0);
			break;
		case "spike_star":
			zAudioController.Play("GameIntroPresent", 1.0f, 0, 0);
			break;
		case "whoosh":
			zAudioController.Play("GeneralWhoosh", 1.0f, 0, 0);
			break;
		case "hop":
            zAudioController.Play("GeneralHop", 1.0f, 0, 0);
            break;
        case "sfx_truffle_pop":
            zAudioController.Play("FatLineClearExplode", 1.0f, 0, 0);
            break;
        default:
			break;
		}

	}

	/// <summary>
	/// Stops the current music before starting the puzzle track and clears bMapMusic, which
	/// StartTitleMusic and crDelayResume read to decide what to play.
	/// </summary>
	void PlayPuzzleMusic()
	{
		zAudioController.StopMusic(0.4f);
		zAudioController.PlayMusic("PuzzleMusic", 1.0f, 0, 0);
		bMapMusic = false;
	}

	void OnCollectibleUpdateEvent(CollectibleUpdateEvent e)
	{
		switch (e.action)
		{
			case CollectibleUpdateEvent.eAction.subCompleted:
				// Only customer-order requirements sound on sub-completion and only egg
				// requirements on progress; every other type is silent.
				switch (e.collectible.requirement.m_Type) 
				{
					case PuzzleLevel.CollectibleRequirement.CTypes.CustomerOrder:
						zAudioController.Play("CustomerServed", 1f, 0, 0);
						break;

				default:
					break;
				}
				break;

			case CollectibleUpdateEvent.eAction.progress:
				switch (e.collectible.requirement.m_Type) 
				{
					case PuzzleLevel.CollectibleRequirement.CTypes.Egg:
						zAudioController.Play("DropperCollect", 1.0f, 0, 0);
						break;

					default:
						break;
				}

				break;

			default:
				break;
		}
	}

	void OnRemainingMovesBannerEvent (RemainingMovesBannerEvent e)
	{
		// The returned item is kept so the goal-achieved case can stop this part before starting
		// part two.
		m_BakeSalePart1 = zAudioController.PlayMusic("BakeSalePart1", 1, 0, 0);
	}

	void OnPuzzlePauseSoundEvent(PuzzlePauseSoundEvent e)
	{
		if(e.m_Pause){
			zAudioController.PauseAll();
		}else{
			zAudioController.UnpauseAll();
		}
	}

	void OnUIMessageEvent(UIMessageEvent e)
	{
		ProcessInputString(e.buttonZ.m_ClickCommand);
	}

	private void ProcessInputString (string s)
	{
		switch (s)
		{
			// These three commands stop and destroy the playing effects; any other command string
			// is ignored.
			case "quit confirm":
			case "next":
			case "retry":
				zAudioController.StopSFXAndDestroy();
				break;

			default:
				break;
		}
	}

	void OnUIPostGameStarEvent(UIPostGameStarEvent e)
	{
		switch (e.curState)
		{
		case UIPostGameStarEvent.state.PostGameStart:
		{
			// bTallying keeps repeated start states from layering the tally clip; only
			// PostGameStop clears it.
			if(bTallying == false)
			{
				zAudioController.Play("PointsTally", 1f, 0, 0);
				bTallying = true;
			}
		}
		break;

		case UIPostGameStarEvent.state.PostGameCreate:

			// The clip number is one above the count: nStarCount 0 plays UIStar1, 2 plays UIStar3.
			zAudioController.Play("UIStar"+(e.nStarCount+1), 1f, 0, 0);
			break;

		case UIPostGameStarEvent.state.PostGameStop:

			zAudioController.Stop("PointsTally", 0.2f);
			bTallying = false;
			break;
		}


	}
	void OnPuzzlePresentationEvent(PuzzlePresentationEvent e) {
        switch (e.type){
            case PuzzlePresentationEvent.types.RoundOverGoalAchieved:
			// Null if the moves banner never played, in which case part two simply starts on its
			// own.
			if (m_BakeSalePart1 != null) {
				m_BakeSalePart1.Stop(0.15f, false);	//stop 1st part & play part 2
			}
			zAudioController.PlayMusic("BakeSalePart2", 1.0f, 0, 0);
                break;

            case PuzzlePresentationEvent.types.RoundOverGoalFailed:
				zAudioController.PlayMusic("PuzzleFailedMusic", 1.0f, 0, 0);
                break;

            case PuzzlePresentationEvent.types.PowerupCancelSelect:
            case PuzzlePresentationEvent.types.PowerupAbort:
                //noAction due
                break;
            
            case PuzzlePresentationEvent.types.PowerupHammerStart:
                zAudioController.Play("PowerupHammer01", 1, 0, 0);
                break;

            case PuzzlePresentationEvent.types.PowerupHammerSmash:
                StartCoroutine(PowerupHammerSmashCR());
                break;

            case PuzzlePresentationEvent.types.PowerupDoubleSpatulaStart:
                break;

            case PuzzlePresentationEvent.types.PowerupDoubleSpatulaActivate:
                StartCoroutine(PowerupDoubleSpatulaCR());
                break;

            case PuzzlePresentationEvent.types.IntroStart:
                PlayPuzzleMusic();
                break;

			case PuzzlePresentationEvent.types.MovesLeftRewardSpawn:
                zAudioController.Play("MovesLeftRewardSpawnB", 1, 0, 0);
				// Clip B plays as is while clip A rises a semitone per spawn: the first spawn
				// plays at rate 1.0, the third at 2^(2/12) ≈ 1.12. MovesLeftRewardSpawnComplete
				// resets the count to 1.
				zAudioController.zAudioItem sound = zAudioController.Play("MovesLeftRewardSpawnA", 1, 0, 0);
				if (sound != null) {
					sound.SetRate(Mathf.Pow(2, (nDoggySpawnCount-1)/12.0f));
				}
				nDoggySpawnCount++;
                break;

            case PuzzlePresentationEvent.types.LevelUnlock:
                zAudioController.Play("LevelUnlock", 1, 0, 0);
                break;

			case PuzzlePresentationEvent.types.MovesLeftRewardSpawnComplete:
				zAudioController.Play("Stampede", 1, 0, 0);
				nDoggySpawnCount = 1;
				nDoggyExplodeCount = 1;
				break;

			case PuzzlePresentationEvent.types.AttaboyReactionTextCreated:
				zAudioController.Play("PositiveText", 1, 0, 0);
				break;

			case PuzzlePresentationEvent.types.PieceAnimateToHUD:
				zAudioController.Play("InboxNotification", 1, 0, 0);
				break;

            default:
                break;
        }
    }

    /// <summary>
    /// Used for the doubled match sound; WaitForSeconds counts scaled game time.
    /// </summary>
    private IEnumerator PlayDelayed(string sSoundName, float fDelay)
    {
        yield return new WaitForSeconds(fDelay);
        zAudioController.Play(sSoundName, 1, 0, 0);
    }

    /// <summary>
    /// Plays part two 1.1 s after the smash event and part three 0.25 s later, 1.35 s in all.
    /// </summary>
    IEnumerator PowerupHammerSmashCR() {
        yield return new WaitForSeconds(1.1f);
        zAudioController.Play("PowerupHammer02", 1f, 0, 0);

        yield return new WaitForSeconds(0.25f);
        zAudioController.Play("PowerupHammer03", 1f, 0, 0);
    }

    /// <summary>
    /// Part one starts 0.1 s after activation and part two 0.9 s after that, at 1.0 s.
    /// </summary>
    IEnumerator PowerupDoubleSpatulaCR() {
        yield return new WaitForSeconds(0.1f);
        zAudioController.Play("DoubleSpatulaPart1", 1f, 0, 0);

        yield return new WaitForSeconds(0.9f);
        zAudioController.Play("DoubleSpatulaPart2", 1f, 0, 0);
    }

	void OnIcePushStartEvent(IcePushStartEvent e)
	{
		zAudioController.Play("IntroBoardSlide", 1.0f, 0, 0);
	}

	/// <summary>
	/// Ends the same board-slide clip the push start played, so start and stop must share the clip
	/// name.
	/// </summary>
	void OnIcePushStopEvent(IcePushStopEvent e)
	{
		zAudioController.Stop("IntroBoardSlide", 0.5f);
	}

    void OnSelectPlay(SelectPlay e)
    {
		zAudioController.Play("SelectPlay", 1.0f, 0, 0);
	}

    void OnInboxNotificationEvent(InboxNotificationEvent e)
    {
		zAudioController.Play("InboxNotification", 1.0f, 0, 0);
	}

	void OnUIPowerupUnlockPresentationEvent(UIPowerupUnlockPresentationEvent e)
	{
		switch(e.type){
		case UIPowerupUnlockPresentationEvent.types.PlayUnlockParticle:
			zAudioController.Play("PowerupPurchase", 1.0f, 0, 0);
			break;
		case UIPowerupUnlockPresentationEvent.types.UnlockPowerup:
			zAudioController.Play("PowerupUnlock", 1.0f, 0, 0);
			break;
		}
	}

	void OnUIPreGameFriendEnterExitEvent(UIPreGameFriendEnterExitEvent e)
	{
		zAudioController.Play("GeneralWhoosh", 1.0f, 0, 0);
	}

	void OnMasterChefAnimateOnOff(MasterChefAnimateOnOff e)
	{
		zAudioController.Play("GeneralWhoosh", 1.0f, 0, 0);
	}

	void OnEnterMapEvent(EnterMapEvent e)
	{
		StartTitleMusic();
	}
	void OnEnterTitleScreen(EnterTitleScreen e)
	{
		StartTitleMusic();
	}
	
	bool m_CutsceneHold = false;
	void OnEnterCutsceneEvent(EnterCutsceneStartTitleMusicEvent e)
	{
		if(e.m_PlayMusic)
		{
			StartTitleMusic();
		}
		else
		{
			zAudioController.StopMusic(0.4f);
		}

		// A cutscene that asks for no music stops the track and sets the hold, which blocks the
		// automatic music restart after an application resume until StartTitleMusic runs again.
		m_CutsceneHold = !e.m_PlayMusic;
	}

	void StartTitleMusic()
	{
		// Any title or map music start clears the cutscene hold.
		m_CutsceneHold = false;
		// If the map music is not already selected and playing, then play the map music.
		if(bMapMusic == false || zAudioController.IsPlaying("MapMusic") == false)
		{
			zAudioController.PlayMusic("MapMusic", 1.0f, 0, 0);
			bMapMusic = true;
		}
	}

    void OnCustomerEnterEvent(CustomerEnterEvent e)
    {
        zAudioController.Play("CustomerEnter", 1.0f, 0, 0);
    }

    void OnCutsceneFreeze(CutsceneFreeze e)
    {
    }

	void OnRefillMapHearts(RefillMapHearts e)
	{
		zAudioController.Play("3StarJump", 1.0f, 0, 0);
	}

	void OnCoinPurchaseComplete(CoinPurchaseComplete e)
	{
		zAudioController.Play("3StarJump", 1.0f, 0, 0);
	}

	/// <summary>
	/// Pausing stops and destroys every sound rather than pausing it, so resume must rebuild music:
	/// after 0.2 s crDelayResume restarts map or puzzle music from bMapMusic. Effects are not
	/// restored, and a cutscene hold skips the restart.
	/// </summary>
	void OnPauseAudioEvent(bool bPause)
	{
		if(bPause)
		{
			zAudioController.StopAllAndDestroy();
		}
		else
		{
			if(!m_CutsceneHold)
				StartCoroutine(crDelayResume());
		}
	}
	
	IEnumerator crDelayResume()
	{
		yield return new WaitForSeconds(0.2f);

		// bMapMusic records the last track chosen here; the map branch goes through
		// StartTitleMusic, which leaves already-playing map music alone.
		if (bMapMusic) {
			StartTitleMusic();
		}else{
			PlayPuzzleMusic();
		}
	}

	void OnApplicationPauseEvent(ApplicationPauseEvent e)
	{
		// While the session flag is set, application pause and resume do not touch audio.
		if (m_bInHelpshiftSession == false) 
			OnPauseAudioEvent(e.pause);
	}

	void OnHelpshiftSessionBeganEvent(zHelpshift.SessionBeganEvent e)
	{
		m_bInHelpshiftSession = true;
	}

	void OnHelpshiftSessionEndedEvent(zHelpshift.SessionEndedEvent e)
	{
		m_bInHelpshiftSession = false;
	}

	void OnConveyorBeltEvent(ConveyorBeltEvent e)
	{
		// Only a moving belt plays a clip; a stop event is silent and nothing stops the move clip
		// here.
		if(e.moving) 
		{
            zAudioController.Play("ConveyorMove", 1.0f, 0, 0);
        }
    }

    void OnIceBlockEvent(IceBlockEvent e)
    {
        switch (e.action)
        {
            case IceBlockEvent.eActions.hit:
                zAudioController.Play("FriendIceHit", 1.0f, 0, 0);
                break;

            case IceBlockEvent.eActions.destroyed:
                // The break clip is delayed 0.45 s by BreakIceCR, while a hit plays at once.
                StartCoroutine(BreakIceCR());
                break;
        }
    }

    IEnumerator BreakIceCR() { 
        yield return new WaitForSeconds(0.45f);
        zAudioController.Play("FriendIceBreak", 1.0f, 0, 0);
    }

    void OnDailyRewardEvents(DailyRewardEvents e){
	}

    void OnDisplayBannerNotification(DisplayBannerNotification e)
    {
        zAudioController.Play("AffirmationPopup", 1.0f, 0, 0);

    }

    void OnStarEarnedEvent(StarEarnedEvent e)
    {
		// Unlike the post-game star, starCount is used unchanged and the second Play argument is
		// 0.5 instead of 1.
		zAudioController.Play("UIStar"+e.starCount, 0.5f, 0, 0);
    }

	void OnPuzzleMoveCompleteEvent(PuzzleMoveCompleteEvent e)
	{
		nSteamPot = 1;
	}

    void OnPieceBombStartEvent(PieceBombStartEvent e)
    {
        zAudioController.Play("ToGoBoxStart", 1.0f, 0, 0);
    }

    void OnPieceBombDetonateEvent(PieceBombDetonateEvent e)
    {
        zAudioController.Play("ToGoBoxDetonate", 1.0f, 0, 0);
    }

    void OnCameraShakeEvent(CameraShakeEvent e)
    {
        // Passes the shake intensity in the argument other calls fill with 1, so each shake feeds
        // its own value to the boom clip.
        zAudioController.Play("BoardBounceBoom", e.intensity, 0, 0);
    }

    void OnPathFollowerEvent(PathFollowerEvent e)
    {
        // The footstep clip starts on beginWalk and is stopped with a 0 argument on endWalk; other
        // actions are ignored.
        switch (e.action)
        {
            case PathFollowerEvent.eActions.beginWalk:
                {
                    zAudioController.Play("GeneralFootstepRun", 1f, 0, 0);
                }
                break;

            case PathFollowerEvent.eActions.endWalk:
                {
                    zAudioController.Stop("GeneralFootstepRun", 0f);
                }
                break;
        }
    }

	/// <summary>
	/// Per drop sound info.
	/// </summary>
	private struct SDropInfo{
		/// <summary>
		/// Set by horizontal bounces and cleared by PlaySounds; it never changes which sound plays.
		/// </summary>
		public bool m_bSideWays;
		/// <summary>
		/// Largest vertical bounce speed since the last PlaySounds; 0 means nothing was recorded
		/// and no drop sound plays.
		/// </summary>
		public float m_fSpeed;
		/// <summary>
		/// True if any recorded bounce sat above an off-board or missing spot.
		/// </summary>
		public bool m_bHitEdge;

		//------------------------------------------------------------------------------
		public void Reset()
		{
			m_bSideWays = false;
			m_fSpeed = 0.0f;
			m_bHitEdge = false;
		}

		//------------------------------------------------------------------------------
		public void PlaySounds()
		{
			if(m_bSideWays){
				m_bSideWays = false;
			}

			// Use speed info.
			if(m_fSpeed > 0.0f){
				// The edge flag beats speed: a bottom landing plays the bottom clip at any speed.
				// Otherwise speeds above 9 play the far clip and speeds in (0, 9] the plain drop,
				// so exactly 9.0 stays plain.
				if(m_bHitEdge){
					zAudioController.Play("PuzzlePieceDropBottom", 1.0f, 0, 0);
				}else{
					if(m_fSpeed > 9.0f){
						zAudioController.Play("PuzzlePieceDropFar", 1.0f, 0, 0);
					}else{
						zAudioController.Play("PuzzlePieceDrop", 1.0f, 0, 0);
					}
				}
			}

			// Clear data.
			Reset();
		}
	}
}
