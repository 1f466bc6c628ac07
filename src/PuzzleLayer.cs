/*
 * Component that tags its GameObject with a layer name string.
 */
using UnityEngine;

public class PuzzleLayer : MonoBehaviour
{
	public string	layer;
}
