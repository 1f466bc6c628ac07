/*
 * Copies the shared mesh and material of a source piece graphic onto every renderer in m_Meshes,
 * so one object can show whichever piece look is asked for. The overloads narrow a piece type, a
 * prefab or a renderer down to one MeshRenderer, and a null at the prefab or renderer stage clears
 * the targets. OnDisable clears all targets.
 */
using UnityEngine;
using System.Collections.Generic;

public class ReplacePieceMesh : MonoBehaviour
{
	public List<MeshRenderer>	m_Meshes;

	void OnDisable()
	{
		ClearMeshes();
	}

	public void ReplaceMesh( PuzzlePiece.eMatchingPieceType ePieceType, PuzzlePieceMod.eTypes eType )
	{
		// When the level resources have no settings for this pairing, the current meshes are left
		// as they are rather than cleared.
		PuzzleLevelGameRes.PieceSettings pieceSettings = Puzzle.get.puzzleLevelGameRes.m_PieceInfo.GetSettings( ePieceType, eType );
		if (pieceSettings == null)
		{
			return;
		}

		ReplaceMesh( pieceSettings.m_PieceGFX	);
	}
	public void ReplaceMesh( GameObject		go )
	{
		if (go == null)
		{
			ReplaceMesh((MeshRenderer)null );
			return;
		}

		ReplaceMesh( go.GetComponent<MeshRenderer>() );
	}

	public void	ReplaceMesh( MeshRenderer	source )
	{
		for (int i=0; i<m_Meshes.Count; ++i)
		{
			SetupMesh( i, source );
		}
	}


	void SetupMesh( int nIndex, MeshRenderer source )
	{
		ClearMesh( nIndex );

		// Unassigned list entries are skipped.
		if (m_Meshes[nIndex])
		{
			MeshFilter	mfThis = m_Meshes[nIndex].GetComponent<MeshFilter>();

			if (source == null)
			{
				m_Meshes[nIndex].sharedMaterial = null;
				mfThis.mesh = null;
			}
			else
			{
				m_Meshes[nIndex].sharedMaterial = source.sharedMaterial;

				MeshFilter	mf = source.GetComponent<MeshFilter>();
				mfThis.mesh = mf.sharedMesh;
			}
		}
	}


	void ClearMeshes()
	{
		for (int i=0; i<m_Meshes.Count; ++i)
		{
			ClearMesh( i );
		}
	}
	void ClearMesh( int nIndex )
	{
		if (m_Meshes[nIndex])
		{
			m_Meshes[nIndex].sharedMaterial = null;
			m_Meshes[nIndex].GetComponent<MeshFilter>().mesh = null;
		}
	}
}
