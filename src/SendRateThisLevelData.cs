/*
 * When the rating UI is disabled, reports the player's choice, if one was made, to gameplay
 * tracking and analytics as 1 for yes and -1 for anything else.
 */
using UnityEngine;

public class SendRateThisLevelData : MonoBehaviour 
{
	public RateThisLevel_UIStates			m_Controller;

	void OnDisable()
	{
		if (m_Controller.m_CurrentState != default(RateThisLevel) )
		{
			int		nRating	= m_Controller.m_CurrentState == RateThisLevel.ClickedYes ? 1 : -1;

			Puzzle.TrackCountGameplay( nRating, "puzzle_rating" );

			// Category is Quest for quests, Replay when the selected level is not the one just
			// below the maximum reached, otherwise Level.
			Analytics.LogEventUP( 
				Analytics._EventCategories.PuzzleRating, 
				Game.Get.selected.isQuest ? Analytics._EventCategoryNames.Quest : Game.Get.progressTracking.maxLevel.levelInfo.level != Game.Get.selected.level + 1 ? Analytics._EventCategoryNames.Replay : Analytics._EventCategoryNames.Level,
				string.Empty,
				Analytics._EventNames.Rating, 
				new SOList()
				.Add( "rating", nRating )
				.Add( "v", Game.Get.selected.level ) );
		}
	}
}
