/*
 * Event naming a presentation step in a puzzle, such as the intro, board entry, round over, a
 * powerup or a tutorial step. It also carries a dimmer flag that defaults to true.
 */
using UnityEngine;

public class PuzzlePresentationEvent : ZGameEvent
{
	public enum types
	{
		IntroStart,
		IntroBoardSetup,
		IntroComplete,
		IntroFTUEComplete,

		IntroObjectivePresentationStart,
		FTUEDialogOn,
		FTUEDialogOff,
		PowerupFTUESelect,

		BoardEntryStart,
		BoardEntryPositionSet,
		BoardEntryFinish,

		RoundOverRemainingMoves,
		RoundOverLastCall,
		RoundOverGoalAchieved,
		RoundOverGoalFailed,

		PowerupCancelSelect,
		PowerupAbort,
		PowerupHammerStart,
		PowerupHammerSmash,
		PowerupDoubleSpatulaStart,
		PowerupDoubleSpatulaActivate,

		MovesLeftRewardSpawnComplete,
		MovesLeftRewardSpawn,

		LevelUnlock,
		AttaboyReactionTextCreated,
		PieceAnimateToHUD,

		FTUE_Start,
		FTUE_End
	}

	public PuzzlePresentationEvent(types e, bool dimmer = true)
	{
		type = e;
		m_dimmer = dimmer;
	}

	public types	type	{ get; private set; }
	/// <summary>
	/// The initializer is always overwritten by the constructor's dimmer argument.
	/// </summary>
	public bool		m_dimmer = true;
}
