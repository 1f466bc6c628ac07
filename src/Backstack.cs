/*
 * Keeps one static undo list of state changes, newest at index 0, each tagged with the
 * BackstackTracking owner that can revert it. Owners push their changes, Backbutton takes the
 * newest entry its owner still accepts and passes that entry's from/to pair to the owner's
 * RevertChange, and ClearOwnerFromBackstack drops all of an owner's entries.
 */
using System.Collections.Generic;

public class Backstack
{
	public interface BackstackTracking
	{
		bool ValidRevert( object from, object to );
		void RevertChange( object from, object to );
	}

	public class BackstackEntry
	{
		public BackstackTracking	m_Owner;
		public object				m_From;
		public object				m_To;
		public bool					m_IncludeFrom;

		public BackstackEntry( BackstackTracking controller, object from, object to, bool includeFrom )
		{
			m_Owner = controller;
			m_From = from;
			m_To = to;
			m_IncludeFrom = includeFrom;
		}
	}
	
	static List<BackstackEntry> m_Backstack = new List<BackstackEntry>();
	public static bool Backbutton()
	{
		BackstackEntry entry = PopBackstack();
		if ( entry == null ) {
			return false;
		}

		entry.m_Owner.RevertChange( entry.m_From, entry.m_To );

		return true;
	}

	public static void PushBackstack( BackstackEntry entry )
	{
		if ( !entry.m_IncludeFrom ) {
			for ( int i = 0; i < m_Backstack.Count; i++ ) {
				BackstackEntry oldEntry = m_Backstack[ i ];
				if ( oldEntry.m_Owner != entry.m_Owner ) {
					continue;
				}

				// An earlier entry of this owner that ends where this change starts is removed and
				// the scan goes on; the first other entry of the owner takes this change's end
				// state and the scan stops, so the new entry itself is not stored.
				if ( oldEntry.m_To.Equals( entry.m_From ) ) {
					m_Backstack.RemoveAt( i );
					--i;
				}
				else {
					oldEntry.m_To = entry.m_To;
					break;
				}
			}
		}
		else {
			bool collapse = false;
			List<BackstackEntry> toClear = new List<BackstackEntry>();
			for ( int i = 0; i < m_Backstack.Count; ++i ) {
				BackstackEntry oldEntry = m_Backstack[ i ];
				if ( entry.m_Owner != oldEntry.m_Owner ) {
					continue;
				}

				toClear.Add( oldEntry );

				// Example: one owner has B->C (newest) then A->B; pushing C->A gathers both and
				// finds A->B starting at A, so both are removed and nothing is inserted.
				if ( entry.m_To.Equals( oldEntry.m_From ) ) {
					collapse = true;
					break;
				}
			}

			if ( collapse ) {
				foreach ( BackstackEntry oldEntry in toClear ) {
					m_Backstack.Remove( oldEntry );
				}
			}
			else {
				m_Backstack.Insert( 0, entry );
			}
		}
	}

	public static BackstackEntry PopBackstack()
	{
		// Searches newest first and prunes entries with no owner on the way; the returned entry
		// stays in the list.
		for ( int i = 0; i < m_Backstack.Count; i++ ) {
			BackstackEntry entry = m_Backstack[ i ];
			if ( entry.m_Owner == null ) {
				m_Backstack.RemoveAt( i );
				i--;
			}
			else if ( entry.m_Owner.ValidRevert( entry.m_From, entry.m_To ) ) {
				return entry;
			}
		}

		return null;
	}

	public static void ClearOwnerFromBackstack( BackstackTracking owner )
	{
		for ( int i = 0; i < m_Backstack.Count; ++i ) {
			BackstackEntry entry = m_Backstack[ i ];
			if ( entry.m_Owner != owner ) {
				continue;
			}

			// Stepping i back keeps the entry that shifted into slot i from being skipped.
			m_Backstack.RemoveAt( i );
			--i;
		}
	}
}
