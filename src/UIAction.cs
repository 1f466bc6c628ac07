using UnityEngine;
using System.Collections;

/// <summary>
/// One step a UIButtonZ runs when clicked; the button runs its actions in order, each to its end.
/// </summary>
public abstract class UIAction : MonoBehaviour
{
	public abstract IEnumerator Execute();
}
