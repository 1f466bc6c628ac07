/*
 * Runs a move countdown on a puzzle piece and shows it on a label that switches to warning colors,
 * flashing FX and a scale tween at 3 or below. The start value comes from the piece's QF setting
 * when it is at least 1, otherwise from m_DefaultRemaining. After the first move completion or
 * puzzle presentation event unlocks it, each move check with a nonzero move bump lowers the count
 * by one, and reaching 0 raises AboutToDetonateEvent. A DetonateEvent while the count is 0 spawns
 * FX and hides the piece, while defuse events and bought moves add to the count.
 */
using UnityEngine;
using System.Collections;

public class QuickFailBomb : MonoBehaviour 
{
	public UILabel m_CountdownLabel;
	public GameObject m_DetonateFXPrefab;
	public int m_DefaultRemaining;
	public GameObject m_WarningFlashFX;
	public Color m_NormalLabelColor;
	public Color m_WarningLabelColor;
	public GameObject m_QuickFailPiece;
	
	/// <summary>
	/// Once PieceTriggered sets this, the countdown no longer decreases.
	/// </summary>
	bool m_bTriggered = false;
	int m_nRemainingCount;
	EState m_eState = EState.Normal;
	/// <summary>
	/// Holds the count until the first PuzzleMoveCompleteEvent or PuzzlePresentationEvent, whose
	/// listeners are then removed.
	/// </summary>
	bool m_bLockedAfterInitialization = true;

	private ZEventBank m_EventBank;
	private ZEventBank.ListenerSet m_OnMoveCompleteEventListenerSet;
	private ZEventBank.ListenerSet m_OnPuzzlePresentationEventListenerSet;
	
	public class AboutToDetonateEvent : ZGameEvent
    {
        public AboutToDetonateEvent()
        {
        }
    }

	public class DetonateEvent : ZGameEvent
	{	
		public DetonateEvent()
		{
		}
	}

	public class DefuseEvent : ZGameEvent
	{
		public int m_nAddCountdown
		{
            get;
            private set;
        }
		
		public DefuseEvent(int nAddCountdown)
		{
			m_nAddCountdown = nAddCountdown;
		}
	}

    private enum EState
    {
        Normal,
        Warning
    }

	void Start()
	{
		PuzzlePiece pp = GetComponent<PuzzlePiece>();
		int nTestCount = 0;
		if(pp != null && pp.wp != null)
		{
			pp.wp.TryGet("QF", out nTestCount);
		}
		int nFinalCount = nTestCount >= 1 ? nTestCount : m_DefaultRemaining;
		// Forced so the normal styling is applied even though m_eState already starts as Normal.
		SetUpdateCount(nFinalCount, true);
	}

	void OnEnable()
	{
		m_OnMoveCompleteEventListenerSet = ZEventBank.Listener<PuzzleMoveCompleteEvent>(OnPuzzleMoveCompleteEvent);
		m_OnPuzzlePresentationEventListenerSet = ZEventBank.Listener<PuzzlePresentationEvent>(OnPuzzlePresentationEvent);

		m_EventBank = new ZEventBank
		(
			ZEventBank.Listener<PuzzlePreEnableNextMoveCheckEvent>(OnPuzzlePreEnableNextMoveCheckEvent),
			ZEventBank.Listener<DetonateEvent>(OnDetonateEvent),
			ZEventBank.Listener<DefuseEvent>(OnDefuseEvent),
			ZEventBank.Listener<PuzzleMovesEvent>(OnPuzzleMovesEvent),
			m_OnMoveCompleteEventListenerSet,
			m_OnPuzzlePresentationEventListenerSet
		);
	}

	private void UnlockOnMoveEnd()
	{
		m_EventBank.Remove(m_OnMoveCompleteEventListenerSet, m_OnPuzzlePresentationEventListenerSet);
		m_bLockedAfterInitialization = false;
	}

	void OnDisable()
	{
		m_EventBank.RemoveAll();
	}

