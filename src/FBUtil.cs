/// <summary>
/// Shared constants for the friend and gift data: the date text format of stored and requested
/// dates, and time units.
/// </summary>
public static class FBUtil
{
	public const int HOURS_IN_A_DAY = 24;

	private const string DATE_FORMAT = "yyyy-MM-dd HH:mm:ss";

	public static string GetDateFormat()
	{
		return DATE_FORMAT;
	}
}
