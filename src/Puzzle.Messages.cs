/*
 * Routes the puzzle screen's string commands and UI events to the matching action: pausing, quit
 * and retry confirmation, out-of-lives and out-of-moves handling, the post-round flow back to the
 * map, in-game powerups and coin purchases. Button clicks and several event handlers feed
 * `ProcessMessage`, which dispatches on the command text and sometimes re-enters itself with a
 * follow-up command. `m_sBackButtonFunction` works as a stack of command strings: opening a popup
 * pushes the command that should close it, the "backbutton" command replays the top entry, and the
 * closing command pops it. Popups are built from `Resources` prefabs with `UIPrefabber` and
 * registered with `UIGlobal`, while `DismissPopup` unregisters and destroys them. Purchases run
 * through the `BuySomethingCR` coroutine, which reports the outcome to a callback;
 * `m_bDoNotProcess` makes `ProcessMessage` drop every command while the help-request popup is
 * running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class Puzzle : MonoBehaviour
{
    /// <summary>
    /// Only the "Startup" event is handled; any other event name is ignored. It walks the
    /// connector's path transforms and binds each one by name: "PuzzleCenter" follows this puzzle's
    /// transform and "TopCenter" follows the environment's center anchor. Paths with any other name
    /// are left unbound.
    /// </summary>
    private void OnAnimationConnectorEvent(AnimationConnectorEvent e)
    {
        switch (e.acEvent)
        {
            case "Startup":
                foreach (Transform path in e.ac.m_Path)
                {
                    // Empty slots in the path list are skipped, so the name lookup below never
                    // runs on a missing entry.
                    if (path == null)
                        continue;
                    switch (path.name)
                    {
                        case "PuzzleCenter":
                            e.ac.SetTarget(path, transform, false);
                            break;
                        case "TopCenter":
                            e.ac.SetTarget(path, Environment.get.m_CenterAnchor, false);
                            break;
                    }
                }
                break;
        }
    }

    /// <summary>
    /// The button's GameObject and location are passed on as well. "InGamePowerup" reads the
    /// `UIPowerup` from that object's parent, and "askfriendsunlocklevelset" hands the location to
    /// the login flow.
    /// </summary>
    void OnUIMessageEvent(UIMessageEvent e)
    {
        this.ProcessMessage(e.buttonZ.m_ClickCommand, e.buttonZ.gameObject, e.buttonZ.m_ButtonLocation);
    }

    /// <summary>
    /// The offer popup is closed before `crExtendGame` starts. That coroutine stops at once if the
    /// user can now afford the out-of-moves product. Otherwise it opens the coin store, or it shows
    /// the purchase confirmation when a cost override is set.
    /// </summary>
    private void OnStarterPackBoughtEvent(StarterPackBoughtEvent e)
    {
        this.dismissStarterPackOffer();
        base.StartCoroutine(this.crExtendGame());
    }

    private void dismissStarterPackOffer()
    {
        this.DismissPopup(this.m_UIStarterPackOffer, false);
        // The field is cleared after dismissal so later null checks treat the offer as gone.
        this.m_UIStarterPackOffer = null;
    }


    /// <summary>
    /// `bPauseRetry` records which button opened the dialog, and the shared "quit confirm" command
    /// later reads it to choose between restarting and returning to the map. The pause menu plays
    /// its outro first, so only the confirm dialog is visible.
    /// </summary>
    void DoQuitConfirm(bool bIsRetry)
    {
        UIGlobal.instance.playOutro(m_PauseMenuDialog, false, true, true);
        bPauseRetry = bIsRetry;

        // Each command that closes this dialog pops this entry: "quit cancel", "quit confirm",
        // "pause quit confirm" and "pause retry confirm". If it were left on the stack, a later
        // Back press would replay "quit cancel".
        m_sBackButtonFunction.Add("quit cancel");
        m_UIQuitConfirm = UIPrefabber.Build(Resources.Load(m_UI.m_QuitConfirm) as GameObject);
        // The animator is added here so `DismissPopup` can play a dismiss animation and delay the
        // destroy, instead of removing the dialog at once.
        m_UIQuitConfirm.AddComponent<UIPopupAnimator>();
        UIGlobal.instance.playIntro(m_UIQuitConfirm);
        UIQuitConfirmScreen QuitConfirm = m_UIQuitConfirm.GetComponent<UIQuitConfirmScreen>();
        if (QuitConfirm != null)
            QuitConfirm.SetupQuitConfirm(bIsRetry);
    }

    private void showNextQuestNotificationReminder()
    {
        // A Back press declines the reminder. "cancel_notifications_reminder" and
        // "accept_notifications_reminder" both go on to the "next" command afterwards.
        m_sBackButtonFunction.Add("cancel_notifications_reminder");
        m_UINextQuestNotificationReminder = UIPrefabber.Build(Resources.Load(m_UI.m_NextQuestNotificationReminderPrefab) as GameObject);
        UIGlobal.instance.pushPopup(m_UINextQuestNotificationReminder, false);
    }

    /// <summary>
    /// The script is told whether the player accepted before the popup is popped from the
    /// `UIGlobal` stack and destroyed. Nothing happens if no reminder is open.
    /// </summary>
    private void closeNextQuestNotificationReminder(bool bAccepted)
    {
        if (m_UINextQuestNotificationReminder != null)
        {
            UINotificationReminder script = m_UINextQuestNotificationReminder.GetComponent<UINotificationReminder>();
            if (script != null)
            {
                script.OnClose(bAccepted);
            }

            UIGlobal.instance.popPopup(false);
            ZDestroy.Destroy(m_UINextQuestNotificationReminder, 0.0f);
        }
    }

    void ShowAskFriendUnlockLevelSetPopup(string sButtonLocation = "")
    {
        // A logged-in user gets the invite popup at once. Otherwise `UIGlobal` is flagged to
        // require the viral-gate popup when the map is next shown, and the login flow starts with
        // the clicked button's location.
        if (zCurrentUser.instance.isLoggedIn())
        {
            // The invite popup reuses the `m_UIRoundOver` slot, so the round-over popup is
            // dismissed first. "cancel invite friends" later dismisses the invite popup and calls
            // `showSuccessFailWindow` again.
            this.DismissPopup(this.m_UIRoundOver);
            this.m_UIRoundOver = UIPrefabber.Build(Resources.Load(this.m_UI.m_AskFriends) as GameObject);
            if (m_UIRoundOver != null)
            {
                UIInviteFriends invites = this.m_UIRoundOver.GetComponentInChildren<UIInviteFriends>();
                if (invites != null)
                {
                    invites.Setup(UIInviteFriends.MessageType.RequestViralGateKey);
                }
                // `crBackButtonTracking` is given "cancel invite friends" together with the popup,
                // pairing a Back press with closing this popup.
                base.StartCoroutine(this.crBackButtonTracking("cancel invite friends", m_UIRoundOver));
            }
        }
        else
        {
            UIGlobal.instance.m_RequirePopupOnReturnToMap = UIGlobal.RequiredPopupTypes.viralgate;
            zCurrentUser.StartLoginGameStateFromClick(sButtonLocation);
        }
    }

    void TryQuest()
    {
        // The top popup is popped before any branch runs, so all three outcomes start from the
        // same popup stack.
        UIGlobal.instance.popPopup(true);
        if (progressEvent.goalAchieved)
        {
            DismissPopup(m_UIRoundOver);
            movesEvent.FinalizeRound();
            // The next quest number is the selected level index plus one; for example, index 2
            // queues quest 3 as the next puzzle before the return to the map.
            var questType = Game.Get.selectedLevelIndex + 1;
            bool nextQuest = true;
            PuzzleToPuzzleFlowManager.instance.SetQueuedPuzzle(questType, nextQuest);
            returnToMap();
        }
        else if (Game.Get.progressTracking.life.outOfLives)
        {
            ShowOutOfLivesPopUp();
        }
        else
        {
            isRetry = true;
            DismissPopup(m_UIRoundOver);
            // Every restart path adds 1 to this locally saved counter before entering the puzzle
            // state again, so it counts retries.
            LocalSaveData.addInt("InternstitialAdActionCounter", 1);
            base.StartCoroutine(crPostSelect(Game.eStates.puzzle));
        }
    }

    private void OnLivesUpsellPurchasedEvent(UIOutOfLivesUpsell.UpsellPurchasedEvent e)
    {
        // The purchase time is stored with the date format from `FBUtil.GetDateFormat()`. The
        // command is then re-sent as "retry", which checks lives again before restarting.
        zCurrentUser.instance.setDate("LastBoughtOutOfLives", DateTime.Now, FBUtil.GetDateFormat());
        this.ProcessMessage("retry");
    }

    void ShowLivesUpsell()
    {
        this.m_UINoMoreLives = UIPrefabber.Build(Resources.Load(this.m_UI.m_OutOfLivesUpsell) as GameObject);
        UIGlobal.instance.pushPopup(m_UINoMoreLives);
    }
    void TryShowOutOfLivesAd()
    {
        // The standard ad plays only when lives are exhausted and the current user is not a
        // spender.
        if (Game.Get.progressTracking.life.outOfLives && !zFriendFlixUser.isSpender((zUser)zCurrentUser.instance))
        {
            AdSystemGame.PlayStandard();
        }
    }

    void ProcessMessage(string m, GameObject go = null, string sButtonLocation = "")
    {
        // Commands are dropped, not queued, while `crShowRequestHelpPopup` has this flag set; that
        // coroutine re-sends "cancel" itself once it clears the flag.
        if (this.m_bDoNotProcess)
            return;

        // Command strings with no matching case fall through and do nothing.
        switch (m)
        {
            case "backbutton":
                // The top back-button entry is re-dispatched without being removed here; the
                // handler for that entry is responsible for popping it.
                this.ProcessMessage(AIUtils.Last(this.m_sBackButtonFunction));
                break;
            case "pause":
                // Pausing is refused while pausing is disabled, while a modal dialog is up, in
                // demo mode and during the FTUE. The pause sound event is raised before the
                // `PauseGame` coroutine starts.
                if (!m_DisablePauseMenu && !UIGlobal.instance.isModalDialogActive() && !TestSetup.get.m_DemoMode && !activeFTUE)
                {
                    ZEventSystem.Raise(new GameAudioScript.PuzzlePauseSoundEvent(true));
                    base.StartCoroutine(this.PauseGame());
                }
                break;
            case "pause quit":
                this.DoQuitConfirm(false);
                break;
            case "pause retry":
                this.DoQuitConfirm(true);
                break;
            case "pause resume":
                // Resuming raises the unpause sound event and sets `m_bResume` instead of calling
                // a resume method. Any open quit-confirm dialog is dismissed with its animation.
                ZEventSystem.Raise(new GameAudioScript.PuzzlePauseSoundEvent(false));
                this.DismissPopup(this.m_UIQuitConfirm, false);
                this.m_bResume = true;
                break;
            case "quit cancel":
                // The "quit cancel" entry pushed by `DoQuitConfirm` is popped first. If the game
                // is still paused, the dialog's background dim is switched off and the pause menu
                // intro plays again; otherwise the game resumes through `m_bResume`.
                AIUtils.PopLast<string>(this.m_sBackButtonFunction);
                this.DismissPopup(this.m_UIQuitConfirm, false);
                if (this.m_bPaused)
                {
                    UIQuitConfirmScreen quitConfirm = this.m_UIQuitConfirm.GetComponent<UIQuitConfirmScreen>();
                    if (quitConfirm != null && quitConfirm.m_BackgroundDim != null)
                    {
                        quitConfirm.m_BackgroundDim.SetActive(false);
                    }
                    UIGlobal.instance.playIntro(this.m_PauseMenuDialog);
                }
                else
                {
                    this.m_bResume = true;
                }
                break;
            case "pause settings":
                // This works like `DoQuitConfirm`: the pause menu plays its outro,
                // "settings_cancel" is pushed for Back, and the settings prefab gets a
                // `UIPopupAnimator` that is presented with `PresentRealtime`.
                UIGlobal.instance.playOutro(this.m_PauseMenuDialog, false, true, true);
                this.m_sBackButtonFunction.Add("settings_cancel");
                this.m_UIInGameSettings = UIPrefabber.Build(Resources.Load(this.m_UI.m_InGameSettingsPrefab) as GameObject);
                UIPopupAnimator UIIGSetAnim = this.m_UIInGameSettings.AddComponent<UIPopupAnimator>();
                UIIGSetAnim.PresentRealtime();
                break;
            case "quit confirm":
                zAudioController.Play("SubSelect", 1f, 0f, 0f);
                // `bPauseRetry` comes from `DoQuitConfirm`. In both branches the dialog is
                // dismissed, its back-button entry is popped, the quit is reported to
                // `progressEvent` and the round is finalized before the next screen is chosen.
                if (bPauseRetry)
                {
                    DismissPopup(m_UIQuitConfirm);
                    AIUtils.PopLast<string>(m_sBackButtonFunction);
                    progressEvent.quit();
                    movesEvent.FinalizeRound();
                    // A retry with no lives left cannot restart. Instead the map is told to show
                    // the out-of-lives popup on launch, and the player goes back to the map.
                    if (Game.Get.progressTracking.life.outOfLives)
                    {
                        Map.bShowOutOfLivesOnLaunch = true;
                        returnToMap();
                    }
                    else
                    {
                        // `PuzzleInitialized` is cleared and `isRetry` is set before the puzzle
                        // state is entered again through `crPostSelect`. The "play" command later
                        // reads `isRetry` to tell a restart from a first entry.
                        PuzzleInitialized = false;
                        isRetry = true;
                        LocalSaveData.addInt("InternstitialAdActionCounter", 1);
                        base.StartCoroutine(crPostSelect(Game.eStates.puzzle));
                    }
                }
                else
                {
                    DismissPopup(m_UIQuitConfirm);
                    AIUtils.PopLast<string>(m_sBackButtonFunction);
                    progressEvent.quit();
                    movesEvent.FinalizeRound();
                    returnToMap();
                }

                break;
            // This is the same as the quit branch of "quit confirm" without reading `bPauseRetry`.
            // Here `movesEvent` may be null, and then finalizing the round is skipped.
            case "pause quit confirm":
                zAudioController.Play("SubSelect", 1f, 0f, 0f);
                DismissPopup(m_UIQuitConfirm);
                AIUtils.PopLast<string>(m_sBackButtonFunction);
                progressEvent.quit();
                if (movesEvent != null)
                    movesEvent.FinalizeRound();
                returnToMap();
                break;

            // This matches the retry branch of "quit confirm" without reading `bPauseRetry`,
            // including the return to the map when no lives are left.
            case "pause retry confirm":
                zAudioController.Play("SubSelect", 1f, 0f, 0f);
                DismissPopup(m_UIQuitConfirm);
                AIUtils.PopLast<string>(m_sBackButtonFunction);
                progressEvent.quit();
                movesEvent.FinalizeRound();
                if (Game.Get.progressTracking.life.outOfLives)
                {
                    Map.bShowOutOfLivesOnLaunch = true;
                    returnToMap();
                }
                else
                {
                    PuzzleInitialized = false;
                    isRetry = true;
                    LocalSaveData.addInt("InternstitialAdActionCounter", 1);
                    base.StartCoroutine(crPostSelect(Game.eStates.puzzle));
                }
                break;
            case "settings_cancel":
                // This mirrors "quit cancel" for the settings pane. The entry is popped, the pane
                // is dismissed, then either the pause menu returns without the pane's background
                // dim or the game resumes.
                DismissPopup(m_UIInGameSettings);
                AIUtils.PopLast<string>(m_sBackButtonFunction);
                if (m_bPaused)
                {
                    UISettingsPane settingsPane = this.m_UIInGameSettings.GetComponent<UISettingsPane>();
                    if (settingsPane != null && settingsPane.m_BackgroundDim != null)
                    {
                        settingsPane.m_BackgroundDim.SetActive(false);
                    }
                    UIGlobal.instance.playIntro(m_PauseMenuDialog);
                }
                else
                {
                    this.m_bResume = true;
                }
                break;
            case "play":
                zAudioController.Play("SelectPlay", 1f, 0f, 0f);
                // On a retry the puzzle was already restarted, so this only pops the pre-play
                // popup and clears `isRetry`. A first play enters the puzzle state instead.
                if (isRetry == true)
                {
                    UIGlobal.instance.popPopup(true);
                    isRetry = false;
                }
                else
                {
                    base.StartCoroutine(crPostSelect(Game.eStates.puzzle));
                }
                break;
            case "cancelstarterpack":
                // The "cancelstarterpack" entry is popped and the offer closed, and then
                // `showOutOfMoves` takes the player back to the out-of-moves flow.
                AIUtils.PopLast<string>(this.m_sBackButtonFunction);
                dismissStarterPackOffer();
                showOutOfMoves();
                break;
            case "cancelbuycoinproduct":
                // `false` keeps the player in the puzzle. `dismissPowerupBasket` then shows either
                // the out-of-lives popup or the fail window.
                dismissPowerupBasket(false);
                break;
            case "retry":
                RetryPuzzle();
                break;
            case "cancel lives":
            // Both commands share this body and differ only in the upsell check below. Cancelling
            // the upsell itself never re-opens the upsell.
            case "cancel lives upsell":
                UIGlobal.instance.popPopup(true);
                // The lives popup is popped and its reference cleared before lives are checked
                // again.
                m_UINoMoreLives = null;
                {
                    // If lives were refilled in the meantime, a second popup is popped and the
                    // puzzle is retried.
                    if (!Game.Get.progressTracking.life.outOfLives)
                    {
                        //we bought lives from somewhere and now have enough to play on
                        UIGlobal.instance.popPopup(false);
                        this.ProcessMessage("retry");
                    }
                    else
                    {
                        if (m_UIPowerupBasket != null)
                        {
                            // The basket is closed with `true`, which also starts the return to
                            // the map through `returnToMap`.
                            dismissPowerupBasket(true);
                        }

                        // The upsell is shown only for the plain "cancel lives" command and only
                        // when `UIOutOfLivesUpsell.ShouldShowLivesUpsell` agrees; otherwise the ad
                        // cooldown path runs.
                        bool bShowLivesUpsell = m != "cancel lives upsell" && UIOutOfLivesUpsell.ShouldShowLivesUpsell();
                        if (bShowLivesUpsell)
                        {
                            ShowLivesUpsell();
                        }
                        else
                        {
                            // The ad cooldown defaults to 180 seconds. If the last ad was seen 100
                            // seconds ago, the threshold is still 80 seconds ahead and no ad
                            // plays; after 181 seconds one does. With no saved time the default of
                            // `DateTime.MinValue` lets the first ad through.
                            var secondsBetweenAds = GameConfig.getValue("OutOfLivesAdCooldownSeconds", 180);
                            var lastDateTime = LocalSaveData.getDate("LastSeenOutOfLivesAdDateTime", DateTime.MinValue).AddSeconds(secondsBetweenAds);
                            if (DateTime.Now > lastDateTime)
                            {
                                // The time is saved and flushed before the ad is attempted. A
                                // second cancel within the cooldown is therefore skipped even if
                                // `TryShowOutOfLivesAd` plays nothing.
                                LocalSaveData.setDate("LastSeenOutOfLivesAdDateTime", DateTime.Now, zFriendFlixUser.getDateFormat());

                                LocalSaveData.save();
                                TryShowOutOfLivesAd();
                            }
                        }
                    }
                }
                break;

            case "Quest Next":
                returnToMap();
                break;
            case "cancel":
                {
                    // A restart leaves an extra popup on the stack, and it is popped first.
                    if (isRetry == true)
                    {
                        UIGlobal.instance.popPopup(true);
                    }

                    bool bHelpIsAllowed = PuzzleSharingManager.get.AllowHelp();
                    // The help request is offered at most once per puzzle.
                    // `crShowRequestHelpPopup` sets `m_bPuzzleHelpHasBeenSurfaced` and then
                    // re-sends "cancel", which then takes the else branch.
                    if (!m_bPuzzleHelpHasBeenSurfaced && bHelpIsAllowed)
                    {
                        base.StartCoroutine(this.crShowRequestHelpPopup());
                    }
                    else
                    {
                        bool bShowReminderPopup = false;
                        // The reminder appears only after a won quest whose `activeQuest` is 0,
                        // and only when next-quest local notifications were turned off. The saved
                        // setting defaults to true, so a player who never changed it gets no
                        // reminder.
                        if (progressEvent.goalAchieved && Game.Get.selected.isQuest && Game.Get.selected.activeQuest == 0 &&
                            LocalSaveData.getBool("EnableLocalNotifications_NextQuest", true) == false)
                        {
                            bShowReminderPopup = true;
                        }

                        if (bShowReminderPopup)
                        {
                            showNextQuestNotificationReminder();
                        }
                        else
                        {
                            // Without a reminder the round is finalized here. The reminder
                            // commands reach "next" without finalizing again.
                            movesEvent.FinalizeRound();
                            goto case "next";
                        }
                    }
                }
                break;
            case "cancel_notifications_reminder":
                // Declining continues to "next" through the goto, the same as accepting.
                closeNextQuestNotificationReminder(false);
                //continue loading next quest
                goto case "next";
            case "accept_notifications_reminder":
                closeNextQuestNotificationReminder(true);
                //continue loading next quest
                goto case "next";
            case "next":
                {
                    // `SelectPlay` and a "PostGameShare" cancel share event are raised before the
                    // transition, so listeners see the round end before the map loads.
                    ZEventSystem.Raise(new SelectPlay());
                    var share = new ShareMessageEvent("PostGameShare", ShareMessageEvent.MsgType.cancel);
                    ZEventSystem.Raise(share);
                    returnToMap();
                }
                break;
            case "sharescore_new":
                {
                    // The post-round score-share screen is entered as its own game state through
                    // `crPostSelect`.
                    base.StartCoroutine(this.crPostSelect(Game.eStates.levelend_score_share));
                }
                break;
            case "send_puzzle_help":
                {
                    this.SendPuzzleHelp();
                }
                break;
            case "OutOfMovesQuit":
                {
                    // Both out-of-moves choices are ignored when no round-over popup is open.
                    // Quitting also pops the top back-button entry.
                    if (m_UIRoundOver != null)
                    {
                        AIUtils.PopLast<string>(this.m_sBackButtonFunction);
                        base.StartCoroutine(this.crOutOfMovesQuit());
                    }
                }
                break;
            case "OutOfMovesPlayOn":
                {
                    if (m_UIRoundOver != null)
                    {
                        OutOfMovesPlayOn();
                    }
                }
                break;
            case "UseHammer":
                {
                    // The no-possible-fail state is reset and the round resumed before the
                    // "#Powerup_Friend_Title" inventory is activated as a powerup.
                    progressEvent.NoPossibleFailReset();
                    ResumeRound();

                    var inv = Game.Get.powerupInventory.getInv("#Powerup_Friend_Title");
                    base.StartCoroutine(crIPowerUp(inv, true));
                }
                break;
            case "InGamePowerup":
                {
                    //this message came from one of the in-game powerups
                    UIPowerup powerup = go.transform.parent.gameObject.GetComponent<UIPowerup>();
                    if (powerup != null)
                    {
                        base.StartCoroutine(crIPowerUp(powerup.inventory, true));
                    }
                }
                break;
            case "powerup cancel":
                {
                    // This only raises the flag. The loops in `crInGamePowerup` check it after
                    // each step, unwind the tutorial and reset the queue panel.
                    m_RetractPowerupInProgress = true;
                }
                break;
            case "cancelbuypowerup":
                {
                    // While a round-over popup is open the selection is kept; otherwise cancelling
                    // the purchase forgets the chosen powerup.
                    if (m_UIRoundOver == null)
                    {
                        m_SelectedPowerup = null;
                    }
                }
                break;
            case "confirmBuyPowerup":
                {
                    // The purchase starts only during play with a powerup selected. Its coin
                    // product ID selects the product, and a wallet modifier built for that product
                    // and powerup is passed to `BuySomethingCR`, which reports to
                    // `PowerupPurchaseCallback`.
                    if (m_UIRoundOver == null && m_SelectedPowerup != null)
                    {
                        string sID = m_SelectedPowerup.getPowerup.m_CoinProductID;
                        CoinPurchaseProduct purchaseProduct = CoinPurchaseProducts.instance.getProduct(sID);

                        CParseWalletModifierSpend oWalletModifier = new CParseWalletBuyPowerUpsModifier(purchaseProduct, m_SelectedPowerup);
                        base.StartCoroutine(BuySomethingCR(sID, oWalletModifier, PowerupPurchaseCallback));
                    }
                }
                break;
            case "askfriendsunlocklevelset":
                {
                    ShowAskFriendUnlockLevelSetPopup(sButtonLocation);
                }
                break;
            case "tryQuest":
                {
                    TryQuest();
                }
                break;
            case "cancel invite friends":
                {
                    DismissPopup(m_UIRoundOver);
                    showSuccessFailWindow();
                }
                break;
            case "skip ftue":
                {
                    // This only sets flags; the FTUE code that reads them is not in this class
                    // part.
                    m_FTUESkipped = true;
                }
                break;
            case "skip_entire_ftue":
                {
                    m_skipEntireFTUE = true;
                    // The skip-all choice also records an analytics click.
                    Analytics.Click("ftue_skip_entire");
                }
                break;
        }
    }



    private IEnumerator crShowRequestHelpPopup()
    {
        // Blocking commands first keeps button presses from acting during the request popup. The
        // surfaced flag is set before the popup, so the re-sent "cancel" at the end does not open
        // it a second time.
        this.m_bDoNotProcess = true;
        this.m_bPuzzleHelpHasBeenSurfaced = true;
        DismissPopup(m_UIRoundOver);

        PuzzleSharingRequestHelper sharingHelper = new PuzzleSharingRequestHelper();
        yield return base.StartCoroutine(sharingHelper.crShowRequestPopup());
        // The block must be lifted before "cancel" is re-sent, or `ProcessMessage` would drop that
        // command and the post-round flow would stall.
        this.m_bDoNotProcess = false;
        this.ProcessMessage("cancel");
    }

    private void SendPuzzleHelp()
    {
        base.StartCoroutine(this.crSendPuzzleHelp());
    }

    IEnumerator crSendPuzzleHelp()
    {
        // The round-over popup is dismissed if present, then the success is reported with the
        // active custom level info before rewards are read.
        if (m_UIRoundOver != null)
        {
            this.DismissPopup(m_UIRoundOver);
        }

        PuzzleSharingManager.get.SendSuccess(this, Game.Get.puzzleContext.activeCustomLevelInfo);
        CustomReward reward = PuzzleSharingManager.get.GetRewards();
        // Only the first gift entry is presented. When there are no gifts the coroutine goes
        // straight to "next".
        if (reward.gifts.Count > 0)
        {
            GiftParameters param = new GiftParameters(reward.gifts[0].gift, reward.gifts[0].quantity, "#puzzle_sharing_gift");
            param.m_PreCollectMessage = "#puzzle_sharing_collect_gift";
            param.m_Source = "PuzzleSharing";
            param.m_Callback = null;
            yield return base.StartCoroutine(param.crShow());
        }
        this.ProcessMessage("next");
    }

    void ShowOutOfLivesPopUp()
    {
        // The out-of-lives popup is built, pushed onto the `UIGlobal` stack and tracked for
        // analytics under "out_of_lives_puzzle".
        this.m_UINoMoreLives = UIPrefabber.Build(Resources.Load(this.m_UI.m_OutOfLives) as GameObject);
        UIGlobal.instance.pushPopup(m_UINoMoreLives);
        Analytics.TrackPopup(m_UINoMoreLives, "out_of_lives_puzzle");
    }

    void RetryPuzzle()
    {
        zAudioController.Play("SubSelect", 1f, 0f, 0f);
        // With no lives left the retry turns into the out-of-lives popup. Otherwise the top popup
        // is popped, the round-over popup is destroyed after 0.1 seconds and its reference
        // cleared, the retry counter is raised and the puzzle restarts.
        if (Game.Get.progressTracking.life.outOfLives)
        {
            ShowOutOfLivesPopUp();
        }
        else
        {
            isRetry = true;
            UIGlobal.instance.popPopup(false);
            ZDestroy.Destroy(this.m_UIRoundOver, 0.1f);
            this.m_UIRoundOver = null;
            LocalSaveData.addInt("InternstitialAdActionCounter", 1);
            base.StartCoroutine(crPostSelect(Game.eStates.puzzle));
        }
    }

    private void OnUIViralGateUnlockPurchasedEvent(UIViralGateUnlockPurchasedEvent e)
    {
        // Unlocking the gate by purchase continues the post-round flow exactly as if the player
        // had pressed cancel.
        this.ProcessMessage("cancel");
    }

    IEnumerator crOutOfMovesQuit()
    {
        //trigger any needs animations
        UIOutOfMoves pOutOfMoves = m_UIRoundOver.GetComponent<UIOutOfMoves>();
        if (pOutOfMoves != null)
        {
            pOutOfMoves.DoQuitChoice();
        }
        UIOutOfMovesConfirmationPopup pOutOfMovesConfirmation = m_UIRoundOver.GetComponent<UIOutOfMovesConfirmationPopup>();
        if (pOutOfMovesConfirmation != null)
        {
            pOutOfMovesConfirmation.DoQuitChoice();
        }

        yield return new WaitForSeconds(ms_fOutOfMovesChoiceWaitTime);

        DismissPopup(m_UIRoundOver);
        // The fail window opens 0.2 seconds later with both flags true. `dismissPowerupBasket`
        // passes false for both.
        base.StartCoroutine(handleFailWindow(0.2f, true, true));
    }



    //  Starts a Coroutine that purchases a purchaseable item (Coin product, Powerup, etc.)
    // Note: The callback is called whenever the coroutine is finished - whether successful or not.
    private IEnumerator BuySomethingCR( string sID, CParseWalletModifierSpend oWalletModifier, BuySomethingCallback oCallback,
        int? nExtendGameCostOverride = null)
    {
        CPurchaseResult oPurchaseResult = new CPurchaseResult();
        // In simulate mode the cost override is forced to 0 before the purchase starts.
        if( TestSetup.get.m_Simulate)
        {
            nExtendGameCostOverride = 0;
        }

        yield return StartCoroutine(CoinPurchaseProducts.instance.tryPurchaseProductCR(sID, oPurchaseResult,
            oWalletModifier, nExtendGameCostOverride));

        // The callback runs after the purchase coroutine ends, whether it succeeded or failed.
        // Callers read `m_oPurchaseResult` to learn which.
        oCallback(sID, oPurchaseResult);
    }

    private void ExtendGamePurchaseCallback(string sID, CPurchaseResult oPurchaseResult)
    {
        // Spent cents are added to progress tracking only on success. `crExtendGamePurchase` is
        // started with the outcome either way.
        bool bSuccess = ( oPurchaseResult.m_oPurchaseResult == CoinPurchaseProducts.PurchaseResult.Success);
        if (bSuccess)
        {
            progressEvent.AddPurchaseCents(oPurchaseResult.m_nTotalPurchaseCents);
        }

        base.StartCoroutine(this.crExtendGamePurchase(sID, bSuccess));

        // When the "OutOfMoves_ReducePurchaseFrictionTest" config is on and the purchase failed
        // for lack of funds while the out-of-moves popup is open, the waiting flag is set.
        // `OnRequestRemoveCoinStoreEvent` then offers the confirmation once the coin store closes.
        if (GameConfig.getValue("OutOfMoves_ReducePurchaseFrictionTest", false))
        {
            if (oPurchaseResult.m_oPurchaseResult == CoinPurchaseProducts.PurchaseResult.FailedNoFunds)
            { 
                if ( m_UIRoundOver != null )
                { 
                    UIOutOfMoves outOfMoves = m_UIRoundOver.GetComponent<UIOutOfMoves>();
                    if ( outOfMoves != null )
                    {
                        this.m_WaitingOnExtengGamePurchase = true;
                    }
                }
            }
        }
    }

    private void OnRequestRemoveCoinStoreEvent(RequestRemoveCoinStoreEvent e)
    {
        // The waiting flag is cleared before the check, so each coin store visit triggers at most
        // one confirmation.
        if (m_WaitingOnExtengGamePurchase)
        {
            m_WaitingOnExtengGamePurchase = false;
            CoinPurchaseProduct PurchaseProduct = CoinPurchaseProducts.instance.getProduct(this.GetOutOfMovesProductID());
            if (PurchaseProduct != null)
            {
                // The override cost replaces the product cost when set. For example, with a cost
                // of 900 and 1000 coins the confirmation popup replaces the top popup; with 800
                // coins nothing is shown.
                int iCost = (m_nExtendGameCostOverride == null ? PurchaseProduct.Cost : m_nExtendGameCostOverride.Value);
                if (zFriendFlixUser.coins((zUser)zCurrentUser.instance) >= iCost)
                {
                    UIGlobal.instance.popPopup(true);
                    this.m_UIRoundOver = UIPrefabber.Build(Resources.Load(this.m_UI.m_OutOfMovesPurchaseConfirmation) as GameObject);
                    UIGlobal.instance.pushPopup(this.m_UIRoundOver, false);
                }
            }
        }
        // This runs whether or not an extend purchase was pending: if the store visit left the
        // selected powerup with stock, the selection is dropped.
        if (m_SelectedPowerup != null && m_SelectedPowerup.available > 0)
        {
            m_SelectedPowerup = null;
        }
    }

    private void PowerupPurchaseCallback(string sID, CPurchaseResult oPurchaseResult)
    {
        bool bSuccess = ( oPurchaseResult.m_oPurchaseResult == CoinPurchaseProducts.PurchaseResult.Success );
        // The pass or fail result and the spent cents are handed to `powerupPurchaseCompleted`.
        powerupPurchaseCompleted(bSuccess, oPurchaseResult.m_nTotalPurchaseCents);
    }


    void destroyPowerupBasketOffer()
    {
        if (m_UIPowerupBasket != null)
        {
            // Whatever popup is on top of the stack is popped, without checking that it is the
            // basket. The pop is skipped when no `UIGlobal` instance exists.
            if (UIGlobal.instance != null)
            {
                UIGlobal.instance.popPopup(true);
            }
            ZDestroy.Destroy(m_UIPowerupBasket);
            m_UIPowerupBasket = null;
        }
    }

    void dismissPowerupBasket(bool bReturnToMap)
    {
        // Three outcomes. With no lives left and no return requested, an out-of-lives popup is
        // pushed while the basket stays open. A return request closes the basket and goes back to
        // the map. Otherwise the basket closes and the fail window opens after 0.2 seconds.
        if (Game.Get.progressTracking.life.outOfLives && !bReturnToMap)
        {
            m_UINoMoreLives = UIPrefabber.Build(Resources.Load(this.m_UI.m_OutOfLives) as GameObject);
            UIGlobal.instance.pushPopup(m_UINoMoreLives);
        }
        else if (bReturnToMap)
        {
            destroyPowerupBasketOffer();
            returnToMap();
        }
        else
        {
            DismissPopup(m_UIPowerupBasket);
            m_UIPowerupBasket = null;
            base.StartCoroutine(handleFailWindow(0.2f, false, false));
        }
    }

    void returnToMap()
    {
        // Destroy effects are turned off before the transition. The target state comes from
        // `CalcPostPuzzleState` and is not always the map.
        DestroyEffect.m_DisableEffect = true;

        Game.Get.ResetCurrentCutsceneAnimInfo();

        Game.eStates postPuzzleState = Game.Get.CalcPostPuzzleState();

        base.StartCoroutine(this.crPostSelect(postPuzzleState));
    }

    void DismissPopup(GameObject popup, bool bImmediate = false)
    {

        //remove popup from stack
        if (UIGlobal.instance.topPopup() == popup)
        {
            UIGlobal.instance.popPopup(false, false);
        }
        UIGlobal.instance.removeModalDialog(popup, false);

        // A null popup returns only after that cleanup, so passing a destroyed or never-built
        // popup is harmless.
        if (popup == null)
            return;

        UIPopupAnimator animator = popup.GetComponent<UIPopupAnimator>();

        // An animated popup is destroyed 0.4 seconds later so its dismiss animation can play; with
        // `bImmediate`, or without an animator, it is destroyed at once.
        if (animator != null && !bImmediate)
        {
            animator.Dismiss(true, true, true);
            ZDestroy.Destroy(popup, 0.4f);
        }
        else
        {
            ZDestroy.Destroy(popup);
        }
    }



    private void OnQuickFailBombAboutToDetonateEvent(QuickFailBomb.AboutToDetonateEvent e)
    {
        // The flag is only set here; nothing in this class part reads it.
        m_bQuickFailBombShouldRequestDefusePurchase = true;
    }

    private void powerupPurchaseCompleted( bool bSuccess, int nTotalPurchaseCents )
    {
        // On success the selected powerup is bought with the spent cents, the selection is cleared
        // and the user is saved both locally and to the server. On failure the selection stays for
        // a retry or for `OnRequestRemoveCoinStoreEvent` to clear.
        if (bSuccess)
        {
            m_SelectedPowerup.buy(false, nTotalPurchaseCents);
            m_SelectedPowerup = null;

            zCurrentUser.instance.save(UserDataStore.LocalAndServer);
        }
    }

    //the powerup check on the queue panel
    IEnumerator crInGamePowerup(PowerupInventoryEvent.Inventory inv, bool cancelable = true)
    {
        // The powerup becomes the current selection even when the player has none, but the body
        // runs only when the count is above zero. `m_PowerupInProgress` stays true while the loops
        // run and is reset at the normal end.
        m_SelectedPowerup = inv;
        if (inv.getPowerupCount() > 0)
        {
            m_PowerupInProgress = true;
            switch (inv.type)
            {
                case PowerupInventoryEvent.ePowerups.kBasicAssist:
                    {
                        // Each pass applies the sticky to the last chosen piece mod, checks for a
                        // retraction or an empty inventory, then waits for the player to pick a
                        // piece mod. The loop repeats until one is found.
                        PuzzlePieceMod ppm = null;
                        do
                        {
                            if (m_SelectedPowerup != null)
                            {
                                yield return StartCoroutine(crIGPSticky(ppm));
                            }
                            if (this.m_RetractPowerupInProgress)
                            {
                                yield return StartCoroutine(crPuzzleNormalUsePowerupTutorial(false));
                                this.m_RetractPowerupInProgress = false;
                                //removing a powerup from the board manually returns the queue
                                if (m_PuzzleQueuePanel != null)
                                {
                                    m_PuzzleQueuePanel.ResetPowerupCheck(true);
                                }
                                yield break;
                            }
                            if (inv.getPowerupCount() == 0)
                            {
                                if (m_PuzzleQueuePanel != null)
                                {
                                    m_PuzzleQueuePanel.ResetPowerupCheck(true);
                                }
                                yield break;
                            }
                            if (m_SelectedPowerup != null && m_SelectedPowerup.available == 0)
                            {
                                yield return StartCoroutine(this.crInGamePowerup(inv, cancelable));
                            }
                            if (inv.removed == false)
                            {
                                yield return StartCoroutine(crInGamePowerup(inv));
                            }
                            // After one 0.4-second glow when nothing is touched, the player gets 9
                            // polls 0.4 seconds apart, about 3.6 seconds. A poll counts only when
                            // `lastMousePos` is within 0.25 of (0.5, 0.5) on both axes: (0.6, 0.4)
                            // passes, (0.8, 0.5) fails.
                            bsLastTouched.DeactivateGlow();
                            PuzzlePiece p = GetLastPiecePlayerTouched();
                            ppm = (p == null) ? null : p.pieceMod;
                            if (ppm == null)
                            {
                                bsLastTouched.ActivateGlow();
                                yield return new WaitForSeconds(0.4f);
                            }

                            Vector2 touchPos = lastMousePos;
                            Vector2 find = Vector2.one * 0.5f;
                            Vector2 diff = find - touchPos;
                            for (int i = 1; i < 10; ++i)
                            {
                                bsLastTouched.ActivateGlow();
                                yield return new WaitForSeconds(0.4f);
                                touchPos = lastMousePos;
                                diff = find - touchPos;
                                if (Mathf.Abs(diff.x) <= 0.25f && Mathf.Abs(diff.y) <= 0.25f)
                                {
                                    p = GetLastPiecePlayerTouched();
                                    ppm = (p == null) ? null : p.pieceMod;
                                    if (ppm != null)
                                        break;
                                }
                            }
                        } while (ppm == null);
                        // After a short pause the glow turns off and the selection is cleared; the
                        // switch then ends with `m_PowerupInProgress` reset.
                        yield return new WaitForSeconds(0.3f);
                        bsLastTouched.DeactivateGlow();
                        m_SelectedPowerup = null;
                    }
                    break;

                case PowerupInventoryEvent.ePowerups.kSwap:  //swapper powerup.  This doesn't explode the pieces, it just becomes two dragable pieces
                    {
                        // The loop runs until a donut piece has been split. A normal piece instead
                        // gets `crIGPBasic` and uses up one of the available charges; touching
                        // nothing switches the phase to selecting and pulses the glow.
                        PuzzlePiece previousChosenPiece = null;

                        bool hasClicked = false;

                        do
                        {
                            if (m_SelectedPowerup != null)
                            {
                                bsLastTouched.DeactivateGlow();
                                PuzzlePiece p = GetLastPiecePlayerTouched();

                                if (p != null)
                                {
                                    // Inside a do-while, `continue` jumps to the `!hasClicked`
                                    // test, so this skips to the next pass without reaching the
                                    // retraction check.
                                    if (pieceIsDonut(p) && currentChosenPiece == previousChosenPiece) continue;

                                    if (!pieceIsDonut(p))
                                    {
                                        yield return StartCoroutine(crIGPBasic(p));
                                        --m_SelectedPowerup.available;
                                    }
                                    else
                                    {
                                        // `m_PowerupInProgress` is off while the pending match
                                        // move finishes and back on afterwards, the same pattern
                                        // `crIGPSticky` uses.
                                        m_PowerupInProgress = false;
                                        yield return StartCoroutine(MatchThree_crFinishMove());

                                        m_PowerupInProgress = true;

                                        Vector3 ppStart = piecePosition(p.boardSpot);
                                        Vector3 posWC = bs2wsSnap(ppStart);
                                        Vector3 delta = posWC - environment.m_CameraWS.position;
                                        delta.y -= 3f;
                                        bool bPositiveZ = delta.z >= 0f;
                                        if (bPositiveZ)
                                        {
                                            delta.z = -delta.z;
                                        }

                                        // The wait is one frame per started 80 units of squared
                                        // camera distance: a `sqrMagnitude` of 200 gives 200 / 80
                                        // = 2.5, so loops 0, 1 and 2 run and 3 frames are skipped.
                                        for (int i = 0; i < Mathf.Abs(delta.sqrMagnitude) / 80f; ++i) yield return null;

                                        tintBoardForPowerup(inv);
                                        // The split starts without being awaited; the fixed wait
                                        // of `m_PopupTime` plus one second covers it before the
                                        // board is tinted again.
                                        StartCoroutine(crSplitPieceIntoExplodableOppositeGravity(p));

                                        --m_SelectedPowerup.available;
                                        yield return new WaitForSeconds(m_PopupTime + 1.0f);

                                        tintBoardForPowerup(inv);

                                        playPowerupStartedSfx(inv.sfxType);
                                        hasClicked = true;
                                        m_SelectedPowerup = null;
                                    }
                                }
                                else
                                {
                                    //touched no pieces, await further input
                                    phase = Phase.Selecting;
                                    bsLastTouched.ActivateGlow();
                                    yield return new WaitForSeconds(0.4f);
                                }
                            }

                            // A retraction ends the swap at once: the flag is cleared, the
                            // tutorial is unwound without the flag used by bombs and keys, the
                            // queue panel is reset and the glow switched off.
                            if (this.m_RetractPowerupInProgress)
                            {
                                this.m_RetractPowerupInProgress = false;
                                yield return StartCoroutine(crPuzzleNormalUsePowerupTutorial(false));
                                //removing a powerup from the board manually returns the queue
                                if (m_PuzzleQueuePanel != null)
                                {
                                    m_PuzzleQueuePanel.ResetPowerupCheck(true);
                                }
                                bsLastTouched.DeactivateGlow();
                                yield break;
                            }
                        } while (!hasClicked);

                        m_SelectedPowerup = null;
                        eraseIGPTutorial();
                        bsLastTouched.DeactivateGlow();
                    }
                    break;

                case PowerupInventoryEvent.ePowerups.kQuickDefuseBomb:
                case PowerupInventoryEvent.ePowerups.kKeyUnlock:
                    {
                        // Defusing a bomb and unlocking a key share one path. It uses the same
                        // touch polling as the basic assist, but the poll loop also stops once a
                        // piece mod is found. The chosen mod then removes itself and one powerup
                        // is spent.
                        PuzzlePieceMod ppm = null;

                        do
                        {
                            bsLastTouched.DeactivateGlow();

                            if (m_SelectedPowerup != null)
                            {
                                yield return StartCoroutine(crIGPSticky(ppm));
                            }

                            if (this.m_RetractPowerupInProgress)
                            {
                                // Here the tutorial is unwound with `true`, unlike the basic
                                // assist and swap paths.
                                yield return StartCoroutine(crPuzzleNormalUsePowerupTutorial(true));
                                this.m_RetractPowerupInProgress = false;
                                //removing a powerup from the board manually returns the queue
                                if (m_PuzzleQueuePanel != null)
                                {
                                    m_PuzzleQueuePanel.ResetPowerupCheck(true);
                                }
                                yield break;
                            }

                            if (inv.getPowerupCount() == 0)
                            {
                                if (m_PuzzleQueuePanel != null)
                                {
                                    m_PuzzleQueuePanel.ResetPowerupCheck(true);
                                }
                                yield break;
                            }

                            if (m_SelectedPowerup != null && m_SelectedPowerup.available == 0)
                            {
                                yield return StartCoroutine(this.crInGamePowerup(inv, cancelable));
                            }

                            if (inv.removed == false)
                            {
                                yield return StartCoroutine(crInGamePowerup(inv));
                            }

                            bsLastTouched.DeactivateGlow();
                            PuzzlePiece p = GetLastPiecePlayerTouched();
                            ppm = (p == null) ? null : p.pieceMod;
                            if (ppm == null)
                            {
                                bsLastTouched.ActivateGlow();
                                yield return new WaitForSeconds(0.4f);
                            }

                            Vector2 vTouchPos = lastMousePos;
                            Vector2 vFind = Vector2.one * 0.5f;
                            Vector2 vDiff = vFind - vTouchPos;

                            // Up to 9 polls 0.4 seconds apart, the same 3.6 seconds and the same
                            // 0.25 window around (0.5, 0.5) as the basic assist loop.
                            for (int i = 0; i < 9 && ppm == null; ++i)
                            {
                                bsLastTouched.ActivateGlow();
                                yield return new WaitForSeconds(0.4f);

                                vTouchPos = lastMousePos;
                                vDiff = vFind - vTouchPos;
                                if (Mathf.Abs(vDiff.x) <= 0.25f && Mathf.Abs(vDiff.y) <= 0.25f)
                                {
                                    p = GetLastPiecePlayerTouched();
                                    ppm = (p == null) ? null : p.pieceMod;
                                    if (ppm != null)
                                        break;
                                }
                            }
                        } while (ppm == null);

                        yield return new WaitForSeconds(0.3f);

                        bsLastTouched.DeactivateGlow();
                        m_SelectedPowerup = null;
                        // The piece mod is sent "removeSelf" by message name, and only then is the
                        // inventory spent.
                        ppm.SendMessage("removeSelf");
                        inv.expendIfPowerup();
                    }
                    break;
            }
            m_PowerupInProgress = false;
            eraseIGPTutorial();
        }
    }

    //This handles the Powerup Sticky
    IEnumerator crIGPSticky(PuzzlePieceMod ppm)
    {
        // The sticky is built from the given piece mod's object by `bsLastTouched` and triggered
        // at once. `m_PowerupInProgress` is off while the match move finishes, then on again, and
        // the sticky object is destroyed in between.
        PuzzlePieceMod ppmGO = bsLastTouched.BuildSticky(ppm.gameObject);

        TriggerPPM(ppmGO);
        m_PowerupInProgress = false;
        yield return StartCoroutine(MatchThree_crFinishMove());

        if (ppmGO != null)
        {
            ZDestroy.Destroy(ppmGO.gameObject);
        }
        m_PowerupInProgress = true;
    }

    private void SavePieceMods(IEnumerable<PuzzlePiece> pieces)
    {
        // Pieces without a board spot are skipped; every other piece's spot saves its piece mods.
        foreach (var piece in pieces)
        {
            var p = piece.boardSpot;

            if (p != null)
                p.SavePieceMods();
        }
    }

    string GetOutOfMovesProductID()
    {
        // Once chosen, the product ID is cached in `m_ActiveOutOfMovesProductID`, so cost lookups
        // and purchases in this puzzle agree on one product while the field is set.
        if (!string.IsNullOrEmpty(m_ActiveOutOfMovesProductID))
            return m_ActiveOutOfMovesProductID;

        string chosenMoreMovesProduct;
        if (!shouldShowFirstTimeOutOfMoveOffer())
        {
            chosenMoreMovesProduct = MORE_MOVES_PRODUCT;
        }
        else
        {
            int firstTimeMoreMovesProductIndex = GameConfig.getValue("FirstTimeOutOfMovesOfferType", 0);
            // The config index picks a first-time product, falling back to `MORE_MOVES_PRODUCT`
            // when it is out of range: with two first-time products, index 1 picks the second and
            // index 2 the fallback.
            chosenMoreMovesProduct = MORE_MOVES_FIRST_TIME_PRODUCTS.Length <= firstTimeMoreMovesProductIndex ? MORE_MOVES_PRODUCT : MORE_MOVES_FIRST_TIME_PRODUCTS[firstTimeMoreMovesProductIndex];
        }
        m_ActiveOutOfMovesProductID = chosenMoreMovesProduct;
        return chosenMoreMovesProduct;
    }


    void OutOfMovesPlayOn()
    {
        // A cost from the open out-of-moves popup takes precedence; otherwise the stored override
        // is used, which may be null. No wallet modifier is passed in either case.
        UIOutOfMoves outOfMoves = m_UIRoundOver.GetComponent<UIOutOfMoves>();
        if (outOfMoves != null)
        {
            base.StartCoroutine(BuySomethingCR(
                GetOutOfMovesProductID(),
                null,
                ExtendGamePurchaseCallback,
                outOfMoves.GetCost()));
        }
        else
        {
            base.StartCoroutine(BuySomethingCR(
                GetOutOfMovesProductID(),
                null,
                ExtendGamePurchaseCallback,
                m_nExtendGameCostOverride));
        }
    }

    IEnumerator crExtendGame()
    {
        // Without a cost override, a user who can already afford the product gets nothing further
        // here. Otherwise the coin store opens and the purchase is marked as waiting, so
        // `OnRequestRemoveCoinStoreEvent` can offer the confirmation when the store closes.
        if (this.m_nExtendGameCostOverride == null)
        {
            CoinPurchaseProduct PurchaseProduct = CoinPurchaseProducts.instance.getProduct(this.GetOutOfMovesProductID());
            if (PurchaseProduct != null)
            {
                int iCost = PurchaseProduct.Cost;
                if (zFriendFlixUser.coins((zUser)zCurrentUser.instance) >= iCost)
                {
                    yield break;
                }
            }

            if (GameConfig.getValue("OutOfMoves_ReducePurchaseFrictionTest", false))
            {
                // Under the "OutOfMoves_ReducePurchaseFrictionTest" config the store opens only
                // when `setWentToCoinStore` returns true and in-app purchase setup succeeded. A
                // failed setup shows an error popup unless another error popup is already showing.
                if (zCurrentUser.instance.setWentToCoinStore())
                {
                    if (ZPlatformPurchases.iapSetupSucceeded)
                    {
                        ZEventSystem.Raise(new StartCoinStoreEvent());
                        this.m_WaitingOnExtengGamePurchase = true;
                    }
                    else
                    {
                        if (UIErrorPopup.IsAnyErrorPopupActive() == false)
                        {
                            UIErrorPopup.PopupData Data = new UIErrorPopup.PopupData();

                            Data.m_Message = "Soemthing prevented us from contacting the app stores to begin your purchase";
                            UIErrorPopup.ShowError(Data);
                        }
                        else
                        {
                            Debug.Log("ExtendGame: not showing, error popup already displayed");
                        }
                    }
                }
            }
            else
            {
                zCurrentUser.instance.setWentToCoinStore();
                ZEventSystem.Raise(new StartCoinStoreEvent());
                this.m_WaitingOnExtengGamePurchase = true;
            }
        }
        else
        {
            // With a cost override set, the top popup is replaced by the purchase confirmation
            // popup instead of the coin store.
            UIGlobal.instance.popPopup(true);
            this.m_UIRoundOver = UIPrefabber.Build(Resources.Load(this.m_UI.m_OutOfMovesPurchaseConfirmation) as GameObject);
            UIGlobal.instance.pushPopup(this.m_UIRoundOver, false);
        }
    }

    public bool ShouldDoExtendAssist()
    {
        // Once applied in this puzzle the assist keeps applying. Otherwise it needs the config
        // qualification and a saved apply count below the maximum, which defaults to 1, so after
        // one saved apply it is refused.
        if (m_bExtendAssistApplied)
        {
            return true;
        }
        if (false == GameConfig.Get.qualifies("ExtendAssistAvailable"))
        {
            return false;
        }
        int extendAssistNumApplies = LocalSaveData.getInt("PuzzleExtendAssistNumApplies", 0);
        if (extendAssistNumApplies >= GameConfig.getValue("PuzzleExtendAssistMaxAppliesAllowed", 1))
        {
            return false;
        }
        // Timed levels qualify only if time was bought and move-limited levels only if moves were
        // bought; for example, a moves level with zero moves bought returns false.
        if (puzzleLevelData.isTimed)
        {
            return timerEvent.timeBought > 0;
        }
        else
        {
            return movesEvent.movesBought > 0;
        }
    }
}
