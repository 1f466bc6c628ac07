using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One level as designed: the board map (rows of piece set IDs), the moves or time, the goals and
/// the objects placed on the board. Loaded from Resources as a ScriptableObject.
/// </summary>
public class PuzzleLevel : ScriptableObject
{
	public class MatchBuilder
	{
		/// <summary>Why pieces are being dealt; setup and shuffle deal with no ready-made matches.</summary>
		public enum eTypes
		{
			fill,
			setup,
			shuffle,
		}
	}

	[Serializable]
	public class CollectibleRequirement
	{
		public enum CTypes
		{
			None,
			CustomerOrder,
			Jelly,
			Frosting,
			Egg,
			Climber,
			BuildPath,
			Decorate,
			BoardReveal,
			Boss,
			SousChef,
		}

		/// <summary>One order within the requirement: how many of what, for whom.</summary>
		[Serializable]
		public class SubRequirement
		{
			/// <summary>Pieces of this piece set count (customer orders); empty for board goals.</summary>
			public string m_PieceSetID;
			public int m_Count = 1;
			public CharacterType m_Character = CharacterType.None;
			public CustomerTypes m_OtherCustomerType = CustomerTypes.None;
			/// <summary>Where the view scrolls when this order is done.</summary>
			public string m_ScrollView;

			/// <summary>The piece prefabs that count for this order.</summary>
			public List<GameObject> prefabList
			{
				get
				{
					List<GameObject> l = new List<GameObject>();
					PuzzleLevelData pld = (Puzzle.get != null) ? Puzzle.get.puzzleLevelData : null;
					PuzzlePieceSet set = (pld != null) ? pld.FindSet(m_PieceSetID) : null;
					if (set != null)
						foreach (PuzzlePieceSet.WeightedPiece wp in set.m_Pieces)
							if (wp.m_Prefab != null)
								l.Add(wp.m_Prefab);
					return l;
				}
			}
		}

		public CTypes m_Type;
		public List<SubRequirement> m_Requirements = new List<SubRequirement>();
		/// <summary>Orders worked on at once.</summary>
		public int m_ActiveCount = 1;
		public int m_Required;

		/// <summary>The number of customers (orders) this requirement brings.</summary>
		public int combinedCustomers { get { return m_Type == CTypes.CustomerOrder ? m_Requirements.Count : 0; } }
	}

	[Serializable]
	public class CustomConfig
	{
		public bool m_OverrideSplashBonus;
		public PuzzleLevelGameRes.SplashBonusConfig m_SplashBonus;
		public bool m_OverrideCascadeLimit;
		public PuzzleLevelGameRes.CascadeLimit m_CascadeLimit;
	}

	[Serializable]
	public class BossData
	{
		public bool m_UseBossOnThisLevel;
		public int m_BossThrowCount = 1;
		public int m_BossThrowStages = 2;
		public bool m_OverrideConfig;
		public PuzzleLevelGameRes.BossConfig m_Config;
	}

	[Serializable]
	public class CakeData
	{
		public string m_TopLeft;
		public string m_BottomRight;
		public int m_InitialDecorationLevel;
	}

	[Serializable]
	public class PieData
	{
		public string m_TopLeft;
		public PuzzlePiece.eMatchingPieceType m_PieceType;
		public int m_Count = 3;
	}

	[Serializable]
	public class ClimberData
	{
		public string m_Bottom;
		public CharacterType m_Character = CharacterType.Unassigned;
	}

	[Serializable]
	public class ClimberIntroSpot
	{
		public string m_Coords;
		public int m_RopeLength;
		public CharacterType m_Character = CharacterType.Unassigned;
	}

	[Serializable]
	public class ClimberIntroData
	{
		public List<ClimberIntroSpot> m_IntroSpots;
	}

	[Serializable]
	public class PathFollowerIntroSpot
	{
		public string m_Coords;
		public CharacterType m_Character = CharacterType.Default;
		/// <summary>The next follower comes on together with this one.</summary>
		public bool m_CombineWithNext;
	}

