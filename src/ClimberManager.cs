/*
 * Builds the ropes from the level's intro spots, then the climbers from the level data. Each
 * climber is linked to the rope in its column and placed on the board without an intro.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

public class ClimberManager
{
	public List<Climber> climbers;
	public List<ClimberRope> ropes;

	/// <summary>
	/// Ropes are built before climbers because BuildClimber looks up a rope by column.
	/// </summary>
	public List<Climber> BuildAll(PuzzleLevel.ClimberIntroData climberIntroData, List<PuzzleLevel.ClimberData> climberDataList)
	{
		ropes = new List<ClimberRope>();

		if (climberIntroData.m_IntroSpots != null)
		{
			foreach (var introSpot in climberIntroData.m_IntroSpots)
			{
				BuildRope(introSpot);
			}
		}

		climbers = new List<Climber>();

		// With no climber data, the ropes are still built and an empty climber list is returned.
		if (climberDataList == null || climberDataList.Count == 0)
			return climbers;

		foreach (PuzzleLevel.ClimberData cd in climberDataList)
		{
			Climber c = BuildClimber(new CRPair(cd.m_Bottom), cd.m_Character);
			c.AddToBoard(false);
		}

		return climbers;
	}

	/// <summary>
	/// Appends to climbers, so BuildAll must have created that list before this is called on its
	/// own.
	/// </summary>
	public Climber BuildClimber(CRPair crBottom, CharacterType character)
	{
		CommonLevelSetRes.ePrefabTypes prefabId = CommonLevelSetRes.ePrefabTypes.Climber;

		GameObject prefab = Game.Get.levelSetPrefabs.getPrefab(prefabId);
		GameObject go = Prefabber.Build(prefab, Puzzle.get.transform, true);
		if (character != CharacterType.Unassigned)
		{
			FriendBuilder fb = go.GetComponentInChildren<FriendBuilder>();
			fb.m_CutsceneCharacterType = character;
		}
		Climber c = go.GetComponent<Climber>();

		ClimberRope rope = null;
		// The first rope in the same column wins; with no match the climber gets rope length 0.
		foreach (ClimberRope r in ropes)
		{
			if (crBottom.col == r.coords.col)
			{
				rope = r;
				break;
			}
		}

		c.Setup(crBottom, rope);
		climbers.Add(c);

		return c;
	}

	private ClimberRope BuildRope(PuzzleLevel.ClimberIntroSpot introSpot)
	{
		CommonLevelSetRes.ePrefabTypes prefabId = CommonLevelSetRes.ePrefabTypes.ClimberRope;

		GameObject prefab = Game.Get.levelSetPrefabs.getPrefab(prefabId);
		GameObject go = Prefabber.Build(prefab, Puzzle.get.transform, true);
		ClimberRope rope = go.GetComponent<ClimberRope>();

		rope.SetLength(introSpot.m_RopeLength);

		CRPair bottom = new CRPair(introSpot.m_Coords);
		CRPair crOffset = CRPair.GetRelative(CRPair.eRelatives.top);
		BoardSpot bs = Puzzle.get.GetBoardSpot(bottom + crOffset);
		// Moves the rope up until the next spot is missing or off board, so it sits at the topmost
		// on-board spot of its column.
		while (bs != null && !bs.offBoard)
		{
			bottom += crOffset;
			bs = Puzzle.get.GetBoardSpot(bottom + crOffset);
		}

		rope.transform.localPosition = Puzzle.get.GetBoardSpot(bottom).localPosition;
		rope.coords = bottom;
		ropes.Add(rope);

		return rope;
	}
}
