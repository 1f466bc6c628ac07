using UnityEngine;

/// <summary>
/// Keeps its label showing a puzzle number (the score goal or the goal pieces still wanted),
/// refreshed on UIConnectorUpdateEvent. Disabling it leaves the label's text alone.
/// </summary>
public class UIConnector : MonoBehaviour
{
	public enum eSource
	{
		ScoreGoal,
		CollectiblesLeft
	}

	public eSource m_Source;

	private UILabel m_Label;

	void Awake()
	{
		m_Label = GetComponent<UILabel>();
	}

	void OnEnable()
	{
		ZEventSystem.AddListener<UIConnectorUpdateEvent>(OnUIConnectorUpdateEvent);
	}

	void OnDisable()
	{
		ZEventSystem.RemoveListener<UIConnectorUpdateEvent>(OnUIConnectorUpdateEvent);
	}

	void OnUIConnectorUpdateEvent(UIConnectorUpdateEvent e)
	{
		Puzzle puzzle = Puzzle.get;
		if (puzzle == null || puzzle.puzzleLevelData == null)
			return;
		int nValue = 0;
		if (m_Source == eSource.ScoreGoal)
		{
			nValue = puzzle.puzzleLevelData.scoreGoal;
		}
		else
		{
			foreach (Collectible c in puzzle.puzzleLevelData.collectibleManager.collectibles)
				nValue += c.left;
		}
		UIGlobal.setLabelTextSafe(m_Label, nValue.ToString("N0"));
	}
}
