using UnityEngine;

/// <summary>
/// Marks the count pop prefab that Puzzle.ui.m_CountPop names.
/// </summary>
public class UICountPop : MonoBehaviour
{
}