	[Serializable]
	public class PathFollowerExitSpot
	{
		public string m_ExitCoords;
		public bool m_CombineWithNext;
	}

	[Serializable]
	public class PathFollowerData
	{
		public List<PathFollowerIntroSpot> m_IntroSpots;
		public List<PathFollowerExitSpot> m_ExitSpots;
	}

	[Serializable]
	public class IceBlockData
	{
		public string m_TopLeft;
		public string m_BottomRight;
		public int m_Layers = 1;
	}

	[Serializable]
	public class BoardRevealData
	{
		public BoardReveal.Type m_Type;
		public string m_TopLeft;
		public bool m_Rotated;
	}

	[Serializable]
	public class NotificationGroup
	{
		public string m_GroupType;
		public List<zLocalNotification.Notification> m_Notifications;
	}

	public string m_DisplayName;
	public string m_Objective;
	public string m_ForceHint;
	public List<int> m_StarScores = new List<int>();

	/// <summary>The board, top row first: piece set IDs split by spaces, one per column.</summary>
	public List<string> m_Map = new List<string>();
	public List<PuzzlePieceSet> m_Sets = new List<PuzzlePieceSet>();
	/// <summary>Extra spots where new pieces enter ("col,row").</summary>
	public List<string> m_Fillers = new List<string>();
	/// <summary>Spots whose pieces a shuffle leaves alone ("col,row").</summary>
	public List<string> m_NoShuffle = new List<string>();

	public int m_MoveLimit = 20;
	/// <summary>Seconds; a level with a time limit is timed.</summary>
	public int m_TimeLimit;
	public int m_ViewWidth = 9;
	public int m_ViewHeight = 9;
	public ViewControlDataSet m_ViewControl;

	public List<CollectibleRequirement> m_Collectibles = new List<CollectibleRequirement>();
	public int m_CollectibleMaxPerType = 2;
	public bool m_TakeHandBonus = true;

	public CustomConfig m_CustomConfig = new CustomConfig();
	public bool m_DisableTouchBombs;
	public bool m_DisableSplashBonus;
	public List<PuzzlePiece.eMatchingPieceType> m_ShuffleImmuneTypes = new List<PuzzlePiece.eMatchingPieceType>();

	public string m_AssistanceStyle = "default";
	public float m_AssistanceBias;
	public int m_AssistanceFailCount = 3;

	public BossData m_BossData;
	public List<CakeData> m_Cakes;
	public List<PieData> m_Pies;
	public List<ClimberData> m_Climbers;
	public ClimberIntroData m_ClimberIntroData = new ClimberIntroData();
	public PathFollowerData m_PathFollowerData;
	public List<IceBlockData> m_IceBlocks;
	public List<BoardRevealData> m_BoardReveals;
	public List<Transport> m_Transports = new List<Transport>();
	public List<NotificationGroup> m_AsCurrentNotificationGroupList = new List<NotificationGroup>();
	public List<string> m_Tags = new List<string>();

	public bool isTimed { get { return m_TimeLimit > 0; } }

	/// <summary>The resource path the level was loaded from.</summary>
	public string xmlBundleName { get { return name; } }

	public int rows { get { return m_Map.Count; } }

	public int cols
	{
		get
		{
			int n = 0;
			foreach (string sRow in m_Map)
				n = Mathf.Max(n, SplitRow(sRow).Length);
			return n;
		}
	}

	public static string[] SplitRow(string sRow)
	{
		return (sRow ?? string.Empty).Split(new char[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries);
	}

	/// <summary>The piece set ID of a cell, or null past the end of its row.</summary>
	public string GetSetID(CRPair cr)
	{
		if (cr.row < 0 || cr.row >= m_Map.Count)
			return null;
		string[] ids = SplitRow(m_Map[cr.row]);
		return (cr.col >= 0 && cr.col < ids.Length) ? ids[cr.col] : null;
	}
}
