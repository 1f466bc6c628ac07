using UnityEngine;
using System.Collections;

public class UIRenderTexture : MonoBehaviour {

	public Camera m_RenderCam;
	public int m_Width = 512;
	public int m_Height = 512;
	public int m_WaitFrames = 5;

	public bool m_DisableCameraOnComplete = true;

	Texture2D createdTexture = null;

	/// <summary>
	/// Each enable starts a fresh wait-and-capture, so re-enabling takes a new snapshot.
	/// </summary>
	void OnEnable () {
		StartCoroutine ( crWaitAndBuild(m_WaitFrames) );
	}

	void OnDisable () {
		// Destroys the captured texture on disable, so no Texture2D is left behind after each
		// enable cycle.
		if ( createdTexture != null ) {
			GameObject.Destroy ( createdTexture );
			createdTexture = null;
		}
	}

	IEnumerator crWaitAndBuild ( int waitFrames ) {
		// Waits the given number of frames before capturing; with zero or fewer it captures on the
		// first resume.
		for ( int i=0; i<waitFrames; ++i ) {
			yield return null;
		}
		BuildTexture();
		if ( m_DisableCameraOnComplete ) {
			// Turning the camera off after one capture keeps it from rendering every frame; it
			// still works for the explicit Render() call made before this.
			m_RenderCam.gameObject.SetActive ( false );
		}
	}

	void BuildTexture () {
		RenderTexture tempRenderTexture = RenderTexture.GetTemporary ( m_Width, m_Height );
		m_RenderCam.targetTexture = tempRenderTexture;
		createdTexture = RTImage ( m_RenderCam );
		// The camera is detached before the temporary texture is released, so it never renders
		// into a freed target.
		m_RenderCam.targetTexture = null;
		RenderTexture.ReleaseTemporary ( tempRenderTexture );

		GetComponent<Renderer>().material.mainTexture = createdTexture;	         
	}

	static Texture2D RTImage(Camera cam) {
	    // The Render Texture in RenderTexture.active is the one
	    // that will be read by ReadPixels.
	    var currentRT = RenderTexture.active;
	    RenderTexture.active = cam.targetTexture;

	    // Render the camera's view.
	    cam.Render();

	    // Make a new texture and read the active Render Texture into it.
	    Texture2D image = new Texture2D(cam.targetTexture.width, cam.targetTexture.height, TextureFormat.RGB24, false );
	    // Reads from RenderTexture.active, which was just set to the camera target.
	    image.ReadPixels(new Rect(0, 0, cam.targetTexture.width, cam.targetTexture.height), 0, 0);
	    // Apply(true, true) uploads mipmaps and makes the texture no longer readable, freeing its
	    // CPU-side copy.
	    image.Apply ( true, true );

	    // Replace the original active Render Texture.
	    RenderTexture.active = currentRT;
	    return image;
	}
}
