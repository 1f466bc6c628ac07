/*
 * Each LateUpdate, moves a jaw's local Y between closed and opened values, blended by a flap
 * joint's x scale; the jaw comes from SetJaw.
 */
using UnityEngine;

public class MouthFlapDriver : MonoBehaviour {
	
	public Transform m_MouthFlapJoint;
	private float closedValue = 0.0f;
	private float openedValue = -0.3f;
	private float MovementThreshold = -0.1f;
	
	Transform tJaw;
	
	void LateUpdate () {
		if (tJaw != null && m_MouthFlapJoint != null){
			// An x scale at or below -0.1 leaves the jaw where it is. Lerp clamps the factor to
			// 0..1, so x = 0.5 gives y = -0.15.
			if (m_MouthFlapJoint.transform.localScale.x > MovementThreshold){
				Vector3 tmpPos = tJaw.localPosition;
				tmpPos.y = Mathf.Lerp(closedValue, openedValue, m_MouthFlapJoint.localScale.x);
				tJaw.localPosition = tmpPos;
			}
		}
	}
	
	public void SetJaw(Transform jaw)
	{
		this.tJaw = jaw;
	}
			
}
