/*
 * A map spot that takes over from the normal friend display once the player's highest level set
 * reaches m_Level, and shows a cutscene character built by m_FriendBuilder. Taps arrive through
 * the input handling of MapFriendOverride. A tap on a still-locked character opens a modal popup,
 * and a back or cancel UI message closes it.
 */
using UnityEngine;

public class MapCutsceneCharacter : MapFriendOverride {
    public int m_Level;
    public bool m_Before;
    public ActorTouchListener m_TapComponent;
    public FriendBuilder m_FriendBuilder;
    
    public string m_PopupPrefab;

    private CharacterType m_Type;
    private bool m_Unlocked;
    private GameObject m_PopupInstance;

	void Awake () {
        LevelInfo highestMapLevel = Game.Get.progressTracking.maxLevel.levelInfo; 

        // Below the required level the node is not overridden, so the base class ignores its taps.
        if(highestMapLevel.lastLevelIndexInSet >= m_Level) {
            m_IsOveridden = true;

            m_Type = m_FriendBuilder.m_CutsceneCharacterType;

            // if in the future, this character type is not implemented, override this node to not be active
            if(!CharacterRes.Get.IsAvailable(m_Type)) {
                m_IsOveridden = false;
                gameObject.SetActive(false);
                return;
            }

            m_FriendBuilder.BuildFriend();

            m_Unlocked = zCurrentUser.instance.getBool(CharacterRes.GetUnlockedSaveDataKeyForType(m_Type), false, UserDataStore.LocalAndServer);
            if(!m_Unlocked) {
                Destroy(m_TapComponent);
            }
        } else {
            m_IsOveridden = false;
        }
	}

    public override void FriendOverrideClicked() {
        if(!m_Unlocked) {
            m_PopupInstance = UIGlobal.instance.showModalDialog((GameObject)Resources.Load(m_PopupPrefab));
            UIGlobal.instance.pushPopup(m_PopupInstance, false);
            UIMapCutsceneCharacterPopup popup = m_PopupInstance.GetComponent<UIMapCutsceneCharacterPopup>();
            popup.Setup(m_Level, m_Before, m_Type);
        }
    }

    void OnEnable() {
        // This method hides the base one, so calling the base is what keeps the MapFriendOverride
        // input listeners registered.
        base.OnEnable();
        ZEventSystem.AddListener<UIMessageEvent>(OnUIMessageEvent);
    }

    void OnDisable() {
        base.OnDisable();
        ZEventSystem.RemoveListener<UIMessageEvent>(OnUIMessageEvent);
    }

    void OnUIMessageEvent(UIMessageEvent e) {
        switch(e.buttonZ.m_ClickCommand) {
            case "backbutton":
            case "cancel":
                // Pops only if this node has opened a popup.
                if(m_PopupInstance != null) {
                    UIGlobal.instance.popPopup(true);
                }
            break;
        }
    }
}
