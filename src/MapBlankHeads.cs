using UnityEngine;

/// <summary>
/// Shows placeholder heads until the player has enough plain local friends (friends who play no
/// cutscene character).
/// </summary>
public class MapBlankHeads : MapFriendOverride {
    public GameObject m_BlankGroup;
    public GameObject m_NormalGroup;

    public int m_LocalFriendsRequiredForNormal;

    void Start() {
        // count how many local friends do not have characters equipped
        int nFriendsNoCharacter = 0;
        foreach(zUser friend in zCurrentUser.instance.getLocalFriends()) {
            if(friend.getString("CutsceneCharacterType", "None", UserDataStore.LocalAndServer).Equals("None")) {
                nFriendsNoCharacter++;
            }
        }

        // Both the config switch and a friend count below the threshold are needed for the blank
        // group.
        m_IsOveridden = GameConfig.getValue("ShowMapBlankHeads", true) && nFriendsNoCharacter < m_LocalFriendsRequiredForNormal;

        m_BlankGroup.SetActive(m_IsOveridden);
        m_NormalGroup.SetActive(!m_IsOveridden);
    }

    public override void FriendOverrideClicked() {
        UIButtonZ buttonZ = new UIButtonZ();
        buttonZ.m_ClickCommand = "showlocalfriendslist";
        ZEventSystem.Raise(new UIMessageEvent(buttonZ));
    }
}
