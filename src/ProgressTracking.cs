using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's way through the main game: stars and high score per level (the current user's
/// "StarCountPerLevel" and "HighScorePerLevel" lists, index = level), the quests at each gate, and
/// lives. Rounds of the main game (no puzzle context) are booked when they end.
/// </summary>
public class ProgressTracking
{
	public class Level
	{
		public Level(LevelInfo oInfo, int nStars, int nHighScore, bool bMainPassed)
		{
			levelInfo = oInfo;
			stars = nStars;
			highScore = nHighScore;
			mainPassed = bMainPassed;
		}

		public LevelInfo levelInfo { get; private set; }
		public int stars { get; private set; }
		public int highScore { get; private set; }
		/// <summary>
		/// The level itself is passed (its gate's quests may still be open).
		/// </summary>
		public bool mainPassed { get; private set; }

		/// <summary>
		/// Quests to finish at the gate after this level; 0 for a level without a gate.
		/// </summary>
		public int questsRequired
		{
			get { return levelInfo.hasQuests ? levelInfo.puzzleLevelSet.m_QuestCount : 0; }
		}
	}

	/// <summary>
	/// Lives refill one at a time every "LifeRegenMinutes" up to "MaxLives"; gifts and purchases
	/// may go above. Golden hearts make lives unlimited. Kept in the current user's data in UTC.
	/// </summary>
	public class Life
	{
		private const string LIVES_KEY = "Lives";
		private const string REGEN_KEY = "LivesRegenStartUTC";

		static zCurrentUser me { get { return zCurrentUser.instance; } }

		public int maxLives { get { return GameConfig.getValue("MaxLives", 5); } }
		TimeSpan regenTime { get { return TimeSpan.FromMinutes(GameConfig.getValue("LifeRegenMinutes", 30)); } }

		public int lives
		{
			get
			{
				Regenerate();
				return me.getInt(LIVES_KEY, maxLives);
			}
		}

		public bool maxed { get { return lives >= maxLives; } }

		public bool outOfLives
		{
			get { return lives <= 0 && !zFriendFlixUser.isGoldenHeartActive(me); }
		}

		/// <summary>
		/// When lives will be full again, in UTC; now when they are.
		/// </summary>
		public DateTime DateTimeFullUTC
		{
			get
			{
				int nMissing = maxLives - lives;
				if (nMissing <= 0)
					return DateTime.UtcNow;
				DateTime dtStart = NetworkTime.ParseDateTime(me.getString(REGEN_KEY, null), NetworkTime.nowFallbackPV);
				return dtStart + TimeSpan.FromTicks(regenTime.Ticks * nMissing) + (DateTime.UtcNow - NetworkTime.nowFallbackPV);
			}
		}

		/// <summary>
		/// Adds the lives earned since the refill clock started.
		/// </summary>
		void Regenerate()
		{
			int nLives = me.getInt(LIVES_KEY, maxLives);
			if (nLives >= maxLives)
				return;
			DateTime dtNow = NetworkTime.nowFallbackPV;
			DateTime dtStart = NetworkTime.ParseDateTime(me.getString(REGEN_KEY, null), DateTime.MinValue);
			if (dtStart == DateTime.MinValue || dtStart > dtNow)
			{
				SetRegenStart(dtNow);
				return;
			}
			int nEarned = (int)((dtNow - dtStart).Ticks / regenTime.Ticks);
			if (nEarned <= 0)
				return;
			nLives = Math.Min(maxLives, nLives + nEarned);
			me.setInt(LIVES_KEY, nLives, UserDataStore.LocalAndServer);
			SetRegenStart(dtStart + TimeSpan.FromTicks(regenTime.Ticks * nEarned));
			ZEventSystem.Raise(new LivesUpdatedEvent());
		}

		void SetRegenStart(DateTime dt)
		{
			me.setString(REGEN_KEY, NetworkTime.DateTimeToString(dt), UserDataStore.LocalAndServer);
		}

		void SetLives(int nLives, string sReason)
		{
			int nOld = lives;
			if (nOld >= maxLives && nLives < maxLives)
				SetRegenStart(NetworkTime.nowFallbackPV);
			me.setInt(LIVES_KEY, Math.Max(0, nLives), UserDataStore.LocalAndServer);
			me.save(UserDataStore.LocalAndServer);
			Analytics.TrackCount("lives", nLives - nOld, sReason);
			ZEventSystem.Raise(new LivesUpdatedEvent());
		}

