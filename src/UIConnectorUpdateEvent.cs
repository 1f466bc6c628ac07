/*
 * An event type with no fields, so raising it is the whole signal.
 */
using UnityEngine;

public class UIConnectorUpdateEvent : ZGameEvent
{
}
