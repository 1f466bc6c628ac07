/*
 * Prepares and plays a puzzle that a friend shared, then reports the result back to that friend.
 * SetupLaunch fills one reusable PuzzleContext from the shared level and installs it on Game.Get;
 * the context holds the path, display metadata, zeroed progress and the success prefab override.
 * Play then asks the game to enter the puzzle state with that context. After the round, RoundOver
 * takes a life on failure and logs analytics, and SendSuccess messages the asking friend, raises a
 * saved helped count and removes the inbox request. Static helpers build the outgoing help and
 * completion requests, and AllowHelp decides when the player may ask friends for help.
 */
using System.Collections.Generic;
using System;
using JsonFx.Json;
using UnityEngine;

/// <summary>
/// This portion of the Puzzle Sharing system is in charge managing launching it will be the only one with 
/// direct calls to Game.Get to request state changes
/// </summary>
public class PuzzleSharingManager : MonoBehaviour
{
    /// <summary>
    /// The helped count is stored on the user both locally and on the server. The last-used date is
    /// stored only in local save data.
    /// </summary>
    private const string SaveKey_HelpedCount = "PuzzleSharingHelpCount";
    private const string SaveKey_LastUsed = "LastUsedPuzzleSharingRequest";

    /// <summary>
    /// Set in OnEnable and cleared in OnDisable, so it is null while the component is disabled.
    /// </summary>
    public static PuzzleSharingManager get { get; private set; }
    
    public PuzzleSharingConfig m_config;

    private PuzzleContext m_puzzleContext;

    /// <summary>
    /// A one-entry progress list that SetupLaunch resets to zero before every launch.
    /// </summary>
    private List<LevelProgress> m_levelProgress;
    private AppRequest m_appRequest;
    public CustomReward m_reward;
    private int m_currLevel;
    private zUser m_sharedByUser;

    public int currentLevel
    {
        get
        {
            return m_currLevel;
        }
    }

    public zUser currentFriend
    {
        get
        {
            return m_sharedByUser;
        }
    }

    void Awake()
    {
        m_puzzleContext = new PuzzleContext();

        m_levelProgress = new List<LevelProgress>();
        // Creates one entry so that index 0 exists when SetupLaunch writes to it.
        m_levelProgress.Add(new LevelProgress());
    }

    void OnEnable()
    {
        get = this;
    }

    void OnDisable()
    {
        get = null;
    }

    public int GetFriendsHelpedCount()
    {
        return zCurrentUser.instance.getInt(SaveKey_HelpedCount, 0, UserDataStore.LocalAndServer);
    }

    public CustomReward GetRewards()
    {
        return m_reward;
    }

    /// <summary>
    /// Keeps the request so SendSuccess can remove it from the inbox, then launches the level
    /// number stored in m_Quantity, with the sender as the friend.
    /// </summary>
    public void SetupLaunch(AppRequest appRequest)
    {
        m_appRequest = appRequest;
        
        SetupLaunch(m_appRequest.m_Quantity, m_appRequest.m_From);
    }

    public void ClearLaunch()
    {
        m_appRequest = null;
    }

    /// <summary>
    /// True only after the AppRequest overload of SetupLaunch and before ClearLaunch. The int
    /// overload does not set the request.
    /// </summary>
    public bool CanLaunch()
    {
        return (m_appRequest != null);
    }

    public void Play()
    {
        // Uses the context filled by SetupLaunch. Calling Play before SetupLaunch hands the game
        // the empty context created in Awake.
        Game.Get.RequestPuzzleState(m_puzzleContext);
    }

    public void SetupLaunch(int nLevel, zUser sharedByUser)
    {
        m_sharedByUser = sharedByUser;
        
        m_currLevel = nLevel;
        CustomLevelInfo levelInfo = new CustomLevelInfo();
        // Level numbers here are one-based, while the path helper and BuildLevelInfo get nLevel -
        // 1, so level 12 loads index 11.
        levelInfo.levelPath = Game.Get.puzzleLevelGame.CalcPuzzleLevelPath(nLevel - 1);
        levelInfo.levelIndex = 0;

        // parse the level to get extra metadata for display in the win/lose popups
        PuzzleLevel pLevel = CustomLevelProgression.LoadPuzzle(levelInfo.levelPath);
        BuildLevelInfo(nLevel - 1, pLevel, levelInfo);

        m_puzzleContext.activeCustomLevelInfo = levelInfo;

        m_puzzleContext.puzzleSharing = true;

        // Progress is zeroed on every launch, so an earlier play does not carry its high score or
        // stars into this one.
        m_levelProgress[0].highScore = 0;
        m_levelProgress[0].stars = 0;
        m_puzzleContext.customLevelProgress = m_levelProgress;

        m_puzzleContext.postGameSuccessOverride = m_config.postGameSuccessPrefab;

        m_puzzleContext.modeName = "PuzzleSharing";

        // While Game.Get.puzzleContext is set, AllowHelp returns false.
        Game.Get.puzzleContext = m_puzzleContext;

        Analytics.TrackMessageClick("request", "BeatPuzzle", "requested", null, nLevel.ToString(), null, dravalinUtils.getZid(sharedByUser));
    }