		/// <summary>
		/// A failed round costs a life, unless golden hearts are running.
		/// </summary>
		public void LostLife(string sReason)
		{
			if (zFriendFlixUser.isGoldenHeartActive(me))
				return;
			SetLives(lives - 1, sReason);
		}

		public void GiftedLife(int nLives)
		{
			SetLives(lives + nLives, "gift");
		}

		/// <summary>
		/// A bought refill fills the lives to the maximum.
		/// </summary>
		public void BuyLives(string sReason, int nPurchaseCents)
		{
			SetLives(Math.Max(lives, maxLives), sReason);
			LocalSaveData.addInt("CurrentLevelCents", nPurchaseCents);
		}
	}

	private const string STARS_KEY = "StarCountPerLevel";
	private const string SCORES_KEY = "HighScorePerLevel";

	public Life life { get; private set; }

	/// <summary>
	/// Every level the player can play: those passed and the next one (unless a closed gate is
	/// in the way).
	/// </summary>
	public List<Level> levelList { get; private set; }

	private ZEventBank m_EventBank;

	public ProgressTracking()
	{
		life = new Life();
		levelList = new List<Level>();
		m_EventBank = new ZEventBank(
			ZEventBank.Listener<PuzzleRoundOverEvent>(OnPuzzleRoundOverEvent),
			ZEventBank.Listener<CParseMergeServerToLocalEvent>(e => Load()));
		Load();
	}

	/// <summary>
	/// Builds the level list from the saved stars.
	/// </summary>
	public void Load()
	{
		levelList = new List<Level>();
		if (PuzzleLevelGame.instance == null || zCurrentUser.instance == null)
			return;
		List<int> oStars = zCurrentUser.instance.getListInt(STARS_KEY);
		List<int> oScores = zCurrentUser.instance.getListInt(SCORES_KEY);
		int nCount = Math.Min(oStars.Count + 1, PuzzleLevelGame.instance.levelCount);
		// The next level waits behind its chapter's gate until the gate opens.
		if (nCount > oStars.Count && IsBehindClosedGate(oStars.Count))
			nCount = oStars.Count;
		for (int i = 0; i < nCount; i++)
		{
			bool bPassed = i < oStars.Count;
			levelList.Add(new Level(new LevelInfo(i, false), bPassed ? oStars[i] : 0, i < oScores.Count ? oScores[i] : 0, bPassed));
		}
	}

	/// <summary>
	/// The level opens a chapter whose previous chapter ends in quests not yet done (or bypassed).
	/// </summary>
	static bool IsBehindClosedGate(int nLevelIndex)
	{
		PuzzleLevelGame oGame = PuzzleLevelGame.instance;
		int nSet = oGame.getLevelSetIndex(nLevelIndex);
		return nSet > 0 && oGame.GetFirstLevelOfSet(nSet) == nLevelIndex && oGame.puzzleLevelSets[nSet - 1].m_QuestCount > 0
			&& !zFriendFlixUser.isLevelSetUnlocked(nSet);
	}

	/// <summary>
	/// The furthest level the player can play.
	/// </summary>
	public Level maxLevel
	{
		get { return levelList.Count > 0 ? levelList[levelList.Count - 1] : null; }
	}

	public int lastCompletedLevelIndex
	{
		get { return zCurrentUser.instance != null ? zCurrentUser.instance.getListInt(STARS_KEY).Count - 1 : -1; }
	}

	/// <summary>
	/// The selected level's progress.
	/// </summary>
	public Level GetLevel()
	{
		return Game.Get != null && Game.Get.selected != null ? GetLevel(Game.Get.selected.levelIndex) : maxLevel;
	}

	/// <summary>
	/// A playable level's progress; null for one not reached yet.
	/// </summary>
	public Level GetLevel(int nLevelIndex)
	{
		return nLevelIndex >= 0 && nLevelIndex < levelList.Count ? levelList[nLevelIndex] : null;
	}

	public int GetTotalStars(int nFirstLevel, int nLastLevel)
	{
		int nStars = 0;
		for (int i = Math.Max(0, nFirstLevel); i <= nLastLevel && i < levelList.Count; i++)
			nStars += levelList[i].stars;
		return nStars;
	}

