/*
 * Confirmation popup for buying more moves or time. Start picks the title key from whether the
 * level is timed, and the yes and no handlers each disable all three buttons before logging the
 * fixed OutOfMoves_Confirmation offer as accepted or declined.
 */
using UnityEngine;

public class UIOutOfMovesConfirmationPopup : MonoBehaviour
{
	public UIButton m_YesButton = null;
	public UIButton m_NoButton = null;
	public UIButton m_CancelButton = null;
	public UILabel m_Title = null;
	
	void Start()
	{
		PuzzleLevelData pLevelData = Puzzle.get.puzzleLevelData;
		if (pLevelData.isTimed)
		{
			UIGlobal.setLabelTextSafe(m_Title, "#Purchase_time");
		}
		else
		{
			UIGlobal.setLabelTextSafe(m_Title, "#Purchase_moves");
		}
	}

	public void DoQuitChoice()
	{
		DisableButtons();
		Analytics.Offer(GetAnalyticsOfferID(), Analytics.eAMOfferAction.declined);
	}

	public void DoPlayOnChoice()
	{
		DisableButtons();
		Analytics.Offer(GetAnalyticsOfferID(), Analytics.eAMOfferAction.accepted);
	}
	
	private string GetAnalyticsOfferID()
	{
		return "OutOfMoves_Confirmation";
	}

	// Private methods.
	private void DisableButtons()
	{
		UIGlobal.setButtonEnabledSafe(m_YesButton, false);
		UIGlobal.setButtonEnabledSafe(m_NoButton, false);
		UIGlobal.setButtonEnabledSafe(m_CancelButton, false);
	}
}
