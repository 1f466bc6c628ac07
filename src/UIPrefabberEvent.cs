/*
 * Event carrying a UIPrefabber and the type value raised with it.
 */
using UnityEngine;

public class UIPrefabberEvent : ZGameEvent
{
	public UIPrefabberEvent( UIPrefabber.etypes e, UIPrefabber p ){ etype = e; instance = p; }
	public UIPrefabber.etypes etype{ get; private set; }
	public UIPrefabber instance{ get; private set; }
}
