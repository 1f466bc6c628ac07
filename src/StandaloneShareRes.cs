/// <summary>
/// Counts the things a player did that the share prompts ask for (color bombs used...), kept in
/// the local save.
/// </summary>
public class StandaloneShareRes
{
	public enum RequirementTypes
	{
		colorbombs_used,
		double_colorbomb_used,
	}

	public static void AddRequirementValue(RequirementTypes eType, int nAdd)
	{
		LocalSaveData.addInt("StandaloneShare_" + eType, nAdd);
	}
}
