/*
 * Defines two ZGameEvent types with no data, told apart only by type.
 */
using UnityEngine;

public class CustomerEnterEvent : ZGameEvent
{
    public CustomerEnterEvent() { }
}

public class CustomerServedEvent : ZGameEvent
{
    public CustomerServedEvent() { }
}
