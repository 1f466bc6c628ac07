/*
 * At start, a shared puzzle turns on every object in the enable list and turns off every object in
 * the disable list. Otherwise nothing changes.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIPuzzleSharingToggle : MonoBehaviour {

	public List<GameObject> m_enable;
	public List<GameObject> m_disable;

	void Start() {
		PuzzleContext pc = Game.Get.puzzleContext;
		// If there is no puzzle context, the puzzle counts as not shared.
		bool isSharedPuzzle = (pc != null && pc.puzzleSharing);
		if(isSharedPuzzle){
			foreach(GameObject go in m_enable){
				go.SetActive(true);
			}
			foreach(GameObject go in m_disable){
				go.SetActive(false);
			}
		}

	}
}