    static void BuildLevelInfo(int nLevelIndex, PuzzleLevel level, CustomLevelInfo levelInfo)
    {
        // The type comes from the first collectible, or is None when the level has no
        // collectibles.
        levelInfo.type = level.m_Collectibles.Count > 0 ? 
            level.m_Collectibles[0].m_Type : PuzzleLevel.CollectibleRequirement.CTypes.None;
        levelInfo.displayName = level.m_DisplayName;
        levelInfo.objective = level.m_Objective;
        levelInfo.forcehint = level.m_ForceHint;

        levelInfo.starScores = new List<int>(level.m_StarScores);

        // A customer count is set only when there is exactly one collectible; two or more give 0.
        levelInfo.customerCount = level.m_Collectibles.Count == 1 ? level.m_Collectibles[0].combinedCustomers : 0;
    }

    public void RoundOver(PuzzleRoundOverEvent e, CustomLevelInfo levelInfo)
    {
        // A failed shared puzzle costs a life, logged with its own reason string.
        if(!e.puzzle.progressEvent.goalAchieved)
        {
            Game.Get.progressTracking.life.LostLife("FailSharedPuzzle");
        }

        SendLevelEndAnalytics(e, levelInfo);
    }

    public void SendSuccess(Puzzle puzzle, CustomLevelInfo levelInfo)
    {
        // Reports only when the goal was met, a level number of 1 or more was set, and the sharing
        // friend is known.
        if (puzzle.progressEvent.goalAchieved && m_currLevel >= 1 && m_sharedByUser != null)
        {
            CustomAppRequest request = new CustomAppRequest();
            BuildPuzzleHelpCompleted(request, m_currLevel);

            const string EVENT_AREA = "Engagement";
            const string EVENT_GROUP = "PuzzleSharing";
            const string EVENT_TYPE = "BeatPuzzle";
            Analytics.LogEventUP(EVENT_AREA, EVENT_GROUP, null, EVENT_TYPE, new SOList { { "LevelNum", m_currLevel } });
            Analytics.TrackMessage(dravalinUtils.getZids(m_sharedByUser), "request", "sent", "BeatPuzzle", "sent", null, null, null);

            // Raises the stored helped count by one, for example from 3 to 4, in both the local
            // and the server store.
            int friendsHelped = GetFriendsHelpedCount();
            ++friendsHelped;
            zCurrentUser.instance.setInt(SaveKey_HelpedCount, friendsHelped, UserDataStore.LocalAndServer);

            if (m_sharedByUser != null)
            {
                // send wall / message to the asking user
                request.zUserRecipients = new List<zUser>();
                request.zUserRecipients.Add(m_sharedByUser);

                const string CONFIG_DefaultToMessages = "PuzzleSharingSuccessThroughMessages";
                // Game config picks delivery through messages or as a direct app request; when the
                // value is not set it defaults to messages.
                bool successThroughMessages = GameConfig.getValue(CONFIG_DefaultToMessages, true);
                if (successThroughMessages)
                {
                    zFriendFlixUser.sendAppRequestCustomThroughMessages(request, sendAppRequestCallback);
                }
                else
                {
                    zFriendFlixUser.sendAppRequestCustom(request, sendAppRequestCallback);
                }

                // There is an inbox request to remove only when the launch came through the
                // AppRequest overload.
                if(m_appRequest != null)
                {
                    var inboxItems = new List<AppRequest>(1);
                    inboxItems.Add(m_appRequest);
                    zFriendFlixUser.removeAppRequests(inboxItems);
                }
            }

            // Saves the user data after the count has changed, both locally and on the server.
            zCurrentUser.instance.save(UserDataStore.LocalAndServer);
        }
    }

    private void sendAppRequestCallback(bool bSucceeded, int nInvited, string sResponse)
    {
    }

    private void SendLevelEndAnalytics(PuzzleRoundOverEvent e, CustomLevelInfo levelInfo)
    {
        PuzzleProgressEvent p = e.puzzle.progressEvent;
        SOList analytics = CustomLevelProgression.BuildLevelEndAnalytics(e, levelInfo, 0);
        Analytics.LogEventUP("Puzzle", "PuzzleSharing", null, p.resultString, analytics);
    }

