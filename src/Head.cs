/*
 * Maps a face texture onto a head's face-part meshes. Awake caches each part's renderer and filter
 * in parallel arrays. The setup methods build a TextureCoords over the first part's mesh, taking
 * the texture from a webcam, a loaded image or a user's stored data. They then assign it through
 * the tc setter, which gives each part its own material copy and maps the coordinates. EnableMouth
 * copies that mapping, mirrored, onto the remaining parts.
 */
using UnityEngine;
using System.Collections.Generic;

public class Head : MonoBehaviour
{
	public float 						m_MinFaceScale = 0.5f;
	public float 						m_MaxFaceScale = 4.0f;

	public List<GameObject> 			m_FaceParts;
	public GameObject 					m_Mouth;
	public GameObject					m_MiddleEyesMarker;
	public GameObject					m_CenterMouthMarker;

	private TextureCoords 				m_tc;
	/// <summary>
	/// Coordinates for parts at index 1 and above, created once each and reused by EnableMouth.
	/// </summary>
	private Dictionary<int, TextureCoords>		m_TextureCoords = new Dictionary<int, TextureCoords>();

	private MeshRenderer[] 				m_MRList;
	private MeshFilter[] 				m_MeshList;
	/// <summary>
	/// Records whether the UVs are currently inverted, so SetFlip rewrites them only when the state
	/// changes.
	/// </summary>
	private bool		    			flipped = false;

	public Material uiMaterial;

	void OnDisable()
	{
		//TURD-9479 opening menu concurently with Character Booth breaks booth.
		if(gameObject.activeInHierarchy)
		{
			// Releases the meshes and destroys the per-part material instances created while
			// mapping.
			foreach (MeshFilter n in m_MeshList)
			{
				n.mesh = null;
			}
			for (int i=0; i<m_FaceParts.Count; i++)
			{
				Destroy(m_MRList[i].material);
			}
		}
	}


	public TextureCoords tc
	{
		get
		{
			return m_tc; 
		}
		set
		{
			m_tc = value;
			// Clears any flip before mapping, so the new coordinates start from unflipped UVs.
			SetFlip(false);

			if (m_tc.texture2D != null)
			{
				for (int i=0; i<m_FaceParts.Count; i++)
				{
					// Create a new material for this object.
					m_MRList[i].material = new Material(m_MRList[i].material);
					m_MRList[i].material.mainTexture = m_tc.texture2D;
				}
			}

			// Map runs even when no texture is set.
			m_tc.Map();
		}
	}

	void Awake()
	{
		// The arrays are sized from m_FaceParts, and the loops elsewhere index them by face part,
		// so they rely on this having run.
		int nCount = m_FaceParts.Count;

		m_MRList = new MeshRenderer[nCount];
		m_MeshList = new MeshFilter[nCount];
		for (int i = 0; i < nCount; i++)
		{
			var pGO		= m_FaceParts[i];
			m_MRList[i] = pGO.GetComponent<MeshRenderer>();
			m_MeshList[i] = pGO.GetComponent<MeshFilter>();
		}
	}

	public Texture2D getHeadTexture()
	{
		return tc.texture2D;
	}

	void SetFlip(bool flip)
	{
		if (flip != flipped) // must set flip true then false
		{
			foreach (MeshFilter n in m_MeshList)
			{
				Vector2[] newUVs = new Vector2[n.mesh.uv.Length];
				for (int ind = 0; ind < n.mesh.uv.Length; ind++)
				{
					// Maps v to 1 - v, so 0.25 becomes 0.75. Applying it twice restores the
					// original, which is why flipped tracks the current state.
					newUVs[ind] = new Vector2(n.mesh.uv[ind].x, 1 - n.mesh.uv[ind].y);
				}
				n.mesh.uv = newUVs;
			}
			flipped = flip;
		}
	}

	public void ResetMaterials(Texture2D hold = null, bool flip = false)
	{
		SetFlip (flip);
		for (int i=0; i<m_FaceParts.Count; i++)
		{
			m_MRList[i].material = uiMaterial;
			// When hold is given, it becomes the main texture on every part.
			if (hold != null)
				m_MRList[i].material.mainTexture = hold;
		}
	}

