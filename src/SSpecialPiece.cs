using UnityEngine;

/// <summary>
/// A special piece to create from a match: its type, where it goes and the prefabs it is built
/// from.
/// </summary>
public struct SSpecialPiece
{
	public PuzzlePieceMod.eTypes modType;
	public PuzzlePiece.eMatchingPieceType ePieceType;
	public CRPair crTarget;
	public PuzzlePiece ppPrefab;
	public GameObject spPrefab;
	public PuzzlePiece ppCreated;
	/// <summary>Made from special pieces merging (the super bomb); it replaces them too.</summary>
	public bool bMergeSpecialPieces;
	/// <summary>Fires as soon as it is made.</summary>
	public bool bInstantTrigger;
}
