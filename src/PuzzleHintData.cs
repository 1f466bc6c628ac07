using UnityEngine;
using System;
using System.Collections.Generic;

//------------------------------------------------------------------------------

[Serializable]
public class PuzzleHintData
{
  public List<PuzzleFTUESteps> m_Steps; // FTUE steps that triggers this PuzzleHint

  protected ZEventBank m_EventBank;
  protected Puzzle m_Puzzle;
  protected bool m_Activate;

  /// <summary>
  /// Compared with the one-based level number, so 20 still allows level 20.
  /// </summary>
  public int m_MaxLevel = 20;      // Puzzle hint will not occur after this level is reached.
  public int m_MaxOccurrences = 1; // Number of times this puzzle hint will occur.
  private int m_UsedCount;           // how many times this puzzle hint has occurred.

  // To setup puzzle init events.
  public void Setup(Puzzle puzzle)
  {
    m_Puzzle = puzzle;

    m_EventBank = new ZEventBank();
    // Setup must run before ClearListeners, because m_EventBank is created here.
    AddListeners(true);
  }

  // To be overridden by derived classes.
  protected virtual void AddListeners(bool bAdd)
  {
  }

  public void ClearListeners()
  {
    AddListeners(false);
  }

  // For manager to check activated hint data.
  public bool ShouldTrigger()
  {
    // Reached maximum occurrences.
    if (m_UsedCount >= m_MaxOccurrences)
    {
      return false;
    }

    // Level index starts with 0.
    int level = Game.Get.selectedLevelIndex + 1;
    if (level > m_MaxLevel)
    {
      return false;
    }

    // Activation stays pending until Trigger consumes it or a derived class cancels it.
    return m_Activate;
  }

  // To mark activation as done.
  public void Trigger()
  {
    // Each Trigger uses up one occurrence and clears the pending activation.
    ++m_UsedCount;
    m_Activate = false;
  }

  //------------------------------------------------------------------------------

  // The activate function to be used by derived classes.
  protected void Activate()
  {
    m_Activate = true;
  }

  // To be called by derived classes to cancel activation.
  protected void CancelActivation()
  {
    m_Activate = false;
  }
}
