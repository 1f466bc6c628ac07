/*
 * On start, shows the current level's high score in m_ScoreLabel. It does nothing when the game,
 * progress tracking, level or label is missing.
 */
using UnityEngine;

public class PostGameScoreScene : MonoBehaviour
{
	public GameObject m_HighScoreFlair;
	public UILabel m_ScoreLabel;

    void Start()
    {
		if(Game.Get != null && Game.Get.progressTracking != null)
		{
			ProgressTracking.Level level = Game.Get.progressTracking.GetLevel();
			if(level != null)
			{
            	if(m_ScoreLabel != null)
            		m_ScoreLabel.text = level.highScore.ToString();
            }
		}
    }
}