	void SetUpdateCount(int nRemainingCount, bool bForceUpdate = false)
	{
		m_nRemainingCount = nRemainingCount;
		UIGlobal.setLabelTextSafe(m_CountdownLabel, m_nRemainingCount.ToString());
		// Above 3 uses the normal style, 3 or below the warning style; styling is reapplied only
		// when the state changes, so going from 5 to 4 changes nothing and going from 4 to 3
		// switches to warning.
		if(m_nRemainingCount > 3)
		{
			if(m_eState != EState.Normal || bForceUpdate)
			{
				m_CountdownLabel.color = m_NormalLabelColor;
				m_WarningFlashFX.SetActive(false);
				m_eState = EState.Normal;
				TweenScale ts = m_CountdownLabel.GetComponent<TweenScale>();
				if(ts)
				{
					ts.enabled = false;
				}
			}
		}
		else
		{
			if(m_eState != EState.Warning || bForceUpdate)
			{
				m_CountdownLabel.color = m_WarningLabelColor;
				m_WarningFlashFX.SetActive(true);
				m_eState = EState.Warning;
				TweenScale ts = m_CountdownLabel.GetComponent<TweenScale>();
				if(ts)
				{
					ts.enabled = true;
				}
			}
		}

        // Play a sound when the countdown value hits 0
        if (m_nRemainingCount == 0)
        {
            zAudioController.Play("BoardOnFood", 1.0f, 0.0f, 0.0f);
        }
	}

	void OnPuzzlePreEnableNextMoveCheckEvent(PuzzlePreEnableNextMoveCheckEvent e)
	{
		// Skips moves that did not bump the move count, and stops once the count is 0 or the bomb
		// is triggered.
		if(m_nRemainingCount <= 0 || m_bTriggered || m_bLockedAfterInitialization || Puzzle.get.movesEvent.m_nMoveBump == 0)
		{
			return;
		}
		
		SetUpdateCount(m_nRemainingCount - 1);
		if(m_nRemainingCount <= 0)
		{
			ZEventSystem.Raise(new AboutToDetonateEvent());
		}
	}

	IEnumerator crAboutToDetonate(PuzzlePreEnableNextMoveCheckEvent pMoveCheckEvent)
	{
		pMoveCheckEvent.Start();
		yield return new WaitForSeconds(2.0f);
		ZEventSystem.Raise(new AboutToDetonateEvent());
		pMoveCheckEvent.Finish();
	}

	void OnDefuseEvent(DefuseEvent e)
	{
		if(e.m_nAddCountdown > 0)
		{
			SetUpdateCount(m_nRemainingCount + e.m_nAddCountdown);
		}
	}

	IEnumerator crHidePieceOnDetonate()
	{
		// Hides the piece and its label 0.2 seconds after the detonation FX is built.
		yield return new WaitForSeconds(0.2f);
		m_QuickFailPiece.SetActive(false);
		UIGlobal.setActiveSafe(m_CountdownLabel, false);
	}

	void OnDetonateEvent(DetonateEvent e)
	{
		// Only a bomb whose count is exactly 0 detonates; others ignore the event.
		if(m_nRemainingCount == 0)
		{
			// FX
			Prefabber.Build(m_DetonateFXPrefab, base.gameObject.transform, true, false);
			StartCoroutine(crHidePieceOnDetonate());
		}
	}

	void PieceTriggered()
	{
		m_bTriggered = true;
	}

	void OnPuzzleMoveCompleteEvent(PuzzleMoveCompleteEvent e)
	{
		UnlockOnMoveEnd();
	}

	void OnPuzzlePresentationEvent(PuzzlePresentationEvent e)
	{
		UnlockOnMoveEnd();
	}

	void OnPuzzleMovesEvent(PuzzleMovesEvent e)
	{
		if(e.movesBoughtThisTransaction > 0)
		{
			SetUpdateCount(m_nRemainingCount + e.movesBoughtThisTransaction);
		}
	}
}
