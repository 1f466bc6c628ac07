using UnityEngine;
using System;
using System.Collections.Generic;
using Wellezo.Core.Util;
/// <summary>
/// Helper class to monitor input gesture events and trigger an action when a certain sequence of gesture has happened
/// in a certain timeframe.
/// </summary>
public class InputGestureSequence
{
    /// <summary>
    /// Simple array to keep track of events and time elapsed.
    /// </summary>
    private CircularArray<sgd> history;
    /// <summary>
    /// Local event bank just for gesture events
    /// </summary>
    private ZEventBank m_EventBank;
    public InputGestureSequence(Action action, string sSequence)
    {
        // With a null or empty sequence nothing is set up: sequence, history and the event bank
        // stay null and no gesture listener is registered.
        if (!String.IsNullOrEmpty(sSequence))
        {
            sequence = new List<InputGestureEvent.eGesture>(sSequence.Length);
            Dictionary<char, InputGestureEvent.eGesture> map = new Dictionary<char, InputGestureEvent.eGesture>
            {
                { 'U', InputGestureEvent.eGesture.SwipeU },
                { 'D', InputGestureEvent.eGesture.SwipeD },
                { 'L', InputGestureEvent.eGesture.SwipeL },
                { 'R', InputGestureEvent.eGesture.SwipeR },
                { 'T', InputGestureEvent.eGesture.Tap },
            };
            // Only the upper-case letters U, D, L, R and T are mapped; any other character makes
            // the dictionary lookup throw KeyNotFoundException.
            foreach (char c in sSequence)
                sequence.Add(map[c]);
            // The capacity equals the sequence length, so once full the history holds exactly the
            // last N gestures to compare.
            history = new CircularArray<sgd>(sequence.Count);
            this.action = action;
            m_EventBank = new ZEventBank(
                ZEventBank.Listener<InputGestureEvent>(OnInputGestureEvent)
            );
            timeLimit = 2;
        }
    }
    /// <summary>
    /// Removes all listeners from the local event bank.
    /// Remember to call this before letting this object to be garbage collected.
    /// </summary>
    public void Destroy()
    {
        if (m_EventBank != null)
        {
            m_EventBank.RemoveAll();
            m_EventBank = null;
        }
    }
    /// <summary>
    /// Action to be executed when the gesture sequence has been completed.
    /// </summary>
    /// <value>Action to execute.</value>
    public Action action { get; private set; }
    /// <summary>
    /// Sequence of gestures that need to be observed.
    /// </summary>
    /// <value>List of enum values for the different gestures.</value>
    public List<InputGestureEvent.eGesture> sequence { get; private set; }
    /// <summary>
    /// The time frame to be observing the gesture sequence. Default value is 2.
    /// </summary>
    /// <value>Time in seconds.</value>
    public float timeLimit { get; set; }
    /// <summary>
    /// Destroy nulls the bank after removing listeners, so an explicit Destroy followed by this
    /// finalizer removes them only once.
    /// </summary>
    ~InputGestureSequence()
    {
        Destroy();
    }
    /// <summary>
    /// Removes all listeners from the local event bank.
    /// </summary>
    public void Clear()
    {
        m_EventBank.RemoveAll();
    }
    /// <summary>
    /// Handler for local bank of input gesture events.
    /// </summary>
    /// <param name="e">Event data.</param>
    private void OnInputGestureEvent(InputGestureEvent e)
    {
        // We don't care for the Swipe gesture, tap events will come along with them anyway.
        if (e.gesture == InputGestureEvent.eGesture.Swipe)
            return;
        history.Add(new sgd
        {
            m_eGesture = e.gesture,
            m_fTime = Time.realtimeSinceStartup,
        });
        if (history.IsFull)
        {
            // Real time ignores Time.timeScale, so the window still runs while play is paused at
            // timescale 0.
            if (Time.realtimeSinceStartup - history.GetTail().m_fTime < timeLimit)
            {
                // Any mismatch aborts. History is not cleared after the action, so each later
                // gesture that leaves a matching window fires it again.
                for (int i = 0; i < sequence.Count; i++)
                    if (history.GetTail(i).m_eGesture != sequence[i])
                        return;
                action();
            }
        }
    }
    /// <summary>
    /// Struct to keep track of gestures and time elapsed.
    /// </summary>
    private struct sgd
    {
        public InputGestureEvent.eGesture m_eGesture;
        public float m_fTime;
    }
}
