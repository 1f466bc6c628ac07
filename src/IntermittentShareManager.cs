using UnityEngine;

/// <summary>
/// Holds the share pieces every share moment uses: the scene the screenshot is shown in (with a
/// ShareScreenshotHelper) and the share UI.
/// </summary>
public class IntermittentShareManager : MonoBehaviour
{
	public static IntermittentShareManager instance { get; private set; }

	public string m_CommonScenePrefab;
	public string m_CommonUIPrefab;

	void Awake()
	{
		instance = this;
	}

	public GameObject GetCommonScenePrefab()
	{
		return Prefabber.LoadGameObject(m_CommonScenePrefab);
	}

	public GameObject GetCommonUIPrefab()
	{
		return Prefabber.LoadGameObject(m_CommonUIPrefab);
	}
}
