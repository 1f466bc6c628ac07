/*
 * Runs the match-three turn steps on the puzzle board: it places power-ups made by a match,
 * spreads splash bonuses to pieces next to a match or power-up blast, reshuffles the board when no
 * move is left, and moves climbers and path followers between turns. Most steps are coroutines
 * that yield one frame at a time until a shared condition clears, such as anyMoving, any climber
 * still climbing or any piece still being splashed. The shuffle leans on the board analyzer and
 * m_pSimpleBoard to score each arrangement, and it sets isShuffling, fillType, the timer and the
 * hints around the whole run. Splash bonuses use a freshness flag, so a bonus given this turn
 * escapes the next falloff.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System;
using MatchThree;
using MatchThree.Tutorial;

public partial class Puzzle : MonoBehaviour
{
	#region MatchThree interface
	/// <summary>
	/// Writes a crTarget into each of the first nNumSpecialPieces entries of pPieces, trying the
	/// swapped-to spot first, then a spot one step past the swap along its direction, then the
	/// lowest-index replaceable spot of the block. Returns false as soon as one piece finds no
	/// usable spot; entries already handled keep their targets. With zero pieces it returns true.
	/// </summary>
	public bool MatchThree_ChooseSpotsInBlockToCreatePieces(CSwapInfo pSwapInfo, CBoardAnalyzer.CMatchBlock pMatchBlock, SSpecialPiece[] pPieces, int nNumSpecialPieces)
	{
		List<BoardSpot> choices = pMatchBlock.ToList(this);
		// Sorting by board index makes the fallback pick predictable: the block's lowest-index
		// replaceable spot is taken first.
		choices.Sort((a, b)=>a.indexOnBoard.CompareTo(b.indexOnBoard));

		var boardAnalyzer = MatchThree_GetBoardAnalyzer();

		bool useSwapFrom = false;
		bool useSwapTo = false;

		for (int i=0; i<nNumSpecialPieces; i++)
		{
			// bMergeSpecialPieces is set only by GetSuperBombPrefab, so this marks the super bomb,
			// which may change which spots count as replaceable.
			bool bIsSuperBomb = pPieces[i].bMergeSpecialPieces;
            
			BoardSpot target = null;
			
			// A first choice is the spot the player swapped into, used when it lies inside this
			// block; if it doesn't, the swapped-from spot is tried.
			if (target == null && !useSwapTo && pSwapInfo != null)
			{
				var swapFrom = pSwapInfo.m_oSwapFrom;
				var swapTo = pSwapInfo.m_oSwapTo;
				if (boardAnalyzer.IsCoordInBlock(swapTo, pMatchBlock))
				{
					var spotTo = GetBoardSpot(swapTo);
					if (MatchThree_CanBoardSpotBeReplaced(spotTo, bIsSuperBomb))
					{
						target = spotTo;
						useSwapTo = true;
					}
				}
				else if (boardAnalyzer.IsCoordInBlock(swapFrom, pMatchBlock))
				{
					var spotFrom = GetBoardSpot(swapFrom);
					if (MatchThree_CanBoardSpotBeReplaced(spotFrom, bIsSuperBomb))
					{
						target = spotFrom;
						useSwapTo = true;
					}
				}
			}
			
			// Second choice: step once more in the direction of the swap. For example, a swap from
			// (2,3) to (2,4) gives dist (0,1), so (2,5) is tried if it is in the block; the mirror
			// step past swapFrom is checked afterwards, and it wins when both qualify.
			if (target == null && !useSwapFrom && pSwapInfo != null)
			{
				var swapFrom = pSwapInfo.m_oSwapFrom;
				var swapTo = pSwapInfo.m_oSwapTo;
				if (boardAnalyzer.IsCoordInBlock(swapTo, pMatchBlock))
				{
					var dist = swapTo - swapFrom;
					var awayTo = swapTo + dist;
					if (boardAnalyzer.IsCoordInBlock(awayTo, pMatchBlock))
					{
						var spotAwayTo = GetBoardSpot(awayTo);
						if (MatchThree_CanBoardSpotBeReplaced(spotAwayTo, bIsSuperBomb))
						{
							target = spotAwayTo;
							useSwapFrom = true;
						}
					}
				}
				
				if (boardAnalyzer.IsCoordInBlock(swapFrom, pMatchBlock))
				{
					var dist = swapFrom - swapTo;
					var awayFrom = swapFrom + dist;
					if (boardAnalyzer.IsCoordInBlock(awayFrom, pMatchBlock))
					{
						var spotAwayFrom = GetBoardSpot(awayFrom);
						if (MatchThree_CanBoardSpotBeReplaced(spotAwayFrom, bIsSuperBomb))
						{
							target = spotAwayFrom;
							useSwapFrom = true;
						}
					}
				}
			}
			
			if(target == null)
			{
				// Spots that can't be replaced are dropped from the list for good, so later pieces
				// in this call skip them without testing them again.
				while(choices.Count > 0)
				{
					var choice = choices[0];
					if (MatchThree_CanBoardSpotBeReplaced(choice, bIsSuperBomb))
					{
						target = choice;
						break;
					}
					else
					{
						choices.Remove(choice);
					}
				}
			}
			
			if (target == null || target.offBoard)
				return false;

			pPieces[i].crTarget = target.coordinates;
			
			// Removing the used spot keeps the next special piece from landing on the same
			// coordinates.
			choices.Remove(target);
		}

		return true;
	}

	/// <summary>
	/// Gives a bonus to pieces touching a match block on a side, leaving out the matched pieces
	/// themselves, using the bonus set up for this block's match type.
	/// </summary>
	void MatchThree_ApplySplashBonus(CBoardAnalyzer.CMatchBlock pBlock, CRPair crCenter)
	{
		if (puzzleLevelData.puzzleLevel.m_DisableSplashBonus)
			return;

		var bonus = puzzleLevelData.puzzleLevelGameRes.m_SplashBonusSettings.typeToBonus[pBlock.m_eMatchType];
		if (bonus == null)
			return;

		var allTypes = customerOrderPrefabMatchingTypes;
		// When the bonus only applies to the customer-order types and there is no type list, no
		// piece could qualify, so the scan is skipped.
		if (!bonus.m_SplashAnyPieceType && allTypes == null)
			return;

		var matchedSpots = pBlock.ToHashSet(this);
		var matchedPieces = new HashSet<PuzzlePiece>();
		var candidates = new HashSet<PuzzlePiece>();
		foreach (var spot in matchedSpots)
		{
			if(spot.puzzlePiece != null)
				matchedPieces.Add(spot.puzzlePiece);

			foreach (var adjacentSpot in BoardSpotsSides(spot.coordinates) )
				if (adjacentSpot.puzzlePiece != null && MatchThree_CanSplashPiece(adjacentSpot.puzzlePiece, bonus))
					candidates.Add(adjacentSpot.puzzlePiece);
		}

		// A piece can sit in the block and also be next to another spot of it; ExceptWith takes
		// such pieces out so that matched pieces never get a splash.
		candidates.ExceptWith(matchedPieces);
		var piecesToSplash = candidates.ToList();
		// Shuffling picks a random subset, because the overload below only takes the first
		// m_NumBonuses pieces.
		AIUtils.Shuffle(piecesToSplash);
		MatchThree_ApplySplashBonus(piecesToSplash, bonus, crCenter);
	}

	/// <summary>
	/// A piece qualifies when it has a real matching type and either that type is in the
	/// customer-order list or the bonus splashes any type.
	/// </summary>
	bool MatchThree_CanSplashPiece(PuzzlePiece pp, PuzzleLevelGameRes.SplashBonus bonus)
	{
		var allTypes = customerOrderPrefabMatchingTypes;
		return pp != null &&
				pp.m_MatchingPieceType != PuzzlePiece.eMatchingPieceType.none &&
				( (allTypes != null && allTypes.Contains(pp.m_MatchingPieceType)) || bonus.m_SplashAnyPieceType );
	}

	/// <summary>
	/// Works like the match-block version, but the source pieces come from a power-up's destination
	/// list and the bonus is the shared powerup bonus.
	/// </summary>
	void MatchThree_ApplySplashBonusFromPowerup(PuzzlePieceMod.DestList destList, CRPair crCenter)
	{
		if (!puzzleLevelData.puzzleLevelGameRes.m_SplashBonusSettings.m_UsePowerupBonus)
			return;

		var bonus = puzzleLevelData.puzzleLevelGameRes.m_SplashBonusSettings.m_PowerupBonus;
		var destPieces = new HashSet<PuzzlePiece>(destList.Pieces(false));
		var candidates = new HashSet<PuzzlePiece>();

		foreach(var piece in destPieces)
		{
			foreach (var adjacentSpot in BoardSpotsSides(piece.coordinates) )
				if (adjacentSpot.puzzlePiece != null && MatchThree_CanSplashPiece(adjacentSpot.puzzlePiece, bonus))
					candidates.Add(adjacentSpot.puzzlePiece);
		}		
		
		candidates.ExceptWith(destPieces);
		var piecesToSplash = candidates.ToList();
		AIUtils.Shuffle(piecesToSplash);

		MatchThree_ApplySplashBonus(piecesToSplash, bonus, crCenter);
	}

	/// <summary>
	/// Gives random amounts to the first numBonuses pieces, all drawn from crCenter. For example, 5
	/// candidates with m_NumBonuses 3 give 3 pieces a bonus. The integer Random.Range leaves out
	/// its upper bound, so a min of 1 and a max of 4 yield 1 to 3.
	/// </summary>
	void MatchThree_ApplySplashBonus(List<PuzzlePiece> piecesToSplash, PuzzleLevelGameRes.SplashBonus bonus, CRPair crCenter)
	{
		// A configured maximum of zero or less turns off splash bonuses for every source.
		if (splashBonusConfig.m_MaxBonus <= 0)
			return;

		int numBonuses = Mathf.Min (piecesToSplash.Count, bonus.m_NumBonuses);
		bool useSplashGFX = !bonus.m_SkipSplashGFX;

		BoardSpot bsSplash = GetBoardSpot(crCenter);

		for (int i = 0; i < numBonuses; i++)
		{
			int bonusAmt = UnityEngine.Random.Range(bonus.m_MinBonus, bonus.m_MaxBonus);
			PuzzlePiece pp = piecesToSplash[i];
			if (pp != null)
				pp.AddSplashBonus (bsSplash, bonusAmt, useSplashGFX);
		}
	}

	/// <summary>
	/// Yields one frame at a time until no piece in view is still playing its splash.
	/// </summary>
	System.Collections.IEnumerator MatchThree_crWaitForSplashes()
	{
		while (inViewPieces.Any(pp => pp.gettingSplashed))
			yield return null;
	}

	void MatchThree_RemoveSplashBonusFreshness()
	{
		foreach (var pp in allPieces)
			pp.splashBonusFresh = false;
	}

	/// <summary>
	/// Reduces the splash bonus on each piece that wasn't given one this turn, then clears
	/// freshness on every piece. A piece splashed this turn skips one falloff and decays from the
	/// next turn on. For example, with m_FalloffPerTurn 2, a stale bonus of 5 drops by 2 each turn.
	/// </summary>
	void MatchThree_FalloffSplashBonus()
	{
		int drop = splashBonusConfig.m_FalloffPerTurn;
		if (drop <= 0)
			return;

		foreach (var pp in allPieces)
		{
			//remove bonus if not fresh.
			if (!pp.splashBonusFresh && pp.splashBonus > 0)
				pp.ReduceSplashBonus(drop);
			pp.splashBonusFresh = false;
		} 
	}

	/// <summary>
	/// Adds creation points for the mod type of each of the first numPieces entries, all under the
	/// same score ID.
	/// </summary>
	void ScorePowerupCreation(SSpecialPiece[] pieces, int numPieces, int scoreID = 0)
	{
		for (int i=0; i<numPieces; i++)
			m_ScoreHandler.addScore (ScoreRes.Get.GetCreationPoints(pieces[i].modType), scoreID);
	}
	
	/// <summary>
	/// Maps a match shape to at most one power-up in pPieces[0] and returns how many were made (0
	/// or 1). Piece types ordered after Collectible_Layer0 in the enum get no power-up.
	/// </summary>
	int GetPowerupPrefabs(MatchThree.EMatchType eMatchType, PuzzlePiece.eMatchingPieceType ePieceType, SSpecialPiece[] pPieces)
	{
        if (((int)ePieceType) > ((int)PuzzlePiece.eMatchingPieceType.Collectible_Layer0))
			return 0;
		
		int nNewPieces = 0;
		// Every slot is reset, not just the ones about to be used, so flags left over from an
		// earlier super bomb don't carry over.
		for (int i=0; i<pPieces.Length; i++)
		{
            pPieces[i].ePieceType = ePieceType;
			pPieces[i].bMergeSpecialPieces = false;
			pPieces[i].bInstantTrigger = false;
		}
						
		switch(eMatchType)
		{
            case EMatchType.Match_5:
            case EMatchType.Match_SuperT:
                pPieces[nNewPieces].modType = PuzzlePieceMod.eTypes.ColorBomb;
                nNewPieces = 1;
                break;
            // A vertical four-match makes a row clear and a horizontal one makes a column clear.
            case EMatchType.Match_4_Col:
                pPieces[nNewPieces].modType = PuzzlePieceMod.eTypes.RowClear;
                nNewPieces = 1;
                break;
            case EMatchType.Match_4_Row:
                pPieces[nNewPieces].modType = PuzzlePieceMod.eTypes.ColumnClear;
                nNewPieces = 1;
                break;
            case EMatchType.Match_L:
            case EMatchType.Match_T:
                pPieces[nNewPieces].modType = PuzzlePieceMod.eTypes.Bomb;
                nNewPieces = 1;
                break;
            case EMatchType.Match_Square:
                if(powerupConfig.m_UseAITouchBomb)
                    pPieces[nNewPieces].modType = PuzzlePieceMod.eTypes.TouchAIBomb;
                else
                    pPieces[nNewPieces].modType = PuzzlePieceMod.eTypes.TouchBomb;
                nNewPieces = 1;
                break;
        }
		// Shapes not listed leave nNewPieces at 0, so no prefab is looked up. When the lookup
		// returns null, the prefab fields are left unset.
		for(int j = 0; j < nNewPieces; j++)
		{
			GameObject prefab = Game.Get.levelSetPrefabs.getPiecePrefab(pPieces[j].ePieceType, pPieces[j].modType);
			if(prefab != null)
			{
				pPieces[j].ppPrefab = prefab.GetComponent<PuzzlePiece>();
				pPieces[j].spPrefab = PuzzlePieceMod.GetPowerupMod(pPieces[j].modType);
			}
		}
		
		return nNewPieces;
	}

	/// <summary>
	/// Fills only slot 0 with a super bomb that merges special pieces and triggers at once. It uses
	/// the common dummy piece prefab instead of a prefab for its type and always returns 1.
	/// </summary>
	int GetSuperBombPrefab(PuzzlePiece.eMatchingPieceType ePieceType, SSpecialPiece[] pPieces)
	{		
		pPieces[0].bMergeSpecialPieces = true;
		pPieces[0].bInstantTrigger = true;
		
		pPieces[0].ePieceType = ePieceType;
        pPieces[0].modType = PuzzlePieceMod.eTypes.SuperBomb;
        GameObject prefab = Game.Get.levelSetPrefabs.getPrefab(CommonLevelSetRes.ePrefabTypes.DummyPiece);
        pPieces[0].ppPrefab = prefab.GetComponent<PuzzlePiece>();
		pPieces[0].spPrefab = PuzzlePieceMod.GetPowerupMod(pPieces[0].modType);
		
		return 1;
	}
    /// <summary>
    /// True only when the board is at rest and the analyzer's potential-match list is ready and
    /// empty. While a list is still being built, it answers false, and the caller checks again
    /// later.
    /// </summary>
    bool MatchThree_NeedsShuffle()
    {
        //Let the uncovering happen
        if (activeFTUE || m_bRequestFill || anyMoving)
            return false;

        var boardAnalyzer = MatchThree_GetBoardAnalyzer();
        if (boardAnalyzer.ArePotentialMatchesReady())
        {
            var potentialMatches = boardAnalyzer.GetPotentialMatches();           
            bool bNoMatches = potentialMatches.Count <= 0;
            return bNoMatches;
        }

        return false;
    }

    /// <summary>
    /// Shuffles the coordinates of the pieces that may move, keeping the arrangement with the
    /// fewest ready-made matches and, among equals, the most possible moves. Then the pieces fly to
    /// their new places, the board is refilled and checked for a shuffle again, and the timer and
    /// hints come back.
    /// </summary>
    IEnumerator MatchThree_crShuffle(PuzzleLevel.MatchBuilder.eTypes eChainType)
    {
        isShuffling = true;
        TrackCountGameplay(1, "shuffle", eChainType.ToString());
        fillType = eChainType;

        timerEvent.Pause();
        hintManager.ClearAndDisableHints();

        // Pieces at the level's no-shuffle coordinates and pieces of immune types stay where they
        // are.
        var hsExclusions = new HashSet<PuzzlePiece>(puzzleLevelData.noShuffleCRPairs.Select(c => GetPiece(new CRPair(c))));

        var sit = puzzleLevelData.puzzleLevel.m_ShuffleImmuneTypes;
        // mixFrom is a deferred query that is read again on every foreach. Pairing pieces with
        // crTo by index needs it to give the same pieces in the same order each time.
        var mixFrom = inViewPieces.Where(pp => pp.canShuffle && !sit.Contains(pp.m_MatchingPieceType) && !hsExclusions.Contains(pp) );
        SavePieceMods(mixFrom);
        var crTo = mixFrom.Select(pp => pp.coordinates).ToList();

		int nBestMatches = 10000;
		int nBestPotentialMatches = 0;
		List<CRPair> best = null;

		int nMaxIterations = 50;
		int nMinPotentialMatches = 2;

	    int nMaxMatches = 0;
	    int nSpotsToCheckPerFrame = 10;

        UIPrefabber.Build(Resources.Load(m_UI.m_ShuffleText) as GameObject);

        // Each pass swaps the pieces at once inside a multi-swap bracket and then counts the
        // matches already on the board through the simple board.
        for (int i=0; ; i++)
		{
            SetMultiSwap(true);
            AIUtils.Shuffle(crTo);
            int index = 0;            
            foreach (var pp in mixFrom)
                pp.SwapTo(crTo[index++]);
            SetMultiSwap(false);

            var boardAnalyzer = MatchThree_GetBoardAnalyzer();
            var simpleBoard = m_pSimpleBoard;
            m_pSimpleBoard.Fill(this, false);

            m_pTempMatchBlocks.Clear();
            boardAnalyzer.CalcMatches(m_pTempMatchBlocks, simpleBoard);
			int nMatchBlocks = m_pTempMatchBlocks.Count;

            if (nMatchBlocks < nBestMatches)
            {
                // The potential moves are built over several frames, 10 spots per frame, and this
                // coroutine waits for that work before reading the count.
                BuildPotentialMoves(nSpotsToCheckPerFrame);
                if (m_crBuildMoves != null)
                    yield return m_crBuildMoves;

                var potentialMatches = boardAnalyzer.GetPotentialMatches();
                int nPotentialMatches = potentialMatches.Count;
                if(nPotentialMatches > 0)
                {
                    nBestMatches = nMatchBlocks;
                    nBestPotentialMatches = nPotentialMatches;
                    best = new List<CRPair>(crTo);
                }
            }
            else if (best == null || (nMatchBlocks == nBestMatches))
            {
                BuildPotentialMoves(nSpotsToCheckPerFrame);
                if (m_crBuildMoves != null)
                    yield return m_crBuildMoves;

                var potentialMatches = boardAnalyzer.GetPotentialMatches();
                int nPotentialMatches = potentialMatches.Count;

                if(nPotentialMatches > 0)
                {
                    // Ties in possible moves keep the older arrangement.
                    if (best == null || nPotentialMatches > nBestPotentialMatches) // strictly only > not >=
                    {
                        nBestMatches = nMatchBlocks;
                        nBestPotentialMatches = nPotentialMatches;
                        best = new List<CRPair>(crTo);
                    }
                }
            }

            // Stops early once an arrangement has no ready-made match and at least 2 possible
            // moves.
            if (nBestMatches <= nMaxMatches && nBestPotentialMatches >= nMinPotentialMatches)
                break;

			// The check i > 50 lets the loop run 52 shuffles before it gives up.
			if(i > nMaxIterations)
			{
				// If no arrangement had any possible move, each piece's coordinates are set again
				// from its local position, the level reports no possible moves and the round-over
				// check runs instead of any fly animation.
				if(best == null)
				{
                    SetMultiSwap(true);
                    foreach (var pp in mixFrom)
                        pp.SetCRFromLocal();
                    SetMultiSwap(false);

                    progressEvent.NoPossibleMoves();
					CheckRoundOver ();
					yield break;
				}
				else
                {
                    index = 0;
                    SetMultiSwap(true);
                    foreach (var pp in mixFrom)
                        pp.SwapTo(best[index++]);
                    SetMultiSwap(false);
                }
                break;
            }
        }

        foreach (var mpp in mixFrom)
            mpp.FlyToCR (true);

        // The loop runs once before it tests anyMoving, so it always waits at least one frame for
        // the fly animations to start.
        do
        {
            yield return null;
        } while (anyMoving);

        isShuffling = false;

        MatchThree_TryHitSpots (null);
        yield return StartCoroutine(MatchThree_crFillAndWait (PuzzleLevel.MatchBuilder.eTypes.fill));
        RebuildPotentialMoves ();
        // The refilled board may again have no moves, so the shuffle check runs again before hints
        // and the timer resume.
        yield return StartCoroutine(crCheckShuffle (false));
		
        hintManager.EnableHints();
        timerEvent.PauseResume(1);
    }

    /// <summary>
    /// Asks each climber to move, then waits until none is climbing without having jumped yet.
    /// </summary>
    IEnumerator MatchThree_crMoveClimbers() 
	{
        foreach (Climber climber in climbers)
        {
            climber.AttemptClimberMove();
        }        

        if (climbers.Count > 0)
        {
            yield return StartCoroutine(MatchThree_crWaitForClimbersToJump());
        }
    }

    IEnumerator MatchThree_crWaitForClimbersToJump()
    {
        bool anyClimbersWaitingToJump = true;
        while (anyClimbersWaitingToJump)
        {
            anyClimbersWaitingToJump = false;
            foreach (Climber climber in climbers)
            {
                anyClimbersWaitingToJump |= climber.climbing && !climber.jumped;
            }
            if (anyClimbersWaitingToJump)
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Waits until no climber is climbing or playing its intro animation.
    /// </summary>
    IEnumerator MatchThree_crWaitForClimbers() 
	{
        bool anyClimbersClimbing = true;
        while (anyClimbersClimbing) 
		{
            anyClimbersClimbing = MatchThree_AreAnyClimbersClimbing();
            if (anyClimbersClimbing) 
			{
                yield return null;
            }
        }
    }

    bool MatchThree_AreAnyClimbersClimbing() 
	{
        foreach (Climber climber in climbers) {
            if (climber.climbing || climber.playingIntro) 
			{
                return true;
            }
        }
        return false;
    }

    IEnumerator MatchThree_crWaitForClimbersToExit() 
	{
        bool anyClimbersExiting = true;
        while (anyClimbersExiting) 
		{
            anyClimbersExiting = false;
            foreach (Climber climber in climbers) 
			{
                anyClimbersExiting |= climber.exiting;
            }
            if (anyClimbersExiting) 
			{
                yield return null;
            }
        }
    }

    /// <summary>
    /// After climbers settle, the ones that reached the top are taken off the board, and this waits
    /// for their exit animations. The list itself only shrinks after the loop, because removing
    /// from a List while a foreach runs over it throws.
    /// </summary>
    IEnumerator MatchThree_crProcessClimbers() 
	{
        if (climbers.Count > 0)
		{
            yield return StartCoroutine(MatchThree_crWaitForClimbers());
        }
        bool bWaitForClimbersToExit = false;
        List<Climber> climbersToRemove = new List<Climber>();
        foreach (Climber climber in climbers) 
		{
            if (climber.reachedTop) 
			{
                climbersToRemove.Add(climber);
                GameObject pfClimber = Game.Get.levelSetPrefabs.getPrefab(CommonLevelSetRes.ePrefabTypes.Climber);
                ZEventSystem.Raise(new BoardSpotEvent(climber.boardSpot, pfClimber, BoardSpotEvent.eAction.remove));//Must raise before climber is destroyed - otherwise hidden in menu will crash
				climber.Remove();
                bWaitForClimbersToExit = true;
                // Marks that spots changed this turn.
                m_bSpotsHit = true;
            }
        }
        if (bWaitForClimbersToExit) 
		{
            yield return StartCoroutine(MatchThree_crWaitForClimbersToExit());
        }
        foreach (Climber climber in climbersToRemove) 
		{
            climbers.Remove(climber);
        }
    }

    /// <summary>
    /// For climber levels, adds at most one climber per active sub-goal that is not complete, as
    /// long as the climbers on the board are fewer than both the amount left and the level's
    /// per-type cap.
    /// </summary>
    IEnumerator MatchThree_crAddNewClimbers() 
	{
        int nNumClimbersOnBoard = climbers.Count;
        PuzzleLevelData pld = puzzleLevelData;
        switch (pld.collectibleType) 
		{
            case PuzzleLevel.CollectibleRequirement.CTypes.Climber: {
                List<Collectible.sub> activeSubs = pld.collectibleManager.collectibles[0].activeSubs;
                if (activeSubs != null) 
				{
                    BoardSpot[] intoSpots = new BoardSpot[2];
                    foreach (var sr in activeSubs) 
					{
                        if (!sr.subComplete && nNumClimbersOnBoard < Mathf.Min(sr.left, pld.puzzleLevel.m_CollectibleMaxPerType)) 
						{

                            PuzzleLevel.ClimberIntroData climberIntroData = puzzleLevelData.puzzleLevel.m_ClimberIntroData;
                            var validIntroDatas = new List<PuzzleLevel.ClimberIntroSpot>();
                            if (climberIntroData.m_IntroSpots != null) 
							{
                                foreach (var introSpot in climberIntroData.m_IntroSpots) 
								{
                                    // An intro spot holds the bottom coordinates, and the climber
                                    // also takes the spot directly above. Both must be free of
                                    // custom fill, blockers, hits and encasing. A missing spot is
                                    // skipped rather than making the choice invalid.
                                    CRPair crSpot0 = new CRPair(introSpot.m_Coords);
                                    CRPair crSpot1 = crSpot0 + CRPair.GetRelative(CRPair.eRelatives.top);

                                    intoSpots[0] = GetBoardSpot(crSpot0);
                                    intoSpots[1] = GetBoardSpot(crSpot1);
                                   
                                    bool bValid = true;
                                    for (int i = 0; i < 2; i++) 
									{
                                        var bs = intoSpots[i];
                                        if (bs != null)
                                            bValid = bValid && bs != null && !bs.isCustomFilled && !bs.blocked && !bs.IsHit && !bs.encased;
                                    }

                                    if (bValid)
                                        validIntroDatas.Add(introSpot);
                                }
                            }

                            if (validIntroDatas.Count > 0) 
							{
                                // Picks one valid intro spot at random; the climber is built,
                                // waits a frame, then joins the board.
                                int nRand = UnityEngine.Random.Range(0, validIntroDatas.Count);
                                PuzzleLevel.ClimberIntroSpot introData = validIntroDatas[nRand];
                                CRPair crBottom = new CRPair(introData.m_Coords);
                                var climber = climberManager.BuildClimber(crBottom, introData.m_Character);

                                yield return null;

                                climber.AddToBoard(true);
                                m_bSpotsHit = true;
                            }
                        }
                    }
                }
            }
            break;
        }
    }


    /// <summary>
    /// Runs only after the follower manager has started: paths are updated, followers walk, new
    /// ones are added, and then it waits until PuzzlePiece.m_DisplacingPieces drops to zero.
    /// </summary>
    IEnumerator MatchThree_PathFollowerPostMoveUpdate()
    {
        if(followerManager.m_Started)
        {
            MatchThree_UpdatePathFollowerPaths();
            MatchThree_MovePathFollowers();
			yield return StartCoroutine(MatchThree_crAddNewPathFollowers());

			while (PuzzlePiece.m_DisplacingPieces > 0)
			{
				yield return null;
			}
				

        }       
    }

    void MatchThree_UpdatePathFollowerPaths()
    {
        bool bDirty = false;
        foreach (PathFollower pathFollower in followers)
        {
            // Only followers without a path to the exit recompute their path, and the optimal path
            // spots are rebuilt after each one.
            if (!pathFollower.hasPathToExit)
            {
                pathFollower.UpdatePath();
                bDirty |= pathFollower.pathDirty;
				followerManager.RebuildOptimalPathSpots();
            }
        }
    }

    void MatchThree_RemoveBestPathHighlight()
    {
        for (int i = 0; i < board.Count; i++)
        {
            BoardSpot bs = board[i];
        }
    }
    /// <summary>
    /// Clears the highlight, then lets each follower highlight its own path.
    /// </summary>
    void MatchThree_RefreshBestPathFollowerPaths()
    {
        MatchThree_RemoveBestPathHighlight();
        foreach (PathFollower pathFollower in followers)
        {
            pathFollower.HightlightPath();
        }
    }
    /// <summary>
    /// Starts the exit move only for followers flagged to move.
    /// </summary>
    void MatchThree_MovePathFollowers()
    {
        foreach (PathFollower pathFollower in followers)
        {
            if (pathFollower.shouldMoveToExit)
            {
                pathFollower.MoveToExit();
            }
        }
    }
    bool MatchThree_AreAnyPathFollowersMoving()
    {
        foreach (PathFollower pathFollower in followers)
        {
            if (pathFollower.isMovingToExit)
            {
                return true;
            }
        }
        return false;
    }
    IEnumerator MatchThree_crWaitForPathFollowersToStop()
    {
        while (MatchThree_AreAnyPathFollowersMoving())
        {
            yield return null;
        }
    }   
	/// <summary>
	/// Clears the path marks on every spot without custom fill and counts one more completed
	/// follower round.
	/// </summary>
	void MatchThree_ClearPaths()
	{
		for (int i = 0; i < board.Count; i++)
		{
			BoardSpot bs = board[i];
			if (!bs.isCustomFilled)
				bs.ClearPath(false);
		}
        followersComplete++;

    }

    /// <summary>
    /// Waits the start regen delay, clears paths with the true flag on active, on-board spots
    /// without custom fill, then waits the delay before the fill starts.
    /// </summary>
    IEnumerator MatchThree_crClearPaths()
    {		
		yield return new WaitForSeconds(Game.Get.puzzleLevelGameRes.m_PathSettings.m_StartRegenDelay);

        var game = this;
        var pv = game.puzzleView;
        foreach (var oCoord in pv.crbActive.cre)
        {
            BoardSpot pBS = game.GetBoardSpotFast(oCoord);

            if (!pBS.offBoard && !pBS.isCustomFilled)
            {
                pBS.ClearPath(true);
            }
        }

        yield return new WaitForSeconds(Game.Get.puzzleLevelGameRes.m_PathSettings.m_StartRegenToStartFillDelay);
    }
	bool MatchThree_AreAnyPathFollowersExiting()
	{
		foreach (PathFollower pathFollower in followers)
		{
			if (pathFollower.isExiting)
			{
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Yields one frame at a time until no path follower is still exiting.
	/// </summary>
	IEnumerator MatchThree_crWaitForPathFollowersToExit()
	{
		while (MatchThree_AreAnyPathFollowersExiting())
		{
			yield return null;
		}
	}
	#endregion //MatchThree interface
}    