    /// <summary>
    /// Replaces any existing payload. The level goes under the BeatPuzzle gift key and isrequest is
    /// true. BuildPuzzleHelpCompleted uses the same key with isrequest false, so the two kinds
    /// differ only by that flag. Both callbacks read the level back from this key.
    /// </summary>
    public static void BuildPuzzleHelpRequest(CustomAppRequest request, int nLevel)
    {
        request.title = Localization.Get("#puzzle_share_request_title");
        request.msg = string.Format(Localization.Get("#puzzle_share_mailbox_need"), nLevel);

        request.requestData = new Dictionary<string, object>();
        request.callback = HelpRequestCallback;

        request.requestData[zFriendFlixUser.getKeyForGiftType(zFriendFlixUser.GiftTypes.BeatPuzzle)] = nLevel;
        request.requestData["isrequest"] = true;
    }

    public static void BuildPuzzleHelpCompleted(CustomAppRequest request, int nLevel)
    {
        request.title = Localization.Get("#puzzle_share_request_title");
        request.msg = string.Format(Localization.Get("#puzzle_share_mailbox_beat"), nLevel);

        request.requestData = new Dictionary<string, object>();
        request.callback = HelpRequestCompletedCallback;

        request.requestData[zFriendFlixUser.getKeyForGiftType(zFriendFlixUser.GiftTypes.BeatPuzzle)] = nLevel;
        request.requestData["isrequest"] = false;
    }

    public static void HelpRequestCallback(int nRequests, CustomAppRequest request)
    {
        // Runs only when at least one request went out. It records now as the last-used time,
        // which the wait-hours check in AllowHelp reads, and then logs the level and count.
        if (nRequests > 0)
        {
            LocalSaveData.setDate(SaveKey_LastUsed, DateTime.Now, FBUtil.GetDateFormat());
            LocalSaveData.save();

            int nLevel = zUser.getInt(request.requestData[zFriendFlixUser.getKeyForGiftType(zFriendFlixUser.GiftTypes.BeatPuzzle)]);

            const string EVENT_AREA = "Engagement";
            const string EVENT_GROUP = "PuzzleSharing";
            const string EVENT_TYPE = "SentRequest";

            Analytics.LogEventUP(EVENT_AREA, EVENT_GROUP, null, EVENT_TYPE, new SOList { { "Level", nLevel }, { "Count", nRequests } });
            Analytics.TrackMessage(dravalinUtils.getZids(request.zUserRecipients), "request", "sent", "BeatPuzzle", "requested", null, null, null);
        }
    }

    public static void HelpRequestCompletedCallback(int nRequests, CustomAppRequest request)
    {
        if (nRequests > 0)
        {
            int nLevel = zUser.getInt(request.requestData[zFriendFlixUser.getKeyForGiftType(zFriendFlixUser.GiftTypes.BeatPuzzle)]);

            const string EVENT_AREA = "Engagement";
            const string EVENT_GROUP = "PuzzleSharing";
            const string EVENT_TYPE = "SentSuccess";

            Analytics.LogEventUP(EVENT_AREA, EVENT_GROUP, null, EVENT_TYPE, new SOList { { "Level", nLevel }, { "Count", nRequests } });
        }
    }

    public bool AllowHelp()
    {
        // The gates run in order, and the first one that fails returns false: no shared puzzle in
        // progress, the selected level is the current one, not a quest, and not FTUE.
        if (Game.Get.puzzleContext != null)
        {
            return false;
        }

        if (!Game.Get.selected.isCurrentLevel)
        {
            return false;
        }

        if (Game.Get.selected.isQuest)
        {
            return false;
        }

        if (Game.Get.selected.isFTUE)
        {
            return false;
        }

        const string CONFIG_MinUserLives = "PuzzleSharingMaxLives";
        // Help is offered only when lives are at or below the configured value; with the default
        // of 0, only a player with no lives left qualifies.
        int maxLives = GameConfig.getValue(CONFIG_MinUserLives, 0);
        if (Game.Get.progressTracking.life.lives > maxLives)
        {
            return false;
        }


        const string CONFIG_FailedCount = "PuzzleSharingMinFails";
        // The stored count of failures on the current level must reach the configured minimum;
        // with the default of 0 this check always passes.
        int minFails = GameConfig.getValue(CONFIG_FailedCount, 0);
        const string LocalSaveData_FailedCurrentLevelCount = "FailedCurrentLevelCount";
        int fails = LocalSaveData.getInt(LocalSaveData_FailedCurrentLevelCount, 0);
        if (fails < minFails)
        {
            return false;
        }

        const string CONFIG_WaitHours = "PuzzleSharingWaitHours";

        // The time since the last request sent, stored by HelpRequestCallback, must exceed the
        // configured number of hours.
        if (!zFriendFlixUser.hasTimeLapsed(true, SaveKey_LastUsed, FBUtil.GetDateFormat(), CONFIG_WaitHours, DateTime.MinValue, string.Empty))
        {
            return false;
        }

        return true;
    }

    public bool ShouldShowHelpedFriendsCount()
    {
        int friendsHelped = GetFriendsHelpedCount();
        // True once the player has helped at least one friend.
        return (friendsHelped > 0);
    }
}
