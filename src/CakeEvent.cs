/*
 * Game event raised when a cake is fully decorated and finishes.
 */
using UnityEngine;

public class CakeEvent : ZGameEvent
{
    public enum eActions
    {
        finish
    }

    public CakeEvent(eActions a)
    {
        action = a;
    }
    public eActions action { get; private set; }
}
