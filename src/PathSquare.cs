/*
 * Swaps a path tile between its normal and highlighted objects, playing a sound on highlight, and
 * plays its unwrap animation.
 */
using UnityEngine;

public class PathSquare : MonoBehaviour
{
	public GameObject main;
	public GameObject highlighted;
	public Animation UnwrapPieceAnimation;

	public void isInPath(bool yes)
	{
		if(yes)
			zAudioController.Play("PathHighlight");

		highlighted.SetActive(yes);
		main.SetActive(!yes);
	}

	public void unwrapPiece()
	{
		UnwrapPieceAnimation.Play("chocolate_foil_path");
	}
}
