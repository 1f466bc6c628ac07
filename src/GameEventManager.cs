/*
 * Singleton component that polls the server Events table and creates one GameEvent for each event
 * name it has not seen before. It also starts asset bundle downloads for events that are active or
 * marked for prefetch and that qualify. The first poll runs three seconds after Start and then
 * repeats every thirty minutes. Rows whose name is already known are skipped, so later changes to
 * an existing event are not re-read. Save and login operations make the available event reload and
 * merge its stored progress.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

// This class uses Parse server.

public class GameEventManager : MonoBehaviour
{
    public static GameEventManager get { get; private set; } // singleton

    public List<GameEvent> events { get; private set; } // all fetched events

	public GameEvent activeEvent;
	public GameEvent availableEvent;	// currently available event

	ZEventBank m_oEventBank;

    void Awake()
    {
        events = new List<GameEvent>();
    }

	void OnEnable()
	{
		// The singleton is set here and cleared in OnDisable, so it is null while the component is
		// disabled.
		get = this;
		m_oEventBank = new ZEventBank( 
			ZEventBank.Listener<CParseOperationEvent>( OnParseOperationEvent )
		);
	}

	void OnDisable()
	{
		get = null;
		m_oEventBank.RemoveAll();
	}

    void Start()
    {
        StartCoroutine(crFetchEventData());
    }

    GameEvent GetEventByName(string sName)
    {
        foreach(GameEvent gameEvent in events)
        {
            if(gameEvent.m_Data.m_Name == sName)
            {
                return gameEvent;
            }
        }
        return null;
    }

    IEnumerator crFetchEventData()
    {
        while(true)
        {
            // Each fetch finishes before the 1800-second (30 minute) wait starts, so polls never
            // overlap.
            yield return StartCoroutine(crTryFetechEventData());
            yield return new WaitForSeconds(1800f);
        }
    }

    IEnumerator crTryFetechEventData()
    {
		// wait for login
		yield return new WaitForSeconds( 3f );

        // query
		ZParseQuery oQuery = new ZParseQuery( "Events" );
		ZParseOperation oOperation = oQuery.RunAsync();
		while ( !oOperation.IsDone )
		{
			yield return null;
		}

		if ( oOperation.Results != null )
		{
			for ( int i = 0 ; i < oOperation.Results.Count ; i++ )
			{
				Hashtable row = ( Hashtable ) oOperation.Results[ i ];

				string sDataJSON = row[ "Data" ] as string;
				Hashtable dataTable = ( Hashtable ) ZMiniJSON.Decode( sDataJSON, ZMiniJSON.EJSONNumberDecoding.eDecodeAsDouble );
				
				// A row whose Data string does not decode to a table is skipped, and its event is
				// not created.
				if ( dataTable == null )
				{
					continue;
				}

				string sEventName = null;
				JSONHelper.TryGetString( dataTable, "Name", ref sEventName );
           
                // Events are matched by the Name inside Data, so rows that share a name map to one
                // GameEvent.
                GameEvent gameEvent = GetEventByName(sEventName);
                if(gameEvent == null)
                {
                    gameEvent = new GameEvent();
                    events.Add(gameEvent);

					// parse here is enough to get some stuff like status and efficiency
                    gameEvent.Parse(row);

				    // kicking off the pre-fetch here - this is a no-op if it is already being fetched or has been fetched
				    if ( gameEvent.m_Data.m_PreFetch || gameEvent.m_Data.m_Active )
				    {
					    if ( gameEvent.Qualifies() )
					    {
						    gameEvent.FetchAssetBundles();
					    }
				    }
				}
            }
		}
    }

	void OnParseOperationEvent( CParseOperationEvent oEvent )
	{
		// Progress is reloaded after saves and logins so that newer stored values are merged into
		// the available event.
		if ( oEvent.Operation == CParseWrapper.EOperation.SaveData 
            || oEvent.Operation == CParseWrapper.EOperation.Login )
		{
			if ( availableEvent != null )
			{
				availableEvent.LoadProgress();
			}
		}
	}
}
