/*
 * Fills the quest popup with one recipe slot per quest required and marks which are done. If the
 * current level needs no quests, the previous level's count is used. The completed count comes
 * from user data, but counts as all done once the next level set is unlocked. On success, either a
 * countdown to the next quest starts or, with every quest done, the success label shows and the
 * unlock-now option hides.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class UIPrePostQuest : UIPrePostFailCommon
{
    public GameObject timerRoot;
    public UITimer timerToNextQuest;
    public List<Transform> m_RecipeSlots;
    public GameObject m_Recipe;
    public List<GameObject> m_RecipeIcons;
    public GameObject m_SuccessLabel;
    public GameObject m_UnlockNowOption;
	
    #region Init

	void Start()
	{
		ProgressTracking.Level level = Game.Get.progressTracking.GetLevel();
        int nQuestNum = level.questsRequired;
        if (nQuestNum == 0)
        {
            // Falls back to the previous level's quest count when this level's questsRequired is
            // 0.
            level = Game.Get.progressTracking.GetLevel(level.levelInfo.levelIndex - 1);
            nQuestNum = level.questsRequired;
        }

        int nQuestComplete = zCurrentUser.instance.getInt( "NumQuestsCompleted", 0, UserDataStore.LocalAndServer);

        if( zFriendFlixUser.isLevelSetUnlocked( level.levelInfo.levelSetIndex + 1 ) )
        {
            nQuestComplete = nQuestNum;
        }

		for ( int k = 0 ; k < nQuestNum ; k++ )
		{
			GameObject recipe = Prefabber.Build( m_Recipe, m_RecipeSlots[k], true );
			// With 2 completed, slots 0 and 1 count as done in a prior run, slots 0 to 2 as done
			// this run, and slot 1 is flagged for the post-game screen.
			bool completedInPrevRun = (nQuestComplete > k);
			bool completedInThisRun = (nQuestComplete >= k);
            bool isPostGameScreen   = (mode == eMode.success && (nQuestComplete - 1) == k);
            UIRecipe recipeUI = recipe.GetComponent<UIRecipe>();

            recipeUI.Setup(completedInThisRun, completedInPrevRun, isPostGameScreen);
				
			GameObject recipeIcon = m_RecipeIcons[k];
			if ( recipeIcon != null )
			{
                if( completedInThisRun )
                {
                    LevelSetPrefabBuilder LSPB = recipeIcon.GetComponent<LevelSetPrefabBuilder>();
                    GameObject buildIcon    = LSPB.BuildObjectFromPrefab();
                    if( buildIcon != null && recipeUI.m_Background != null )
                    {
                        RenderQueueOverride RQO = recipeIcon.GetComponent<RenderQueueOverride>();

                        RQO.m_RelativeToWidget  = recipeUI.m_Background.GetComponent<UIWidget>();
                        RQO.ForceUpdate();
                    }
                }
            }
        }

        UIGlobal.setActiveSafe(m_SuccessLabel, false);
        if( mode == eMode.success )
        {
            if ( nQuestComplete < nQuestNum )
            {
                DateTime NextTime = zFriendFlixUser.getQuestNextTime(zCurrentUser.instance);

                // The countdown is set only while the next time is still ahead; the timer root
                // shows either way.
                if (DateTime.Now.CompareTo(NextTime) < 0)
                {
                    timerToNextQuest.SetCountDownTo(NextTime);
                }

                UIGlobal.setActiveSafe(timerRoot, true);
            }
            else
            {
                UIGlobal.setActiveSafe(m_SuccessLabel, true);
                UIGlobal.setActiveSafe(m_UnlockNowOption, false);
            }
        }
    }

	#endregion
}
