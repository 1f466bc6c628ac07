/*
 * Serializable data classes describe a bundle of effects (spawned FX, particle pop, animation
 * clip, sound and an on/off object swap), and PieceEffect plays that bundle on a puzzle piece, an
 * icon, a plain GameObject or a board spot. Each Play*Effect entry point picks a transform, tint
 * color and piece type, then hands them to PlayEffect, or to a shorter sequence for board spots,
 * which runs sound, FX, pop, animation and swap in turn. Each step returns early when its own
 * field is unset, so a partly filled PieceEffect plays only those parts. When an Instance is
 * passed, PlayFX stores the spawned FX in it so the caller can remove it later with
 * Instance.Destroy.
 */
using System;
using UnityEngine;

[Serializable]
public class PieceObjectSwap
{
	public GameObject m_swapOff;
	public GameObject m_swapOn;
}

[Serializable]
public class SoundEffect
{
	public bool m_playSound;
	public string m_soundName;
}

[Serializable]
public class PieceEffect
{
	/// <summary>
	/// When true, PlayPieceEffect spawns the FX on the piece's animAttach transform instead of the
	/// piece's root transform.
	/// </summary>
	public bool m_FxAffectedByPieceAnim;
	/// <summary>
	/// Passed through to Prefabber.Build when the FX is spawned.
	/// </summary>
	public bool m_FxAsChild;
	public GameObject m_FX;
	public ParticlePop m_ParticlePopFX;
	public AnimationClip m_animClip;
	public PuzzlePiece.eAnimLayers m_pieceAnimLayer;
	public BoardEffect m_boardEffect;
	public SoundEffect m_sound;
	public PieceObjectSwap m_swap;
	public float m_duration = 0;
    public bool m_WaitForBoardEffect = false;

	/// <summary>
	/// Set by PlayAnim to the played clip's length; it keeps its previous value when no clip plays.
	/// </summary>
	public float animDuration { get; set; }

	/// <summary>
	/// Handle a caller can pass to a Play method to receive the spawned FX object.
	/// </summary>
	public class Instance
	{
		public GameObject m_fx;
		public void Destroy()
		{
			if (m_fx != null)
			{
				ZDestroy.Destroy(m_fx);
			}
			
			// Cleared even when already null, so calling Destroy more than once is harmless.
			m_fx = null;
		}
	}

	public void PlayEffect(GameObject go, Transform t, Color color, PuzzlePieceMod.DestList destList = null, PuzzlePiece.eMatchingPieceType ePieceType = PuzzlePiece.eMatchingPieceType.none, Animation animation = null, Instance instance = null)
	{
		// Sound is held back until a puzzle exists and is initialized; PlayBoardSpotEffect plays
		// its sound without this check.
		if (Puzzle.get != null && Puzzle.get.PuzzleInitialized)
		{
			PlaySound();
		}
		
		PlayFX(t, color, destList, ePieceType, instance);
		if (t != null)
		{
			PlayPiecePopFX(go, t.position, color);
		}
		PlayAnim(go, animation);
		PlaySwap();
	}

	public void PlayPieceEffect(PuzzlePiece pp, PuzzlePieceMod.DestList destList = null, Animation animation = null, Instance instance = null)
	{
		Transform t = m_FxAffectedByPieceAnim ? pp.animAttach : pp.transform;
		PlayEffect(pp.gameObject, t, pp.m_FXColor, destList, pp.m_MatchingPieceType, animation, instance);
	}
	
	public void PlayIconEffect(GameObject go, PuzzlePiece ppPrefab, PuzzlePieceMod.DestList destList = null, Animation animation = null, Instance instance = null)
	{
		PlayEffect(go, go.transform, ppPrefab.m_FXColor, destList, ppPrefab.m_MatchingPieceType, animation, instance);
	}

	public void PlayGameObjectEffect(GameObject go, Color color, PuzzlePieceMod.DestList destList = null, Animation animation = null, Instance instance = null)
	{
		PlayEffect(go, go.transform, color, destList, PuzzlePiece.eMatchingPieceType.none, animation, instance);
	}
	
    /// <summary>
    /// Same as PlayEffect but with no animation step and no puzzle-initialized gate on the sound.
    /// </summary>
    public void PlayBoardSpotEffect(BoardSpot bs, Color color, PuzzlePieceMod.DestList destList = null, PuzzlePiece.eMatchingPieceType ePieceType = PuzzlePiece.eMatchingPieceType.none, Animation animation = null, Instance instance = null)
	{
		PlaySound();
		PlayFX(bs.transform, color, destList, ePieceType, instance);
		if (bs.transform != null)
		{
			PlayPiecePopFX(bs.transform.gameObject, bs.transform.position, color);
		}
		PlaySwap();
	}

	public void PlayFX(Transform t, Color color, PuzzlePieceMod.DestList destList, PuzzlePiece.eMatchingPieceType ePieceType, Instance instance)
	{
		if (m_FX == null)
			return;

		// Optional components on the spawned FX are then configured: piece type, mesh replacement
		// (with eTypes.invalid as the mod type), board-spot hitters given destList, tint color and
		// particle color.
		GameObject fx = Prefabber.Build(m_FX, t, m_FxAsChild, true);
		PieceTypeEffect pTypeEffect = fx.GetComponent<PieceTypeEffect>();
		if (pTypeEffect != null)
		{
			pTypeEffect.Play(ePieceType);
		}
		ReplacePieceMesh replaceMesh = fx.GetComponent<ReplacePieceMesh>();
		if (replaceMesh != null)
		{
			replaceMesh.ReplaceMesh(ePieceType, PuzzlePieceMod.eTypes.invalid);
		}
		ActivateHitters(fx, destList);
		
		FxTintColor fxTint = (!fx) ? null : fx.GetComponent<FxTintColor>();
		if (fxTint != null)
		{
			fxTint.SetColor(color);
		}
		
		ParticleColor particleColor = fx.GetComponent<ParticleColor>();
		if (particleColor != null)
		{
			particleColor.SetColor(color);
		}
		
		if(instance != null)
		{
			instance.m_fx = fx;
		}
	}
	
