using System.Collections.Generic;
using UnityEngine;


[System.Serializable]
public class ObjectiveInfo
{
	public PuzzleLevel.CollectibleRequirement.CTypes	m_Type;
	public GameObject									m_Prefab;
	public int											m_CloseAmount;
	public List<string>									m_WinMessages;
	public List<string>									m_FailMessages;
	public List<QuantityRangeStrings>					m_CloseFailMessages;

	/// <summary>
	/// True when the remaining amount is at most m_CloseAmount, unless the first collectible's live
	/// state says the goal is not near.
	/// </summary>
	public bool IsClose(int amount)
	{
		if(amount > m_CloseAmount)
			return false;

		if((Puzzle.get != null))
		{
			// Assumes the level has at least one collectible; an empty list throws here.
			Collectible subColl = Puzzle.get.puzzleLevelData.collectibleManager.collectibles[0];
			switch(m_Type)
			{
			case PuzzleLevel.CollectibleRequirement.CTypes.Egg:
			{
				// Eggs with none left visible on the board are not treated as close, whatever the
				// count.
				if(subColl.activeSubs != null && subColl.activeSubs.Count > 0 && subColl.activeSubs[0].CollectiblesVisibleOnBoard() == 0)
					return false;

				break;
			}
			case PuzzleLevel.CollectibleRequirement.CTypes.CustomerOrder:
			{
				if(subColl.activeSubs != null && subColl.activeSubs.Count > 0)
				{
					// we want this code to continue to work for levels w/o dual orders
					// so we check that there is even 2 orders, then we check if they are close
					if(subColl.activeSubs[0].left > 15 || (subColl.activeSubs.Count > 1 && subColl.activeSubs[0].left + subColl.activeSubs[1].left > 15))
						return false;
				}
				break;
			}
			default:
				break;
			}
		}
		return true;
	}
}
