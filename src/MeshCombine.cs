/*
 * On start, merges the meshes of this object and its children into one new mesh on this object's
 * MeshFilter. Each filter that contributed a mesh has its GameObject deactivated, and the renderer
 * takes its shared material from one of the collected filters.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class MeshCombine : MonoBehaviour {

	public bool m_combine = true;

	void Start ()
	{
		Combine();		
	}
	
	private void Combine()
	{		
		int i = 0;
		
		foreach(Transform child in transform)
   		{
          		if (child == transform) {
				}
				else
				{
          			child.position += transform.position;
           			i++;
				}
   		}		
	
		// GetComponentsInChildren also returns this object's own MeshFilter, so a mesh already on
		// it would be combined and that object deactivated like the children.
		MeshFilter[] meshFilters = GetComponentsInChildren<MeshFilter>();
		CombineInstance[] combine = new CombineInstance[meshFilters.Length];
	
		// The parent goes to the origin before the matrices are read, so the world-space vertices
		// line up with this object's local space once the mesh is assigned.
		transform.position = Vector3.zero;
		transform.rotation = Quaternion.identity;

		i = 0;
		int j = 0;
		// i visits every filter and j counts only those with a mesh, which packs combine from the
		// front. For example, 5 filters with one null mesh give j = 4, and the array is trimmed to
		// 4.
		while(i < meshFilters.Length) {
			if(meshFilters[i].sharedMesh == null)
				{
					i++;
					continue;
				}
			combine[j].mesh = meshFilters[i].sharedMesh;
			combine[j].transform = meshFilters[i].transform.localToWorldMatrix;
			meshFilters[i].gameObject.SetActive(false);
		
			i++;
			j++;
		}
		System.Array.Resize(ref combine, j);
		
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;

		MeshFilter mf = GetComponent<MeshFilter>();
					
		mf.mesh = new Mesh();
		mf.mesh.CombineMeshes(combine);
		GetComponent<Renderer>().sharedMaterial = meshFilters[1].GetComponent<Renderer>().sharedMaterial;

		m_combine = false;
	}
}
