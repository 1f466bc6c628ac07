/*
 * On Start the banner looks up the objective info for the puzzle's collectible type, fills the
 * label and builds the objective icon under the anchor. In post-win or post-fail mode it shows a
 * random message, hides the pre-game-only objects and can delay tweens and chosen objects. During
 * that delay, clicks are blocked. Clicking an animated banner speeds up its exit tween and
 * destroys the banner when the tween finishes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIObjectiveBanner : MonoBehaviour
{
	public bool m_Animated = true;
	public UILabel m_DescriptionLabel;
	public Transform m_IconAnchor;
	public bool m_PostWin;
	public bool m_PostFail;
	public List<UITweener> m_Tweens;
	public List<GameObject> m_PreGameOnly;
	public List<GameObject> m_WinDelayedObjects;
	public List<GameObject> m_FailDelayedObjects;
	public float m_PostWinDelay, m_PostFailDelay;
	public GameObject m_YouWinAnim;

	private bool allowClicks = true;
	// Use this for initialization
	void Start()
	{
		PuzzleLevelData pld = Puzzle.get.puzzleLevelData;

		if(m_Animated)
			StartCoroutine(ObjectiveAnimateCR());

		GameRes gr = Game.Get.GetComponent<GameRes>();
		ObjectiveInfo oi = gr.GetObjectiveInfo(pld.collectibleType);

		if (m_PostWin || m_PostFail)
		{
			if (m_PreGameOnly != null)
			{
				foreach (GameObject g in m_PreGameOnly)
					g.SetActive(false);
			}
		}

		if (m_PostWin)
		{
			set(oi.m_WinMessages[Random.Range(0, oi.m_WinMessages.Count)], oi.m_Prefab);
			if (m_YouWinAnim != null)
				UIPrefabber.Build(m_YouWinAnim);
			if (m_PostWinDelay > 0f)
			StartCoroutine(DelayTweensCR(true, m_PostWinDelay));
		}
		else if (m_PostFail)
		{
			// Only the first collectible is checked; its remaining count c.left chooses between a
			// close-fail message, which is formatted with that count, and a plain fail message.
			Collectible c = Puzzle.get.puzzleLevelData.collectibleManager.collectibles[0];
			if(oi.IsClose(c.left))
			{
				set(string.Format(Localization.Get(oi.m_CloseFailMessages[Random.Range(0, oi.m_CloseFailMessages.Count)].GetString(c.left)),c.left), oi.m_Prefab);
			}
			else
			{
				set(oi.m_FailMessages[Random.Range(0, oi.m_FailMessages.Count)], oi.m_Prefab);
			}


			if (m_PostFailDelay > 0f)
			StartCoroutine(DelayTweensCR(false, m_PostFailDelay));
		}
		else if (pld.collectibleType == PuzzleLevel.CollectibleRequirement.CTypes.None)
		{
			set(pld.scoreGoal, oi.m_Prefab);
		}
		else
		{
			set(pld.collectibleManager.sumSubrequirements, oi.m_Prefab);
		}
	}

	private void set(int q, GameObject pf)
	{
		if (m_DescriptionLabel != null)
		{
			// N0 adds group separators and drops decimals; for example, 12500 becomes "12,500"
			// under an English culture.
			m_DescriptionLabel.text = q.ToString("N0");
		}

		Prefabber.Build(pf, m_IconAnchor, true, false);
	}

	private void set(string description, GameObject pf)
	{
		if (m_DescriptionLabel != null)
		{
			m_DescriptionLabel.text = description;
			// When a message string is set, any UIConnector on the label is turned off; the
			// numeric overload leaves it as it is.
			UIConnector connector = m_DescriptionLabel.GetComponent<UIConnector>();
			if (connector != null)
				connector.enabled = false;
		}

		Prefabber.Build(pf, m_IconAnchor, true, false);
	}

	private bool bClicked = false;
	void ObjectiveClicked()
	{
		if (m_Animated && ! bClicked && allowClicks)
		{
			bClicked = true;
			// This needs at least two TweenPosition components in the children, in the order they
			// are returned. Index 1 is stopped, and index 0 replays with no delay at half its
			// duration, for example 0.8 s becomes 0.4 s.
			TweenPosition[] pos  = gameObject.GetComponentsInChildren<TweenPosition>();
			pos[1].enabled = false;
			pos[0].delay = 0f;
			pos[0].enabled = true;
			pos[0].duration /= 2f;
			pos[0].Play();
			StartCoroutine(EarlyExitCR());
			EventDelegate.Set(pos[0].onFinished, KillSelf);
		}
	}

	public void KillSelf()
	{
		ZDestroy.Destroy(gameObject, 0f);
	}

	/// <summary>
	/// Finds the piece set named by the first requirement of the first collectible and reports
	/// whether its lock type is changing; it returns false when no set matches.
	/// </summary>
	static bool isWildLock(PuzzleLevelData pld)
	{
		string sID = pld.puzzleLevel.m_Collectibles[0].m_Requirements[0].m_PieceSetID;
		foreach(PuzzlePieceSet pps in pld.puzzleLevel.m_Sets)
			if(pps.m_ID == sID)
				return pps.m_BoardMods.m_LockType == PuzzlePieceSet.BoardMods.LockTypes.changing;
		return false;
	}

	private IEnumerator DelayTweensCR(bool won, float delay)
	{
		// Clicks stay blocked until the delay ends, so ObjectiveClicked cannot start the exit
		// while the tweens are off.
		allowClicks = false;
		if (won)
		{
			foreach (GameObject go in m_WinDelayedObjects)
				go.SetActive(false);
		}
		else
		{
			foreach (GameObject go in m_FailDelayedObjects)
				go.SetActive(false);
		}

		foreach (UITweener tween in m_Tweens)
			tween.enabled = false;

		yield return new WaitForSeconds(delay);
		allowClicks = true;

		if (won)
		{
			foreach (GameObject go in m_WinDelayedObjects)
				go.SetActive(true);
		}
		else
		{
			foreach (GameObject go in m_FailDelayedObjects)
				go.SetActive(true);
		}

		foreach (UITweener tween in m_Tweens)
			tween.enabled = true;
	}

	IEnumerator ObjectiveAnimateCR()
	{
		zAudioController.Play("GeneralWhoosh");
		yield return new WaitForSeconds(2.5f);
		if( ! bClicked)
			zAudioController.Play("GeneralWhoosh");
	}

	IEnumerator EarlyExitCR()
	{
		yield return new WaitForSeconds(0.25f);
		zAudioController.Play("GeneralWhoosh");
	}
}
