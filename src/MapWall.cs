using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class MapWall : MonoBehaviour 
{
	public Transform m_MapPoints;
	public MeshFilter m_Plane;
	public GameObject m_MainChef;
	public bool m_IsLastSection;
	public List<GameObject> m_Characters = new List<GameObject>();
	
	public Dictionary<int, List<Transform>> subNodes = new Dictionary<int,List<Transform>>();

	public List<Transform> orderedTrans { get; private set; }

	public int orderedTransCount
	{
		get { return orderedTrans != null ? orderedTrans.Count : 0 ; }
	}
	
	int m_StartNode; // optimisation - this is a transition node to show during a transition
	HashSet<Transform> m_VisibleTransforms;
	Dictionary<Transform, MapNode> m_VisibleNodes;

	void EnableLevelSpecificCharacters(int baseLevelIndex)
	{
		bool bEnable = Game.Get.selected.firstLevelIndexInSet == baseLevelIndex;
		UIGlobal.setActiveSafe( m_MainChef, bEnable );
	}
	
	List<Transform> CalcOrderedPoints(bool includeSubNodes = false)
	{
		if( m_MapPoints == null ) { return null; }
		
		List<Transform> output = new List<Transform>( m_MapPoints.childCount );
		foreach (Transform child in m_MapPoints)
		{
			output.Add(child);	
		}
		
		output.Sort (delegate(Transform a, Transform b) { return string.Compare(a.name, b.name); });

		// if sub nodes are not to be included, remove them
		if( !includeSubNodes )
		{
			// Put the subnodes (names not ending in a digit, 'v' or 'V') into the list
			int nNodeLevel = -1;//start before 0 because the first node will increment when hit
			foreach(Transform nextNode in output)
			{
				if	(  (nextNode.name[nextNode.name.Length-1] < '0') 
				    || (nextNode.name[nextNode.name.Length-1] > '9') )
				{
					if (nextNode.name[nextNode.name.Length-1] != 'v' 
					    && nextNode.name[nextNode.name.Length-1] != 'V') 
					{
						if( !subNodes.ContainsKey(nNodeLevel) ) 
						{ 
							subNodes.Add(nNodeLevel, new List<Transform>()); 
						}
						
						subNodes[nNodeLevel].Add(nextNode);
						continue;
					}
				}
				++nNodeLevel;
			}
			
			foreach( List<Transform> tList in subNodes.Values )
			{
				foreach( Transform t in tList )
				{
					output.Remove( t );	
				}
			}		
		}

		return output;
	}

	public void SetNodes( int nNode )
	{
		PuzzleLevelGame pLevel = Game.Get.puzzleLevelGame;

		// check if we need to show level-specific characters
		EnableLevelSpecificCharacters( pLevel.GetNodeLevelIndex( nNode ) );

		orderedTrans = CalcOrderedPoints( false );
		if( orderedTrans == null ) { return; }
		m_StartNode = nNode;
		m_VisibleTransforms = new HashSet<Transform>();
		m_VisibleNodes = new Dictionary<Transform, MapNode>();

		// This polls every 0.5 s. Each call to SetNodes starts another repeating invoke, and none
		// is cancelled here.
		InvokeRepeating( "UpdateNodeVisibility", 0, 0.5f );
	}

	public void UpdateNodeVisibility()
	{
		if ( Map.Get == null ) { return; }

		PuzzleLevelGame pLevel = Game.Get.puzzleLevelGame;

		Map.ui ui = Map.Get.m_UI;

		int nNode = m_StartNode;
		// orderedTrans[i] corresponds to map node m_StartNode + i. The loop stops at the first
		// invalid node.
		for( int i = 0; i < orderedTrans.Count; ++i )
		{
			Transform t = orderedTrans[i];
			if( !pLevel.IsNodeValid( nNode ) ) { break; }

			// if the node is visible on screen, spawn it
			if( Map.Get.IsTransformOnScreen( t ) )
			{
				// The visible set prevents spawning the same node twice while it stays on screen.
				if( !m_VisibleTransforms.Contains( t ) )
				{
					// Clear X and Y rotation from the nodes, keeping Z.
					t.localRotation = Quaternion.Euler( 0, 0, t.localRotation.eulerAngles.z );
					int nLevelNumber = pLevel.GetNodeLevelIndex( nNode );
					// A negative level number marks a viral gate. It is passed as a positive value
					// with viralGate set.
					if (nLevelNumber >= 0)
					{
						AddNode( ui.m_MapButton, nLevelNumber, false, t );
					}
					else
					{
						AddNode( ui.m_MapButton, -nLevelNumber, true, t );
					}

					m_VisibleTransforms.Add( t );
				}
			}
			else
			{
				// A node that leaves the screen is returned to the pool and forgotten, so it
				// respawns when it comes back on screen.
				m_VisibleTransforms.Remove( t );
				MapNode mapNode = null;

				if( m_VisibleNodes.TryGetValue( t, out mapNode ) ) 
				{ 
					mapNode.ReturnToPool();
				}

				m_VisibleNodes.Remove( t );
			}

			nNode++;
		}
	}

	void AddNode( GameObject prefab, int nLevel, bool viralGate, Transform t )
	{
		// get a node from the pool for this transform
		MapNode node = Map.Get.GetMapNodeFromPool( prefab, t );
		node.transform.rotation = Quaternion.identity;

		// record it as a visible node
		MapNode script = node.GetComponent<MapNode>();
		// Add throws on a duplicate key. This relies on the visible set guarding against spawning
		// a node twice.
		m_VisibleNodes.Add( t, script );

		script.Set( nLevel, viralGate, true );
	}
	
	public void SetNodeState(int indexInSet, MapNode.eState nodeState)
	{
		// Out-of-range indices and nodes that are not currently spawned are ignored.
		if (orderedTrans != null && indexInSet < orderedTrans.Count && indexInSet >= 0)
		{
			MapNode mapNode = null;
			var trans = orderedTrans[indexInSet];
			if( m_VisibleNodes.TryGetValue( trans, out mapNode ) )
			{
				if (mapNode != null)
				{
					mapNode.SetState(nodeState);
				}
			}
		}
	}
}
