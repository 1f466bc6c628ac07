/*
 * Holds tunable score values for piece creation, special-piece bonuses and collectibles, in a
 * resource loaded on first access through Get. GetCreationPoints and GetBaseScore look up fixed
 * values per piece mod type, while CalcModBonusPoints derives a bonus from how many pieces an
 * effect destroyed.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ScoreRes : SimpleRes<ScoreRes> 
{
	[Serializable]
	public class ModScore
	{
		public PuzzlePieceMod.eTypes	m_Type;
		public int						m_Score;
	}

	public List<ModScore>	m_BaseScores;
	public int			m_ExtraPiece				= 20;
	public int			m_TouchBombTrigger			= 10;
	public int			m_RowClearCreation			= 120;
	public int			m_BombCreation				= 120;
	public int			m_ColorBombCreation			= 200;
	public int			m_TouchBombCreation			= 175;
	public int			m_SuperBombCreation			= 50000;
	public int			m_EggCollect				= 250;
	public int			m_CakeCollect				= 1000;
	public int			m_PathFinished				= 750;
	public int			m_FrostedSquare				= 100;
	public int			m_MovesLeftReward			= 500;
	public int			m_RowColFirstPieceDestroyed	= 10;
	public int			m_ColorBombPieceDestroyed	= 20;
	public int			m_CustomerOrderMultiplier	= 2;



	public static ScoreRes			Get
	{
		get
		{	
			if (instance == null) 
			{
				LoadInstance("ScoreRes");
			}

			return instance;
		}
	}

	/// <summary>
	/// Types not listed, including the fat, triple and combined clears, score 0 on creation.
	/// </summary>
	public int		GetCreationPoints( PuzzlePieceMod.eTypes type )
	{
		switch (type)
		{
			case PuzzlePieceMod.eTypes.RowClear:
			case PuzzlePieceMod.eTypes.ColumnClear:			return m_RowClearCreation;
			case PuzzlePieceMod.eTypes.Bomb:				return m_BombCreation;
			case PuzzlePieceMod.eTypes.ColorBomb:			return m_ColorBombCreation;
			case PuzzlePieceMod.eTypes.TouchAIBomb:			return m_TouchBombCreation;
		}
		
		return 0;
	}

	public int		CalcModBonusPoints( PuzzlePieceMod.eTypes type, int count )
	{
		int		score	= 0;

		// Line clears share one formula, (first + first/2 × m) × 2 × m, with first =
		// m_RowColFirstPieceDestroyed; only the way m is derived from count differs. Unlisted
		// types give 0.
		switch (type)
		{
			case PuzzlePieceMod.eTypes.RowAndColumnClear:
			{
				// The extra halving means count = 9 gives m = 2 and 80 points, the same as a plain
				// clear of 5.
				int		multiplier		= ((count-1)/2)/2;
				score			= ( m_RowColFirstPieceDestroyed + m_RowColFirstPieceDestroyed/2 * multiplier ) * 2 * multiplier;
			} break;

			case PuzzlePieceMod.eTypes.RowClear:
			case PuzzlePieceMod.eTypes.ColumnClear:
			{
				// Example with first = 10 and count = 5: m = 2, so score = (10 + 5×2) × 2 × 2 =
				// 80; a count of 1 or 2 gives m = 0 and no bonus.
				int		multiplier		= (count-1)/2;
				score			= ( m_RowColFirstPieceDestroyed + m_RowColFirstPieceDestroyed/2 * multiplier ) * 2 * multiplier;
			} break;


			case PuzzlePieceMod.eTypes.FatRowClear:
			case PuzzlePieceMod.eTypes.FatColumnClear:
			{
				int		multiplier		= (count-1) / 2 / (m_RowColFirstPieceDestroyed/2);
				score			= ( m_RowColFirstPieceDestroyed + m_RowColFirstPieceDestroyed/2 * multiplier ) * 2 * multiplier;
			} break;

			case PuzzlePieceMod.eTypes.FatRowAndColumnClear:
			{
				int		multiplier		= (count-1) / 2 / 10;
				score			= ( m_RowColFirstPieceDestroyed + m_RowColFirstPieceDestroyed/2 * multiplier ) * 2 * multiplier;
			} break;


			case PuzzlePieceMod.eTypes.TripleRowClear:
			case PuzzlePieceMod.eTypes.TripleColumnClear:
			{
				int		multiplier		= (count-1) / 2 / 3;
				score			= ( m_RowColFirstPieceDestroyed + m_RowColFirstPieceDestroyed/2 * multiplier ) * 2 * multiplier;
			} break;

			case PuzzlePieceMod.eTypes.ColorBomb:
			// Parsed as (rate × count) − 1: with the default 20 and count = 5 the result is 99.
			case PuzzlePieceMod.eTypes.ReplaceColorBomb:		score	= m_ColorBombPieceDestroyed * count - 1;	break;
		}

		return score;
	}

	public int		GetBaseScore( PuzzlePiece pp )
	{
		// Pieces without a special mod, and mods absent from m_BaseScores, score 10; the first
		// matching entry wins.
		if (pp.specialPieceLogicMod != null)
		{
			foreach ( ModScore modScore in m_BaseScores )
			{
				if (modScore.m_Type == pp.specialPieceLogicMod.m_Type)
				{
					return modScore.m_Score;
				}
			}
		}

		return 10;
	}
}
