using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System;

public partial class Puzzle : MonoBehaviour
{
	#region VIEW

	/// <summary>
	/// Runs after a coin purchase attempt. Only a successful purchase of the current out-of-moves
	/// product, with the round-over popup open, extends the game and adjusts the next extend price.
	/// </summary>
	IEnumerator crExtendGamePurchase(string sPurchaseID, bool bSuccess)
	{
		string expectedpurchaseid = GetOutOfMovesProductID();
		if (bSuccess)
		{
			//see if we're in the MoreMove popup
			if (m_UIRoundOver != null && sPurchaseID == expectedpurchaseid)
			{
				// Either popup type may be the one open, so both components are checked and
				// whichever exists plays its choice.
				UIOutOfMoves pOutOfMoves = m_UIRoundOver.GetComponent<UIOutOfMoves>();
				if (pOutOfMoves != null)
				{
					pOutOfMoves.DoPlayOnChoice();
				}

				UIOutOfMovesConfirmationPopup pOutOfMovesConfirmation = m_UIRoundOver.GetComponent<UIOutOfMovesConfirmationPopup>();
				if (pOutOfMovesConfirmation != null)
				{
					pOutOfMovesConfirmation.DoPlayOnChoice();
				}

				// The wait lets the popup's choice play out before the round is extended.
				yield return new WaitForSeconds(ms_fOutOfMovesChoiceWaitTime);
				yield return StartCoroutine(cr_BuyOutOfMoves());
				
				// Each extend adjusts the stored price for the next one. For example, Multiply by
				// 1.5 turns 40 into 60, and the cast drops any fraction.
				if (m_bUseExtendGameCostModifiers)
				{
					switch(m_eExtendGameModifierOperator)
					{
						case EExtendGameModifierOperator.Add:
							m_nExtendGameCostOverride += (int) m_fExtendGameModifierAmount;
							break;
						case EExtendGameModifierOperator.Multiply:
							m_nExtendGameCostOverride = (int?) (m_nExtendGameCostOverride * m_fExtendGameModifierAmount);
							break;
					}
					
					// With Add, a null override stays null (lifted operator), so no clamp is
					// applied then.
					if (m_nExtendGameCostOverride != null)
					{
						// Defaults keep the price within 20..1024. For example, 15 * 1.2 = 18 is
						// raised to 20.
						int nMinPrice = GameConfig.getValue<int>("ExtendPuzzleGameCoinProgressivePricingMinPrice", 20);
						int nMaxPrice = GameConfig.getValue<int>("ExtendPuzzleGameCoinProgressivePricingMaxPrice", 1024);
						
						if (m_nExtendGameCostOverride < nMinPrice)
						{
							m_nExtendGameCostOverride = nMinPrice;
						}
						if (m_nExtendGameCostOverride > nMaxPrice)
						{
							m_nExtendGameCostOverride = nMaxPrice;
						}
					}
				}
			}
			
			// The coin spend is recorded for every successful purchase, even when no round-over
			// popup matched the product.
			CoinPurchaseProduct product = CoinPurchaseProducts.instance.getProduct(GetOutOfMovesProductID());
			progressEvent.SpendCoinValue(product.Cost);
		}
	}
	#endregion

	#region CONTROLLER

	void CheckExtendAssistApplied()
	{
		// Applies at most once per round through the flag, and counts each application in local
		// save data.
		if (!m_bExtendAssistApplied && GameConfig.Get.qualifies("QAssistExtend"))
		{
			m_bExtendAssistApplied = true;
			LocalSaveData.addInt("PuzzleExtendAssistNumApplies", 1);
			puzzleAssistance.TrySetSpecificStyle("AssistExtend");
		}
	}

	void ResumeRound()
	{
		//unlock input, destroy dialog, resume timer
		UIGlobal.instance.popPopup(pop: true, bDestroy: true);	
		m_UIRoundOver = null;
		
		roundSuspended = false;
		EnableInput(m_GameHold);
		// Passes 0 for untimed levels and 1 for timed ones.
		timerEvent.PauseResume(!puzzleLevelData.isTimed?0:1);
	}
						
