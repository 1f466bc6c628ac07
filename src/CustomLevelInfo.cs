/*
 * Holds one level's entry in a custom level progression. Some fields are read from or written to
 * JSON tables, and the rest are filled in at runtime from the loaded puzzle. The required-levels
 * text is turned into zero-based indexes by CustomLevelProgression.BuildRequiredLevels.
 */
using LitJson;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class CustomLevelInfo
{
    public int levelIndex {get; set;}
	public string levelPath;

	public string displayName {get; set;}
	public string objective {get; set;}
	public string forcehint {get; set;}

    public PuzzleLevel.CollectibleRequirement.CTypes type {get; set;}
    public int customerCount {get; set;}

	public List<int> starScores {get; set;}

	public string requiredLevels;
	public bool requireAny;
	
	// runtime
	public List<int> requiredLevelList {get; set;}
	
	/// <summary>
	/// Keys missing from the table leave the current values untouched. The index list is rebuilt
	/// only when requiredLevels is present.
	/// </summary>
	public void FromJSON(Hashtable table)
	{
		JSONHelper.TryGetString(table, "levelPath", ref levelPath);
		JSONHelper.TryGetBool(table, "requireAny", ref requireAny);

		string sRequiredLevels = null;
		if(JSONHelper.TryGetString(table, "requiredLevels", ref sRequiredLevels))
		{
			requiredLevels = sRequiredLevels;
			requiredLevelList = new List<int>();
			CustomLevelProgression.BuildRequiredLevels(sRequiredLevels, requiredLevelList);
		}
	}

	public void ToJSON(Hashtable table)
	{
		table["levelPath"] = levelPath;
		table["requireAny"] = requireAny;
		table["requiredLevels"] = requiredLevels;
	}
}
