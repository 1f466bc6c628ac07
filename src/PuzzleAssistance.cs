/*
 * Turns tuning curves, styles and qualifications into how often and with which type a match-three
 * piece gets assisted. SetPuzzle binds a puzzle, refreshes downloaded XML data and picks a style
 * and fail-count ratio. Evaluate sums bias and curve terms into a gap target, and AssistPiece then
 * assists whenever a per-piece gap counter reaches that target, preferring types that open
 * customer orders need. MatchThree_Evaluate computes the same sum clamped to -1..1, hands it to
 * the piece set every tenth piece and keeps a running average. Override objects add debug-menu
 * radio buttons that force a qualification or style.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;

using UnityEngine;
using D = DebugMenu;

public class PuzzleAssistance
{
	public PuzzleAssistance()
	{
		// m_XMLdata is still null here, so LoadData uses the built-in resource and builds both
		// override menus.
		DebugMenu.AddBool("Assistance/Assist Enabled", TestSetup.get.m_AssistanceEnabled, (b) => { TestSetup.get.m_AssistanceEnabled = b; }, bKeepExistingValue: true);
		LoadData();
	}

	/// <summary>
	/// Stored before the cascade adjustment is added and summed into m_fSumAssistanceLevel for the
	/// average.
	/// </summary>
	public float assistanceLevel { get; private set; }
	float m_fSumAssistanceLevel = 0f;
	int m_nEvaluateRequests = 0;

	/// <summary>
	/// MatchThree_Evaluate does its work only when the piece count is a multiple of this, e.g. at
	/// 10, 20 and 30.
	/// </summary>
	int m_nEvaluateInterval = 10;
	Puzzle m_rPuzzle;

	PuzzleAssistanceData m_rData;
	PuzzleAssistanceData.Style m_rStyle;

	Override m_rQualificationOverride;
	Override m_rStyleOverride;

	/// <summary>
	/// Fail-count ratio from SetStyle, used as the x input of the endurance-limit curve.
	/// </summary>
	float m_fFCRatio;

	int m_nPiecesTotal, m_nPiecesTotalAssisted;
	List<bool> assistanceHistory;
	/// <summary>
	/// m_fGap grows by one per piece, and an assist fires when it reaches the target. The target is
	/// then subtracted, so any remainder carries over.
	/// </summary>
	float m_fGap, m_fGapTarget;

	AssetHandler.FileTracker m_FileTracker;
	PuzzleAssistanceData m_XMLdata;

	/// <summary>
	/// Boost per prefab, rebuilt by CalcPieceTypeBoosts; a prefab not listed counts as 0.
	/// </summary>
	Dictionary<GameObject, int> pieceTypeBoost = new Dictionary<GameObject, int>();

	public void MatchThree_ResetForPuzzle(Puzzle pPuzzle)
	{
		m_fSumAssistanceLevel = 0;
		m_nEvaluateRequests = 0;
	}

	public void MatchThree_Evaluate(PieceSetData psd)
	{
		// Advances the saved long-cycle clock by 0.0001 per call and wraps past 100, so 100.00005
		// becomes 0.00005. It advances even when the check below returns early.
		float fLongCycleTime = this.fLongCycleTime + 0.0001f;
		if (fLongCycleTime > 100f) fLongCycleTime -= 100f;
		this.fLongCycleTime = fLongCycleTime;

		// assistence disabled or null value
		if (m_rData == null || !psd.patternEnabled || psd.pieceCount % m_nEvaluateInterval != 0) return;

		float fPuzzleComplete = puzzleCompleteRatio;
		
		// Takes the first qualification the config accepts, unless the style ignores them, and a
		// debug override replaces it. With no match, a new default Qualification is used, so the
		// fields read below are never on null.
		PuzzleAssistanceData.Qualification qq;
		if (m_rStyle.m_IgnoreQualifications) qq = null;
		else qq = m_rData.m_Qualifications.FirstOrDefault(q => GameConfig.Get.qualifies(q.m_Qualification));

		qq = qq ?? new PuzzleAssistanceData.Qualification();
		var pOverride = m_rQualificationOverride.value;
		if (pOverride != null)
		{
			qq = m_rData.m_Qualifications.FirstOrDefault(q => q.m_Qualification == pOverride) ?? new PuzzleAssistanceData.Qualification();
		}

		var puzzle = m_rPuzzle.puzzleLevelData.puzzleLevel;
		float fBias = m_rStyle.m_Bias + qq.m_Bias;	// style + quals
		fBias += puzzle.m_AssistanceBias; 
		fBias += GameConfig.getValue("AssistanceBias", 0f);
		fBias *= m_rStyle.m_BiasScale;

		float fXEL = m_fFCRatio * m_rStyle.m_XScaleEnduranceLimit * qq.m_XScaleEnduranceLimit;
		float fEnduranceLimit = m_rData.m_EnduranceLimit.Evaluate(fXEL);
		fEnduranceLimit *= m_rStyle.m_ScaleEnduranceLimit * qq.m_ScaleEnduranceLimit;

		float fMovesRatio = movesRatio;
		float fMoves = m_rData.m_MovesRatio.Evaluate(fMovesRatio);
		fMoves *= m_rStyle.m_ScaleMovesRatio * qq.m_ScaleMovesRatio;

		// Projected completion is the fraction done per fraction of moves or time used: 0.3 done
		// at 0.5 used gives 0.6. The 0.01 floor avoids dividing by zero at the start.
		float fPPC = fPuzzleComplete / Mathf.Max(fMovesRatio, 0.01f);
		float fPP = m_rData.m_ProjectedCompletion.Evaluate(fPPC);
		fPP *= m_rStyle.m_ScaleProjectedCompletion * qq.m_ScaleProjectedCompletion;

		float fLongCycle = m_rData.m_LongCycle.Evaluate(fLongCycleTime);
		fLongCycle *= m_rStyle.m_ScaleLongCycle * qq.m_ScaleLongCycle;

		// total
		this.assistanceLevel = Mathf.Clamp(fBias + fEnduranceLimit + fMoves + fPP + fLongCycle, -1f, 1f);

		// The cascade adjustment is applied after assistanceLevel is stored, so the average leaves
		// it out. A NaN or infinite result becomes 0 before reaching the piece set.
		float fCascadeOverride = m_rPuzzle.cascadeLimit.patternValueAdjustment;
		float fFinalAssistanceLevel = Mathf.Clamp(this.assistanceLevel + fCascadeOverride, -1, 1);
		if (float.IsNaN(fFinalAssistanceLevel) || float.IsInfinity(fFinalAssistanceLevel)) fFinalAssistanceLevel = 0f;
		psd.SetPattern(fFinalAssistanceLevel);

		m_nEvaluateRequests++;
		m_fSumAssistanceLevel += this.assistanceLevel;
	}

	public float MatchThree_CalcAverageAssistanceLevel()
	{
		// do not divid by zero
		if (m_nEvaluateRequests <= 0) return 0f;

		float fAverageAssistanceLevel = m_fSumAssistanceLevel / m_nEvaluateRequests;
		return fAverageAssistanceLevel;
	}

	void LoadData()
	{
		// Parsed XML from UpdateConfig takes priority over the built-in resource. If neither
		// loads, the previous m_rData and overrides stay.
		if (m_XMLdata != null)
		{
			m_rData = m_XMLdata;
		}
		else
		{
			var res = AIUtils.LoadRes<PuzzleAssistanceRes>("PuzzleAssistanceRes");
			if (res == null || res.m_Data == null) return;

			m_rData = res.m_Data;
		}

		if (m_rData == null) return;

		// Old entries are removed first because the static dictionary's Add throws on a duplicate
		// key. The style override passes SetStyle, so a menu pick reapplies the style at once.
		Override.Kill(m_rQualificationOverride);
		m_rQualificationOverride = new Override("Assistance/Qual:", m_rData.m_Qualifications.Select(q => q.m_Qualification));
		
		Override.Kill(m_rStyleOverride);
		m_rStyleOverride = new Override("Assistance/Style:", m_rData.m_Styles.Select(s => s.m_Style), SetStyle);
	}

	public void SetPuzzle(Puzzle puzzle)
	{
		// Counters and history reset for every puzzle. A null puzzle skips config and style, which
		// leaves the earlier style in place.
		m_rPuzzle = puzzle;

		m_nPiecesTotal = 0;
		m_nPiecesTotalAssisted = 0;
		assistanceHistory = new List<bool>();

		if (m_rPuzzle != null)
		{
			UpdateConfig();
			SetStyle();
		}

		MatchThree_ResetForPuzzle(puzzle);
	}

	void SetStyle()
	{
		if (m_rPuzzle == null) return;

		var puzzle = m_rPuzzle.puzzleLevelData.puzzleLevel;
		string sStyle = puzzle.m_AssistanceStyle;
		
		if (TestSetup.get.m_AssistanceEnabled)
		{
			// "default" maps to "normal" only while test assistance is enabled; otherwise the name
			// is looked up unchanged.
			if (sStyle == "default") sStyle = "normal"; 
		}

		var pStyle = m_rStyleOverride.value;
		if (pStyle != null) sStyle = pStyle;

		// An unknown style name falls back to a new default Style.
		m_rStyle = m_rData.m_Styles.FirstOrDefault(s => s.m_Style == sStyle) ?? new PuzzleAssistanceData.Style();
		
		// The fail count is floored at 1 so the division is defined. On the current level the
		// ratio is real fails over that count, e.g. 3 / 4 = 0.75. On any other level a random
		// ratio in 0..1 + 1/count is drawn.
		float nLevelFailCount = Mathf.Max(1f, puzzle.m_AssistanceFailCount);
		if (Game.Get.selectedLevelIsCurrent)
		{
			m_fFCRatio = LocalSaveData.getInt("FailedCurrentLevelCount") / nLevelFailCount;
		}
		else
		{
			m_fFCRatio = UnityEngine.Random.Range(0f, 1f + (1f / nLevelFailCount));
		}
	}

	/// <summary>
	/// Changes the style only when a name matches, and does not recompute the fail-count ratio the
	/// way SetStyle does.
	/// </summary>
	public void TrySetSpecificStyle(string sStyle)
	{
		foreach (var style in m_rData.m_Styles)
		{
			if (style.m_Style == sStyle)
			{
				m_rStyle = style;
				break;
			}
		}
	}

	/// <summary>
	/// The divisor is at least 1, so zero pieces gives 0.
	/// </summary>
	public float assistancePercent { get { return (float)m_nPiecesTotalAssisted / Math.Max(1, m_nPiecesTotal); } }

	float puzzleCompleteRatio { get { return m_rPuzzle.puzzleLevelData.percentComplete; } }
	
	/// <summary>
	/// Timed levels use timer progress; all others use moves progress.
	/// </summary>
	float movesRatio { get { return m_rPuzzle.puzzleLevelData.isTimed ? m_rPuzzle.timerEvent.percentComplete : m_rPuzzle.movesEvent.percentComplete; } }

	float fLongCycleTime { get { return LocalSaveData.getFloat("AssistanceLCT"); } set { LocalSaveData.setFloat("AssistanceLCT", value); } }

	public PuzzlePieceSet.WeightedPiece AssistPiece(CRPair crTarget, PieceSetData psd)
	{
		float fLongCycleTime = this.fLongCycleTime + 0.0001f;
		if (fLongCycleTime > 100f) fLongCycleTime -= 100f;
		this.fLongCycleTime = fLongCycleTime;
		
		// Every requested piece is counted, even when no data is loaded.
		m_nPiecesTotal++;
		
		if (m_rData == null) return null;

		// A sine offset in -1..1, indexed by the low 8 bits of the piece count, keeps assists from
		// landing at even spacing.
		float fLocalGapTargetOffset = Mathf.Sin(.3f * (m_nPiecesTotal & 255));
		float gapTarget = m_fGapTarget + fLocalGapTargetOffset;
		
		m_fGap++;
		// Ignoring the offset, a target of 4.4 makes the fifth piece assist (gap 5), which leaves
		// a gap of 0.6.
		bool isAssist = m_fGap >= gapTarget;
		assistanceHistory.Add(isAssist);

		if (!isAssist) return null;

		// Boosts refresh only on every eighth piece, so order progress in between goes unseen
		// until then.
		if ((m_nPiecesTotal & 7) == 0)
		{
			CalcPieceTypeBoosts();
		}

		m_fGap -= gapTarget;
		m_nPiecesTotalAssisted++;

		// The type with the highest boost; among equal boosts the last one.
		PuzzlePieceSet.WeightedPiece pBestType = null;
		// Starting at -1 lets the first type with boost 0 win. Ties go to the later type, and an
		// empty matchingTypes returns null.
		int nBestBoost = -1;
		foreach (var type in psd.matchingTypes)
		{
			int nBoost;
			pieceTypeBoost.TryGetValue(type.m_Prefab, out nBoost);
			if (nBoost >= nBestBoost)
			{
				nBestBoost = nBoost;
				pBestType = type;
			}
		}

		return pBestType;
	}

	void CalcPieceTypeBoosts()
	{
		// Only customer-order levels fill the table. On other levels every type ties at 0, and the
		// last matching type wins.
		pieceTypeBoost.Clear();

		PuzzleLevelData pld = m_rPuzzle.puzzleLevelData;

		if (pld.collectibleType == PuzzleLevel.CollectibleRequirement.CTypes.CustomerOrder)
		{
			foreach (Collectible c in pld.collectibleManager.collectibles)
			{
				if (c.completed) continue;

				// Active sub-requirements outrank next ones, and SetBoost keeps the higher value
				// for a prefab listed in both.
				SetBoost(c.activeSubs, 110);
				SetBoost(c.nextSubs, 100);
			}
		}
	}

	void SetBoost(List<Collectible.sub> subs, int nBoost)
	{
		if (subs == null) return;

		foreach (Collectible.sub s in subs)
		{
			if (s == null || s.subComplete) continue;

			foreach (GameObject pf in s.subRequirement.prefabList)
			{
				int nOld;
				pieceTypeBoost.TryGetValue(pf, out nOld);
				pieceTypeBoost[pf] = Mathf.Max(nOld, nBoost);
			}
		}
	}

	/// <summary>
	/// Assists stop until the gap climbs to 9999 or Evaluate replaces this target.
	/// </summary>
	public void Off() { m_fGapTarget = 9999f; }

	/// <summary>
	/// Uses the same terms as MatchThree_Evaluate, but floors the total at 0 and turns it into
	/// spacing: a higher total means fewer pieces between assists. With scale 2.2, a total of 0.5
	/// gives a target of 4.4, and a total of 0 is clamped to 0.001, giving 2200.
	/// </summary>
	public void Evaluate(float fGapScale = 2.2f)
	{
		assistanceHistory.Clear();

		CalcPieceTypeBoosts();

		float puzzleComplete = this.puzzleCompleteRatio;

		// go through the qualifications and select the first one that applies for hard/soft coding
		PuzzleAssistanceData.Qualification qq;
		if (m_rStyle.m_IgnoreQualifications) qq = null;
		else qq = m_rData.m_Qualifications.FirstOrDefault(q => GameConfig.Get.qualifies(q.m_Qualification));
		qq = qq ?? new PuzzleAssistanceData.Qualification();

		// Then do a dev-menu override
		var pOverride = m_rQualificationOverride.value;
		if (pOverride != null)
		{
			qq = m_rData.m_Qualifications.FirstOrDefault(q => q.m_Qualification == pOverride) ?? new PuzzleAssistanceData.Qualification();
		}

		var puzzle = m_rPuzzle.puzzleLevelData.puzzleLevel;
		float fBias = m_rStyle.m_Bias + qq.m_Bias;	// style + quals
		fBias += puzzle.m_AssistanceBias;
		fBias += GameConfig.getValue("AssistanceBias", 0f);
		fBias *= m_rStyle.m_BiasScale;

		float fXEL = m_fFCRatio * m_rStyle.m_XScaleEnduranceLimit * qq.m_XScaleEnduranceLimit;
		float fEnduranceLimit = m_rData.m_EnduranceLimit.Evaluate(fXEL);
		fEnduranceLimit *= m_rStyle.m_ScaleEnduranceLimit * qq.m_ScaleEnduranceLimit;

		float fMovesRatio = this.movesRatio;
		float fMoves = m_rData.m_MovesRatio.Evaluate(fMovesRatio);
		fMoves *= m_rStyle.m_ScaleMovesRatio * qq.m_ScaleMovesRatio;

		float fPPC = puzzleComplete / Mathf.Max(fMovesRatio, 0.01f);
		float fPP = m_rData.m_ProjectedCompletion.Evaluate(fPPC);
		fPP *= m_rStyle.m_ScaleProjectedCompletion * qq.m_ScaleProjectedCompletion;

		float fLongCycle = m_rData.m_LongCycle.Evaluate(fLongCycleTime);
		fLongCycle *= m_rStyle.m_ScaleLongCycle * qq.m_ScaleLongCycle;

		// total
		float fTotal = Mathf.Max(0f, fBias + fEnduranceLimit + fMoves + fPP + fLongCycle);

		m_fGapTarget = fGapScale / Mathf.Clamp(fTotal, 0.001f, 1f);
		// Caps the carried gap at target minus 1, so a lowered target leaves no surplus that would
		// fire several assists in a row.
		m_fGap = Mathf.Min(m_fGap, m_fGapTarget - 1f);
	}
	
	void UpdateConfig()
	{
		// Only the last key in sorted order among newly added files is tried, once per call.
		// LoadData runs only when the parsed object differs from the one held before.
		var pOld = m_XMLdata;

		// get the asset tracker
		m_FileTracker = m_FileTracker ?? new AssetHandler.FileTracker("XMLAssistanceRes");
		var removes = m_FileTracker.Removes();
		
		// remove deleted ones from tracker
		if (m_XMLdata != null && removes.Contains(m_XMLdata.key)) m_XMLdata = null;

		// now go through the ones we don't have yet
		var sKey = m_FileTracker.Adds().OrderBy(a => a).LastOrDefault();
		while (!string.IsNullOrEmpty(sKey))
		{
			// on failure, start process over so we'll get the next most recent until we get one that can parse
			System.Action<string> fExit = (ex) =>
			{
				// delete file
				AssetHandler.DeleteFile(sKey);

				string fileName = sKey.Split('|').Last(0);
				Analytics.TrackException("XMLAssistanceRes", ex, fileName);
				var splunkDict = new Hashtable();
				splunkDict.Add("class", "XMLAssistanceRes");
				splunkDict.Add("file", fileName);
				ZSplunk.Error(ex, splunkDict);
			};

			var raw = AssetHandler.GetFile(sKey);
			if (raw == null) { fExit("null raw file"); break; }

			var clean = ZCompression.Decompress(raw, raw.Length);
			if (clean == null) { fExit("null decompressed file"); break; }

			var serializer = new XmlSerializer(typeof(PuzzleAssistanceData));
			using (var stream = new MemoryStream(clean))
			{
				try { m_XMLdata = serializer.Deserialize(stream) as PuzzleAssistanceData; m_XMLdata.key = sKey; }
				catch (Exception e) { fExit(e.ToString().Truncate(64)); }
			}

			break;
		}
		
		if (m_XMLdata != pOld) LoadData();
	}

	delegate void ValueChanged();
	/// <summary>
	/// A debug-menu radio group. Each option is stored in a static table under prefix plus key,
	/// which routes menu clicks back to the instance that owns it.
	/// </summary>
	class Override
	{
		public Override(string sMenu, IEnumerable<string> sKeys, ValueChanged vc = null)
		{
			m_rMenu = sMenu;
			m_rVC = vc;
			
			foreach (var key in sKeys) { var k = m_rMenu + key; m_pOverrides.Add(k, this); }

			D.AddRadioButtons(sKeys.Select(k => m_rMenu + k), null, DMenuSelect);
		}
		
		ValueChanged m_rVC;
		string m_rMenu;

		public static Dictionary<string, Override> m_pOverrides = new Dictionary<string, Override>();
		public string value { get; private set; }

		static void DMenuSelect(string sKey, bool bValue)
		{
			Override r = m_pOverrides[sKey];
			// The value is the key minus its prefix, so "Assistance/Style:" + "normal" yields
			// "normal".
			string sValue = sKey.Substring(r.m_rMenu.Length);

			// A deselect clears the value only when it is the current one, so switching buttons
			// does not wipe the new choice.
			if (bValue) { r.value = sValue; r.change(); }
			else if (r.value == sValue) { r.value = null; r.change(); }
		}

		void change() { if (m_rVC != null) m_rVC(); }

		public static void Kill(Override instance)
		{
			// Keys are copied first because the dictionary cannot change while it is enumerated. A
			// null instance matches no keys and removes no menu items.
			foreach (var key in m_pOverrides.Keys.ToList()) if (m_pOverrides[key] == instance) m_pOverrides.Remove(key);

			if (instance != null) D.RemoveStartsWith(instance.m_rMenu);
		}
	}
}
