using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A popup's visual states: each state shows its objects (and hides the other states'), may set an
/// animator trigger and tell the object a message on entry. A button of this popup whose click
/// command is listed in m_Transitions switches to that state. The first state comes from a
/// state initializer on the object, else the first listed state.
/// </summary>
public class UIStates<TState> : MonoBehaviour where TState : struct
{
	[Serializable]
	public class State
	{
		public TState m_State;
		public List<GameObject> m_Objects;
		public string m_AnimatorTrigger;
		public string m_EnterMessage;
		public float m_Duration;
	}

	[Serializable]
	public class Transition
	{
		public string m_ClickCommand;
		public TState m_State;
	}

	public List<State> m_States = new List<State>();
	public List<Transition> m_Transitions = new List<Transition>();
	public Animator m_Animator;

	public TState m_CurrentState { get; private set; }

	void OnEnable()
	{
		ZEventSystem.AddListener<UIMessageEvent>(OnUIMessageEvent);
	}

	void OnDisable()
	{
		ZEventSystem.RemoveListener<UIMessageEvent>(OnUIMessageEvent);
	}

	IEnumerator Start()
	{
		TState eFirst = m_States.Count > 0 ? m_States[0].m_State : default(TState);
		TState? eInitial = GetInitialState();
		yield return StartCoroutine(SwitchToState(eInitial ?? eFirst));
	}

	protected virtual TState? GetInitialState()
	{
		return null;
	}

	public MonoBehaviour GetCoroutineRunner()
	{
		return this;
	}

	/// <summary>
	/// Shows the state; the coroutine ends when the state's m_Duration has passed.
	/// </summary>
	public IEnumerator SwitchToState(TState eState)
	{
		m_CurrentState = eState;
		State oEntered = null;
		foreach (State oState in m_States)
		{
			bool bActive = EqualityComparer<TState>.Default.Equals(oState.m_State, eState);
			if (bActive)
				oEntered = oState;
			else if (oState.m_Objects != null)
			{
				foreach (GameObject go in oState.m_Objects)
				{
					if (go != null) go.SetActive(false);
				}
			}
		}
		if (oEntered == null)
			yield break;
		if (oEntered.m_Objects != null)
		{
			foreach (GameObject go in oEntered.m_Objects)
			{
				if (go != null) go.SetActive(true);
			}
		}
		if (m_Animator != null && !string.IsNullOrEmpty(oEntered.m_AnimatorTrigger))
			m_Animator.SetTrigger(oEntered.m_AnimatorTrigger);
		if (!string.IsNullOrEmpty(oEntered.m_EnterMessage))
			SendMessage(oEntered.m_EnterMessage, SendMessageOptions.DontRequireReceiver);
		if (oEntered.m_Duration > 0f)
			yield return new WaitForSeconds(oEntered.m_Duration);
	}

	void OnUIMessageEvent(UIMessageEvent e)
	{
		if (e.buttonZ == null || !e.buttonZ.transform.IsChildOf(transform))
			return;
		foreach (Transition oTransition in m_Transitions)
		{
			if (oTransition.m_ClickCommand == e.buttonZ.m_ClickCommand)
			{
				StartCoroutine(SwitchToState(oTransition.m_State));
				return;
			}
		}
	}
}
