/*
 * Drives a scripted cutscene that can stop partway so the player picks a face for a character, and
 * can end on a frozen, screenshotted frame offered for sharing. Animator events drive the flow:
 * "CutsceneToPhotoBooth" pauses everything and opens the photo booth, and "CutsceneEnd" or a
 * finished booth advances the StageSet. While the booth is open, event handlers chain through
 * booth, guest selection, Facebook login and friend picking back into DoPhotoboothToCutscene,
 * which saves the chosen head and resumes or leaves. Shared state such as m_User,
 * m_LastPhotoChoice and the paused-object lists must be set by earlier steps before later ones
 * read them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Cutscene : MonoBehaviour
{
    [Header("Required for all cutscenes")]
    public bool m_DoFace;
    public bool m_DoShare;
    public bool m_PlayTitleMusic;
    public StageSet m_StageSet;
    public float m_ViewAreaHeight = 2.15f;
    public GameObject m_SkipButtonPrefab;
    private GameObject m_SkipButtonPrefabInstance;
    /// <summary>
    /// Counter behind the skip button: the button is hidden while this is above zero and shown at
    /// zero or below. Start seeds it with 1 for a delayed reveal, and each DisableSkip(true) must
    /// be matched by a DisableSkip(false).
    /// </summary>
    private int m_DisableSkipCount;

    [Header("Required for face selection cutscenes")]
    public ChefBuilder m_ChefBuilder;
    public FriendBuilder m_FriendBuilder;
    public GameObject m_DefaultHeadPrefab;
    private GameObject m_DefaultHeadInstance;
    public bool m_FlipBlankHead;
    private zUser m_User;
    public GameObject m_DimPrefab;
    private GameObject m_DimObject;
    /// <summary>
    /// Every object pushed forward by MoveObjectInFrontOfDim is recorded here so MoveObjectsBack
    /// can undo exactly those moves.
    /// </summary>
    private List<GameObject> m_MovedInFrontOfDim = new List<GameObject>();
    public List<GameObject> m_InFrontOfDim;
    public Transform m_CaptionsRoot;
    public PhotoBoothLauncher m_PhotobBoothLauncher;
    public GuestSelection m_GuestSelection;
    public GameObject m_ChooseFacebookPhotoPrefab;
    private GameObject m_ChooseFacebookPhotoObject;
    public CharacterType m_Type;
    /// <summary>
    /// Set when the player skips before the photo booth; after the booth, the rest of the cutscene
    /// is then skipped instead of resumed.
    /// </summary>
    private bool m_DidSkip;
    /// <summary>
    /// Scaled Time.time at the moment of skipping, read to size the delay before the booth appears.
    /// </summary>
    private float skipStart;
    public bool m_DisableSkipBeforePhoto;
    public GameObject m_SkipCover;
    /// <summary>
    /// Objects stopped by Pause, kept so Unpause restores only what Pause changed.
    /// </summary>
    private List<ParticleSystem> m_pParticleSystems = new List<ParticleSystem>();
    private List<Animator> m_pAnimators = new List<Animator>();
    private List<AnimationScore> m_pScores = new List<AnimationScore>();
    /// <summary>
    /// How the face was chosen; written by each path that ends the booth and read by analytics and
    /// achievements.
    /// </summary>
    private PhotoBooth.PhotoChoice m_LastPhotoChoice = PhotoBooth.PhotoChoice.none;
    private bool m_bPaused;
    /// <summary>
    /// True from opening the booth until it closes and the cutscene resumes; booth-related handlers
    /// ignore events when it is false.
    /// </summary>
    private bool m_bInPhotoboothFromCutscene;
    private bool m_CutsceneEnded;
    /// <summary>
    /// Stays true after the first return from the booth, so a later skip counts as part 2 and no
    /// longer fast-forwards into the booth.
    /// </summary>
    private bool m_HasDonePhotoboothToCutscene;
    /// <summary>
    /// True when the character's unlocked flag was already saved; the booth, the blank head and the
    /// fast-forward skip are then all bypassed.
    /// </summary>
    private bool m_PhotoAlreadyChosen;

    /// <summary>
    /// Particle playback speed while paused; particles are slowed to this value rather than
    /// stopped.
    /// </summary>
    public float m_PausedParticlePlaybackSpeed;

    [Header("Required for share cutscenes")]
    public ScreenshotFrameInfo m_FrameInfo;
    public string m_ShareHeader;
    public SocialShareText m_ShareText;
    List<GameObject> m_ShareInstances = new List<GameObject>();
    ShareScreenshotHelper m_ScreenShotHelper;
    ZEventBank m_EventBank;
    /// <summary>
    /// Friend held while the overwrite dialog is open, because AcceptedOverwrite only receives a
    /// bool.
    /// </summary>
    private zUser m_SavedChosenFacebookFriend;
    /// <summary>
    /// Character that already uses the chosen Facebook friend, or None when there is no clash.
    /// </summary>
    private CharacterType m_Collision;

    void Start()
    {
        // The Chef cutscene logs the start of its first-time part 1 to analytics.
        switch (m_Type)
        {
            case CharacterType.Chef:
                {
                    Analytics.LogEventUP("FTUE", "FirstTime", "Cinema1", "Part1");
                    Analytics.TrackFTUE("Cinema1_Part1");
                }
                break;
        }
        // After the Chef cutscene, or when entered from the map, play continues to a puzzle;
        // otherwise it returns to the map.
        if (Game.Get.prevState == Game.eStates.map || m_Type == CharacterType.Chef)
        {
            m_StageSet.m_NextState = Game.eStates.puzzle;
        }
        else
        {
            m_StageSet.m_NextState = Game.eStates.map;
        }
        // The skip button starts hidden, so it never shows during the first frames of the
        // cutscene.
        m_SkipButtonPrefabInstance = UIPrefabber.Build(m_SkipButtonPrefab);
        m_SkipButtonPrefabInstance.SetActive(false);
        // When skipping is locked until after the photo, the counter stays at 0 and the button
        // stays hidden. It first appears when Unpause runs: DoCutsceneToPhotobooth raises the
        // counter to 1 and Unpause lowers it back to 0.
        if (!m_DoFace || !m_DisableSkipBeforePhoto)
        {
            // Seeding 1 makes the delayed DisableSkip(false) bring the counter to 0 and reveal the
            // button 3 seconds in.
            m_DisableSkipCount = 1;
            StartCoroutine(crDelayShowSkipButton(3f));
        }
        m_PhotoAlreadyChosen = false;
        if (m_DoFace &&
            zCurrentUser.instance.getBool(CharacterRes.GetUnlockedSaveDataKeyForType(m_Type)))
        {
            m_PhotoAlreadyChosen = true;
        }
        // A character with no chosen face gets a blank placeholder head until the booth provides
        // one.
        if (!m_PhotoAlreadyChosen)
        {
            ReplaceHeadWithPrefabCreated();
        }
        ZEventSystem.Raise(new EnterCutsceneStartTitleMusicEvent(m_PlayTitleMusic));
    }

    private IEnumerator crDelayShowSkipButton(float fDelay)
    {
        yield return new WaitForSeconds(fDelay);
        DisableSkip(false);
    }

    /// <summary>
    /// Counts nested requests: true increments and hides, false decrements and shows once nothing
    /// is holding it hidden. For example, a freeze while the counter is 0 takes it to 1 and hides
    /// the button.
    /// </summary>
    private void DisableSkip(bool bDisable)
    {
        if (bDisable)
        {
            ++m_DisableSkipCount;
            if (m_DisableSkipCount > 0 &&
                m_SkipButtonPrefabInstance.activeSelf)
            {
                m_SkipButtonPrefabInstance.SetActive(false);
            }
        }
        else
        {
            --m_DisableSkipCount;
            if (m_DisableSkipCount <= 0 &&
                !m_SkipButtonPrefabInstance.activeSelf)
            {
                m_SkipButtonPrefabInstance.SetActive(true);
            }
        }
    }

    private void ReplaceHeadWithPrefabCreated()
    {
        // Placeholder head for the body; with m_FlipBlankHead it is mirrored by negating its local
        // x scale.
        m_DefaultHeadInstance = Prefabber.Build(m_DefaultHeadPrefab);
        if (m_DefaultHeadInstance != null)
        {
            HeadBase pehHeadToReplaceWith = m_DefaultHeadInstance.GetComponent<HeadBase>();
            if (pehHeadToReplaceWith != null)
            {
                ReplaceHeadWith(pehHeadToReplaceWith);
                if (m_FlipBlankHead)
                {
                    Vector3 vector3Scale = pehHeadToReplaceWith.transform.localScale;
                    vector3Scale.x = -vector3Scale.x;
                    pehHeadToReplaceWith.transform.localScale = vector3Scale;
                }
            }
        }
    }

    private void OnEnable()
    {
        // Listeners are rebuilt on every enable and removed on disable, so handlers run only while
        // this object is active.
        m_EventBank = new ZEventBank(
            ZEventBank.Listener<UIMessageEvent>(OnUIMessage),
            ZEventBank.Listener<AnimatorEvent>(OnAnimatorEvent),
            ZEventBank.Listener<PhotoboothDoneEvent>(OnPhotoboothDoneEvent),
            ZEventBank.Listener<PhotoboothChoseDefaultHeadEvent>(OnPhotoboothChoseDefaultHeadEvent),
            ZEventBank.Listener<GuestSelectionFinishedEvent>(OnGuestSelectionFinishedEvent),
            ZEventBank.Listener<UIFriendChooseEvent>(OnUIFriendChooseEvent)
        );
    }

    private void OnDisable()
    {
        m_EventBank.RemoveAll();
        // Restores normal time whenever the cutscene is deactivated, undoing a 10x skip or the 0
        // set by a freeze frame.
        Time.timeScale = 1.0f;
    }

    void OnDestroy()
    {
        // The skip button and the share UI are built outside this object's hierarchy, so they are
        // destroyed here explicitly.
        ZDestroy.Destroy(m_SkipButtonPrefabInstance);
        foreach (GameObject go in m_ShareInstances)
        {
            ZDestroy.Destroy(go);
        }
        m_ShareInstances.Clear();
    }

    public void OnUIMessage(UIMessageEvent evt)
    {
        switch (evt.buttonZ.m_ClickCommand)
        {
            case "skip":
                {
                    switch (m_Type)
                    {
                        case CharacterType.Chef:
                            {
                                if (!m_HasDonePhotoboothToCutscene)
                                {
                                    Analytics.Click("SkipCinema1Part1");
                                }
                                else
                                {
                                    Analytics.Click("SkipCinema1Part2");
                                }
                            }
                            break;
                    }
                    // A first skip in a face cutscene cannot jump straight to the end, because the
                    // face must still be chosen. Instead it hides the captions, covers the screen
                    // and runs time at 10x until the "CutsceneToPhotoBooth" event arrives.
                    if (m_DoFace &&
                        !m_HasDonePhotoboothToCutscene &&
                        !m_PhotoAlreadyChosen)
                    {
                        skipStart = Time.time;
                        if (m_CaptionsRoot != null)
                        {
                            m_CaptionsRoot.gameObject.SetActive(false);
                        }
                        m_SkipCover.SetActive(true);
                        Time.timeScale = 10f;
                        m_DidSkip = true;
                        DisableSkip(true);
                        return;
                    }
                    else
                    {
                        // Every other case leaves the cutscene at once.
                        m_StageSet.Next();
                    }
                }
                break;
            case "NoThanks":
                {
                    m_StageSet.Next();
                }
                break;
        }
    }

    void OnAnimatorEvent(AnimatorEvent evt)
    {
        switch (evt.animatorEvent)
        {
            case "CutsceneToPhotoBooth":
                {
                    if (m_StageSet != null)
                    {
                        // Clearing the StageSet timeout keeps it from advancing on its own while
                        // the player is in the booth.
                        m_StageSet.m_TimeOut = 0.0f;
                    }
                    if (m_DoFace && !m_PhotoAlreadyChosen)
                    {
                        Debug.Log("CutsceneToPhotoBooth");
                        // Pause also puts timeScale back to 1 after a fast-forward.
                        Pause();
                        if (m_DidSkip)
                        {
                            // Time.time ran 10x during the skip, so dividing by 10 gives roughly
                            // real seconds. For example, 0.2 real seconds makes about 2 scaled
                            // seconds, giving a 0.3 s wait and about half a second of cover in
                            // all. A result of zero or below waits about one frame.
                            float delay = 0.5f;
                            delay -= (Time.time - skipStart) / 10.0f;
                            StartCoroutine(crCutsceneToPhotoboothDelayed(delay));
                        }
                        else
                        {
                            DoCutsceneToPhotobooth();
                        }
                    }
                }
                break;
            case "CutsceneEnd":
                {
                    // Share cutscenes end through the share UI instead, which holds m_StageSet.
                    if (!m_DoShare)
                    {
                        m_CutsceneEnded = true;
                        // If the booth is still open, DoPhotoboothToCutscene advances the stage
                        // later, when it sees m_CutsceneEnded.
                        if (!m_bInPhotoboothFromCutscene)
                        {
                            m_StageSet.Next();
                        }
                    }
                }
                break;
            case "FreezeFrame":
                {
                    if (m_DoShare)
                    {
                        TakeScreenshot();
                        ZEventSystem.Raise(new CutsceneFreeze());
                        // Freezes the scene on the captured frame; OnDisable resets the time scale
                        // once the share screen takes over.
                        Time.timeScale = 0.0f;
                        if (m_SkipButtonPrefabInstance != null)
                        {
                            DisableSkip(true);
                        }
                    }
                }
                break;
        }
    }

    private IEnumerator crCutsceneToPhotoboothDelayed(float delay)
    {
        yield return new WaitForSeconds(delay);
        DoCutsceneToPhotobooth();
    }

    void DoCutsceneToPhotobooth()
    {
        // Setting this first lets the booth-done and default-head handlers accept events from now
        // on.
        m_bInPhotoboothFromCutscene = true;
        m_SkipCover.SetActive(false);
        DisableSkip(true);
        HideCaptions();
        ShowDimmer();
        MoveObjectsInFrontOfDimmer();
        // A guest character gets a fresh local user with its default head; it is marked met and
        // added as a friend before the booth opens. The Chef instead edits the current user and
        // starts platform sign-in once.
        if (m_Type != CharacterType.Chef)
        {
            m_User = zFriendFlixUser.addNewLocalUser();
            string sHead = CharacterRes.GetCharacterDefaultHead(m_Type);
            m_User.setString("GuestHeadName", sHead);
            Game.Get.headPool.AddCutsceneCharacterHead(m_User, m_Type);

            //Alert the world that we have "met them"
            zCurrentUser.instance.setBool(CharacterRes.GetUnlockedSaveDataKeyForType(m_Type), true);
            zCurrentUser.instance.addFriend(m_User);
        }
        else
        {
            m_User = zCurrentUser.instance;
            if (!GameMetaPlatform.instance.m_bAutoAuthenticateRequested)
            {
                GameMetaPlatform.instance.AttemptAutoAuthenticate();
            }
        }
        CreatePhotoBooth();
    }

    private void CreatePhotoBooth()
    {
        // Opens the booth for m_User and places the "instructions" label, if one exists in the
        // scene. This method is also the return point when login, friend picking or guest
        // selection is cancelled.
        m_PhotobBoothLauncher.CreateBooth(m_User);
        GameObject goInstructions = GameObject.Find("instructions");
        if (goInstructions != null)
        {
            // The target world y is halfway between the camera's top edge and half of
            // m_ViewAreaHeight. For example, camera y 0, orthographic size 5 and height 2.15 give
            // (5 + 1.075) / 2 = 3.0375.
            Vector3 cameraTop = new Vector3(0.0f, (Camera.main.transform.position.y + Camera.main.orthographicSize + m_ViewAreaHeight / 2.0f) / 2.0f, 0.0f);
            cameraTop = Camera.main.WorldToScreenPoint(cameraTop);
            bool bFoundCamera = false;
            // Find camera that renders this label. That camera should be used to unproject the worldposition.
            // This is for cases when we use orthographic uicamera that renders before actual world camera.
            {
                int nLayer = goInstructions.layer;
                Camera[] aoCameras = new Camera[Camera.allCamerasCount];
                Camera.GetAllCameras(aoCameras);
                // If several cameras render the label's layer, the last one found sets the result.
                foreach (Camera oCamera in aoCameras)
                {
                    if ((oCamera.cullingMask & (1 << nLayer)) != 0)
                    {
                        bFoundCamera = true;
                        cameraTop = oCamera.ScreenToWorldPoint(cameraTop);
                    }
                }
            }
            if (bFoundCamera)
            {
                Vector3 vec3Position = goInstructions.transform.position;
                vec3Position.y = cameraTop.y;
                goInstructions.transform.position = vec3Position;
            }
            goInstructions.GetComponent<UILabel>().text = Localization.Get("#PhotoBooth_Choose_Head_" + CharacterRes.GetCharacterStringFromType(m_Type));
        }
    }

    void DoPhotoboothToCutscene()
    {
        // Guards against booth callbacks arriving when the booth was not opened from this
        // cutscene.
        if (!m_bInPhotoboothFromCutscene)
        {
            return;
        }
        switch (m_Type)
        {
            case CharacterType.Chef:
                {
                    Analytics.LogEventUP("FTUE", "FirstTime", "Cinema1", "Part2");
                    Analytics.TrackFTUE("Cinema1_Part2");
                }
                break;
        }
        Debug.Log("Saving User (coords) using " +
           m_User.getString("HeadTextureCoordinates", "none", UserDataStore.LocalAndServer));
        Debug.Log("Saving User (iscameraphoto) using " +
           m_User.getBool("HeadTexutreIsCameraPhoto").ToString());
        Debug.Log("Saving User (head) using " +
           m_User.getString("GuestHeadName", "none", UserDataStore.LocalAndServer));
        Debug.Log("Saving User (cutscene) using " +
           m_User.getString("CutsceneCharacterType", "none", UserDataStore.LocalAndServer));
        // The head choice is saved before the body's head is rebuilt from the head pool, the
        // analytics are posted and the booth is torn down.
        zUserManager.instance.saveUsers();
        RebuildHeads();
        PostAnalytics(m_LastPhotoChoice);
        m_PhotobBoothLauncher.DestroyBooth();
        HideDimmer();
        MoveObjectsBack();

        AttemptUnlockAchievements(m_Type, m_LastPhotoChoice);

        // If the cutscene already ended or was skipped, the rest of it is skipped; otherwise the
        // paused scene resumes and skip becomes available.
        if (m_CutsceneEnded || m_DidSkip)
        {
            m_StageSet.Next();
        }
        else
        {
            Unpause();
            m_bInPhotoboothFromCutscene = false;
            m_HasDonePhotoboothToCutscene = true;
        }
    }

    /// <summary>
    /// Only the Rival unlocks an achievement, and only when its face came from a camera photo, the
    /// album or a Facebook friend, not from a premade head.
    /// </summary>
    public static void AttemptUnlockAchievements(CharacterType eCharacterType, PhotoBooth.PhotoChoice ePhotoChoice)
    {
        switch (eCharacterType)
        {
            case CharacterType.Rival:
                switch (ePhotoChoice)
                {
                    case PhotoBooth.PhotoChoice.photo:
                    case PhotoBooth.PhotoChoice.album:
                    case PhotoBooth.PhotoChoice.facebook:
                        GameMetaPlatform.instance.UnlockAchievement(GameMetaPlatform.Achievement.RivalPhoto);
                        break;
                }
                break;
        }
    }

    public delegate void WorkFunction(GameObject child);
    /// <summary>
    /// Depth-first, parent before children. The Unity bool conversion makes null or destroyed
    /// objects stop the walk, skipping their subtree.
    /// </summary>
    public static void DoRecursive(GameObject gameObject, WorkFunction workFunction)
    {
        bool bExists = gameObject;
        if (bExists)
        {
            workFunction(gameObject);
            foreach(Transform childee in gameObject.transform)
            {
                DoRecursive(childee.gameObject, workFunction);
            }
        }
    }

    private void Pause()
    {
        // Reset here because a skip may have left time at 10x.
        Time.timeScale = 1.0f;
        // The lists are rebuilt on each pause, so Unpause restores only what this pause touched.
        m_pAnimators.Clear();
        m_pParticleSystems.Clear();
        m_pScores.Clear();
        m_bPaused = true;
        if (m_StageSet != null)
        {
            m_StageSet.Pause();
        }
        DoRecursive(gameObject,
            delegate(GameObject pInstance)
            {
                Animator pAnimator = pInstance.GetComponent<Animator>();
                // Only enabled animators are disabled and recorded, so ones that were already off
                // stay off after Unpause.
                if (pAnimator != null &&
                    pAnimator.enabled)
                {
                    pAnimator.enabled = false;
                    m_pAnimators.Add(pAnimator);
                }
                AnimationScore pScore = pInstance.GetComponent<AnimationScore>();
                if (pScore != null)
                {
                    m_pScores.Add(pScore);
                    pScore.Pause();
                }
                ParticleSystem pPS = pInstance.GetComponent<ParticleSystem>();
                if (pPS != null)
                {
                    pPS.playbackSpeed = m_PausedParticlePlaybackSpeed;
                    m_pParticleSystems.Add(pPS);
                }
            }
        );
    }

    private void Unpause()
    {
        // Balances the DisableSkip(true) in DoCutsceneToPhotobooth so the skip button can return.
        DisableSkip(false);
        if (m_StageSet != null)
        {
            m_StageSet.Unpause();
        }
        // Null checks cover objects destroyed while paused; particle speed goes back to 1, not to
        // its earlier value.
        foreach (Animator pAnimator in m_pAnimators)
        {
            if (pAnimator != null)
            {
                pAnimator.enabled = true;
            }
        }
        foreach (AnimationScore pScore in m_pScores)
        {
            if (pScore != null)
            {
                pScore.Unpause();
            }
        }
        foreach (ParticleSystem pPS in m_pParticleSystems)
        {
            if (pPS != null)
            {
                pPS.playbackSpeed = 1.0f;
            }
        }
        m_bPaused = false;
    }

    private void HideCaptions()
    {
        if (m_CaptionsRoot == null)
        {
            return;
        }
        // Only the children are hidden, not the root, unlike the skip path, which hides the root
        // itself.
        foreach (Transform trChild in m_CaptionsRoot)
        {
            trChild.gameObject.SetActive(false);
        }
    }

    private void ShowDimmer()
    {
        // The dimmer is built once under this object and reused, and is faded in and out through
        // the "Dimmer" animator bool.
        if (m_DimObject == null)
        {
            m_DimObject = Prefabber.Build(m_DimPrefab, transform);
        }
        Animator pAnimator = m_DimObject.GetComponentInChildren<Animator>();
        pAnimator.SetBool("Dimmer", true);
    }

    private void HideDimmer()
    {
        // HideDimmer does nothing when the dimmer was never shown.
        if (m_DimObject != null)
        {
            Animator pAnimator = m_DimObject.GetComponentInChildren<Animator>();
            pAnimator.SetBool("Dimmer", false);
        }
    }

    private void RebuildHeads()
    {
        // When both builders are set, the friend body wins because it is checked last.
        Body bodyToUpdate = null;
        if (m_ChefBuilder != null)
        {
            bodyToUpdate = m_ChefBuilder.chef;
        }
        if (m_FriendBuilder != null)
        {
            bodyToUpdate = m_FriendBuilder.body;
        }
        if (bodyToUpdate != null)
        {
            bodyToUpdate.RemoveHead();
            HeadBase user_head;
            if (m_Type != CharacterType.Chef)
            {
                // Guest characters take the head registered for their type and the Chef takes the
                // user head; the head is set up from m_User before being attached.
                user_head = Game.Get.headPool.GetCharacterHead(m_Type);
            }
            else
            {
                user_head = Game.Get.headPool.GetHeadUser();
            }
            UserHead userHead = user_head.GetComponent<UserHead>();
            userHead.setup(m_User);
            bodyToUpdate.AttachHead(user_head);
        }
    }

    private void MoveObjectsInFrontOfDimmer()
    {
        // The puppet is the friend body if present, otherwise the chef. It and each m_InFrontOfDim
        // entry move 3 units in z, and the dimmer's position is computed from the puppet's
        // transform.
        GameObject goPuppet = null;
        if (m_ChefBuilder != null)
        {
            goPuppet = m_ChefBuilder.gameObject;
        }
        if (m_FriendBuilder != null)
        {
            goPuppet = m_FriendBuilder.gameObject;
        }
        if (goPuppet != null)
        {
            MoveObjectInFrontOfDim(goPuppet);
            // m_DimObject is only built by ShowDimmer, so ShowDimmer must run before this.
            m_DimObject.transform.localPosition = goPuppet.transform.TransformPoint(0.0f, 0.0f, -1.0f);
        }
        if (m_InFrontOfDim != null)
        {
            for (int i = 0; i < m_InFrontOfDim.Count; ++i)
            {
                MoveObjectInFrontOfDim(m_InFrontOfDim[i]);
            }
        }
    }

    private void MoveObjectsBack()
    {
        for (int i = 0; i < m_MovedInFrontOfDim.Count; ++i)
        {
            MoveObjectBack(m_MovedInFrontOfDim[i]);
        }
        // Cleared so a second trip to the booth does not move the same objects back twice.
        m_MovedInFrontOfDim.Clear();
    }

    /// <summary>
    /// Each call is recorded, so an object listed twice is moved twice and moved back twice.
    /// </summary>
    private void MoveObjectInFrontOfDim(GameObject go)
    {
        Vector3 vec3Pos = go.transform.localPosition;
        vec3Pos.z += 3.0f;
        go.transform.localPosition = vec3Pos;
        m_MovedInFrontOfDim.Add(go);
    }

    private void MoveObjectBack(GameObject go)
    {
        Vector3 vec3Pos = go.transform.localPosition;
        vec3Pos.z -= 3.0f;
        go.transform.localPosition = vec3Pos;
    }

    void OnPhotoboothDoneEvent(PhotoboothDoneEvent evt)
    {
        // The choice is read from the launcher before the booth is destroyed.
        m_LastPhotoChoice = m_PhotobBoothLauncher.GetPhotoChoice();
        DoPhotoboothToCutscene();
    }

    void OnPhotoboothChoseDefaultHeadEvent(PhotoboothChoseDefaultHeadEvent evt)
    {
        // The handler ignores this event unless the booth was opened from this cutscene.
        if (!m_bInPhotoboothFromCutscene)
        {
            return;
        }
        m_PhotobBoothLauncher.DestroyBooth();
        // Three routes replace the booth: Facebook friends, with login first if needed; the
        // guest-head menu for characters that allow it; or the character's default head.
        if (evt.m_FacebookFriends)
        {
            if (zCurrentUser.instance.isLoggedIn())
            {
                ShowChooseFacebookFriends();
            }
            else
            {
                StartCoroutine(crLoginToFacebook());
            }
        }
        else if (ShouldShowGuestSelection(m_Type))
        {
            m_GuestSelection.ShowMenu(m_Type);
        }
        else
        {
            ProgressWithDefaultGuestHead();
        }
    }

    /// <summary>
    /// The Chef's menu can be turned off by config and defaults to on; the SousChef always shows
    /// it; all others never do.
    /// </summary>
    public static bool ShouldShowGuestSelection(CharacterType type)
    {
        if (type == CharacterType.Chef)
        {
            return GameConfig.getValue<bool>("ShowGuestSelection", true);
        }
        else if (type == CharacterType.SousChef)
        {
            return true;
        }
        return false;
    }

    private IEnumerator crLoginToFacebook()
    {
        // The login helper is disposed once the login coroutine has finished.
        using (UIShare.LoginHelper oLoginHelper = new UIShare.LoginHelper())
        {
            yield return StartCoroutine(oLoginHelper.Login());
        }
        // After a failed or cancelled login the player returns to the booth.
        if (zCurrentUser.instance.isLoggedIn())
        {
            yield return StartCoroutine(GrabFacebookFriends());
            ShowChooseFacebookFriends();
        }
        else
        {
            CreatePhotoBooth();
        }
    }

    private IEnumerator GrabFacebookFriends()
    {
        ZEventSystem.Raise(new ShowBusyDialogEvent(true, true, true));
        // A busy dialog covers the wait for friend data to finish syncing, plus a further half
        // second.
        while (zFriendFlixFriendDataManager.instance.isSyncing())
        {
            yield return null;
        }
        yield return new WaitForSeconds(0.5f);
        ZEventSystem.Raise(new ShowBusyDialogEvent(false, true, true));
    }

    private void ProgressWithDefaultGuestHead()
    {
        // Clears any photo coordinates so the default head is used instead of a stored photo.
        m_User.setString("LocalHeadTextureCoordindates", string.Empty, UserDataStore.Local);
        m_User.setString("HeadTextureCoordinates", string.Empty);
        m_User.setBool("HeadTexutreIsCameraPhoto", false);
        string sHead = CharacterRes.GetCharacterDefaultHead(m_Type);
        m_User.setString("GuestHeadName", sHead);
        // Goes through the booth-done handler; the null event is not read there.
        OnPhotoboothDoneEvent(null);
    }

    void OnGuestSelectionFinishedEvent(GuestSelectionFinishedEvent evt)
    {
        m_GuestSelection.HideMenu();
        if (evt.success)
        {
            string sHead = CharacterRes.GetCharacterDefaultHead(m_Type);
            // The chosen head is used only if a guest head resource exists for it; otherwise the
            // character's default head is kept.
            if (ChefGuestHeads.Get.GetGuestHeadResource(evt.selection) != null)
            {
                sHead = evt.selection;
            }
            m_User.setString("GuestHeadName", sHead);
            m_LastPhotoChoice = PhotoBooth.PhotoChoice.premade;
            DoPhotoboothToCutscene();
        }
        else
        {
            // A cancelled menu sends the player back to the booth.
            if (m_Type == CharacterType.Chef)
            {
                Analytics.Click("GuestChefCancel");
            }
            CreatePhotoBooth();
        }
    }

    void OnUIFriendChooseEvent(UIFriendChooseEvent evt)
    {
        HideChooseFacebookFriends();
        // Looks up whether another character already uses this Facebook id, with "Bad" as the
        // fallback when none is stored. A clash asks the player whether to reassign it.
        m_Collision = CharacterRes.CheckForFacebookFriendDuplication(evt.User.getString(zUser.data.FacebookId, "Bad", UserDataStore.LocalAndServer));
        if (m_Collision == CharacterType.None)
        {
            SetUser(evt.User);
        }
        else
        {
            m_SavedChosenFacebookFriend = evt.User;
            CharacterRes.ShowOverwriteFacebookSettingDialog(m_Collision, AcceptedOverwrite);
        }
    }

    void AcceptedOverwrite(bool accepted)
    {
        // On acceptance, the character that had this friend gets a new local user with its default
        // head. Every FriendBuilder of that type, including inactive ones, rebuilds its head
        // before the friend is given to this character.
        if (accepted == true)
        {
            zUser new_user = zFriendFlixUser.addNewLocalUser();
            zCurrentUser.instance.addFriend(new_user);
            string sHead = CharacterRes.GetCharacterDefaultHead(m_Collision);
            new_user.setString("GuestHeadName", sHead);
            Game.Get.headPool.AddCutsceneCharacterHead(new_user, m_Collision);

            FriendBuilder[] friend_list = GetComponentsInChildren<FriendBuilder>(true);
            foreach (FriendBuilder friend_item in friend_list)
            {
                if (friend_item.m_CutsceneCharacterType == m_Collision)
                {
                    friend_item.RebuildHead(new_user);
                }
            }
            
            SetUser(m_SavedChosenFacebookFriend);
        }
        else
        {
            // Declining returns to the friend picker to choose someone else.
            ShowChooseFacebookFriends();
        }
        // Cleared after SetUser so that a later pick starts with no clash.
        m_Collision = CharacterType.None;
        m_SavedChosenFacebookFriend = null;
    }

    void SetUser(zUser user)
    {
        // The chosen friend becomes this character and gets its default head name; the Facebook
        // choice is recorded before the booth flow finishes.
        m_User = user;
        string sHead = CharacterRes.GetCharacterDefaultHead(m_Type);
        m_User.setString("GuestHeadName", sHead);
        Game.Get.headPool.AddCutsceneCharacterHead(m_User, m_Type);
        m_LastPhotoChoice = PhotoBooth.PhotoChoice.facebook;
        DoPhotoboothToCutscene();
    }

    void ReplaceHeadWith(HeadBase newHead)
    {
        // Builds the chef or friend body on demand before attaching; when both builders are set,
        // the friend body gets the head.
        Body parentBody = null;
        if (m_ChefBuilder != null)
        {
            if (m_ChefBuilder.chef == null)
            {
                m_ChefBuilder.BuildChef();
            }
            parentBody = m_ChefBuilder.chef;
        }
        if (m_FriendBuilder != null)
        {
            if (m_FriendBuilder.body == null)
            {
                m_FriendBuilder.BuildFriend();
            }
            parentBody = m_FriendBuilder.body;
        }
        if (parentBody != null)
        {
            parentBody.AttachHead(newHead);
        }
    }

    void ShowChooseFacebookFriends()
    {
        // The picker is built only once; its exit callback closes it and returns to the booth.
        if (m_ChooseFacebookPhotoObject == null)
        {
            m_ChooseFacebookPhotoObject = UIPrefabber.Build(m_ChooseFacebookPhotoPrefab);
            UIFacebookFriendSettings pFriends = m_ChooseFacebookPhotoObject.GetComponent<UIFacebookFriendSettings>();
            pFriends.ExitCallback = delegate()
            {
                HideChooseFacebookFriends();
                CreatePhotoBooth();
            };
        }
    }

    void HideChooseFacebookFriends()
    {
        if (m_ChooseFacebookPhotoObject != null)
        {
            ZDestroy.Destroy(m_ChooseFacebookPhotoObject);
            m_ChooseFacebookPhotoObject = null;
        }
    }

    public void PostAnalytics(PhotoBooth.PhotoChoice sChoice)
    {
        ZEventSystem.Raise<UserProgressUpdatedEvent>(new UserProgressUpdatedEvent());
        // A camera or album photo is logged by its choice name; any other choice is logged as
        // "Guest_" plus the stored head name.
        if (sChoice == PhotoBooth.PhotoChoice.facebook)
        {
            Analytics.LogEventUP("Engagement", "Photo", m_Type.ToString(), "FacebookFriend");
        }
        else if (sChoice == PhotoBooth.PhotoChoice.photo ||
            sChoice == PhotoBooth.PhotoChoice.album)
        {
            Analytics.LogEventUP("Engagement", "Photo", m_Type.ToString(), sChoice.ToString());
        }
        else
        {
            Analytics.LogEventUP("Engagement", "Photo", m_Type.ToString(), "Guest_" + m_User.getString("GuestHeadName", "none", UserDataStore.LocalAndServer));
        }
        Analytics.TrackCount("photo_cutscene", 1, m_Type.ToString(), sChoice.ToString(), m_User.getString("GuestHeadName", "none", UserDataStore.LocalAndServer));
    }

    void TakeScreenshot()
    {
        PhotoUtils.CustomScreenShotInfo desiredInfo = new PhotoUtils.CustomScreenShotInfo();
        desiredInfo.m_Camera = Camera.main;
        // The aspect ratio passed is 100 / 52.5, about 1.905.
        desiredInfo.m_fDesiredAspectRatio = 100 / 52.5f;
        desiredInfo.m_fScaleOrthoSize = 1.75f;
        // The capture is limited to the area between the frame corners only when all three frame
        // references are set, and the frame itself is hidden for the shot.
        if (m_FrameInfo != null &&
            m_FrameInfo.m_BottomRightCorner != null &&
            m_FrameInfo.m_TopLeftCorner != null)
        {
            desiredInfo.m_WorldSpaceBottomRight = m_FrameInfo.m_BottomRightCorner.transform.position;
            desiredInfo.m_WorldSpaceTopLeft = m_FrameInfo.m_TopLeftCorner.transform.position;
            desiredInfo.m_WorldSpaceDefined = true;
            desiredInfo.m_DisableForScreenshot.Add(m_FrameInfo.m_Frame);
        }
        else
        {
            desiredInfo.m_WorldSpaceDefined = false;
        }
        PhotoUtils.Get.makeScreenshotTextureCR(null, OnScreenshotComplete, desiredInfo);
    }

    void OnScreenshotComplete(Texture2D texture)
    {
        StartCoroutine(transitionToShareCR(texture));
    }

    private IEnumerator transitionToShareCR(Texture2D texture)
    {
        // Real time is used because timeScale is 0 after a freeze frame, so scaled waits would
        // never finish.
        float startTime = Time.realtimeSinceStartup;
        while (Time.realtimeSinceStartup - startTime < 0.5f)
        {
            yield return null;
        }

        GameObject shareCommonInstance = null;
        ShareScreenshotHelper shareScreenShotHelper = null;

        shareCommonInstance = Prefabber.Build(IntermittentShareManager.instance.GetCommonScenePrefab(), transform);
        if (shareCommonInstance != null)
        {
            shareScreenShotHelper = shareCommonInstance.GetComponent<ShareScreenshotHelper>();
        }

        // The share scene is kept only if it has a helper with a camera; then this cutscene is
        // deactivated, which also resets the time scale. Otherwise it is destroyed and
        // m_ScreenShotHelper may stay null.
        if (shareCommonInstance != null
            && shareScreenShotHelper != null
            && shareScreenShotHelper.m_Camera != null)
        {
            m_ShareInstances.Add(shareCommonInstance);
            m_ScreenShotHelper = shareScreenShotHelper;
            this.gameObject.SetActive(false);
        }
        else
        {
            ZDestroy.Destroy(shareCommonInstance);
        }

        if(m_ScreenShotHelper != null)
        {
            // The captured texture is shown on the helper's canvas, and the optional flash, logo
            // and header are enabled or filled in.
            if (m_ScreenShotHelper.m_Canvas != null)
            {
                m_ScreenShotHelper.m_Canvas.SetActive(true);
                m_ScreenShotHelper.m_Canvas.GetComponent<Renderer>().material.mainTexture = texture;
            }

            if (m_ScreenShotHelper.m_flash != null)
            {
                m_ScreenShotHelper.m_flash.SetActive(true);
            }
            if(m_ScreenShotHelper.m_Logo != null)
            {
                m_ScreenShotHelper.m_Logo.SetActive(true);
            }

            if(m_ScreenShotHelper.m_Header != null)
            {
                m_ScreenShotHelper.m_Header.text = m_ShareHeader;
            }
        }

        // The share UI is built only when a share scene was accepted; it is given m_StageSet so it
        // can advance the stage once sharing is done.
        if (m_ShareInstances.Count > 0
            && m_ScreenShotHelper != null)
        {
            GameObject uiInstance = UIPrefabber.Build(IntermittentShareManager.instance.GetCommonUIPrefab());
            m_ShareInstances.Add(uiInstance);
            
            UIShare pUIShare = uiInstance.GetComponent<UIShare>();
            if (pUIShare != null)
            {
                pUIShare.SetupWithHelper(m_ScreenShotHelper);
                pUIShare.m_ShareType = UIShare.ShareType.Cutscene;
                pUIShare.m_ShareName = this.name;
                pUIShare.m_StageSet = m_StageSet;
                pUIShare.overrideShareText(m_ShareText);
            }
        }
    }
}
