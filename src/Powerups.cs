/*
 * ScriptableObject asset that stores the list of Powerup definitions as serialized data.
 */
using System.Collections.Generic;
using UnityEngine;

public class Powerups : ScriptableObject
{
	//-----------------------------------------
	// Public Fields
	//-----------------------------------------
	public List<Powerup> m_Powerups = null;
}
