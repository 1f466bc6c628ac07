/*
 * Tracks scratching on one scratch-card node. The popup feeds it move and stop input, and a small
 * state machine counts a scratch for each 0.4 inches of fast movement while the pointer stays in
 * bounds. Enough scratches mark the node revealed and invoke the revealed delegate; the owner then
 * calls DoRevealPresentation to swap the visuals and spawn the reward display and effects. While
 * the node is being scratched in bounds, a looping particle effect follows the pointer.
 */
using UnityEngine;

public class UIScratcherNode : MonoBehaviour
{
	public delegate void DelegateRevealed ( UIScratcherNode pNode );
	public ScratcherRewards.RewardSet m_pRewardSet { get; private set; }

	public UILabel m_TempCounter = null;
	public GameObject m_NotRevealed = null;
	public GameObject m_Revealed = null;
	public int m_NumScratchesToReveal = 3;
	public Collider m_EnterCollider = null;
	public Collider m_ExitCollider = null;

	public Transform m_ScratchFXMarker = null;
	public GameObject m_ScratchFXPrefab = null;
	public GameObject m_LoopingScratchFXPrefab = null;
	public GameObject m_RevealFXPrefab = null;

	public Transform m_RewardSpawnMarker = null;

	public const string ms_fCollisionLayerName = "ScratcherCollision";

	public DelegateRevealed m_pDelegateRevealed = null;

	ScratcherRewardsRes.PresentationInfo m_pPresentationInfo = null;

	/// <summary>
	/// Scratching_OutOfBounds lets one more scratch count after the pointer leaves the exit
	/// collider, then drops back to None. Revealed has no case in InputMoveUpdate, so input is
	/// ignored from then on.
	/// </summary>
	enum State {
		None,
		Scratching_InBounds,
		Scratching_OutOfBounds,
		Revealed,
	}

	State m_eState = State.None;

	Vector2 m_vScratchStartPos = Vector2.zero;
	Vector2 m_vScratchAccumulatedDeltaInches = Vector2.zero;
	int m_nScratches = 0;
	GameObject m_pCurrentLoopingScratchFX = null;

	void Start () {
		UIGlobal.setActiveSafe ( m_Revealed, false );
		UIGlobal.setActiveSafe ( m_NotRevealed, true );
		// Writes the starting count to the counter label and runs the reveal check at zero
		// scratches.
		UpdateScratch();
	}

	public void Setup ( ScratcherRewards.RewardSet pRewardSet, ScratcherRewardsRes.PresentationInfo pPresentationInfo ) 
	{
		m_pRewardSet = pRewardSet;
		m_pPresentationInfo = pPresentationInfo;
	}

	public void InputMoveUpdate ( InputTracker.PosTime pInputPosTime, Vector2 vVelocity, bool bEnterColliderHit, bool bExitColliderHit )
	{
		switch ( m_eState )
		{
		case State.None:
			// Scratching only starts when a move hits the enter collider.
			if ( bEnterColliderHit )
			{
				m_eState = State.Scratching_InBounds;
				m_vScratchStartPos = pInputPosTime.m_vPos;
				m_vScratchAccumulatedDeltaInches = Vector2.zero;
			}
			break;

		case State.Scratching_OutOfBounds:
		case State.Scratching_InBounds:
		{
			bool bLoopFX = false;
			// Movement slower than 100 per second, compared squared to avoid a square root, adds
			// no distance and clears the partial total.
			if ( vVelocity.sqrMagnitude >= AIUtils.Square(100.0f) )
			{
				// Do scratch
				Vector2 vDeltaScreen = pInputPosTime.m_vPos - m_vScratchStartPos;
				Vector2 vDeltaInches = InputTracker.Get.ScreenToInches ( vDeltaScreen );
				// The start position is reset to the current position after every call, so each
				// delta is a single move step and the total builds up across fast steps. At 0.4
				// inches a scratch is counted and the total restarts.
				m_vScratchAccumulatedDeltaInches += vDeltaInches;

				if ( m_vScratchAccumulatedDeltaInches.sqrMagnitude >= AIUtils.Square(0.4f) )
				{
					m_vScratchStartPos = pInputPosTime.m_vPos;
					m_vScratchAccumulatedDeltaInches = Vector2.zero;

					if ( m_eState == State.Scratching_OutOfBounds )
					{
						m_eState = State.None;
					}

					IncrementScratch ( vDeltaScreen );
				}

				if ( m_eState == State.Scratching_InBounds )
				{
					bLoopFX = true;
				}
			}
			else
			{	
				if ( m_eState == State.Scratching_OutOfBounds )
				{
					m_eState = State.None;
				}
				m_vScratchAccumulatedDeltaInches = Vector2.zero;
			}
			m_vScratchStartPos = pInputPosTime.m_vPos;
			 
			if ( bLoopFX )
			{
				UpdateLoopingFX ( pInputPosTime );
			}
			else
			{
				StopLoopingFX ();
			}
			// Missing the exit collider while in bounds demotes the state, so the next completed
			// scratch or slow move ends scratching.
			if ( !bExitColliderHit && m_eState == State.Scratching_InBounds )
			{
				m_eState = State.Scratching_OutOfBounds;
			}
			break;
		}
		}
	}

