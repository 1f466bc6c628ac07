/*
 * Keeps three sets of scene objects: objects that Destroy removes together, objects that Pause
 * switches inactive and active again, and objects that are destroyed only when Pause runs while
 * quitting. Add always puts the object in the destroy set and can also add it to the other two.
 * Unity objects that have been destroyed compare equal to null, so each pass first drops them.
 * HashSets ignore repeated adds of the same object.
 */
using UnityEngine;
using System.Collections.Generic;

public class GOTracker
{
	public void Add(GameObject go, bool bPauseDeactivate = false, bool bQuitKill = false)
	{
		destroyList.Add(go);

		if(bPauseDeactivate)
		{
			pauseList.Add(go);
		}

		if(bQuitKill)
		{
			quitKill.Add(go);
		}

		destroyList.RemoveItemsWhere(g => g == null);
		pauseList.RemoveItemsWhere(g => g == null);
	}

	public void Destroy()
	{
		destroyList.RemoveItemsWhere(g => g == null);
		foreach(GameObject g in destroyList)
		{
			ZDestroy.Destroy(g);
		}
		destroyList.Clear();
		// quitKill is left alone here, so its entries stay until a quitting Pause purges or
		// destroys them.
		pauseList.Clear();
	}

	public void Pause(bool bPause, bool bQuitting)
	{
		if(bQuitting)
		{
			quitKill.RemoveItemsWhere(g => g == null);
			foreach(GameObject g in quitKill)
			{
				ZDestroy.Destroy(g);
			}
			quitKill.Clear();
		}

		pauseList.RemoveItemsWhere(g => g == null);
		foreach (GameObject g in pauseList)
		{
			g.SetActive(!bPause);
		}
	}

	HashSet<GameObject> destroyList	= new HashSet<GameObject>();
	HashSet<GameObject>	pauseList	= new HashSet<GameObject>();
	HashSet<GameObject>	quitKill	= new HashSet<GameObject>();
}
