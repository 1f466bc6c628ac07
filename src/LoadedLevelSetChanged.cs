/*
 * Event carrying no data beyond ZGameEvent; only its type distinguishes it.
 */
using UnityEngine;

public class LoadedLevelSetChanged : ZGameEvent 
{
}
