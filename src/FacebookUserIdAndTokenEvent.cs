/// <summary>
/// Raised when the Facebook user id and access token become known.
/// </summary>
public class FacebookUserIdAndTokenEvent : ZGameEvent
{
	public FacebookUserIdAndTokenEvent(string sUserId, string sToken)
	{
		UserId = sUserId;
		Token = sToken;
	}

	public string UserId { get; private set; }
	public string Token { get; private set; }
}