	public void PlayPiecePopFX(GameObject go, Vector3 vPosition, Color color)
	{
        if (m_ParticlePopFX == null || ParticlePopManager.get == null)
            return;
        
        ParticlePopManager.get.PlayPop(m_ParticlePopFX, vPosition, color, go);
	}

	public void PlayAnim(GameObject go, Animation animation = null)
	{
		if (go == null)
			return;

		if (m_animClip == null)
			return;

		// An explicit Animation wins; otherwise a PuzzlePiece plays the clip on m_pieceAnimLayer,
		// and failing that the clip goes to go's own Animation, its parent's, or a newly created
		// wrapper.
		if (animation != null)
		{
			// The clip is registered under its own name so Play can look it up by that name.
			animation.AddClip(m_animClip, m_animClip.name);
			animation.Play(m_animClip.name);
		}
		else
		{
			PuzzlePiece piece = go.GetComponent<PuzzlePiece>();
			if (piece != null)
			{
                piece.PlayAnim(m_animClip, true, m_pieceAnimLayer);
			}
			else
			{
				animation = go.GetComponent<Animation>();
				if (animation == null)
				{
					// Falls back to the parent's Animation component when go has a parent.
					animation = go.transform.parent != null ? go.transform.parent.GetComponent<Animation>() : null;
					if (animation == null)
					{
						// The wrapper takes go's place under the old parent with go's local
						// position and rotation, and go becomes its child; go's local scale is
						// read before AIUtils.ResetLocal and written back afterwards. On a later
						// call the parent check finds this wrapper's Animation, so no second
						// wrapper is made.
						GameObject animparent = new GameObject("AnimParent");
						animation = animparent.AddComponent<Animation>();
						animparent.transform.parent = go.transform.parent;
						animparent.transform.localPosition = go.transform.localPosition;
						animparent.transform.localRotation = go.transform.localRotation;
						Vector3 scale = go.transform.localScale;
						go.transform.parent = animparent.transform;
						AIUtils.ResetLocal(go.transform);
						go.transform.localScale = scale;
					}
				}
				
				animation.AddClip(m_animClip, m_animClip.name);
				animation.Play(m_animClip.name);
			}
		}

		animDuration = m_animClip.length;
    }
	
	public void PlaySound()
	{
		if (m_sound == null)
			return;
		
		// A SoundEffect with m_playSound false plays nothing even when a name is set.
		if (m_sound.m_playSound)
		{
			ZEventSystem.Raise(new PlaySoundEvent(m_sound.m_soundName));
		}
	}
	
	public void PlaySwap()
	{
		if (m_swap == null)
			return;
		
		if (m_swap.m_swapOff != null)
		{
			m_swap.m_swapOff.SetActive (false);
		}
		
		if (m_swap.m_swapOn != null)
		{
			m_swap.m_swapOn.SetActive (true);
		}
	}

	/// <summary>
	/// Every PuzzleBoardSpotHitter on the FX or its children gets the destination list; Unity's
	/// GetComponentsInChildren skips inactive objects by default.
	/// </summary>
	private void ActivateHitters(GameObject go, PuzzlePieceMod.DestList destList)
	{
		PuzzleBoardSpotHitter[] hitters = go.GetComponentsInChildren<PuzzleBoardSpotHitter>();
		foreach (PuzzleBoardSpotHitter hitter in hitters)
		{
			hitter.Activate(destList);
		}
	}

	public PieceEffect()
	{
	}
		
	/// <summary>
	/// Copies field references; m_FxAffectedByPieceAnim, m_FxAsChild and animDuration keep their
	/// defaults, and a null source yields an all-default effect.
	/// </summary>
	public PieceEffect(PieceEffect pe)
	{
		if (pe != null) 
		{
			this.m_FX = pe.m_FX;
			this.m_ParticlePopFX = pe.m_ParticlePopFX;
			this.m_animClip = pe.m_animClip;
            this.m_pieceAnimLayer = pe.m_pieceAnimLayer;
			this.m_boardEffect = pe.m_boardEffect;
			this.m_sound = pe.m_sound;
			this.m_swap = pe.m_swap;
			this.m_duration = pe.m_duration;
			this.m_WaitForBoardEffect = pe.m_WaitForBoardEffect;
		}
	}
}

/// <summary>
/// Groups the effects used at each stage of one special piece mod type.
/// </summary>
[Serializable]
public class SpecialPieceEffects
{
	public string m_Name;
	public PuzzlePieceMod.eTypes m_Type;
	public PieceEffect m_CreateEffect;
	public PieceEffect m_PendingEffect;
	public PieceEffect m_ActivateEffect;
	public PieceEffect m_TriggerEffect;
	public GameObject m_SplashPiecePrefab; // Optional: a 'hit' piece.
	public PieceEffect m_HitPieceEffect;
}
