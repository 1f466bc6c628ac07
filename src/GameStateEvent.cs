/*
 * Event payloads derived from ZGameEvent carry Game.eStates values: the current state, a requested
 * state with a fallback (map by default), or the ending and next states. The loading-screen event
 * counts pending processes through Add and Remove, and reports processing only while that count is
 * positive and its deadline has not passed.
 */
using UnityEngine;

public class GameStateEvent : ZGameEvent
{
	public GameStateEvent( Game.eStates eState )
	{
		state = eState;
	}
	
	public Game.eStates state { get; private set; }
}

public class GameRequestStateEvent : ZGameEvent
{
	public GameRequestStateEvent( Game.eStates eState, Game.eStates fallbackState = Game.eStates.map )
	{
		requestState = eState;
		fallback = fallbackState;
	}
	
	public Game.eStates requestState { get; private set; }
	public Game.eStates fallback { get; private set; }
}

public class GameStateEndingEvent : ZGameEvent
{
	public GameStateEndingEvent( Game.eStates eEnding, Game.eStates eNext )
	{
		ending = eEnding;
		next = eNext;
	}
	
	public Game.eStates ending { get; private set; }
	public Game.eStates next { get; private set; }
}

public class GameStateBeginTransition : ZGameEvent
{
	public GameStateBeginTransition( Game.eStates eEnding, Game.eStates eNext )
	{
		ending = eEnding;
		next = eNext;
	}

	public Game.eStates ending { get; private set; }
	public Game.eStates next { get; private set; }
}

public class GameLoadingScreenEvent : ZGameEvent
{
	public GameLoadingScreenEvent( float fTimeOutSeconds = 99.0f )
	{
		// The timeout is kept as an absolute realtimeSinceStartup deadline: created at 10 s with
		// the default 99 gives 109 s.
		m_fTimeOut = Time.realtimeSinceStartup + fTimeOutSeconds;
	}
	
	public bool processing { get { return m_nProcesses > 0 && Time.realtimeSinceStartup < m_fTimeOut; } }
	
	public void	Add() 	{ m_nProcesses++; }
	public void Remove() { m_nProcesses--; }
	
	private int m_nProcesses;
	private float m_fTimeOut;
}
