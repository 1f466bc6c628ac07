/*
 * Runs the ask-friends-for-help flow as a coroutine. It logs that the request popup was shown,
 * shows it, and waits each frame until a button click ends the flow. Clicks arrive as
 * UIMessageEvents. The help button hides the popup and starts a second coroutine on the manager,
 * which logs the player in if needed and then opens the invite-friends popup with a prepared help
 * request. The flow ends on cancel, back, or once the invite popup is gone, and the listener is
 * then removed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

class PuzzleSharingRequestHelper
{
    private ZEventBank m_EventBank = null;
    private bool m_Done;
    
    public IEnumerator crShowRequestPopup()
    {
        // The listener is registered before the popup appears, so clicks on it reach
        // ProcessMessage.
        m_EventBank = new ZEventBank( ZEventBank.Listener<UIMessageEvent>(OnUIMessageEvent)
									);
        
        m_Done = false;

        int nLevelIndex = Game.Get.selected.levelIndex;
        const string EVENT_AREA = "Engagement";
        const string EVENT_GROUP = "PuzzleSharing";
        const string EVENT_TYPE = "SurfaceRequestHelp";

        // levelIndex is zero-based, so the level is logged as levelIndex + 1.
        Analytics.LogEventUP(EVENT_AREA, EVENT_GROUP, null, EVENT_TYPE, new SOList {{ "Level", nLevelIndex + 1 }});
        
        string sPopup = PuzzleSharingManager.get.m_config.requestHelpPopup;
        ShowPopup(Resources.Load(sPopup) as GameObject);
        
        // Keeps yielding one frame at a time until a handler sets m_Done.
        while(!m_Done)
            yield return null;

        m_EventBank.RemoveAll();
    }

    private void OnUIMessageEvent(UIMessageEvent e)
    {
        ProcessMessage(e.buttonZ.m_ClickCommand, e);
    }

    private void ProcessMessage(string sMsg, UIMessageEvent e)
    {
        switch (sMsg)
        {
            case "request_puzzle_help":
                // Does not set m_Done; crTryRequestHelp sets it once the invite popup closes.
                HidePopup();
                // Runs on the manager because StartCoroutine needs a MonoBehaviour and this class
                // is not one.
                PuzzleSharingManager.get.StartCoroutine(crTryRequestHelp());
                break;

            case "backbutton":
                HidePopup();
                m_Done = true;
                break;

            case "cancel_puzzle_help":
                HidePopup();
                m_Done = true;
                break;

            case "cancel invite friends":
                HidePopup();
                m_Done = true;
                break;
        }
    }

    private IEnumerator crTryRequestHelp()
    {
        // If the player is not logged in, a low-memory device switches to the login state and
        // marks the help popup to reopen on the map. Other devices log in in place and wait for
        // that to finish.
        if (!zCurrentUser.instance.isLoggedIn())
        {
            if (zApplication.isLowMemoryDevice)
            {
                UIGlobal.instance.m_RequirePopupOnReturnToMap = UIGlobal.RequiredPopupTypes.puzzlesharing_requesthelp;
                ZEventSystem.Raise(new GameRequestStateEvent(Game.eStates.login, Game.eStates.map));
            }
            else
            {
                using (var loginHelper = new UIShare.LoginHelper())
                {
                    yield return PuzzleSharingManager.get.StartCoroutine(loginHelper.Login());
                }
            }
        }

        // If login did not succeed, the else branch shows the request popup again and m_Done stays
        // false, so the outer loop waits for another click.
        if (zCurrentUser.instance.isLoggedIn())
        {
            GameObject askFriendsPopup = ShowPopup(Resources.Load(PuzzleSharingManager.get.m_config.askFriendsPopup) as GameObject);
            if (askFriendsPopup != null)
            {
                UIInviteFriends scriptFriendsInvite = askFriendsPopup.GetComponentInChildren<UIInviteFriends>();
                if(scriptFriendsInvite != null)
                {
                    int nLevelIndex = Game.Get.selected.levelIndex;
                    const string EVENT_AREA = "Engagement";
                    const string EVENT_GROUP = "PuzzleSharing";
                    const string EVENT_TYPE = "LaunchRequests";

                    Analytics.LogEventUP(EVENT_AREA, EVENT_GROUP, null, EVENT_TYPE, new SOList {{ "Level", nLevelIndex + 1 }});

                    askFriendsPopup.SetActive(true);

                    var request = new CustomAppRequest();
                    // The request carries the one-based level number.
                    PuzzleSharingManager.BuildPuzzleHelpRequest(request, nLevelIndex + 1);
                    scriptFriendsInvite.SetupCustom(request);
                }

                // Waits until the popup is destroyed, which Unity's null comparison on GameObject
                // detects.
                while(askFriendsPopup != null)
                    yield return null;

                m_Done = true;
            }
            else
            {
                // The invite popup could not be shown, so the flow ends.
                m_Done = true;
            }
        }
        else
        {
            string sPopup = PuzzleSharingManager.get.m_config.requestHelpPopup;
            ShowPopup(Resources.Load(sPopup) as GameObject);
        }
    }

    /// <summary>
    /// Returns null when the prefab is missing or the dialog cannot be created. Otherwise it pushes
    /// the popup on the UI stack and briefly disables the back button for 0.3 seconds.
    /// </summary>
    public GameObject ShowPopup(GameObject prefab)
    {
        if (prefab == null)
        {
            return null;
        }
        GameObject popup = UIGlobal.instance.showModalDialog(prefab);
        if (popup == null)
        {
            return null;
        }
        UIGlobal.instance.pushPopup(popup);
        UIGlobal.instance.disableBackbutton(0.3f);
        return popup;
    }

    public void HidePopup()
    {
        // Removes whichever popup is on top of the stack, which may not be one this class showed.
        GameObject popup = UIGlobal.instance.topPopup();
        UIGlobal.instance.removeModalDialog(popup);
        UIGlobal.instance.popPopup();
    }
}