	public void SetupFromWebCam() {
		if (m_tc != null)
		{
			m_tc.Reset();
		}
		SetFlip (false);
		
		// Only the first part receives the webcam texture, and tc is then built over that part's
		// mesh.
		m_MRList[0].material = new Material(uiMaterial);
		m_MRList[0].material.mainTexture = ZWebCam.Texture ;
		
		// sets up the mesh in TextureCoords
		tc = new TextureCoords(m_MeshList[0].mesh, m_FaceParts[0].transform);
		tc.SetTextureSize(ZWebCam.Width, ZWebCam.Height);
		
		int rotation = ZWebCam.RotationAngle;
		bool bIsFrontFacing = ZWebCam.IsFrontFacing;
		
		// TURD-8279 adjust rotation and mirroring if the camera is flipped 
		if (ZWebCam.IsFlipped) //Android only
		{
			if (rotation == 0)
				rotation = 180;
			bIsFrontFacing = !bIsFrontFacing;
		}

		// Converts degrees to radians using pi/180, so 180 becomes about 3.1416.
		tc.orientation = 0.0174532925f * rotation;
		tc.mirror = bIsFrontFacing;
		
		m_FaceParts[0].GetComponent<MeshFilter>().mesh = tc.mesh;
		tc.Map();
	}

	public void setup(Texture2D loadedTexture, bool bMirror, float fRotation)
	{
		if (m_tc != null)
		{
			m_tc.Reset();
		}
		SetFlip (false);
		EnableMouth(false);
		m_MRList[0].material = new Material(uiMaterial);
		var pIMFGO		= m_MeshList[0];
		TextureCoords tmptc = new TextureCoords(pIMFGO.mesh, m_FaceParts[0].transform);
		tmptc.texture2D = loadedTexture;
		tmptc.SetTextureSize(loadedTexture.width, loadedTexture.height);
		tmptc.mirror = bMirror;
		tmptc.orientation = fRotation;


		// Repeat wrapping makes coordinates outside 0..1 tile rather than clamp.
		loadedTexture.wrapMode = TextureWrapMode.Repeat;
		
		pIMFGO.mesh = tmptc.mesh;
		// Assigning through tc copies each part's material with this texture and maps it.
		tc = tmptc;
	}
	
	public void setup(zUser user)
	{
		if (m_tc != null) {
			m_tc.Reset();
		}
		SetFlip(false);
		EnableMouth(false);
		// Locally stored coordinates take priority, and the shared HeadTextureCoordinates
		// dictionary is the fallback.
		var coordDict = user.getDictionary("LocalHeadTextureCoordindates", UserDataStore.Local);
		if (coordDict == null)
			coordDict = user.getDictionary("HeadTextureCoordinates");
		var headTexture = user.getTexture2D("HeadTexture");

		var pIMFGO		= m_MeshList[0];
		if (pIMFGO != null) 
		{
			m_MRList[0].material = new Material(uiMaterial);
			if (pIMFGO.mesh == null)
			{
				// Leaves tc as it was, already reset above.
				return;
			}
			TextureCoords tmptc = new TextureCoords(pIMFGO.mesh, m_FaceParts[0].transform);
			pIMFGO.mesh = tmptc.mesh;
			if (headTexture != null) 
			{
				headTexture.wrapMode = TextureWrapMode.Repeat;
				tmptc.texture2D = headTexture;
				tmptc.SetTextureSize(headTexture.width, headTexture.height);
			}
			if (coordDict != null) 
			{
				tmptc.fromDictionary(coordDict);
			}
			
			tc = tmptc;
		}
	}
	
	public void printVerts()
	{
		Mesh mesh = m_MeshList[0].mesh;
		for(int j = 0; j < mesh.uv.Length; j++)
		{
		}
	}

	public void EnableMouth(bool bEnable, bool bHackAdjustforBooth = false)
	{
		UIGlobal.setActiveSafe(m_Mouth, bEnable);

		if (bEnable)
		{
			// Starts at 1 because part 0 is the face that m_tc maps, and every other part copies
			// that mapping mirrored. This needs m_tc to be set already.
			for (int i=1; i<m_MeshList.Length; i++)
			{
				TextureCoords tmptc = null;
				// Existing coordinates are reset and reused, so each part's mesh is replaced only
				// once.
				if (m_TextureCoords.ContainsKey(i)) {
					tmptc = m_TextureCoords[i];
					tmptc.Reset();
				}
				else {
					tmptc = new TextureCoords(m_MeshList[i].mesh, m_FaceParts[i].transform);
					m_MeshList[i].mesh = tmptc.mesh;
					m_TextureCoords.Add(i, tmptc);
				}

				tmptc.Copy(m_tc);
				tmptc.mirror = !m_tc.mirror;
				tmptc.Match(m_tc);
			}

			if (bHackAdjustforBooth)
			{
				Vector3 pos = m_Mouth.transform.localPosition;
				// Only z changes, placing the mouth at depth 40 in its parent's space.
				m_Mouth.transform.localPosition = new Vector3(pos.x, pos.y, 40.0f);
			}

		}
	}
}
