using UnityEngine;
using System.Collections.Generic;

// effect that activates one of many effects based on piece type
public class PieceTypeEffect : MonoBehaviour 
{
	// Mapping of an effect that can
	// be activated for certain piece types.
	[System.Serializable]
	public class Effect
	{
		public List<PuzzlePiece.eMatchingPieceType> m_Types;
		public GameObject m_Effect = null;
	}
	public List<Effect> m_Effects;

	//destroy this object when the effect is done
	public bool m_DestroyBasedOnCreatedEffect = false;

	GameObject m_go = null;

	public void Play(PuzzlePiece.eMatchingPieceType eMatchingPieceType)
	{
		// Only one spawned effect is kept; the previous one is destroyed on each play.
		if(m_go != null)
		{
			ZDestroy.Destroy(m_go);
			m_go = null;
		}

		// Play every effect that matches
		// the piece type.
		bool created = false;
		foreach(var Effect in m_Effects)
		{
			foreach(var Type in Effect.m_Types)
			{
				if(Type == eMatchingPieceType)
				{
					created = true;
					// Every matching entry builds an effect, but only the last one is kept in
					// m_go.
					m_go = Prefabber.Build(Effect.m_Effect, this.transform, true);
					//if this is to be destroyed, destroy the effect instead of this object
					//as some effects may have their own callbacks to make
					if(m_DestroyBasedOnCreatedEffect)
					{
						OneShotParticle fx = m_go.GetComponent<OneShotParticle>();
						if(fx != null)
						{
							// Lifetime follows the effect's own destroy time so the effect can
							// finish and run its callbacks.
							ZDestroy.Destroy(this.gameObject, fx.destroyTime, fx.m_PauseIgnore);
						}
					}
				}
			}
		}

		//couldn't make an effect, just destroy the object
		if(!created && m_DestroyBasedOnCreatedEffect)
		{
			ZDestroy.Destroy(this.gameObject);
		}
	}
}
