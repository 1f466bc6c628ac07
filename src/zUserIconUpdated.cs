/// <summary>
/// Raised when a user's icon (e.g. a friend's Facebook picture) has been loaded or changed.
/// </summary>
public class zUserIconUpdated : ZGameEvent
{
	public zUserIconUpdated(zUser oUser)
	{
		m_User = oUser;
	}

	public zUser m_User { get; private set; }
}
