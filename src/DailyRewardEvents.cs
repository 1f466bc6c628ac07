/// <summary>
/// Raised on daily reward changes.
/// </summary>
public class DailyRewardEvents : ZGameEvent
{
}