	/// <summary>
	/// Keeps the back-button command registered while the popup lives. Unity's overloaded null
	/// check makes a destroyed object equal null, so the loop ends once the popup is destroyed.
	/// </summary>
	IEnumerator crBackButtonTracking(string sCommand, GameObject go)
	{
		m_sBackButtonFunction.Add(sCommand);
		
		while (go != null)
		{
			yield return null;
		}
		
		m_sBackButtonFunction.Remove(sCommand);
	}
	
	bool shouldShowFirstTimeOutOfMoveOffer()
	{
		//based on config, should we show this?
		if (!GameConfig.getValue<bool>("EnableFirstTimeOutOfMovesOffer", true)) return false;
	
		//have not seen this dialog and not purchased from it
		int nLog = zCurrentUser.instance.getInt("HasPurchasedMoreMovesIntro", 0, UserDataStore.LocalAndServer);
		if (nLog > 0) return false;
		
		//is this type unlocked for the current level?
		string s = MORE_MOVES_FIRST_TIME_PRODUCTS[GameConfig.getValue<int>("FirstTimeOutOfMovesOfferType", 0)];
		if (!CoinPurchaseProducts.instance.isProductUnlocked(s)) return false;

		CoinPurchaseProduct p = CoinPurchaseProducts.instance.getProduct(s);
		if (zSybeZoUser.coins(zCurrentUser.instance) < p.Cost) return false;
		
		return true;
	}
	
	bool shouldShowStarterPackOffer()
	{
		// Debug menu option to force starter pack offer dialog
		if (DebugMenu.GetBool("Puzzle/ShowStarterPackOffer", false))
		{
			return true;
		}
		
		bool canPurchaseProduct = CoinPurchaseProducts.instance.canPurchaseProductLocal(GetOutOfMovesProductID());
		// The starter pack is offered only when the goal is not met and the out-of-moves product
		// cannot be bought.
		if (progressEvent.goalAchieved|| canPurchaseProduct )
		{
			return false;
		}
		
		//Don't show to Converted Players by default.
		//If Config is set to show starter pack to convertedPlayers show it regardless of player time convert status
		bool isConvertedPlayer = GameConfig.Get.IsConverted && !GameConfig.Get.IsLapsedPayer;
		bool showToSpenders = GameConfig.getValue<bool>("StarterPackShowToSpenders", false);
		if (isConvertedPlayer && !showToSpenders)
		{
			return false;
		}
		
		// Level and chapter indices are 0-based, so 1 is added. With the default minimum of 6, the
		// first five levels never get the offer.
		int currentLevelIndex = Game.Get.selectedLevelIndex + 1;
		if (currentLevelIndex < GameConfig.getValue<int>("StarterPackMinLevel", 6))
		{
			return false;
		}
		
		int currentChapter = Game.Get.selected.levelSetIndex + 1;
		if (currentChapter > GameConfig.getValue<int>("StarterPackMaxChapter", 100))
		{
			return false;
		}
		
		//timed session
		DateTime lastDisplayDate = LocalSaveData.getDate("LastSeenStarterPackOfferDate", FBUtil.GetDateFormat(), DateTime.MinValue);
		if (DateTime.Now.Subtract(lastDisplayDate).TotalHours < GameConfig.getValue<int>("StarterPackTimeHours", 48))
		{
			return false;
		}

		//everything matches up, take the offer!
		return true;
	}
	
