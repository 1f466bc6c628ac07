/*
 * On enable, activates one randomly chosen object from the list and, if asked, mirrors it
 * horizontally with even odds. On disable, deactivates every listed object.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnableRandom : MonoBehaviour
{
	public List<GameObject> m_Objects;

	public bool m_RandomFlipX = false;

	void OnEnable()
	{
		if(m_Objects.Count > 0)
		{
			// The integer overload excludes the upper bound, so the index runs from 0 to Count -
			// 1.
			int index = Random.Range(0, m_Objects.Count);
			GameObject obj = m_Objects[index];

			if (obj != null)
			{
				obj.SetActive(true);

				if (m_RandomFlipX)
				{
					int bFlipX = Random.Range(0, 2);

					// Negates the current x scale, so a flip on one enable is undone by a flip on
					// a later one.
					if (bFlipX == 1)
					{
						Vector3 newScale = obj.transform.localScale;
						newScale.x = -newScale.x;

						obj.transform.localScale = newScale;
					}
				}
			}
		}
	}

	void OnDisable()
	{
		foreach (GameObject gobj in m_Objects)
		{
			if (gobj != null)
			{
				gobj.SetActive(false);
			}
		}
	}
}
