/*
 * Turns the named children of m_MapPoints into an ordered path and finds world positions along it.
 * CalcOrderedPoints fills the caller's list with the children sorted by name. Unless
 * includeSubNodes is set, it also moves each child whose name ends in neither a digit nor 'v'/'V'
 * into subNodes, keyed by the preceding main node's index. CalcWorldPos then walks main nodes from
 * orderedTrans, which is filled only when it is passed to CalcOrderedPoints, with any subNodes
 * between them.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class MapPath
{
	public Transform m_MapPoints;
	public List<Transform> orderedTrans = new List<Transform>();
	public Dictionary<int, List<Transform>> subNodes = new Dictionary<int,List<Transform>>();
	
	public int orderedTransCount
	{
		get { return orderedTrans != null ? orderedTrans.Count : 0 ; }
	}
	
	public void CalcOrderedPoints(List<Transform> tl, bool includeSubNodes = false)
	{
		tl.Clear();
		
		if( m_MapPoints == null ) { return; }
		
		foreach (Transform child in m_MapPoints)
		{
			tl.Add(child);	
		}
		
		tl.Sort (delegate(Transform a, Transform b) { return string.Compare(a.name, b.name); });
		
		// if sub nodes are not to be included, remove them
		if( !includeSubNodes )
		{
			subNodes.Clear();
			// Put the subnodes (names not ending in a digit, 'v' or 'V') into the list
			int nNodeLevel = -1;//start before 0 because the first node will increment when hit
			// Sub nodes sorted before any main node are filed under key -1.
			foreach(Transform nextNode in tl)
			{
				if	(  (nextNode.name[nextNode.name.Length-1] < '0') 
				    || (nextNode.name[nextNode.name.Length-1] > '9') )
				{
					if (nextNode.name[nextNode.name.Length-1] != 'v' 
					    && nextNode.name[nextNode.name.Length-1] != 'V') 
					{
						// subNodes is cleared above, so each call rebuilds it from scratch.
						if( !subNodes.ContainsKey(nNodeLevel) ) { subNodes.Add(nNodeLevel, new List<Transform>()); }
						subNodes[nNodeLevel].Add(nextNode);
						continue;
					}
				}
				++nNodeLevel;	
			}
			
			// Removal happens after the scan because the list cannot change while foreach walks
			// it.
			foreach( List<Transform> tList in subNodes.Values )
			{
				foreach( Transform t in tList )
				{
					tl.Remove( t );	
				}
			}
		}
	}
	
	public Transform getTransform(int nNode)
	{
		return AIUtils.Clamp(orderedTrans, nNode);
	}
	
	public Vector3 CalcWorldPos(float fdist, Vector3 vOffset)
	{
		// The whole part of fdist picks the main node, and the fraction is spread over that node
		// and its sub nodes.
		int nNodeIndex = (int)fdist;
		int nNextNodeIndex = nNodeIndex+1;
		
		Transform t1 = null;
		Transform t2 = null;
		
		List<Transform> subNodeList = null;
		subNodes.TryGetValue( nNodeIndex, out subNodeList );
		
		int nSubNodeCount = 0;
		if( subNodeList != null ) { nSubNodeCount = subNodeList.Count; }
		
		float fSubNodeProgress = fdist - Mathf.Floor( fdist );
		
		float nTotalNodeCount = nSubNodeCount + 1;
		// Example: fdist 2.5 with two sub nodes gives total 3 and index floor(1.5) = 1, so t1 is
		// sub node 0, t2 is sub node 1, and curve progress is 0.5.
		float nSubNodeIndex = Mathf.Floor( fSubNodeProgress * nTotalNodeCount );
		
		if( nSubNodeIndex == 0 ) { t1 = getTransform( nNodeIndex ); }
		else { t1 = subNodeList[ (int)nSubNodeIndex - 1 ]; }
		
		if( nSubNodeIndex < nSubNodeCount ) { t2 = subNodeList[ (int)nSubNodeIndex ]; }
		else { t2 = getTransform( nNextNodeIndex ); }
		
		float fCurveProgress = fSubNodeProgress * nTotalNodeCount - nSubNodeIndex;
		
		Vector3 output = AIUtils.Spline( fCurveProgress,
		                  new Vector3[] {
		                      	t1.position + vOffset,
		                      	t1.rotation * Vector3.Scale(Map.m_vTan,t1.lossyScale), 		
	                       		t2.position + vOffset,
	                       		t2.rotation * Vector3.Scale(Map.m_vTan,t2.lossyScale)
	                      		});

		return output;
	}

}
