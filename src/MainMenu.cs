using UnityEngine;

/// <summary>
/// This is part of the title scene, in webbuild it handles
/// the title animation when we're entering or leaving the 
/// game, but not when we go back and fourth between the 
/// menu and the game. It's a bit hacky, but it works for 
/// these purposes.
/// </summary>
public class MainMenu : MonoBehaviour {
    public GameObject m_TitleAnim;

    /// <summary>
    /// The listeners are subscribed only while enabled, so title events received while this object
    /// is disabled leave the animation as it is.
    /// </summary>
    void OnEnable () {
        ZEventSystem.AddListener<TitleToPhotoBoothEvent>(OnTitleToPhotoBoothEvent);
        ZEventSystem.AddListener<PhotoBoothToTitleEvent>(OnPhotoBoothToTitleEvent);
    }

    void OnDisable () {
        ZEventSystem.RemoveListener<TitleToPhotoBoothEvent>(OnTitleToPhotoBoothEvent);
        ZEventSystem.RemoveListener<PhotoBoothToTitleEvent>(OnPhotoBoothToTitleEvent);
    }

    void OnTitleToPhotoBoothEvent(TitleToPhotoBoothEvent e) {
        if (m_TitleAnim != null) {
            m_TitleAnim.SetActive(false);
        }
    }

    void OnPhotoBoothToTitleEvent(PhotoBoothToTitleEvent e) {
        if (m_TitleAnim != null) {
            m_TitleAnim.SetActive(true);
        }
    }

}