	void showOutOfMoves()
	{
		// The out-of-moves flow is used only when failing is possible and collectibles, if the
		// round has them, are not done. Otherwise the fail window follows.
		bool canShowOOM = !progressEvent.noPossibleFail && (!puzzleLevelData.isCollectibleRound || !progressEvent.collectiblesAchieved);
		if (canShowOOM)
		{
			//Creating a feature flag to force display of starter pack offer dialog in debug menu
			if (shouldShowStarterPackOffer())
			{
				//set current time to current session
				LocalSaveData.setDate("LastSeenStarterPackOfferDate", DateTime.Now, FBUtil.GetDateFormat());
				LocalSaveData.save();
				
				//Only to be used with debug menu to force show the dialog
				DebugMenu.SetBool("Puzzle/ShowStarterPackOffer", false);
				
				// Matching back-button command for the starter pack dialog.
				m_sBackButtonFunction.Add("cancelstarterpack");
				
				//load starter pack
				// hack: using resources here since its a dialog
				m_UIStarterPackOffer = UIPrefabber.Build(Resources.Load(m_UI.m_StarterPackOffer) as GameObject);
				UIGlobal.instance.pushPopup(m_UIStarterPackOffer.gameObject, pop:false);
				
				UIStarterPack popup = m_UIStarterPackOffer.GetComponent<UIStarterPack>();
				
				Analytics.Offer("ComboPackOffer", Analytics.eAMOfferAction.presented);
			}
			else
			{
				bool bFreeMovesTest = false;
				GameObject pOutOfMovesControl = null;
				
				if (pOutOfMovesControl == null)
				{
					bFreeMovesTest = true;
					pOutOfMovesControl = Resources.Load(m_UI.m_OutOfMoves_Control) as GameObject;
				}
				
				// default to sold at regular price
				if (!bFreeMovesTest && GameConfig.getValue<bool>("ExtendPuzzleGameDynamicPricingEnabled", false))
				{
					int? newPrice = null;
					int minRequiredLevel =  GameConfig.getValue<int>("ExtendPuzzleGameDynamicPricingMinLevel", 23);
					int currentCoins = zSybeZoUser.coins(zCurrentUser.instance);

					if (zSybeZoUser.hasProgressedToLevel(minRequiredLevel))
					{
						// Do not adjust the price for converted players.
						if (!GameConfig.Get.IsConverted || GameConfig.Get.IsLapsedPayer)
						{
							if (currentCoins < 60)
							{
								newPrice = currentCoins + 10;
							}
						}
					}
					m_nExtendGameCostOverride = newPrice;
				} 

				m_UIRoundOver = UIPrefabber.Build(pOutOfMovesControl);
				
				UIOutOfMoves outofmovesscript = m_UIRoundOver.GetComponent<UIOutOfMoves>();
				outofmovesscript.m_CoinProductID = GetOutOfMovesProductID();
				
				// The HUD anchor is in main-camera world space. It is projected to screen space
				// and then into the popup layer's camera, and z = 0 keeps it on the UI plane.
				Camera camMain = Camera.main;
				Camera camLayer = NGUITools.FindCameraForLayer(m_UIRoundOver.layer);
				Vector3 screenPos = camMain.WorldToScreenPoint(UIGameHUD.get.m_AnchorOutOfMovesDisplay.position);
				screenPos = camLayer.ScreenToWorldPoint(screenPos);
				screenPos.z = 0f;
				m_UIRoundOver.transform.position = screenPos;

				// The pause menu stays disabled while the out-of-moves popup is up, and back is
				// routed to quitting.
				m_DisablePauseMenu = true;
				m_sBackButtonFunction.Add("OutOfMovesQuit");
				UIGlobal.instance.pushPopup(m_UIRoundOver.gameObject, pop:false);
			}
		}
		else 
		{
			StartCoroutine(handleFailWindow(2.2f, true, true));
		}
	}

	bool showPowerupBasketOffer()
	{
		return false;
	}
	
	void showSuccessFailWindow()
	{
		// A round quit as a fail shows no result window.
		if (progressEvent.quitFail)
		{
			return;
		}
		
		PuzzleContext pc = Game.Get.puzzleContext;

		//if its upsell for lives or basket, don't show win screens
		if (showPowerupBasketOffer()) {}
		else
		{
			string sSuccWin = m_UI.m_RoundOver;
			
			if (pc != null && !string.IsNullOrEmpty(pc.postGameSuccessOverride))
			{
				sSuccWin = pc.postGameSuccessOverride;
			}
			// Quest screens apply only without a puzzle context. Once the next level set is
			// unlocked, the completed count is forced to the required count, so the pack-complete
			// screen is not shown again.
			if (pc == null && Game.Get.selected.isQuest)
			{
				ProgressTracking.Level level = Game.Get.progressTracking.GetLevel();
				int requiredQuests = level.questsRequired;
				int completedQuests = zCurrentUser.instance.getInt("NumQuestsCompleted", 0, UserDataStore.LocalAndServer);
				if (zSybeZoUser.isLevelSetUnlocked(level.levelInfo.levelSetIndex + 1))
				{
					completedQuests = requiredQuests;
				}
				
				// For example, 4 of 5 quests done means this win completes the pack.
				bool bLastQuestOfPack = completedQuests + 1 == requiredQuests;

				m_UIRoundOver = UIPrefabber.Build(bLastQuestOfPack ? Resources.Load(m_UI.m_QuestsCompleted) as GameObject : Resources.Load(m_UI.m_QuestOver) as GameObject);
			}
			else
			{
				m_UIRoundOver = UIPrefabber.Build(isRetry ? Resources.Load(m_UI.m_RetryPregame) as GameObject : Resources.Load(sSuccWin) as GameObject);
			}
			
			StartCoroutine(crBackButtonTracking("cancel",m_UIRoundOver));
			UIGlobal.instance.pushPopup(m_UIRoundOver.gameObject, pop:true);
		}
	}

