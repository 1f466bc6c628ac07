/*
 * Declares an event type that adds no fields or behaviour to ZGameEvent.
 */
using UnityEngine;

public class CutsceneFreeze : ZGameEvent
{
}
