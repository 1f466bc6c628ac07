using UnityEngine;

/// <summary>
/// The built-in assistance tuning (Resources "PuzzleAssistanceRes").
/// </summary>
public class PuzzleAssistanceRes : ScriptableObject
{
	public PuzzleAssistanceData m_Data;
}
