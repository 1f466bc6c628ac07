/*
 * Groups event listeners so an owner can register, unregister or drop them together in
 * ZEventSystem. Each bank keeps its own set of type and delegate pairs. When a bank is finalized,
 * its pairs go into a shared static queue, and the next call on any bank passes them to
 * ZEventSystem.RemoveListener before doing its own work.
 */
using System;
using System.Collections.Generic;

public class ZEventBank
{
	/// <summary>
	/// Default struct equality compares both type and delegate, so the same handler for the same
	/// event type is stored once in a bank's HashSet.
	/// </summary>
	public struct ListenerSet
	{
		public Type type;
		public Delegate del;

		public ListenerSet( Type t, Delegate d )
		{
			type = t;
			del = d;
		}
	}

	/// <summary>
	/// Null until the first listeners are given; Add creates it then, and RemoveAll sets it back to
	/// null.
	/// </summary>
	private HashSet<ListenerSet> listeners{ get; set; }
	private bool isValid { get { return listeners != null; } }
	
	/// Constructors
	public ZEventBank() { }
	public ZEventBank( params ListenerSet[] eventListeners )
	{
		listeners = new HashSet<ListenerSet>( eventListeners );
		StartAll();
	}
    public ZEventBank( ListenerSet[] eventListeners, bool bStart )
    {
        listeners = new HashSet<ListenerSet>( eventListeners );
        if ( bStart ) {
            StartAll();
        }
    }
    /// <summary>
    /// Pairs the delegate with typeof(T), the key ZEventSystem matches against the raised event's
    /// runtime type.
    /// </summary>
    public static ListenerSet Listener<T>( ZEventSystem.EventDelegate<T> pDel ) where T : ZGameEvent
    {
        return new ListenerSet( typeof( T ), pDel );
    }

    /// Add/Remove
    // Finalizers run on another thread, so the listeners are queued and unregistered on the next main-thread call.
    ~ZEventBank()
    {
        if ( isValid ) {
            lock ( pendingRemovals ) {
                foreach ( ListenerSet l in listeners ) { pendingRemovals.Enqueue( l ); }
            }
        }
        listeners = null;
    }
    private static readonly Queue<ListenerSet> pendingRemovals = new Queue<ListenerSet>();
    private static void FlushPendingRemovals()
    {
        lock ( pendingRemovals ) {
            while ( pendingRemovals.Count > 0 ) { ZEventSystem.RemoveListener( pendingRemovals.Dequeue() ); }
        }
    }
	public void AddRemove( bool bAdd, params ListenerSet[] eventListeners ) {
		if ( bAdd ) { Add( eventListeners ); }
		else { Remove( eventListeners ); }
	}
	public void Add( params ListenerSet[] eventListeners )
	{
		FlushPendingRemovals();
		if ( isValid ) { listeners.UnionWith( eventListeners ); }
		else { listeners = new HashSet<ListenerSet>( eventListeners ); }
		
		Array.ForEach( eventListeners, l => ZEventSystem.AddListener( l ) );
	}
	public void Remove( params ListenerSet[] eventListeners )
	{
		FlushPendingRemovals();
		if ( isValid ) {
			foreach ( ListenerSet l in eventListeners ) {
				// Only pairs this bank actually holds are unregistered, so naming a listener that
				// another bank added does nothing.
				if ( listeners.Remove( l ) ) {
					ZEventSystem.RemoveListener( l );
				}
			}
		}
	}
	public void RemoveAll() { StopAll(); listeners = null; }
	
	/// Start/Stop
	public void StartAll()
	{
		FlushPendingRemovals();
		if ( isValid )
		{
			foreach ( ListenerSet l in listeners ) {
				ZEventSystem.AddListener( l );
			}
		}
	}
	public void StopAll()
	{
		FlushPendingRemovals();
		if ( isValid )
		{
			foreach ( ListenerSet l in listeners ) {
				ZEventSystem.RemoveListener( l );
			}
		}
	}
}
