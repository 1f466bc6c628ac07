using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The pause button over the puzzle. TestHit tells the puzzle whether a screen position falls on
/// a pause button, so a tap there is not an invalid move.
/// </summary>
public class UIPauseButton : MonoBehaviour
{
	/// <summary>
	/// Radius of the button on screen, in pixels.
	/// </summary>
	public float m_HitRadius = 60.0f;

	private static List<UIPauseButton> ms_Buttons = new List<UIPauseButton>();

	public static bool TestHit(Vector2 vScreenPos)
	{
		foreach (UIPauseButton button in ms_Buttons)
		{
			if (button != null && button.Hit(vScreenPos))
				return true;
		}
		return false;
	}

	void OnEnable()
	{
		ms_Buttons.Add(this);
	}

	void OnDisable()
	{
		ms_Buttons.Remove(this);
	}

	private bool Hit(Vector2 vScreenPos)
	{
		Camera cam = NGUITools.FindCameraForLayer(gameObject.layer);
		if (cam == null)
			return false;
		Vector3 vButton = cam.WorldToScreenPoint(transform.position);
		return (new Vector2(vButton.x, vButton.y) - vScreenPos).magnitude <= m_HitRadius;
	}
}
