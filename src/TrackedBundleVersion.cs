/// <summary>
/// The bundle version and identifier this build was made with (written by the build step).
/// </summary>
public static class TrackedBundleVersion
{
	public static readonly string version = "1.0";
	public static readonly string identifier = "com.publisher.example.game";
}
