/*
 * Component that holds editable event data in the inspector.
 */
using UnityEngine;

public class GameEventBuilder : MonoBehaviour
{
	public bool m_IncludeOverrideData;
	public GameEventData m_Data;
}
