/*
 * Keeps a registry from exact event type to a set of delegates, and raises events to them. Raise
 * counts its nesting in ms_nPost. While that count is above zero, add and remove calls are
 * recorded in ms_Posts instead of touching the sets being iterated, and the outermost Raise
 * applies them in its finally block. SetCheckPoint takes a snapshot that the later Cull uses to
 * decide which registrations count as extra.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;

public static class ZEventSystem
{
	public delegate void EventDelegate<T>( T e ) where T : ZGameEvent;
	
	private static HashSet<ZEventBank.ListenerSet> m_CheckPoint;
	private static int ms_nPost = 0;
	/// <summary>
	/// Per event type, the last pending add (true) or remove (false) of each delegate made during a
	/// raise.
	/// </summary>
	private static Dictionary<Type, Dictionary<Delegate, bool>> ms_Posts = new Dictionary<Type, Dictionary<Delegate, bool>>();
	private static Dictionary<Type, HashSet<Delegate>> ms_pDelegates = new Dictionary<Type, HashSet<Delegate>>();

	
	[Conditional("THREAD_CHECK")]
	static private void threadCheck( string sMessage = null )
	{
		ErrorHandler.CheckUnityThread( "ZEventSystem", sMessage );
	}
	
	public static void AddListener( ZEventBank.ListenerSet ls ) {
		if ( ms_nPost != 0 ) { PostSet( ls.type, ls.del, true ); }
		else { AddListener( ls.type, ls.del ); }
	}
	public static void AddListener<T>( EventDelegate<T> pDelegate ) where T : ZGameEvent
	{
		if ( ms_nPost != 0 ) { PostSet( typeof( T ), pDelegate, true ); }
		else { AddListener( typeof( T ), pDelegate ); }
	}
	static void AddListener( Type type, Delegate del )
	{
		HashSet<Delegate> pDelegates;
		if ( !ms_pDelegates.TryGetValue( type, out pDelegates ) ) {
			pDelegates = new HashSet<Delegate>();
			ms_pDelegates.Add( type, pDelegates );
		}
		pDelegates.Add( del );
	}

	public static void RemoveListener( ZEventBank.ListenerSet ls ) {
		if ( ms_nPost != 0 ) { PostSet( ls.type, ls.del, false ); }
		else { RemoveListener( ls.type, ls.del ); }
	}
	public static void RemoveListener<T>( EventDelegate<T> pDelegate ) where T : ZGameEvent
	{
		if ( ms_nPost != 0 ) { PostSet( typeof( T ), pDelegate, false ); }
		else { RemoveListener( typeof( T ), pDelegate ); }
	}
	static void RemoveListener( Type type, Delegate del )
	{
		HashSet<Delegate> pDelegates;
		if ( ms_pDelegates.TryGetValue( type, out pDelegates ) ) {
			pDelegates.Remove( del );
		}
	}
	
	/// Post and Set
	public static void Raise<T>( T e ) where T : ZGameEvent { Raise( (ZGameEvent)e ); }
	public static void Raise( ZGameEvent e )
	{
		if ( e == null ) return;
		
		ms_nPost++;
		try {

		// Special cases for changed delegates
		Dictionary<Delegate, bool> cDict;
		ms_Posts.TryGetValue( e.GetType(), out cDict );

		// Iterate current delegate list, if not hit by cDict
		HashSet<Delegate> pDelegates;
		// Lookup uses e.GetType(), so listeners registered for a base event type are not called
		// for derived events.
		if ( ms_pDelegates.TryGetValue( e.GetType(), out pDelegates ) )
		{
			foreach ( Delegate d in pDelegates )
			{
				bool set;
				// Delegates marked for removal during this raise are skipped. A handler that
				// throws ends the loop, and the finally block still restores the count.
				if ( cDict != null && cDict.TryGetValue( d, out set ) && !set ) { continue; }
				d.DynamicInvoke( e );
			}
		}
		
		// New delegate list
		if ( cDict != null )
		{
			// Keys are copied because nested raises can call PostSet on this same dictionary, and
			// each value is read again so the latest change wins. For example, if a handler
			// removes h2 and adds h3, the table becomes {h2: false, h3: true}; h3 is called here,
			// and at exit h2 is removed and h3 added.
			List<Delegate> keys = cDict.Keys.ToList();
			foreach ( Delegate d in keys ) 
			{
				bool set;
				if ( cDict.TryGetValue( d, out set ) ) {
					if ( set ) {
						d.DynamicInvoke( e );
					}
				}
			}
		}
		
		} finally {
		// exit post
		if ( --ms_nPost == 0 )
		{
			// Only the outermost raise reaches this point; after the recorded changes are applied,
			// the pending table is cleared.
			foreach ( KeyValuePair<Type, Dictionary<Delegate, bool>> kvp1 in ms_Posts )
			{
				foreach ( KeyValuePair<Delegate, bool> kvp2 in kvp1.Value )
				{
					if ( kvp2.Value ) { AddListener( kvp1.Key, kvp2.Key ); }
					else { RemoveListener( kvp1.Key, kvp2.Key ); }
				}
			}
			ms_Posts.Clear();
		}
		}
	}
	public static void PostSet( Type t, Delegate d, bool bAdd )
	{
		Dictionary<Delegate, bool> cDict;
		if ( !ms_Posts.TryGetValue( t, out cDict ) ) {
			cDict = new Dictionary<Delegate, bool>();
			ms_Posts[t] = cDict;
		}
		cDict[d] = bAdd;
	}
	
	
	public static void SetCheckPoint()
	{
		m_CheckPoint = new HashSet<ZEventBank.ListenerSet>();
		foreach ( KeyValuePair<Type, HashSet<Delegate>> kvp in ms_pDelegates ) {
			foreach ( Delegate d in kvp.Value ) m_CheckPoint.Add( new ZEventBank.ListenerSet( kvp.Key, d ) );
		}
	}
	/// <summary>
	/// Removes delegates missing from the last checkpoint, unless bListOnly is true. Types left
	/// with no delegates are dropped either way, after the loop so the dictionary is not changed
	/// while it is enumerated. With no checkpoint, only that pruning happens.
	/// </summary>
	public static void Cull( bool bListOnly )
	{
		List<Type> deadTypes = new List<Type>();

		foreach ( KeyValuePair<Type, HashSet<Delegate>> kvp in ms_pDelegates )
		{
			List<Delegate> deadDelegates = new List<Delegate>();
			foreach ( Delegate d in kvp.Value ) {
				if ( m_CheckPoint != null ) {
					if ( !m_CheckPoint.Contains( new ZEventBank.ListenerSet( kvp.Key, d ) ) ) {
						deadDelegates.Add( d );
					}
				}
			}
			
			foreach ( Delegate dd in deadDelegates ) {
				if ( !bListOnly ) {
					kvp.Value.Remove( dd );
				}
			}
			
			if ( kvp.Value.Count == 0 ) {
				deadTypes.Add( kvp.Key );
			}
		}
		
		foreach ( Type t in deadTypes ) {
			ms_pDelegates.Remove( t );
		}
	}
}
