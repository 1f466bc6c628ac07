using UnityEngine;
using System;

//------------------------------------------------------------------------------

[Serializable]
public class CompleteOrderHint : PuzzleHintData
{
  //------------------------------------------------------------------------------

  public int m_RequiredMovesWithoutProgress; // number of moves player has taken without making progress in Genie order.
  private int m_MovesWithoutProgress;

  //------------------------------------------------------------------------------

  protected override void AddListeners(bool bAdd)
  {
    m_EventBank.AddRemove(bAdd,
    new[] {
      ZEventBank.Listener<CollectibleUpdateEvent>(OnCollectibleUpdateEvent)
    });
  }

  private void OnCollectibleUpdateEvent(CollectibleUpdateEvent e)
  {
    // Only customer collectibles count; other collectibles neither advance nor reset the counter.
    if (!e.collectible.isCustomer)
    {
      return;
    }

    if (e.action == CollectibleUpdateEvent.eAction.moveNoProgress)
    {
      // The count is not reset on activation, so every further move without progress re-activates
      // the hint until progress is made.
      ++m_MovesWithoutProgress;

      // + 1 since the previous wish that player did not complete will count as a move
      if (m_MovesWithoutProgress >= m_RequiredMovesWithoutProgress + 1 && HasPotentialCustomerOrderMatch())
      {
        Activate();
      }
    }

    if (e.action == CollectibleUpdateEvent.eAction.progress)
    {
      // Any progress restarts the count and withdraws a pending activation that has not yet been
      // triggered.
      m_MovesWithoutProgress = 0;
      CancelActivation();
    }
  }

  private bool HasPotentialCustomerOrderMatch()
  {
    return true;
  }
}
