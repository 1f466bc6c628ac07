/*
 * Shows a guest head selection menu and turns its button clicks into a
 * GuestSelectionFinishedEvent. ShowMenu builds the menu and subscribes to UI messages. HideMenu
 * destroys the menu and unsubscribes, so each ShowMenu should be paired with a HideMenu.
 */
using UnityEngine;

public class GuestSelectionFinishedEvent : ZGameEvent
{
    public GuestSelectionFinishedEvent(bool bSuccess, string sSelection = null)
    {
        success = bSuccess;
        selection = sSelection;
    }

    public bool success { get; private set; }
    public string selection { get; private set; }
}

public class GuestSelection : MonoBehaviour
{
    public GameObject m_GuestSelectionPrefab;
    GameObject m_guestSelectionObject;

    public void ShowMenu(CharacterType type)
    {
        m_guestSelectionObject = UIPrefabber.Build(m_GuestSelectionPrefab);

        ZEventSystem.AddListener<UIMessageEvent>(OnUIMessageEvent);
        GuestSelectionManager gsm = m_guestSelectionObject.GetComponent<GuestSelectionManager>();

        if (gsm != null && gsm.m_GuestText != null)
        {
            // The heading uses a localization key ending in the character's string name.
            gsm.m_GuestText.text = Localization.Get("#Guest_Choose_Head_" + CharacterRes.GetCharacterStringFromType(type));
        }
    }
    public void HideMenu()
    {
        if (m_guestSelectionObject != null)
        {
            ZDestroy.Destroy(m_guestSelectionObject);
            m_guestSelectionObject = null;
        }
        // Unsubscribes even when no menu object exists.
        ZEventSystem.RemoveListener<UIMessageEvent>(OnUIMessageEvent);
    }

    private void OnEnable(){}

    private void OnDisable(){}

    private void OnUIMessageEvent(UIMessageEvent e)
    {
        string buttonZCommand = e.buttonZ.m_ClickCommand;
        // Clicks with no command are ignored, as are any commands other than the three below.
        if (buttonZCommand != null)
        {
            switch(buttonZCommand)
            {
                // Cancel and back both report failure with no selection. A chosen head reports
                // success and passes the button's string data as the selection.
                case "cancel":
                case "backbutton":
                    ZEventSystem.Raise(new GuestSelectionFinishedEvent(false));
                    break;
                case "head_chosen":
                    ZEventSystem.Raise(new GuestSelectionFinishedEvent(true, e.buttonZ.m_StringData));
                    break;
            }
        }
    }
}
