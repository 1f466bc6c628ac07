/*
 * Deactivates its object in Awake when the game's quality level is below m_RequiredQuality.
 */
using UnityEngine;

public class SetObjectQuality : MonoBehaviour 
{
	public Game.eQuality			m_RequiredQuality		= Game.eQuality.normal;



	void		Awake()
	{
		if (Game.qualityLevel < m_RequiredQuality)
		{
			gameObject.SetActive( false );
		}
	}
}
