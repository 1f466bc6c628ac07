/*
 * Holds anchor transforms for the scene and drives two dimmer overlays in response to FTUE dim
 * events. Dims are counted, so nested start and end pairs act only on the first start and the last
 * end. On those edges it sets the chosen animator's Dimmer flag, picks the overlay color and
 * raises EnvDimmerEvent. The static get property points at the enabled instance and is cleared
 * when that instance is disabled.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EnvDimmerEvent : ZGameEvent
{
	public EnvDimmerEvent( bool bEnabled )
	{
		enabled = bEnabled;
	}

	public bool enabled
	{
		get;
		private set;
	}
}

public class Environment: MonoBehaviour
{
	public Transform m_CenterAnchor;

	public Transform m_CustomerAnchor;

	public Transform m_CounterProp;
	
	public GameObject m_Dimmer;
	public Animator m_DimmerAnimator;
	public Color m_LessDimOpacity;
	public Color m_MoreDimOpacity;
	public MeshRenderer m_DimmerRenderer;

	public GameObject m_BackDrop;
	public GameObject m_BackDropDimmer;
	public MeshRenderer m_BackDropDimmerRenderer;
	public Animator m_BackDropDimmerAnimator;

	/// <summary>
	/// Number of dims started and not yet ended; 0 means undimmed.
	/// </summary>
	private int m_DimCount;

	// Global singleton
	public static Environment @get
	{
		get;
		private set;
	}

	private void Awake()
	{
		m_DimCount = 0;
	}

	private void OnEnable()
	{
		// Set singleton
		@get = this;

		ZEventSystem.AddListener<FTUEDimEvent>(OnFTUEDimEvent);
		ZEventSystem.AddListener<FTUEDimEnd>(OnFTUEDimEnd);
	}

	private void OnDisable()
	{
		// Clear singleton
		@get = null;

		ZEventSystem.RemoveListener<FTUEDimEvent>(OnFTUEDimEvent);
		ZEventSystem.RemoveListener<FTUEDimEnd>(OnFTUEDimEnd);
	}

	private bool m_LastFTUEWasBackdropOnly = false;

	public void OnFTUEDimEvent(FTUEDimEvent e)
	{
		// A dim that leaves UpTop undimmed uses only the backdrop overlay. The choice is kept so
		// that the matching end turns off the same overlay.
		m_LastFTUEWasBackdropOnly = e.m_UndimmedTypes.Contains(FTUEFocusable.FTUEDimType.UpTop);
		Dimmer(true, m_LastFTUEWasBackdropOnly, e.m_LessDim);
	}

	public void OnFTUEDimEnd(FTUEDimEnd e)
	{
		Dimmer(false, m_LastFTUEWasBackdropOnly);

		m_LastFTUEWasBackdropOnly = false;
	}

	private void Dimmer(bool bOn, bool backdropOnly = false, bool lessDim = false)
	{
		// Increment/Decrement dim count
		if(bOn)
		{
			// Example: two dim events then one end leave the count at 1, so the overlay stays; the
			// second end brings it to 0 and fades it out.
			m_DimCount++;
			// Don't act if we're already dimmed
			if(m_DimCount > 1)
			{
				return;
			}
		}
		else
		{
			m_DimCount--;
			// Don't act if we still need to be dimmed
			if(m_DimCount > 0)
			{
				return;
			}
			
			// Reset in case we somehow got out of sync, minimize damage
			m_DimCount = 0;
		}

		// Without m_Dimmer nothing changes on screen and no EnvDimmerEvent is raised, though the
		// count still moves.
		if(m_Dimmer != null)
		{
			if(m_DimmerAnimator != null)
			{
				if (!backdropOnly)
					m_DimmerAnimator.SetBool("Dimmer", bOn);
				else
					m_BackDropDimmerAnimator.SetBool("Dimmer", bOn);

				// On fade-out the animator flag is cleared first, and both overlays are
				// deactivated one second later.
				if(bOn == false)
				{
					// Deactivate after fadeout
					StartCoroutine(crDeactivateDimmer(1.0f));
				}
				else
				{
					// Make sure it's active
					if (!backdropOnly)
					{
						// lessDim picks m_LessDimOpacity, otherwise m_MoreDimOpacity.
						m_DimmerRenderer.material.color = !lessDim ? m_MoreDimOpacity : m_LessDimOpacity;
						m_Dimmer.SetActive(true);
						m_DimmerAnimator.SetBool("Dimmer", true);
					}
					else
					{
						m_BackDropDimmerRenderer.material.color = !lessDim ? m_MoreDimOpacity : m_LessDimOpacity;
						m_BackDropDimmer.SetActive(true);
						m_BackDropDimmerAnimator.SetBool("Dimmer", true);
					}
				}
			}

			ZEventSystem.Raise(new EnvDimmerEvent(bOn));
		}
	}

	private IEnumerator crDeactivateDimmer(float delay)
	{
		yield return new WaitForSeconds(delay);

		// Checked again after the delay, so a new dim started during the fade keeps the overlays
		// active.
		if(m_DimCount == 0)
		{
			m_Dimmer.SetActive(false);
			m_BackDropDimmer.SetActive(false);
		}
	}
}
