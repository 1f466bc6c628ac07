using UnityEngine;

/// <summary>
/// The stage of a scene-like game state (cutscene, chef shop, friends stats): knows the state
/// that follows it and asks the game for it, on Next or by itself once m_TimeOut seconds passed.
/// </summary>
public class StageSet : MonoBehaviour
{
	public Game.eStates m_NextState = Game.eStates.map;

	/// <summary>
	/// Seconds of play (paused time not counted) before moving on by itself; 0 waits for Next.
	/// </summary>
	public float m_TimeOut = 0.0f;

	private float m_fElapsed;
	private bool m_bPaused;
	private bool m_bDone;

	void Update()
	{
		if (m_bPaused || m_bDone || m_TimeOut <= 0.0f)
		{
			return;
		}

		m_fElapsed += Time.deltaTime;
		if (m_fElapsed >= m_TimeOut)
		{
			Next();
		}
	}

	/// <summary>
	/// Asks for the next state, once; the map is the fallback.
	/// </summary>
	public void Next()
	{
		if (m_bDone)
		{
			return;
		}
		m_bDone = true;
		ZEventSystem.Raise(new GameRequestStateEvent(m_NextState, Game.eStates.map));
	}

	public void Pause()
	{
		m_bPaused = true;
	}

	public void Unpause()
	{
		m_bPaused = false;
	}
}
