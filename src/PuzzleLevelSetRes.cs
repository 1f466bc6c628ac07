using UnityEngine;

/// <summary>
/// What a level set (chapter) shows around its puzzles: the background built behind the board.
/// </summary>
public class PuzzleLevelSetRes : ScriptableObject
{
	public GameObject m_Background;
}