	IEnumerator handleFailWindow(float fDelay, bool bRaiseEvents = true, bool bTryShowBasket = true)
	{
		if (bRaiseEvents)
		{
			ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.RoundOverGoalFailed, true));
			movesEvent.FinalizeRound();
		}
		
		// The total delay is fDelay + 0.5 s, for example 2.2 → 2.7 s. WaitForSeconds uses scaled
		// time, so a pause stalls it.
		yield return new WaitForSeconds(fDelay);
		yield return new WaitForSeconds(0.5f);

		m_UIRoundOver = UIPrefabber.Build(Game.Get.selected.isQuest ? Resources.Load(m_UI.m_QuestOver) as GameObject : Resources.Load(m_UI.m_Fail) as GameObject);
		StartCoroutine(crBackButtonTracking("cancel",m_UIRoundOver));
		UIGlobal.instance.pushPopup(m_UIRoundOver.gameObject, pop:false);
	}
	
	IEnumerator PauseGame()
	{
		// Re-entry guard: a second pause request while paused does nothing.
		if (m_bPaused)
			yield break;
		m_bPaused = true;
		
		goTracker.Pause(true, false);
		
		m_PauseMenuDialog = UIGlobal.instance.showModalDialog(Resources.Load(m_UI.m_PauseScreen) as GameObject);

		Analytics.TrackPopup(m_PauseMenuDialog, "pause");

		// Time stops here, so the popup must animate in real time.
		Time.timeScale = 0.0f;
		UIPopupAnimator uiAnimator = m_PauseMenuDialog.AddComponent<UIPopupAnimator>();
		uiAnimator.PresentRealtime();

		m_sBackButtonFunction.Add("pause resume");
		
		// Unity constants: -2 follows the system sleep setting while paused, and -1 keeps the
		// screen awake during play.
		Screen.sleepTimeout = -2;
		
		// Waits for UnPauseGame to set m_bResume.
		m_bResume = false;
		while (!m_bResume)
		{
			yield return null;
		}
		
		Screen.sleepTimeout = -1;
		
		goTracker.Pause(false, progressEvent.quitFail);
		
		Time.timeScale = 1.0f;
		
		DismissPopup(m_PauseMenuDialog);
		m_PauseMenuDialog = null;
		
		m_bPaused = false;
		// Assumes "pause resume" is still the last command added.
		m_sBackButtonFunction.PopLast();
	}
	
	/// <summary>
	/// Completes only after PauseGame has finished restoring time scale and input state. Returns at
	/// once when not paused.
	/// </summary>
	IEnumerator UnPauseGame()
	{
		m_bResume = true;
		while (m_bPaused)
		{
			yield return null;
		}
	}
	
	IEnumerator crPostSelect(Game.eStates state)
	{
		// Unpausing first restores the time scale before the state change.
		yield return StartCoroutine(UnPauseGame());
		ZEventSystem.Raise(new GameRequestStateEvent(state, Game.eStates.map));
	}

	// Lookup adjacent boardspots
	void PreRemoveTrigger(BoardSpot bs, bool bIsChain)
	{
		// Vertical neighbours are always triggered. Horizontal ones are triggered only when this
		// spot is not blocked.
		AboveBelowTrigger(bs.coordinates + CRPair.up);
		AboveBelowTrigger(bs.coordinates + CRPair.down);
		
		if (!bs.blocked)
		{
			LeftRightTrigger(bs.coordinates + CRPair.left);
			LeftRightTrigger(bs.coordinates + CRPair.right);    
		}
		
		// Iterates a copy so the spot's pieces can change during triggering without breaking the
		// loop.
		foreach (PuzzlePiece pCurrent in new List<PuzzlePiece>(bs.piecesOnBoardspot))
		{
			// Trigger direct is not chained with any other sort of explosion
			if ((!bIsChain && pCurrent.IsDirectHitPostTrigger) ||
			// Chained with another explosion
				(bIsChain && pCurrent.IsChainHitPostTrigger))
			{
				TriggerPiece(pCurrent);
			}
		} 
	}

	void AboveBelowTrigger(CRPair cr)
	{
		BoardSpot bs = GetBoardSpot(cr);
		if (bs == null)
			return;
		
		foreach (PuzzlePiece pCurrent in bs.piecesOnBoardspot)
		{
			if (pCurrent.IsAboveBelowPostTrigger)
			{
				TriggerPiece(pCurrent);
			}
		}   
	}

	void LeftRightTrigger(CRPair cr)
	{
		BoardSpot bs = GetBoardSpot(cr);
		if (bs == null)
			return;
		
		foreach (PuzzlePiece pCurrent in bs.piecesOnBoardspot)
		{
			if (pCurrent.IsLeftRightPostTrigger)
			{
				TriggerPiece(pCurrent);
			}
		}   
	}

	public void TriggerPiece(PuzzlePiece pp)
	{   
		// Pieces on blocked spots ignore triggers.
		if (pp.boardSpot != null && pp.boardSpot.blocked)
			return;
        
		pp.Triggered();
		TriggerPPM(pp.specialPieceLogicMod);
	}

	public void TriggerPPM(PuzzlePieceMod ppm)
	{
		// The triggered flag queues each mod at most once for post-move processing.
		if (ppm != null && !ppm.triggered && ppm.specialPieceLogic != null)
		{
			m_PostMoveQueue.Enqueue(ppm);
			ppm.SetTriggered();
		} 
	}
    
	// This will kill a piece "in place" replacing the spot with a different piece
	public PuzzlePiece ReplacePiece(BoardSpot bs, BoardModsAndPiece bmp, GameObject replaceFX = null) 
	{
		if (bs == null) 
			return null;
		
		PuzzlePiece pPP = bs.puzzlePiece;
        
		// Mods are saved only from an available piece, before it dies, so ApplyStickies can put
		// them back on the new one.
		if (pPP != null)
		{
			if (pPP.IsAvailable)
				bs.SavePieceMods();
            
			pPP.Die(true); // replace should catch it
        }
        
		// This might be a spawn, so re-calc depth
		float fDepth = GetPieceDepth();
        
		PuzzlePiece pNew = MakePiece(bs.coordinates, bmp, fDepth);                        
		if (pNew.HasSPL && pNew.specialPieceLogic.m_Directional)
			pNew.specialPieceLogicMod.RandomDir();
		
		bs.ApplyStickies();
      
		Prefabber.Build(replaceFX, pNew.transform, false, false);
        
		return pNew;
	}

	public PuzzlePiece ReplacePiece(BoardSpot bs, PuzzlePiece ppPrefab, GameObject replaceFX = null) 
	{
		return ReplacePiece(bs, new BoardModsAndPiece(new PuzzlePieceSet.WeightedPiece(ppPrefab)), replaceFX);
	}

	/// <summary>
	/// Precondition: oldPP must be moving, because its destination spot is used without a null
	/// check.
	/// </summary>
	public PuzzlePiece ReplacePiece(PuzzlePiece oldPP, PuzzlePiece ppPrefab)
	{
		float fDepth = GetPieceDepth();
		
		// save our reference's current location for use
		BoardSpot bsFrom = oldPP.boardSpotMovingTo;
		BoardSpot bsTarget = oldPP.boardSpot;
		
		bsFrom.StopFill();
		oldPP.Die(true);
		// The multi-swap flag is held only while the old piece dies and the new one is made.
		SetMultiSwap(true);
        
		PuzzlePiece pNew = MakePiece(bsTarget.coordinates, new BoardModsAndPiece(new PuzzlePieceSet.WeightedPiece(ppPrefab)), fDepth);                        
		// The new piece appears at the old spot and carries on to the old piece's destination.
		pNew.BoardSpotMovingToSet(bsFrom);
        
		SetMultiSwap(false);
		bsTarget.ApplyStickies();
        
		return pNew;
	}
	

	public void ReplaceInstancedPiece(BoardSpot bs, PuzzlePiece ppInstance, float fDepth) 
	{
		if (bs == null) 
			return;
        
		// Unlike ReplacePiece, a piece that is not available is left in place.
		if (bs.puzzlePiece != null && bs.puzzlePiece.IsAvailable)
		{
			bs.SavePieceMods();
			bs.puzzlePiece.Die(true); // replace should catch it
		}
        
		ppInstance.Setup(bs.coordinates, fDepth);
		bs.ApplyStickies();
	}

	public bool IsMultiSwap(){return m_bMultiSwap;}
	public void SetMultiSwap(bool bSet){m_bMultiSwap = bSet;}
    
	public bool fillPauseAll{get{return m_hsFillPauseAll.isHeld;}}
    
	/// <summary>
	/// The default duration holds until StopFillPause. Passing an existing ID renews that hold
	/// instead of adding one.
	/// </summary>
	public Guid SetFillPuaseAll(float fDuration = float.MaxValue, Guid? nID = null)
	{
		if (nID != null)
		{
			m_hsFillPauseAll.Hold(nID.Value, fDuration);
			return nID.Value;
		}
		else
		{
			return m_hsFillPauseAll.Hold(fDuration);
		} 
	}
    
	public void StopFillPause(Guid nID)
	{
		m_hsFillPauseAll.RemoveHold(nID);
	}
	
	void BuildFill()
	{
		bool bEnd = true;
        
		List<BoardSpot> actives = m_actives;
		actives.Clear();
        
		List<BoardSpot> activesRev = m_activesRev;
		activesRev.Clear();
        
		// Pre fill update
		foreach (PuzzlePiece p in allPieces)
		{
			p.FillReEvaluateFillTrace();
			BoardSpot bsMovingTo = p.boardSpotMovingTo;
			// Moving pieces are treated as already at their destination for this fill.
			if (p.boardSpot == null || bsMovingTo == null || p.boardSpot == bsMovingTo)
				continue;
			
			p.coordinates = bsMovingTo.coordinates;
		}
        
		// Forwards/shape checks
		CRPair cr = CRPair.zero;
		while (cr.row < rows)
		{
			Stack<BoardSpot> levelStack = m_fillStack;
			levelStack.Clear();
			
			// actives is row-major left to right. The stack reverses each row, so activesRev goes
			// right to left within each row.
			cr.col = 0;
			while (cr.col < cols)
			{
				BoardSpot current = GetBoardSpot(cr);
				current.FillInit();
				
				if (current.fillTrace.enabled)
				{
					actives.Add(current);
					levelStack.Push(current);
				}
				
				cr.col++;
			}
            
			// "Reverse" in the context of iteration agressiveness (i.e. ones that are lower or further right fill first);
			activesRev.AddRange(levelStack);
			cr.row++;
		}
		
		// Iteration order
		List<BoardSpot> operOrder = m_bSideFillDir ? actives : activesRev;
		
		// bEnd is always true, so the side-fill bias alternates on every call.
		m_bSideFillDir ^= bEnd; // Flip along for next run
        
		// Moore Neighborhood method: keep circling and cascading until we can't anymore
		int nCounter = 0;
		while (true)
		{
			bool anyChange = false;

			// Down PASS first since that is most trivial to compute
			foreach (BoardSpot current in actives)
			{
				anyChange |= current.NewPPIfNeeded();
				// Straight-down moves repeat until nothing changes. Side and diagonal moves run
				// only after that.
				anyChange |= current.TryDown();
			}
            
			if (!anyChange)
			{
				// Only go as far as we have actives
				int nMinRow = int.MaxValue;

				// Side PASS next most trivial
				foreach (BoardSpot current in operOrder)
				{
					// After the first side change, later rows are skipped, and control returns to
					// the down pass.
					if (current.coordinates.row > nMinRow)
						break;
					
					anyChange |= current.TryDiagonalFill();
					anyChange |= current.TrySides();

					if (anyChange)
						nMinRow = current.coordinates.row;
				}
				
				operOrder = (operOrder == actives ? activesRev : actives);
			}
            
			// Stops when neither pass moved anything.
			if (!anyChange)
				break;

			nCounter++;
		}       
		
		// Post FillTrace processing
		/*
		 *  Execute based on the fill trace (i.e. only pay attention to places where a piece will start, not spawn)
		 */
		foreach (BoardSpot current in actives)                      
		{
			FillTrace ft = current.fillTrace;
			if (!ft.canFill)
				continue;
            
			PuzzlePiece pPiece = ft.puzzlePiece;
			if (pPiece != null)
			{               
				pPiece.StartFillTo(current.fillTrace.bsLast);
			}// Else dead end piece
		}
		
		// execute the sim board's fill with exclusions (we are moving)
		MatchThree.CBoardAnalyzer.CSimpleBoard pBoardScheduled = m_pSimpleBoard;
		// pBoardScheduled is the same board object, filled before the analyzer rebuilds from it.
		m_pSimpleBoard.Fill(this);
		
		MatchThree.CBoardAnalyzer pBoardAnalyzer = MatchThree_GetBoardAnalyzer();
		pBoardAnalyzer.BuildInitialBoard(pBoardScheduled);
		
		// Spawning happens later in FillNewPieces.
		m_bFillNewPiecesRequest = true;
	}
	
	bool AllPiecesHaveValidBoardspots()
	{
		bool allBoardspotsOK = true;
		
		// Fails if any piece's spot holds a different piece.
		foreach (PuzzlePiece pp in allPieces.Where(app => 
			{
				return app.boardSpot!=null &&
					   app.boardSpot.puzzlePiece!= null &&
					   app.boardSpot.puzzlePiece != app;
			})
		)
		{ 
			allBoardspotsOK = false;
		}
		
		return allBoardspotsOK;
	}

	void FillNewPieces()
	{
		// Skipped while any fill-pause hold is active. The request is cleared first and set again
		// below while pieces remain queued.
		if (!m_bFillNewPiecesRequest || fillPauseAll)
			return;
		m_bFillNewPiecesRequest = false;
		
		MatchThree.CBoardAnalyzer pBoardAnalyzer = MatchThree_GetBoardAnalyzer();

		List<BoardCell> lMissingPieces = null; // Null collection initialization doesn't allocate

		foreach (BoardCell current in fillPoints)
		{ 
			BoardSpot bs = current.boardSpot;
			Queue<FillTrace> bsNewPieces = bs.newPieces;
			if (bsNewPieces == null || bsNewPieces.Count == 0)
				continue;
			
			// Are we trying to make the piece and where can we do that from?
			if (bsNewPieces.Peek().canMakePiece)
			{			
				// At most one piece per fill point per call. The trace is dequeued even if making
				// the piece fails.
				FillTrace ft = bsNewPieces.Dequeue();
				
				BoardSpot bsLast = ft.bsLast;
				
				PuzzlePiece pPiece = MakePiece(bsLast, fillType, m_pSimpleBoard);
				if (pPiece == null)
				{
					// that didnt work, so we cant make a piece, so reset the flag and the fill state 
					// so this will all happen automatically again once the obstruction is removed!
					
					if (lMissingPieces == null)
						lMissingPieces = new List<BoardCell>();
					
					lMissingPieces.Add(current);
					
					continue;
				}
				
				//update the "mini board"
				m_pSimpleBoard.UpdateSpot(bsLast.coordinates, this, false);
				pBoardAnalyzer.UpdateSpans(bsLast.coordinates, m_pSimpleBoard);
			}
			
			// Any more pieces for this spot?
			m_bFillNewPiecesRequest |= bsNewPieces.Count > 0;
		}

		// Failed fill points are switched off and a refill is requested, so filling resumes once
		// the obstruction clears.
		if (lMissingPieces != null)
		{
			foreach (BoardCell current in lMissingPieces)
			{ 
				// Mark it as not filling again
				SetFillPoint(current, false);
				
				// insta-request to make sure this get fixed if it can be
				MatchThree_RequestFill();
			}
		}

	}

	// Does anyone need a fill?
	bool NeedsFill()
	{
		CRPair cr = CRPair.zero;
		while (cr.row < rows)
		{
			cr.col = 0;
			while (cr.col < cols)
			{
				BoardSpot current = GetBoardSpotFast(cr);
				// Off-board spots never need a piece.
				if (!current.offBoard && current.puzzlePiece == null)
				{
					return true;
				}
				
				cr.col++;
			}
			cr.row++;
		}
		
		return false;
	}

	bool FillTraceIsBad(FillTrace fillTrace)
	{
		foreach (FillTrace.Step step in fillTrace.steps)
		{
			// A trace through any merged piece counts as bad.
			if (step.bs != null && step.bs.puzzlePiece != null && step.bs.puzzlePiece.merged)
			{
				return true;
			}
		}
		return false;
	}

	// Builds a new piece for the target spot from the piece set at its fill entry and starts it filling in
	PuzzlePiece MakePiece(BoardSpot bsTarget, PuzzleLevel.MatchBuilder.eTypes eType = PuzzleLevel.MatchBuilder.eTypes.fill, MatchThree.CBoardAnalyzer.CSimpleBoard pSimpleBoard = null)
	{
		// The piece set comes from the trace's entry spot, not the target.
		BoardSpot bsEntry = bsTarget.fillTrace.bsEntry;
		PieceSetData pieceSetData = puzzleLevelData.GetPieceSetData(bsEntry);
		if (pieceSetData == null)
			return null;
		
		BoardModsAndPiece bmp = CalcNextPiece(bsTarget.coordinates, pieceSetData, pSimpleBoard, eType);
		PuzzlePiece ppPrefab = bmp.puzzlePiece;
		if (ppPrefab == null)
			return null;
		
		GameObject goPrefab = ppPrefab.gameObject;
		GameObject goPiece = null;
		PuzzlePieceBuilder pieceBuilder = goPrefab.GetComponent<PuzzlePieceBuilder>();
		if (pieceBuilder != null)
		{
			goPiece = pieceBuilder.MakePiece(transform, true);
		}
		else
		{
			goPiece = Prefabber.Build(goPrefab, transform, true, false);
		}
		
		// keep it out of view until it starts filling
		goPiece.transform.position = Vector3.forward * 100f;
		
		PuzzlePiece pNew = goPiece.GetComponent<PuzzlePiece>();
		// Only the regular fill after the round passes false to Setup.
		bool bPostRoundFill = eType == PuzzleLevel.MatchBuilder.eTypes.fill && isPostRound;
		GetPieceDepth();
		
		pNew.Setup(bmp, !bPostRoundFill);
		pNew.StartFillTo(bsTarget);
		
		return pNew;
	}

	IEnumerator crFillBoard()
	{
		yield return StartCoroutine(MatchThree_crFillAndWait(PuzzleLevel.MatchBuilder.eTypes.setup));
		yield return StartCoroutine(crCheckShuffle(false));
	}

	// Link every cell to the cells it can be filled from
	void BuildBoardCellRelatives()
	{
		// The order of directions matters: index 0 is straight up and is passed as the parent
		// slot. Side fill uses sideways parents, and otherwise diagonal-up parents are used.
		bool bFillFromSide = puzzleLevelData.puzzleLevelGameRes.m_FillSettings.m_FillFromSide;
		
		List<CRPair> parentDirs = null;
		if (bFillFromSide)
		{
			parentDirs = new List<CRPair> { CRPair.up, CRPair.right, CRPair.left };
		}
		else
		{
			parentDirs = new List<CRPair> { CRPair.up, CRPair.right + CRPair.up, CRPair.left + CRPair.up };
		}
		
		foreach (BoardCell cell in boardCells)
		{
			if (cell.offBoard)
				continue;
			
			for (int nDir = 0; nDir < parentDirs.Count; nDir++)
			{
				CRPair dir = parentDirs[nDir];
				for (CRPair cr = cell.coordinates + dir; ; cr += dir)
				{
					// The walk ends at the board edge or the first cell found. An off-board cell
					// blocks without becoming a parent.
					BoardCell parent = GetBoardCell(cr);
					if (parent == null)
						break;
					
					// straight up fills pass through pass-thru cells
					if (nDir == 0 && parent.passThru)
						continue;
					
					if (!parent.offBoard)
						cell.SetParent(parent, nDir, false);
					
					break;
				}
			}
		}
		
		// each teleport cell is filled from the previous one in its set
		foreach (Transport teleport in m_Teleports)
		{
			BoardCell previous = null;
			foreach (Transport.data teleportData in teleport.dataSet)
			{
				BoardCell current = teleportData.boardCell;
				// Each teleport cell's parent is the previous cell in its set. The first cell gets
				// no teleport parent.
				if (previous != null)
					current.SetParent(previous, 0, true);
				
				previous = current;
			}
		}
	}

	#endregion
}
