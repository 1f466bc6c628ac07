/*
 * Moves a two-cell climber up a puzzle board column. AttemptClimberMove scans upward from the top
 * cell, collects the unhit pieces directly above, counts the open spots beyond them, shifts those
 * pieces into the gaps and moves the climber after them, one jump animation per spot. Animator
 * events from the attached friend actor finish the intro, break the starting pieces, chain the
 * jumps and release the carried pieces. Covered cells hold a customFilled count that each move
 * removes and adds back, and Setup must run first.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

public class Climber : MonoBehaviour
{
	private CRPair m_crTop;
	private CRPair m_crBottom;
	public FriendBuilder m_friend;
	private Transform m_attach = null;
	/// <summary>
	/// Pieces carried in the current climb, parented to the actor while it jumps when one is
	/// attached.
	/// </summary>
	private List<PuzzlePiece> m_ppToMove = null;

	private ClimberRope m_rope;
	/// <summary>
	/// Zero without a rope; it sets how far above the top cell the board edge is checked.
	/// </summary>
	private int m_ropeLength;

	private ZEventBank m_EventBank;

	public BoardSpot boardSpot { get; set; }
	public bool reachedTop { get; set; }
	public bool playingIntro { get; set; }
	public bool climbing { get; set; }
	public bool jumped { get; set; }				// Have we executing the jump yet
	public int spotsToClimb { get; set; }			
	public bool exiting { get; set; }

	private void OnEnable()
	{
		m_EventBank = new ZEventBank(
			ZEventBank.Listener<AnimatorEvent>(OnAnimatorEvent),
            ZEventBank.Listener<PuzzlePresentationEvent>(OnPuzzlePresentationEvent)
        );
	}

	private void OnDisable()
	{
		m_EventBank.RemoveAll();
		// Pieces still held in the middle of a climb are destroyed along with the climber.
		if (m_ppToMove != null)
		{
			foreach (PuzzlePiece pp in m_ppToMove)
				ZDestroy.Destroy(pp.gameObject, 0f, true);
		}
	}

    private void OnPuzzlePresentationEvent(PuzzlePresentationEvent e)
    {
        switch (e.type)
        {
            case PuzzlePresentationEvent.types.IntroComplete:
                Animator a = GetComponentInChildren<Animator>();
                a.applyRootMotion = true;

                break;
        }
    }

	public void AttemptClimberMove()
	{
		// Ignored during a climb or the intro, so a new scan never overlaps pieces already being
		// carried.
		if (climbing || playingIntro)
			return;

		if (m_friend != null)
			m_attach = m_friend.actor.transform;

		Puzzle puzzle = Puzzle.get;
		CRPair crOffset = CRPair.GetRelative(CRPair.eRelatives.top);
		CRPair crNext = m_crTop;
		int nSpotOpen = 0;
		bool bDone = false;
		m_ppToMove = new List<PuzzlePiece>();
		// E.g. above the top cell: piece, piece, empty, empty, piece gives two listed pieces and
		// nSpotOpen 2, and the scan breaks at the third piece; an edge, a blocked or encased spot,
		// or a hit piece also ends the scan.
		do
		{
			crNext += crOffset;
			BoardSpot bs = puzzle.GetBoardSpot(crNext);
			if (bs == null || bs.offBoard || bs.blocked || bs.encased)
			{	// Off board or blocked - Done
				bDone = true;
			}
			else if (bs.puzzlePiece == null)
			{
				nSpotOpen++;
			}
			else
			{
				if (nSpotOpen > 0)
				{	// Done at first open spot
					break;
				}

				if (bs.puzzlePiece.IsHit)
				{
					bDone = true;
				}
				else
				{
					m_ppToMove.Add(bs.puzzlePiece);
				}
			}
		} while (!bDone);

		if (nSpotOpen > 0)
		{
			BoardSpot bs;
			// Shrinks the climb while the spot at rope length + 1 + nSpotOpen steps above the top
			// is off board; e.g. rope length 0 with two open spots checks three steps up first.
			do
			{
				bs = puzzle.GetBoardSpot(m_crTop + crOffset * (m_ropeLength + 1 + nSpotOpen ));
				if (bs == null || bs.offBoard)
				{
					nSpotOpen--;
				}
				else
				{
					break;
				}
			} while (true);
			// If rope length + 2 steps up is already off board, the climber moves up only one cell
			// and is flagged at the top, and the pieces stay where they are.
			BoardSpot bsTop = puzzle.GetBoardSpot(m_crTop + crOffset * (m_ropeLength + 2));
			if (bsTop == null || bsTop.offBoard)
			{	// We've reached the top - Done
				reachedTop = true;
				UpdateBoardCells(m_crTop + crOffset, m_crBottom + crOffset);
				m_ppToMove.Clear();
			}
			else
			{
				puzzle.SetMultiSwap(true);
				foreach (PuzzlePiece pp in m_ppToMove)
				{
					CRPair toCRPair = pp.coordinates + crOffset * nSpotOpen;

					if (m_attach != null)
					{
						pp.SwapTo(toCRPair);
						pp.transform.parent = m_attach;
					}
					else
					{
						pp.SwapTo(toCRPair);				// Moves the piece to sit inside me
						pp.PushToCR();
					}
				}
				puzzle.SetMultiSwap(false);
				MoveClimber(nSpotOpen);
			}
		}
		else
		{
			m_ppToMove.Clear();
		}
	}

	public void Remove()
	{
		RemoveFromBoard();
		PlayClimbExitAnimation();
		ZDestroy.Destroy(gameObject, 7f, false);
	}

	/// <summary>
	/// The destination cells are claimed at once; the animation then covers the climb one spot per
	/// jump.
	/// </summary>
	private void MoveClimber(int nSpotOpen)
	{
		climbing = true;
		spotsToClimb = nSpotOpen;
		jumped = false;
		CRPair crOffset = CRPair.GetRelative(CRPair.eRelatives.top) * nSpotOpen;
		UpdateBoardCells(m_crTop + crOffset, m_crBottom + crOffset);
		PlayClimbAnimation();
	}

	private void OnAnimatorEvent(AnimatorEvent e)
	{
		// Check if we are interested in this event at all
		if (m_attach != null && e.gameObject == m_attach.gameObject)
		{
			if (e.animatorEvent == "ClimberIntroDone")
			{
				playingIntro = false;
			}
			else if (e.animatorEvent == "IntroBreakPieces")
			{
				// Hits both covered spots, flushes the score, then claims the cells that the intro
				// path of AddToBoard left unclaimed.
				Puzzle.HitInfo hitInfo = new Puzzle.HitInfo(0, null, 0f, false, false, false, false, 0, true);
				BoardSpot bsBottom = Puzzle.get.GetBoardSpot(m_crTop);
				BoardSpot bsTop = Puzzle.get.GetBoardSpot(m_crBottom);
				Puzzle.get.HitBoardSpot(bsBottom, hitInfo);
				Puzzle.get.HitBoardSpot(bsTop, hitInfo);
				Puzzle.get.m_ScoreHandler.flushScore();
				UpdateBoardCells(m_crTop, m_crBottom);
			}
			else if (e.animatorEvent == "ClimberJump")
			{
				ZEventSystem.Raise(new ClimberEvent(ClimberEvent.eActions.jump));
				jumped = true;
			}
			else if (e.animatorEvent == "ClimberDone")
			{
				// E.g. a climb of 2 replays the jump once, and the second event hands the carried
				// pieces back to the climber's parent.
				spotsToClimb -= 1;
				Puzzle puzzle = Puzzle.get;
				CRPair crOffset = CRPair.GetRelative(CRPair.eRelatives.top);
				BoardSpot bs = puzzle.GetBoardSpot(m_crTop + crOffset * (m_ropeLength + 2 - spotsToClimb));
				bool bTop = bs == null || bs.offBoard;
				if (!bTop && spotsToClimb > 0)
				{
					PlayClimbAnimation();
					return;
				}
				else
				{
					climbing = false;

					foreach (PuzzlePiece pp in m_ppToMove)
					{
						if (m_attach != null)
						{
							pp.transform.parent = transform.parent;
							pp.UpdateLocation();
						}
					}
					m_ppToMove = null;
					if ( bTop )
						reachedTop = true;				// In case the first one is a match, lets not let the next set move
				}
			}
			else if (e.animatorEvent == "ClimberExit")
			{
				exiting = false;
			}
			else if (e.animatorEvent == "DestroyFrostingGun")
			{
				m_friend.actor.DestroyAllProps();
			}
			else if (e.animatorEvent == "CreateFrostingGun")
			{
				Prefabber prefabber = m_friend.GetComponent<Prefabber>();
				if (prefabber != null && prefabber.m_Prefabs.Count > 0)
				{
					GameObject frostingGun = prefabber.Build(0);
					m_friend.actor.Attach(frostingGun.transform, Body.Attachment.joints.root_prop1);
					AIUtils.ResetLocal(frostingGun.transform);
				}
			}
		}
	}

	void PlayClimbAnimation()
	{
		Animator actor = GetComponentInChildren<Animator>();

		actor.SetTrigger("jump");
		actor.SetInteger("jump_length", 1);
	}

	void PlayClimbExitAnimation()
	{
		exiting = true;

		Animator c = GetComponentInChildren<Animator>();

		// Only rope lengths 0 to 2 have an exit trigger.
		switch (m_ropeLength)
		{
		case 0:
			c.SetTrigger("climb3_exit");
			break;
		case 1:
			c.SetTrigger("rope_length1_exit");
			break;
		case 2:
			c.SetTrigger("rope_length2_exit");
			break;
		}

		if ( m_rope != null )
			m_rope.TriggerRopeExit();
	}

	void RemoveFromBoard()
	{
		// These decrements pair with the increments in AddToBoard, so every claim must be removed
		// before the climber moves or leaves.
		List<BoardCell> bcList = Puzzle.get.GetBoardCells(m_crTop, m_crBottom);
		foreach (BoardCell bc in bcList)
		{
			if (bc != null)
				bc.customFilled--;
		}
	}

	void AddToBoard()
	{
        List<BoardCell> bcList = Puzzle.get.GetBoardCells(m_crTop, m_crBottom);
        foreach (BoardCell bc in bcList)
		{
			if (bc != null)
				bc.customFilled++;
		}
	}

	void UpdateBoardCells(CRPair crTop, CRPair crBottom)
	{
		// Without a puzzle nothing changes; otherwise the old cells are released before the new
		// ones are claimed, and boardSpot takes the spot at the previous top.
		if (Puzzle.get != null)
		{
			RemoveFromBoard();
			boardSpot = Puzzle.get.GetBoardSpot(m_crTop);
			m_crTop = crTop;
			m_crBottom = crBottom;
			AddToBoard();
		}
	}

	/// <summary>
	/// Puts the top cell one step above crBottom and places the climber at that spot; this must run
	/// before it is added to the board or moved.
	/// </summary>
	public void Setup(CRPair crBottom, ClimberRope rope)
	{
		m_ropeLength = 0;
		m_rope = rope;
		if ( rope != null )
			m_ropeLength = rope.length;

		m_crBottom = new CRPair(crBottom);
		m_crTop = m_crBottom + CRPair.GetRelative(CRPair.eRelatives.top);

		reachedTop = false;
		Vector3 vLocalPos = Puzzle.get.GetBoardSpot(m_crTop).localPosition;
		transform.localPosition = vLocalPos;
	}

	/// <summary>
	/// With the intro, cells are claimed later by the IntroBreakPieces event; without it, they are
	/// claimed at once.
	/// </summary>
	public void AddToBoard(bool bPlayIntro)
	{
		if (bPlayIntro)
		{
			Animator c = GetComponentInChildren<Animator>();
			playingIntro = true;
			c.applyRootMotion = true;
			c.SetTrigger("enter");
			if (m_friend != null)
				m_attach = m_friend.actor.transform;
		}
		else
		{
			UpdateBoardCells(m_crTop, m_crBottom);
		}
	}
}

public class ClimberEvent : ZGameEvent
{
	public enum eActions
	{
		climb,
		destroyed,
		jump
	}

	public ClimberEvent(eActions a)
	{
		action = a;
	}

	public eActions action { get; private set; }
}
