/*
 * A game event carrying one of three view actions: process, an override pop, or an override push
 * to full view.
 */
using UnityEngine;

public class PuzzleViewEvent : ZGameEvent
{
    public enum actions
    {
        process,
        OverridePop,
        OverridePush_FullView
    };
    
    public actions action { get; private set; }

    public PuzzleViewEvent(actions eAction)
    {
        action = eAction;
    }
    
}
