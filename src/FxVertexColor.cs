/*
 * Each frame that the animation plays, every mesh vertex is painted with the single color field.
 * This lets an animated color value drive the mesh's vertex colors.
 */
using UnityEngine;

public class FxVertexColor : MonoBehaviour {

	public Color color;

	public MeshFilter mesh;
	public Animation animation;
    
	private Color32[] m_colors;

	private void Start() {
		if (animation == null) {
			animation = GetComponent<Animation>();
		}
		if (mesh != null && mesh.mesh != null) {
			// The buffer is sized once in Start, so if there is no mesh at that point,
			// UpdateMeshColors does nothing.
			m_colors = new Color32[mesh.mesh.vertices.Length];
		}
	}

	private void Update() {
		if (animation.isPlaying) {
			UpdateMeshColors();
		}
	}

	public void UpdateMeshColors() {
		if (m_colors != null) {
			for (int i = 0; i < m_colors.Length; i++) {
				m_colors[i] = color;
			}
			mesh.mesh.colors32 = m_colors;
		}
	}
}
