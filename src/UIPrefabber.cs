using UnityEngine;

/// <summary>
/// Builds UI prefabs under the primary UI panel, on its layer, and marks each built screen with
/// a UIPrefabber that raises UIPrefabberEvent when it is built and when it goes.
/// </summary>
public class UIPrefabber : MonoBehaviour
{
	public enum etypes
	{
		built,
		destroyed
	}

	/// <summary>
	/// sText, when given, is put in the first label of the built object.
	/// </summary>
	public static GameObject Build(GameObject prefab, string sText = null)
	{
		if (prefab == null)
			return null;

		Transform tParent = null;
		if (UIGlobal.instance != null && UIGlobal.instance.m_PrimaryUIPanel != null)
			tParent = UIGlobal.instance.m_PrimaryUIPanel.transform;

		GameObject go = Prefabber.Build(prefab, tParent, true);
		if (tParent != null)
			NGUITools.SetLayer(go, tParent.gameObject.layer);

		if (sText != null)
		{
			UILabel label = go.GetComponentInChildren<UILabel>();
			UIGlobal.setLabelTextSafe(label, sText);
		}

		if (go.GetComponent<UIPrefabber>() == null)
			go.AddComponent<UIPrefabber>();
		return go;
	}

	void Start()
	{
		ZEventSystem.Raise(new UIPrefabberEvent(etypes.built, this));
	}

	void OnDestroy()
	{
		ZEventSystem.Raise(new UIPrefabberEvent(etypes.destroyed, this));
	}
}
