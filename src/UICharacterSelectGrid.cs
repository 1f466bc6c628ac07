using UnityEngine;

/// <summary>
/// The grid of characters in a scrolling panel; the one nearest the panel's centre is the one
/// selected.
/// </summary>
public class UICharacterSelectGrid : UIGrid
{
	/// <summary>
	/// The active child nearest the centre of the clipping panel, or null.
	/// </summary>
	public GameObject GetCenterMostChild()
	{
		Vector3 vCenter = transform.position;
		UIPanel panel = NGUITools.FindInParents<UIPanel>(gameObject);
		if (panel != null)
		{
			Vector4 clip = panel.finalClipRegion;
			vCenter = panel.transform.TransformPoint(new Vector3(clip.x, clip.y, 0.0f));
		}

		GameObject goBest = null;
		float fBest = float.MaxValue;
		foreach (Transform child in GetChildList())
		{
			if (!child.gameObject.activeInHierarchy)
				continue;
			float fDist = (child.position - vCenter).sqrMagnitude;
			if (fDist < fBest)
			{
				fBest = fDist;
				goBest = child.gameObject;
			}
		}
		return goBest;
	}
}