	public void InputStop()
	{
		StopLoopingFX ();
		switch ( m_eState )
		{
		case State.Scratching_InBounds:
		case State.Scratching_OutOfBounds:
			m_eState = State.None;
			break;
		}
	}

	void IncrementScratch ( Vector2 vScratchScreenDelta )
	{
		m_nScratches++;
		UpdateScratch();
	}

	void UpdateScratch()
	{
		if ( m_TempCounter != null ) {
			m_TempCounter.text = m_nScratches.ToString();
		}

		// The delegate is invoked after the state becomes Revealed, so the listener's
		// BelieveRevealed check already counts this node.
		if ( m_nScratches >= m_NumScratchesToReveal ) {
			m_eState = State.Revealed;
			m_pDelegateRevealed ( this );
		}
	}

	void UpdateLoopingFX ( InputTracker.PosTime pInputPosTime ) 
	{
		if ( m_LoopingScratchFXPrefab == null ) 
			return;
		// The looping effect is built once and reused; stopping it only turns emission off.
		if ( m_pCurrentLoopingScratchFX == null )
		{
			m_pCurrentLoopingScratchFX = Prefabber.Build ( m_LoopingScratchFXPrefab, m_ScratchFXMarker, true, false );
			RenderQueueOverride pRenderQueueOverride = m_ScratchFXMarker.gameObject.GetComponent<RenderQueueOverride>();
			if ( pRenderQueueOverride != null )
				pRenderQueueOverride.ForceUpdate();
		}

		// Converts the screen input to world space with the UI camera, keeping the node's own z.
		Vector3 vPos = UICamera.currentCamera.ScreenToWorldPoint ( (Vector3)pInputPosTime.m_vPos );
		vPos.z = transform.position.z;
		m_pCurrentLoopingScratchFX.transform.position = vPos;
		ParticleSystem particleSystem = m_pCurrentLoopingScratchFX.GetComponent<ParticleSystem>();
		if ( particleSystem != null )
			particleSystem.enableEmission = true;
	}

	void StopLoopingFX()
	{
		if ( m_pCurrentLoopingScratchFX != null )
		{
			ParticleSystem particleSystem = m_pCurrentLoopingScratchFX.GetComponent<ParticleSystem>();
			if ( particleSystem != null )
				particleSystem.enableEmission = false;
		}
	}

	public bool BelieveRevealed()
	{
		return m_eState == State.Revealed;
	}

	public void DoRevealPresentation()
	{
		UIGlobal.setActiveSafe ( m_Revealed, true );
		UIGlobal.setActiveSafe ( m_NotRevealed, false );

		// The reward display is spawned only when a marker and presentation info both exist, so a
		// node dealt no reward set gets none.
		if ( m_RewardSpawnMarker != null && m_pPresentationInfo != null )
		{
			GameObject gRewardPresentation = Prefabber.Build ( m_pPresentationInfo.m_NodeDisplayPrefab, m_RewardSpawnMarker, true, false );
		}

		if ( m_RevealFXPrefab != null )
		{
			GameObject gRevealFX = Prefabber.Build ( m_RevealFXPrefab, m_ScratchFXMarker, true, false );
			RenderQueueOverride pRenderQueueOverride = m_ScratchFXMarker.gameObject.GetComponent<RenderQueueOverride>();
			if ( pRenderQueueOverride != null )
				pRenderQueueOverride.ForceUpdate();
		}
	}
}
