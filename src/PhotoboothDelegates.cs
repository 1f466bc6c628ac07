/*
 * Defines two event payloads. One carries how the photobooth finished; the other carries a user
 * and a bool flag when a default head is chosen.
 */
using UnityEngine;

public class PhotoboothDoneEvent : ZGameEvent
{
    public enum Result 
    {
        None = -1, 
        Changed = 0,
        ReturnToTitle = 1,
        DeleteRequested = 2,
        Accepted = 3
    }

    public Result m_eResult;
    public PhotoboothDoneEvent(Result eResult)
    {
        m_eResult = eResult;
    }
}

public class PhotoboothChoseDefaultHeadEvent : ZGameEvent
{
    public zUser m_User;
    public bool m_FacebookFriends;
    public PhotoboothChoseDefaultHeadEvent(zUser user, bool bFacebookFriends)
    {
        m_User = user;
        m_FacebookFriends = bFacebookFriends;
    }
}
