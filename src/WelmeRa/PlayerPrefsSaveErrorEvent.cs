/*
 * Game event carrying one message string, fixed when the event is constructed.
 */
using UnityEngine;

namespace WelmeRa
{
	public class PlayerPrefsSaveErrorEvent : ZGameEvent
	{
		public PlayerPrefsSaveErrorEvent( string sMessage )
		{
			Message = sMessage;
		}

		public string Message{get; private set;}
	}
}
