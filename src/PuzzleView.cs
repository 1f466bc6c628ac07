/*
 * Moves and scales this object's transform so that a view smaller than the puzzle shows the right
 * part of it. Presentation events drive setup: Init reads the sizes, InitPostSetup derives the
 * world bounds, and AdvanceIndex walks the level's view-control entries, making one stage per
 * entry once its trigger condition holds. Process asks each active stage whether it wants to move
 * and starts crScroll for the ones that do. crScroll holds input while it tweens, then runs queued
 * stages and advances the index. Override events push a temporary view, such as the full view, and
 * pop back to the stage beneath it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class PuzzleView : MonoBehaviour
{
	/// <summary>
	/// One slot per trigger type, sized in Awake; a persistent stage replaces any earlier stage
	/// with the same trigger.
	/// </summary>
	PuzzleViewStage[] m_PersistantStages;
	PuzzleViewStage m_CurrentStage;
	int m_nScrolling;
	int m_nOverrides;
	public float m_SpeedOverride = 3f;

	public object m_StageData;
	ZEventBank m_EventBank;

	string m_sCollectibleScroll;
	int m_nCollected;
	bool m_bRequestProcess;

	/// <summary>
	/// Cleared by each non-override scroll, so it holds the base stage with any override stages on
	/// top of it.
	/// </summary>
	Stack<PuzzleViewStage> m_vsStack = new Stack<PuzzleViewStage>();
	/// <summary>
	/// Stages that must wait for the running scroll; crScroll starts one each time a scroll ends
	/// with none still running.
	/// </summary>
	Queue<PuzzleViewStage> m_vsQueue = new Queue<PuzzleViewStage>();

	ViewControlDataSet m_vcds;
	int m_nVCDSIndex;
	/// <summary>
	/// Bumped by each scroll that actually moves; an older tween compares its captured value and
	/// quits when a newer scroll has started.
	/// </summary>
	int nScrolledCount;

	public CRBlock crbActive { get; private set; }
	public CRPair crDoubleCenter { get; private set; }

	public bool isScrollable { get { return isScrollableX || isScrollableY; } }
	public bool isScrollableX { get; private set; }
	public bool isScrollableY { get; private set; }

	public bool isScrolling { get { return m_nScrolling > 0; } }

	public bool isFullView { get; private set; }
	public bool isOverride { get { return m_nOverrides > 0; } }

	public CRPair crViewSize { get; private set; }
	public CRPair crPuzzleSize { get; private set; }

	public Puzzle puzzle { get; private set; }
	public PuzzleLevel puzzleLevel { get; private set; }

	public int viewCount { get; private set; }

	public Vector2 vWorldTopRight { get; private set; }
	public Vector2 vWorldBottomLeft { get; private set; }

	IEnumerable<PuzzleViewStage> activeStages
	{
		get
		{
			// Duplicates are removed because the current stage may also sit in a persistent slot.
			return (AIUtils
				.Add<PuzzleViewStage>(m_PersistantStages, m_CurrentStage))
					.Where(pvd => pvd != null)
					.Distinct();
		}
	}

	void Awake()
	{
		int nLength = AIUtils.GetEnumValues<PuzzleViewData.eTriggerType>().Length;
		m_PersistantStages = new PuzzleViewStage[nLength];
	}

	void OnEnable()
	{
		m_EventBank = new ZEventBank(
			ZEventBank.Listener<PuzzlePresentationEvent>(OnPuzzlePresentationEvent),
			ZEventBank.Listener<CollectibleUpdateEvent>(OnCollectibleUpdateEvent),
			ZEventBank.Listener<PuzzleViewEvent>(OnPuzzleViewEvent)
			);
	}

	void OnDisable()
	{
		m_EventBank.RemoveAll();
	}

	void OnCollectibleUpdateEvent(CollectibleUpdateEvent e)
	{
		switch (e.action)
		{
		case CollectibleUpdateEvent.eAction.activeSubsCompleted:
			// An empty string means the subrequirements completed with no scroll view, while null,
			// set by PopCollectibleScroll, means nothing is pending.
			m_sCollectibleScroll = e.collectible.activeSubs
				.Select(asub => asub.subRequirement.m_ScrollView)
				.Where(s => !string.IsNullOrEmpty(s))
				.LastOrDefault();

			if (m_sCollectibleScroll == null)
				m_sCollectibleScroll = string.Empty;
			break;

		case CollectibleUpdateEvent.eAction.progress:
			int nCollected = e.collectible.collected;
			// Stages get only the change since the last event; for example, collected going from 3
			// to 5 adds 2 to each stage.
			int nDif = nCollected - m_nCollected;

			foreach (PuzzleViewStage pvs in this.activeStages)
				pvs.IncCollected(nDif);

			m_nCollected = nCollected;
			break;
		}
	}

	public string PopCollectibleScroll()
	{
		string s = m_sCollectibleScroll;
		m_sCollectibleScroll = null;
		return s;
	}

	public bool isPostEntry { get; private set; }
	public bool isIntroComplete { get; private set; }

	void OnPuzzlePresentationEvent(PuzzlePresentationEvent e)
	{
		switch (e.type)
		{
		case PuzzlePresentationEvent.types.IntroStart:
			Init();
			break;

		case PuzzlePresentationEvent.types.IntroBoardSetup:
			ZEventSystem.Raise(new StatusEvent(StatusEvent.eStatus.activeViewSet, this));
			break;

		case PuzzlePresentationEvent.types.BoardEntryStart:
			InitPostSetup();
			AdvanceIndex();
			Process();
			break;

		case PuzzlePresentationEvent.types.BoardEntryPositionSet:
			this.isPostEntry = true;
			Process();
			break;

		case PuzzlePresentationEvent.types.IntroComplete:
			this.isIntroComplete = true;
			Process();
			break;
		}
	}

	void OnPuzzleViewEvent(PuzzleViewEvent e)
	{
		switch (e.action)
		{
		case PuzzleViewEvent.actions.process:
			RequestProcess();
			break;

		case PuzzleViewEvent.actions.OverridePush_FullView:
			PushOverride(PuzzleViewData.fullView);
			break;

		case PuzzleViewEvent.actions.OverridePop:
			if (m_nOverrides > 0)
			{
				m_nOverrides--;
				// The top entry is the override stage, and the entry under it is scrolled back to
				// at the override speed.
				m_vsStack.Pop(); //pop override
				PuzzleViewStage pvs = m_vsStack.Pop();
				pvs.SetSpeedOverride(m_SpeedOverride);
				StartCoroutine(crScroll(pvs));
			}
			break;
		}
	}

	void PushOverride(PuzzleViewData vd)
	{
		// A view that cannot scroll ignores the push and leaves the override count at zero.
		if (isScrollable == false)
			return;

		m_nOverrides++;

		PuzzleViewStage pvs = new PuzzleViewStage(this, vd);
		pvs.Process();
		pvs.SetSpeedOverride(m_SpeedOverride);
		StartCoroutine(crScroll(pvs));
	}

	public void RequestProcess()
	{
		m_bRequestProcess = true;
	}

	/// <summary>
	/// Requests made through RequestProcess run here, at most once per frame.
	/// </summary>
	void Update()
	{
		if (m_bRequestProcess == true)
			Process();
	}

	void Init()
	{
		puzzle = Puzzle.get;
		puzzleLevel = puzzle.puzzleLevelData.puzzleLevel;
		// Sizes are stored minus one; an axis scrolls only when the puzzle extent on it exceeds
		// this value, e.g. a width of 8 gives 7, and 9 columns scroll.
		crViewSize = new CRPair(
			puzzleLevel.m_ViewWidth - 1,
			puzzleLevel.m_ViewHeight - 1
			);

		m_vcds = puzzleLevel.m_ViewControl;

		crPuzzleSize = puzzle.crMax;
		crbActive = new CRBlock(CRPair.zero, crPuzzleSize);
		isScrollableX = crPuzzleSize.col > crViewSize.col;
		isScrollableY = crPuzzleSize.row > crViewSize.row;
	}

	void InitPostSetup()
	{
		// For example, a view width of 8 gives (7 + 1) * 0.25 = 2 world units on each side, times
		// the puzzle scale.
		Vector2 vOffset = (crViewSize.asVector + Vector2.one) * 0.25f * puzzle.fPuzzleScale;
		vWorldTopRight = (Vector2)puzzle.vPuzzleWorld + vOffset;
		vWorldBottomLeft = (Vector2)puzzle.vPuzzleWorld - vOffset;
	}

	void AdvanceIndex()
	{
		if (m_vcds == null 
			|| m_vcds.m_Data == null)
			return;

		// Past the end of the list the null default stops advancing.
		PuzzleViewData pvd = m_vcds.m_Data.TryGet(m_nVCDSIndex, null);

		if (pvd == null)
			return;

		// A waiting entry stays blocked while a scroll runs; crScroll calls AdvanceIndex again
		// once the current stage finishes.
		if (pvd.m_WaitForPrev 
			&& isScrolling == true)
			return;

		switch (pvd.m_Trigger)
		{
		// Only post_entry and post_intro entries wait for a flag; other triggers advance at once.
		case PuzzleViewData.eTriggerType.post_entry:
			if (isPostEntry == false)
				return;
			break;

		case PuzzleViewData.eTriggerType.post_intro:
			if (isIntroComplete == false)
				return;
			break;
		}

		m_nVCDSIndex++;
		m_CurrentStage = new PuzzleViewStage(this, pvd);

		if (pvd.m_Persistent == true)
			m_PersistantStages[(int)pvd.m_Trigger] = m_CurrentStage;

		Process();
	}

	public void Process()
	{
		// Cleared first, so a request raised during this call runs on the next frame.
		m_bRequestProcess = false;

		if (isScrollable == false
			|| isOverride == true)
			return;

		if (puzzle.canScroll == false)
			return;

		foreach (PuzzleViewStage pvs in this.activeStages)
		{
			if (pvs.Process() == false)
				continue;

			StartCoroutine(crScroll(pvs));
		}
	}

	IEnumerator crScroll(PuzzleViewStage vs)
	{
		// Waiting stages are queued rather than started while another scroll is running.
		if (vs.puzzleViewData.m_WaitForPrev
			&& isScrolling == true)
		{
			m_vsQueue.Enqueue(vs);
			yield break;
		}

		if (isOverride == false)
			m_vsStack.Clear();

		m_vsStack.Push(vs);

		// If the center, full-view mode and block all match, nothing moves, but the stage still
		// counts as finished below.
		if (crDoubleCenter != vs.crDoubleCenter || 
		    isFullView != vs.isFullView ||
			!crbActive.Equals(vs.crbView))
		{
			int nSC = ++nScrolledCount;

			System.Guid hi = this.puzzle.HoldInput();
			++m_nScrolling;

			crDoubleCenter = vs.crDoubleCenter;

			// The stored center is halved before CalcPos, and the view moves by the negated
			// position.
			Vector3 vTarget = -puzzle.CalcPos(
				(Vector3)(crDoubleCenter.asVector * 0.5f)
				);

			bool bScale = (isFullView != vs.isFullView);
			isFullView = vs.isFullView;

			Vector3 vScaleTarget = Vector3.one;

			// Full view shrinks evenly by the smaller axis ratio, e.g. view 7x7 over a 14x10
			// puzzle gives min(0.5, 0.7) = 0.5; a ratio of 1 or more skips scaling.
			if (bScale == true && isFullView == true)
			{
				CRPair crP = this.crViewSize;
				Vector2 vRatio = crP.asVector.DividedBy(crPuzzleSize.asVector);
				float fScale = Mathf.Min(vRatio.x, vRatio.y);

				if (fScale < 1f)
				{
					vScaleTarget = Vector3.Scale(
						vScaleTarget, 
						new Vector3(fScale, fScale, 1f)
						);
				}
				else
					bScale = false;
			}

			float fSpeed = vs.getSpeed;

			float fDelay = vs.puzzleViewData.m_PreDelay;

			if (fDelay > 0f)
				yield return new WaitForSeconds(fDelay);

			if (fSpeed > 0.01f)
			{
				// Duration grows with distance; a 10-unit move at speed 2 takes (1 + 2) / 2 = 1.5
				// seconds.
				float fTime = (1f + Vector3.Distance(vTarget, transform.localPosition) * 0.2f) / fSpeed;

				if (bScale)
					ZEventSystem.Raise(new ZTweenerEvent(this.gameObject, fTime, ZTweenerEvent.TransformLocalScale, 
						transform.localScale, vScaleTarget));

				ZTweenerEvent zt = new ZTweenerEvent(this.gameObject, fTime, ZTweenerEvent.TransformLocalPosition,
					transform.localPosition, vTarget);
				ZEventSystem.Raise(zt);

				// If a newer scroll started, this one releases its input hold and scroll count and
				// exits without setting crbActive or advancing.
				while (zt.done == false)
				{
					yield return null;

					if (nSC != this.nScrolledCount)
					{
						this.puzzle.EnableInput(hi);
						--m_nScrolling;
						yield break;
					}
				}
			}
			else
			{
				// Speeds of 0.01 or less jump straight to the target.
				transform.localPosition = vTarget;
				transform.localScale = vScaleTarget;
			}

			this.crbActive.Set(vs.crbView);
			ZEventSystem.Raise(new StatusEvent(StatusEvent.eStatus.activeViewSet, this));

			this.puzzle.EnableInput(hi);
			--m_nScrolling;

			this.puzzle.TryHitAndFill();
		}

		if (isScrolling == false && m_vsQueue.Count > 0)
			StartCoroutine(crScroll(m_vsQueue.Dequeue()));

		// Only the current stage's finish moves on to the next entry.
		if (m_CurrentStage == vs)
			AdvanceIndex();

		viewCount++;
	}

	public bool isInView(Vector2 vWorldXY)
	{
		// The bounds come from InitPostSetup, so this is meaningful only after board entry starts.
		return vWorldXY.InRange(vWorldBottomLeft, vWorldTopRight);
	}

	public class StatusEvent : ZGameEvent
	{
		public enum eStatus
		{
			activeViewSet,
		}

		public StatusEvent(eStatus s, PuzzleView pv)
		{
			this.status = s;
			this.puzzleView = pv;
		}

		public eStatus status { get; private set; }
		public PuzzleView puzzleView { get; private set; }
	}
}

[System.Serializable]
public class ViewControlDataSet
{
	public List<PuzzleViewData> m_Data;
}

[System.Serializable]
public class PuzzleViewData
{
	public enum eTriggerType
	{
		custom,
		post_entry,
		puzzle_objective,
		collectible_count,
		post_intro,
	}

	/// <summary>
	/// Each access builds a new instance that does not wait, so an override starts even during a
	/// scroll.
	/// </summary>
	public static PuzzleViewData fullView {
		get
		{
			PuzzleViewData pvd = new PuzzleViewData();
			pvd.m_Location = "full";
			pvd.m_WaitForPrev = false;
			return pvd;
		}
	}

	public eTriggerType m_Trigger;
	public string m_Options;
	public string m_Location;
	public bool m_Persistent;
	public float m_PreDelay;
	public bool m_WaitForPrev = true;
	public float m_Speed = 1f;
}
