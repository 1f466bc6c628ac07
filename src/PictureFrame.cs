using UnityEngine;

/// <summary>
/// Plain holder of references; the darken object and head anchor are wired in the inspector.
/// </summary>
public class PictureFrame : MonoBehaviour
{

	#region Public Members
	/// <summary>
	/// This will be the picture that is displayed.
	/// </summary>
	public MeshFilter m_PictureMesh;
	/// <summary>
	/// This will be a gameobject that when activated, will darken out the picture.
	/// </summary>
	public GameObject m_DarkenImage;
	/// <summary>
	/// The offset for placement of the head if drawing a head on top of the picture.
	/// </summary>
	public Transform m_HeadAnchor;
	#endregion


}
