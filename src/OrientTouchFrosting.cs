/*
 * Points the object along its direction of travel by facing the position it held last frame, then
 * adds a fixed local rotation. From the fourth frame after being enabled, it limits how far the z
 * rotation may change in one frame. The position and rotation saved at the end of each Update feed
 * the next frame.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class OrientTouchFrosting : MonoBehaviour 
{
	public float m_MaxRotationPerFrame = 10f;

	private Vector3 lastPosition;
	private Quaternion lastRotation;
	private int frameCount;
	/// <summary>
	/// Frames 0 to 2 after enabling run unrestrained; clamping starts on frame 3.
	/// </summary>
	private int m_FrameToBeginRestrainingRotation = 3;
	
    void Start()
    {
        this.lastPosition = this.transform.position;
        this.lastRotation = this.transform.rotation;
    }
	
	void OnEnable()
	{
		this.frameCount = 0;
		
		this.lastPosition = this.transform.position;
        this.lastRotation = this.transform.rotation;
	}

	void Update()
	{
		this.transform.LookAt( this.lastPosition );
		this.transform.Rotate(0f,90f,-90f);
		
		if(frameCount >= this.m_FrameToBeginRestrainingRotation)
		{
			// restrain rotation amount per frame, to ease our tweens effect 
        	var deltaRotation = transform.rotation.eulerAngles.z - this.lastRotation.eulerAngles.z;
			
			// Wraps the difference into -180..180: a delta of 350 becomes (360 - 350) * -1 = -10.
			if(Mathf.Abs(deltaRotation) > 180)
			{
				deltaRotation = (360 - Mathf.Abs(deltaRotation)) * -Mathf.Sign(deltaRotation);
			}
			
			// Example: with a limit of 10 and a delta of 25, the rotation is reset to last frame's
			// and turned 10 degrees about z.
			if(Mathf.Abs(deltaRotation) > this.m_MaxRotationPerFrame)
			{
				this.transform.rotation = this.lastRotation;
				this.transform.Rotate(new Vector3(0,0, this.m_MaxRotationPerFrame * Mathf.Sign(deltaRotation)));
			}
		}
		
		
		this.lastPosition = this.transform.position;
        this.lastRotation = this.transform.rotation;
		
		this.frameCount++;
	}
}
