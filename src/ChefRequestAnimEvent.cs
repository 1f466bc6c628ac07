/*
 * Event asking the chef to play an animation parameter, with an optional prop prefab that is null
 * when none is given.
 */
using UnityEngine;

public class ChefRequestAnimEvent : ZGameEvent
{
    public Chef.eParams anim { get; private set; }

    public GameObject pfProp { get; private set; }

    public ChefRequestAnimEvent(Chef.eParams eAnim, GameObject pfProp = null)
    {
        this.anim = eAnim;
        this.pfProp = pfProp;
    }
}
