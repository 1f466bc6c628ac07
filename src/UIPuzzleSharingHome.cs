using UnityEngine;

public class UIPuzzleSharingHome : MonoBehaviour
{
	public GameObject m_CountGroup;
	public GameObject m_ExplanationGroup;
	public GameObject m_MessagesGroup;

	/// <summary>
	/// Signed-in users see their messages; signed-out users see the explanation. The groups are
	/// used without null checks before the check below.
	/// </summary>
	public void Setup()
	{
		// Determine if we can show the explaination or if we should show the messages
		bool showHelpedFriendsCount = PuzzleSharingManager.get.ShouldShowHelpedFriendsCount();
        m_CountGroup.SetActive(showHelpedFriendsCount);

		bool isLoggedIn = CParseWrapper.IsLoggedIn;
		m_ExplanationGroup.SetActive(!isLoggedIn);
		m_MessagesGroup.SetActive(isLoggedIn); 

		// setup our UIReceiveAppRequests here as it will handle creating all needed children
		if(m_MessagesGroup != null) {
			if(isLoggedIn) {
				//Find the UIReceiveAppRequest in the messagesGroup
				UIReceiveAppRequests messagesContent = m_MessagesGroup.GetComponentInChildren<UIReceiveAppRequests>();
				if(messagesContent != null){
					messagesContent.Setup(UIReceiveAppRequests.State.SendOrCollectGifts);
				}
			}
		}
	}

	void OnEnable()
	{
	}
}
