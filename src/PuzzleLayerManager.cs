using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The depths the puzzle draws its layers at (pieces, particles...), by name.
/// </summary>
public class PuzzleLayerManager : MonoBehaviour
{
	[Serializable]
	public class LayerInfo
	{
		public string m_Name;
		public float m_depth;
	}

	public static PuzzleLayerManager get { get; private set; }

	public List<LayerInfo> m_Layers = new List<LayerInfo>();

	void Awake()
	{
		get = this;
	}

	void OnDestroy()
	{
		if (get == this)
			get = null;
	}

	public LayerInfo GetLayer(string sName)
	{
		return m_Layers.Find(l => l.m_Name == sName);
	}
}
