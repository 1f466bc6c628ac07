/// <summary>
/// Names passed to LogEventUP as its category, category name and event name.
/// </summary>
public partial class Analytics
{
	public static class _EventCategories
	{
		public const string Engagement = "Engagement";
		public const string PuzzleRating = "PuzzleRating";
	}

	public static class _EventCategoryNames
	{
		public const string DailyRewards = "DailyRewards";
		public const string Level = "Level";
		public const string Quest = "Quest";
		public const string Replay = "Replay";
	}

	public static class _EventNames
	{
		public const string Collect = "Collect";
		public const string Rating = "Rating";
		public const string Start = "Start";
	}
}
