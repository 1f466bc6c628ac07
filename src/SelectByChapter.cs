using UnityEngine;
using System.Collections.Generic;

public class SelectByChapter : MonoBehaviour
{
	public List<GameObject>		objectsByChapter;			// list of objects, maintained in order that they correspond to chapters


	void OnEnable()
	{
		// Hides every entry first. Chapters outside the list leave all entries hidden, and a null
		// entry throws.
		foreach ( GameObject go in objectsByChapter )
		{
			go.SetActive( false );
		}

		int			selectedChapter = Game.Get.selected.levelSetIndex;
		if (selectedChapter >= 0 && selectedChapter < objectsByChapter.Count)
		{
			objectsByChapter[selectedChapter].SetActive(true);
		}
	}
}
