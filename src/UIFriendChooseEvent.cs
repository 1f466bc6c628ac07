/// <summary>
/// Raised when the player picks a (social network) friend in a friend chooser.
/// </summary>
public class UIFriendChooseEvent : ZGameEvent
{
	public UIFriendChooseEvent(zUser user)
	{
		User = user;
	}

	public zUser User { get; private set; }
}
