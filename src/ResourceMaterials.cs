/*
 * Loads materials by name from the Resources folder "Materials/" at Start, in edit mode as well as
 * play mode, and assigns each one to its listed renderer.
 */
using UnityEngine;
using System;

[ExecuteInEditMode]
public class ResourceMaterials : MonoBehaviour 
{
	[Serializable]
	public class ResourceMaterial
	{
		public string 		materialName;
		public Renderer 	targetRenderer;	
	}

	public ResourceMaterial[] m_ResourceMaterials;
//
// Unity Methods
//
	private void Start () 
	{
		ApplyResourceMaterials();
	}
//
// Implmentation Methods
//	
	private void ApplyResourceMaterials()
	{
		foreach(ResourceMaterial resourceMaterialInfo in m_ResourceMaterials)
		{
			// Entries with an empty name or no renderer are skipped.
			if(!string.IsNullOrEmpty(resourceMaterialInfo.materialName) && resourceMaterialInfo.targetRenderer != null)
			{
				Material materialToApply = Resources.Load<Material>( "Materials/" + resourceMaterialInfo.materialName );
				// A name that matches no asset loads null, which is assigned as is.
				resourceMaterialInfo.targetRenderer.material = materialToApply;
			}
		}
	}
}
