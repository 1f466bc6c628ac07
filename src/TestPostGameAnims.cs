/*
 * Capture tool: CaptureScreenshots creates a host object whose Start coroutine builds each
 * PostGameAnims prefab in turn, waits m_PlayTime seconds, saves a screenshot named after the
 * prefab path, then destroys the animation and finally the host.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Debug tool: plays every post-game animation in turn and saves a screenshot of each.
/// </summary>
public class TestPostGameAnims : MonoBehaviour
{
	public float m_PlayTime = 1.5f;

	public static void CaptureScreenshots()
	{
		GameObject go = new GameObject("TestPostGameAnims");
		go.AddComponent<PhotoUtils>();
		go.AddComponent<TestPostGameAnims>();
	}

	IEnumerator Start()
	{
		PhotoUtils photo = GetComponent<PhotoUtils>();
		foreach (string sName in PostGameAnims.Get.GetPrefabNames())
		{
			GameObject goAnim = UIPrefabber.Build(Resources.Load(sName) as GameObject);
			yield return new WaitForSeconds(m_PlayTime);
			bool bDone = false;
			string sFile = "postgameanim_" + sName.Replace('/', '_') + ".png";
			photo.takeScreenshot(() => bDone = true, data => PhotoUtils.saveTexture(data, sFile));
			// The animation stays until the screenshot callback sets bDone, so it is still in the
			// shot.
			while (!bDone)
				yield return null;
			if (goAnim != null)
				ZDestroy.Destroy(goAnim);
		}
		ZDestroy.Destroy(gameObject);
	}
}
