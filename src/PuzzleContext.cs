/*
 * Public fields describing custom-level progression, the active level and event, a sharing flag
 * and several name overrides. The class has no behavior of its own.
 */
using System.Collections.Generic;

public class PuzzleContext
{
	public CustomLevelProgression		customProgression;
	public CustomLevelInfo				activeCustomLevelInfo;
	public List<LevelProgress>			customLevelProgress;
	public GameEvent					activeEvent;
	public bool							puzzleSharing;
	public string						restaurantOverride;
	public string						postGameSuccessOverride;
	public string						modeName;
	public string						modeInstanceName;
}
