using UnityEngine;

/// <summary>
/// Builds, under this object, the named prefab of the selected level's set (e.g. the chapter's
/// recipe icon), found in the set's resources.
/// </summary>
public class LevelSetPrefabBuilder : MonoBehaviour
{
	public string m_PrefabName;

	private GameObject m_Built;

	/// <summary>
	/// Replaces what was built before; null when the set has no such prefab.
	/// </summary>
	public GameObject BuildObjectFromPrefab()
	{
		if (m_Built != null)
		{
			ZDestroy.Destroy(m_Built);
			m_Built = null;
		}

		PuzzleLevelSet levelSet = Game.Get.selected.puzzleLevelSet;
		GameObject pf = Prefabber.LoadGameObject(levelSet.m_LevelSetResources + "/" + m_PrefabName);
		if (pf == null)
		{
			return null;
		}

		m_Built = NGUITools.AddChild(gameObject, pf);
		NGUITools.SetLayer(m_Built, gameObject.layer);
		return m_Built;
	}
}