	//// Booking rounds ////

	void OnPuzzleRoundOverEvent(PuzzleRoundOverEvent e)
	{
		Game oGame = Game.Get;
		if (oGame != null && oGame.puzzleContext != null && oGame.puzzleContext.activeEvent != null && e.puzzle != null)
		{
			// A live event's level is booked in the event's own progress.
			oGame.puzzleContext.activeEvent.RoundOver(e, oGame.puzzleContext.activeCustomLevelInfo);
			return;
		}
		if (oGame == null || oGame.puzzleContext != null || oGame.selected == null || e.puzzle == null)
			return;
		PuzzleProgressEvent oProgress = e.puzzle.progressEvent;
		if (oGame.selected.isQuest)
			QuestOver(oGame.selected, oProgress.goalAchieved);
		else
			LevelOver(oGame.selected.levelIndex, oProgress.goalAchieved, (int)oProgress.starLevel, oProgress.score);
	}

	/// <summary>
	/// Books a round of a main-game level: a win keeps the best stars and score and opens the next
	/// level, a loss costs a life.
	/// </summary>
	public void LevelOver(int nLevelIndex, bool bWon, int nStars, int nScore)
	{
		zCurrentUser me = zCurrentUser.instance;
		bool bCurrent = nLevelIndex == lastCompletedLevelIndex + 1;
		if (bWon)
		{
			List<int> oStars = me.getListInt(STARS_KEY);
			List<int> oScores = me.getListInt(SCORES_KEY);
			while (oStars.Count <= nLevelIndex) oStars.Add(0);
			while (oScores.Count <= nLevelIndex) oScores.Add(0);
			oStars[nLevelIndex] = Math.Max(oStars[nLevelIndex], Math.Max(1, nStars));
			oScores[nLevelIndex] = Math.Max(oScores[nLevelIndex], nScore);
			me.setListInt(STARS_KEY, oStars);
			me.setListInt(SCORES_KEY, oScores);
			if (bCurrent)
				LocalSaveData.setInt("FailedCurrentLevelCount", 0);
			CountDayWin();
		}
		else
		{
			if (bCurrent)
				LocalSaveData.addInt("FailedCurrentLevelCount", 1);
			life.LostLife("FailLevel");
		}
		me.save(UserDataStore.LocalAndServer);
		LocalSaveData.save();
		Load();
		ZEventSystem.Raise(new ProgressUpdatedEvent());
		if (bWon && bCurrent)
		{
			if (Game.Get != null && Game.Get.bodyPool != null)
				Game.Get.bodyPool.Build(nLevelIndex + 1);
			ZEventSystem.Raise(new UnlockLevelsEvent());
		}
	}

	/// <summary>
	/// A won quest counts toward its gate; the last one opens the next level set.
	/// </summary>
	void QuestOver(LevelInfo oQuest, bool bWon)
	{
		zCurrentUser me = zCurrentUser.instance;
		if (!bWon)
		{
			life.LostLife("FailQuest");
			return;
		}
		int nDone = me.addInt("NumQuestsCompleted", 1, 0, UserDataStore.LocalAndServer);
		me.setDate("LastQuestCompletedDate", DateTime.Now, FBUtil.GetDateFormat(), UserDataStore.LocalAndServer);
		CountDayWin();
		if (nDone >= oQuest.puzzleLevelSet.m_QuestCount)
		{
			zFriendFlixUser.unlockLevelSet(oQuest.levelSetIndex + 1);
			me.setInt("NumQuestsCompleted", 0, UserDataStore.LocalAndServer);
			Load();
			ZEventSystem.Raise(new UnlockLevelsEvent());
		}
		me.save(UserDataStore.LocalAndServer);
		ZEventSystem.Raise(new QuestCompletedEvent());
	}

	static void CountDayWin()
	{
		string sToday = DateTime.Now.ToString("yyyy-MM-dd");
		if (LocalSaveData.getString("DayWinDate", null) != sToday)
		{
			LocalSaveData.setString("DayWinDate", sToday);
			LocalSaveData.setInt("DayWinCount", 0);
		}
		LocalSaveData.addInt("DayWinCount", 1);
	}
}
