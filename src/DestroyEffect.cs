using UnityEngine;

/// <summary>
/// An effect object that removes itself after its lifetime. While m_DisableEffect is set (the
/// puzzle is being left) effects remove themselves at once.
/// </summary>
public class DestroyEffect : MonoBehaviour
{
	public static bool m_DisableEffect = false;

	public float m_Lifetime = 1f;

	void OnEnable()
	{
		ZDestroy.Destroy(gameObject, m_DisableEffect ? 0f : m_Lifetime);
	}
}
