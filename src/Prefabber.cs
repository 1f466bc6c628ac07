using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// This class handles the case of a GameObject with many children where each child
// represents a different thing. It keeps a list of prefabs which correspond to a list
// of GameObjects that contain scripts we want which are already built in scenes, but want
// to move the script onto a prefab. This way you can build prefabs and use the Prefabber
// component to build various prefabs at will (for performance or flexibility). You can
// have as many instances of a given prefab as you want. You can also keep references to
// all built instances. This allows you to do things like all the children at once.
//
// Further, for performance instances of prefabs can be pooled through GameObjectPools.
// This is useful because it greatly speeds up Instantiate calls.

public class Prefabber : MonoBehaviour {
	
	public GameObject GOLast { get; private set; }
    /// <summary>
    /// One list per prefab index, in the same order as m_Prefabs; it is filled in CallOnAwake.
    /// </summary>
    public List<List<GameObject>> instances { get; private set; }   // parameterized on prefab, then on instance

    public List <GameObject> m_Prefabs;		// List of prefabs to make

	public bool m_AwakeBuild;
	public bool m_AsChild;
	public bool m_SetLayer;

	public bool m_RandomBuild = false;


    /// CONSTRUCTION ///

    public void CallOnAwake()
    {
        // Must run before any Build call, since Build adds to instances[n].
        instances = new List<List<GameObject>>( m_Prefabs.Count );
        m_Prefabs.ForEach( a => instances.Add( new List<GameObject>() ) );

		if (m_AwakeBuild) {
			BuildAll();
		} else if (m_RandomBuild) {
			BuildRandom();
		}
	}

    void Awake()
    {
        CallOnAwake();
    }

	// Build all prefabs
	public void BuildAll( Transform t, bool bAsChild, bool bSetLayer ) {
		for( int n = 0; n < m_Prefabs.Count; ++n ) Build( n, t, bAsChild, bSetLayer );
	}
	public void BuildAll() {
		BuildAll( transform, m_AsChild, m_SetLayer );
	}

	// Build a random prefab
	public GameObject BuildRandom( ) {
		// Random.Range with int bounds excludes the maximum, so any index from 0 to Count-1 can be
		// picked; an empty list throws.
		GOLast =  Build( Random.Range( 0, m_Prefabs.Count ), transform, m_AsChild, m_SetLayer );
		return GOLast;
	}

    // Keep a counter variable so that you can use this like a stack
    int next { get; set; }

    public GameObject BuildNext(  ) 
    {
        // next keeps growing and Build wraps it with %, so the prefabs are built in turn: with 3
        // prefabs the calls give 0, 1, 2, 0.
        return Build( next++ );
    }

	// Build n'th prefab with intuitive wraparound for int type
	public GameObject Build( int n ) {
		GOLast = Build( n % m_Prefabs.Count, transform, m_AsChild, m_SetLayer );
		return GOLast;
	}

	public GameObject Build( int n, Transform t, bool bAsChild, bool bSetLayer ) {
		// A negative n gives a negative remainder, so for example -1 fails as an index; a zero
		// count throws DivideByZeroException.
		n = n % m_Prefabs.Count;					// Add wraparound to index
		GOLast = Build( m_Prefabs[ n ], t, bAsChild );	// Build
		
		// Set the layer properly for all children
		if( bSetLayer ) {
			// Every child copies this Prefabber's layer, not the prefab's own layer.
			System.Array.ForEach(
				GOLast.GetComponentsInChildren<Transform>(), 
				trans => {
					trans.gameObject.layer = gameObject.layer;
				}
			);
		}

        // Keep a record of what we built
        instances[ n ].Add( GOLast );

		return GOLast;
	}


	/// USEFUL TOOLS ///

    /// <summary>
    /// Wrapper of builder.
    /// </summary>
    public static GameObject Build( GameObject go, Transform t = null, bool bAsChild = false, bool bBuildPool = false )
    {
        if( go == null )
        {
            return null;
        }

		GameObject goBuilt = null;
		if( GameObjectPools.get != null )
		{
			goBuilt = GameObjectPools.get.TryBuild( go, t, bAsChild, bBuildPool );
		}
		if( goBuilt == null )
		{
			goBuilt = GameObject.Instantiate( go );
		}

		if( t == null )	return goBuilt;

		Transform goBuiltTransforn = goBuilt.transform;	
		// The new object is parented first so the prefab's local values below are relative to t.
		goBuiltTransforn.SetParent (t);
		Transform prefabTransform = go.transform;
		goBuiltTransforn.localPosition = prefabTransform.localPosition;
		goBuiltTransforn.localRotation = prefabTransform.localRotation;
		goBuiltTransforn.localScale = prefabTransform.localScale;

		if( ! bAsChild ) {
            // When not kept as a child it moves up to t's parent; SetParent keeps its world
            // position, so it stays placed as if under t.
            goBuiltTransforn.SetParent(t.parent);
		}

		return goBuilt;
	}

    // Destroys all with a delay parameter
    public void DestroyAll(int n, float fDelay )
    {
        StartCoroutine( crDestroyAll( instances[n], fDelay ) );
        // The old list is handed to the coroutine and replaced at once, so new builds during the
        // delay are not destroyed.
        instances[ n ] = new List<GameObject>();
    }

    IEnumerator crDestroyAll( List<GameObject> gos, float fDelay )
    {
        yield return new WaitForSeconds( fDelay );
        gos.ForEach( a => ZDestroy.Destroy( a, 0, true ) );
    }

	// Generates an empty GameObject with a particular transform
	public static GameObject BuildEmpty( string sName, Transform tParent = null ) {
		GameObject goBuilt = new GameObject( sName );
		if (tParent != null) {
			goBuilt.transform.parent = tParent;
			goBuilt.transform.localPosition = Vector3.zero;
			goBuilt.transform.localRotation = Quaternion.identity;
			goBuilt.transform.localScale = Vector3.one;
		}
		return goBuilt;
	}


	/// Static prefab loader ///
	// Put "@" in front of path to load from Asset bundle

    public static GameObject LoadGameObject( string sPath )
    {
        return Load<GameObject>( sPath );
    }

    public static TextAsset LoadTextFile( string sPath )
    {
        return Load<TextAsset>( sPath );
    }

    public static T Load<T>( string sPath ) where T: UnityEngine.Object
    {
        if( string.IsNullOrEmpty( sPath ) )
        {
            return null;
        }

        UnityEngine.Object obj = null;
        // A leading '@' means the rest of the path is an asset bundle name, not a Resources path.
        if( sPath[ 0 ] == '@' )
        {
            obj = ZAssetBundleSystem.Get( sPath.Substring( 1 ), false );
        }
        else
        {
            obj = Resources.Load( sPath );
        }

        return obj as T;
    }

    /// No load from resources (for stuff that's already loaded)
    public static bool LoadIfAssetBundle<T>( string sPath, out T obj ) where T: UnityEngine.Object
    {
        if( string.IsNullOrEmpty( sPath ) )
        {
            obj = null;
            return false;
        }
        
        if( sPath[ 0 ] == '@' )
        {
            obj = ZAssetBundleSystem.Get( sPath.Substring( 1 ), false ) as T;            

            // Returns true for any '@' path, even when the asset is missing or of another type and
            // obj is null.
            return true;
        }
        
        obj = null;

        return false;
    }
}
