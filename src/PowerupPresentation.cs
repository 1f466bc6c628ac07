using System.Collections;
using UnityEngine;

/// <summary>
/// What plays when a powerup is used on the board: its activation prefab with a cancel button
/// while a target is picked, then the animation that hits the target.
/// </summary>
public class PowerupPresentation
{
	/// <summary>Seconds until the hit and until the end when the animation sends no event.</summary>
	const float HIT_TIME = 0.5f;
	const float END_TIME = 1.0f;

	public PowerupPresentation(PowerupInventoryEvent.Inventory inv, bool bPreGame, Transform tParent, bool bPieceTarget, GameObject goPrefab, System.Action onFinished)
	{
		Powerup powerup = (inv != null) ? inv.getPowerup : null;
		if (goPrefab == null && powerup != null)
			goPrefab = bPreGame ? powerup.m_PresPregame : powerup.m_PresActivation;
		m_bPieceTarget = bPieceTarget;
		m_OnFinished = onFinished;
		if (goPrefab != null)
		{
			uiGameObject = Prefabber.Build(goPrefab, tParent, true, false);
		}
		else
		{
			uiGameObject = new GameObject("PowerupPresentation");
			uiGameObject.transform.parent = tParent;
		}
		animCon = uiGameObject.GetComponentInChildren<AnimationConnector>();
		if (animCon == null)
			animCon = uiGameObject.AddComponent<AnimationConnector>();
		m_EventBank = new ZEventBank(ZEventBank.Listener<AnimationConnectorEvent>(OnAnimationConnectorEvent));
	}

	public GameObject uiGameObject { get; private set; }
	public AnimationConnector animCon { get; private set; }
	public bool finished { get; private set; }

	ZEventBank m_EventBank;
	bool m_bPieceTarget;
	bool m_bHit;
	bool m_bPlaying;
	float m_fPlayTime;
	System.Action m_OnFinished;

	void OnAnimationConnectorEvent(AnimationConnectorEvent e)
	{
		if (e.ac != animCon)
			return;
		if (e.acEvent == "PowerupHit")
			m_bHit = true;
		else if (e.acEvent == "PowerupFinished")
			Finish();
	}

	/// <summary>Shows or hides the cancel button (a child named "CancelButton").</summary>
	public void CancelButtonEnable(bool bEnable, bool bAnimate)
	{
		if (uiGameObject == null)
			return;
		Transform t = uiGameObject.transform.Find("CancelButton");
		if (t != null)
			t.gameObject.SetActive(bEnable);
	}

	/// <summary>An FTUE aims the presentation at the piece it teaches on.</summary>
	public void SetupForFTUEPiece(PuzzlePiece pp)
	{
		if (pp != null && animCon != null && m_bPieceTarget)
			animCon.SetTarget("PuzzlePiece", pp.gameObject.layer, pp.transform.position);
	}

	public void Play()
	{
		m_bPlaying = true;
		m_fPlayTime = Time.time;
		Animator anim = uiGameObject.GetComponentInChildren<Animator>();
		if (anim != null)
			anim.SetTrigger("play");
	}

	/// <summary>Waits for the moment the powerup hits the board.</summary>
	public IEnumerator crWaitForPowerupHit()
	{
		while (!m_bHit && !finished && Time.time < m_fPlayTime + HIT_TIME)
			yield return null;
		m_bHit = true;
		while (!finished && Time.time < m_fPlayTime + END_TIME)
			yield return null;
		Finish();
	}

	public void Kill()
	{
		Finish();
	}

	void Finish()
	{
		if (finished)
			return;
		finished = true;
		m_bPlaying = false;
		m_EventBank.RemoveAll();
		if (uiGameObject != null)
			ZDestroy.Destroy(uiGameObject);
		if (m_OnFinished != null)
			m_OnFinished();
	}
}
