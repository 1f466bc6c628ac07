/*
 * Runs a scratch-card popup. Awake builds one node per marker, and Setup deals each node a reward
 * set and subscribes to its reveal. Input events go to every node along with the colliders that
 * the pointer ray hits. When enough revealed nodes share the same reward set, a coroutine collects
 * the reward and raises the exit event; a daily popup also exits once the daily rewards expire.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIScratcherPopupExitEvent : ZGameEvent
{
	public UIScratcherPopupExitEvent()
	{}
}

public class UIScratcherPopup : MonoBehaviour
{
	ScratcherRewardsRes m_pScratcherRewardsResource = null;
	List<UIScratcherNode> m_pNodeList = new List<UIScratcherNode>();
	ScratcherRewards.RewardSet m_pMatchingRewardSetRevealed = null;
	bool m_bIsDaily = false;

	public int m_NumMatchRequirement = 3;

	public GameObject m_NodePrefab = null;
	public List<Transform> m_NodeMarkerList = null;

	bool m_bPresentingReward = false;

	ZEventBank m_EventBank = null;

	void Awake()
    {
		m_pScratcherRewardsResource = ScratcherRewardsRes.LoadResource();
		foreach ( Transform nodeMarker in m_NodeMarkerList )
		{
			GameObject gNode = Prefabber.Build ( m_NodePrefab, nodeMarker, true, false );
			UIScratcherNode pNode = gNode.GetComponent<UIScratcherNode>();
			if ( pNode != null ) {
				m_pNodeList.Add ( pNode );
			}
		}
	}

	void Start()
    {
    }
	
	public void Setup ( string sClass, bool bIsDaily )
	{
		m_bIsDaily = bIsDaily;
		if ( m_bIsDaily )
		{
			ScratcherRewards.instance.DailyRewardsCheckReset();
		}

		List<ScratcherRewards.RewardSet> pRewardSetList = null;
		// Reward sets are popped from the end of the list, one per node. Nodes left over when the
		// list runs out get a null set and no presentation info.
		pRewardSetList = ScratcherRewards.instance.CalcNodeRewardSetList ( m_pNodeList.Count, m_NumMatchRequirement, sClass );
		foreach ( UIScratcherNode node in m_pNodeList )
		{
			node.m_pDelegateRevealed += NodeRevealed;

			ScratcherRewards.RewardSet pReward = null;
			if ( pRewardSetList.Count > 0 ) {
				pReward = AIUtils.PopLast ( pRewardSetList );
			}

			ScratcherRewardsRes.PresentationInfo pPresentationInfo = null;
			if ( pReward != null ) {
				pPresentationInfo = m_pScratcherRewardsResource.GetPresentationInfo(pReward.m_sPresentationID);
			}
			node.Setup( pReward, pPresentationInfo );
		}
	}

	void OnEnable ()
	{
		// Listeners exist only while the popup is enabled; OnDisable removes all of them.
		m_EventBank = new ZEventBank(
			ZEventBank.Listener<UIMessageEvent>( this.OnUIMessageEvent ),
			ZEventBank.Listener<InputStartEvent>( this.OnInputStartEvent ),
			ZEventBank.Listener<InputStopEvent>( this.OnInputStopEvent ),
			ZEventBank.Listener<InputMoveEvent>( this.OnInputMoveEvent )
		);
	}

	void OnDisable ()
	{
		m_EventBank.RemoveAll();
	}

	void Update ()
	{
		// The exit event is raised on every frame for as long as the daily rewards stay expired.
		if ( m_bIsDaily && ScratcherRewards.instance.HasDailyRewardsExpired() ) {
			ZEventSystem.Raise ( new UIScratcherPopupExitEvent() );
		}
	}

	void OnUIMessageEvent ( UIMessageEvent e )
	{}

	void OnInputStartEvent ( InputStartEvent e )
	{}

	void OnInputStopEvent ( InputStopEvent e ) 
	{
		foreach ( UIScratcherNode node in m_pNodeList )
		{
			node.InputStop();
		}
	}

	void OnInputMoveEvent ( InputMoveEvent e )
	{
		if ( e.posTime == null )
			return;

		Camera pCam = UICamera.currentCamera;
		if ( pCam == null )
			return;

		Ray ray = pCam.ScreenPointToRay ( e.posTime.m_vPos );
		// The ray hits only colliders on the scratcher layer, and only within the camera's clip
		// range.
		int nCollisionLayerMask = 1 << LayerMask.NameToLayer (UIScratcherNode.ms_fCollisionLayerName);
		float fFarClip = UICamera.currentCamera.farClipPlane - UICamera.currentCamera.nearClipPlane;
		RaycastHit[] hits = Physics.RaycastAll( ray, fFarClip, nCollisionLayerMask );

		float fTime = 0.1f;
		Vector2 vOldPos = InputTracker.Get.GetPos ( fTime );
		// Velocity is the distance moved over the last 0.1 seconds; for example, 20 pixels gives
		// 200 per second, which is above the node's threshold of 100.
		Vector2 vVelocity = ( e.posTime.m_vPos - vOldPos ) / fTime;
		foreach ( UIScratcherNode node in m_pNodeList ) 
		{
			bool bEnterColliderHit = false;
			bool bExitColliderHit = false;
			foreach ( RaycastHit hit in hits )
			{
				if ( hit.collider == node.m_EnterCollider ) {
					bEnterColliderHit = true;
				} else if ( hit.collider == node.m_ExitCollider ) {
					bExitColliderHit = true;
				}
			}

			node.InputMoveUpdate ( e.posTime, vVelocity, bEnterColliderHit, bExitColliderHit );
		}
	}

	void NodeRevealed( UIScratcherNode pNode )
	{
		// Once a matching set has been found, later reveals return here and get no reveal
		// presentation.
		if ( m_pMatchingRewardSetRevealed != null )
			return;

		int nMatchingNodesRevealed = 0;
		foreach ( UIScratcherNode node in m_pNodeList )
		{
			// Reward sets are compared by reference, and the count includes pNode, which the node
			// has already marked Revealed.
			if ( node.BelieveRevealed() && node.m_pRewardSet == pNode.m_pRewardSet )
			{
				nMatchingNodesRevealed++;
			}
		}

		if ( nMatchingNodesRevealed >= m_NumMatchRequirement )
		{
			m_pMatchingRewardSetRevealed = pNode.m_pRewardSet;
			StartCoroutine( crRewardPresentation() );
		}

		pNode.DoRevealPresentation();
	}

	IEnumerator crRewardPresentation()
	{
		// The flag keeps the collect step from running more than once.
		if ( m_bPresentingReward )
			yield break;
		m_bPresentingReward = true;

		{
			bool bCollect = true;
			// A daily popup skips collection when no daily scratcher is available, but it still
			// exits.
			if ( m_bIsDaily && !ScratcherRewards.instance.IsDailyScratcherAvailable() ) {
				bCollect = false;
			}
			if ( bCollect )
			{
				yield return StartCoroutine( ScratcherRewards.instance.crCollectReward ( m_pMatchingRewardSetRevealed, m_bIsDaily ) );
				yield return new WaitForSeconds ( 1.5f );
			}
		}

		ZEventSystem.Raise ( new UIScratcherPopupExitEvent() );
	}
}
