/*
 * Grants the contents of an out-of-moves purchase, animates conveyor belts, and turns leftover
 * moves or seconds into reward pieces for the partial Puzzle class. cr_BuyOutOfMoves delivers
 * gifts from a coin product, or else from an IAP product, and adds moves or time. It then waits
 * for the queued gift display, resumes the round and may open a bundled powerup.
 * MatchThree_crMoveBoardPieces slides every conveyor target over half a second and then refills
 * the board. GetMovesLeftRewards draws rewards weighted by cumulative weight and spends moves or
 * time on them until none remain.
 */
using UnityEngine;
using com.ootii.Messages;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

//----------------------------------Member----------------------------------------
public partial class Puzzle : MonoBehaviour
{
	private enum EExtendGameModifierOperator
	{
		eNone,
		Add,
		Multiply
	}

	delegate void BuySomethingCallback( string sID, CPurchaseResult oPurchaseResult );

	public delegate bool CanPath( BoardSpot bsFrom, BoardSpot bsTo );

	public delegate int CostToTarget( BoardSpot bs, BoardSpot bsTarget );

	public IEnumerator cr_BuyOutOfMoves()
	{
		bool bOpenPowerupUnset = true;
		string openPowerupTxt = "";

		AIUtils.PopLast(m_sBackButtonFunction);

		m_DisablePauseMenu = false;

		// Default grant. The coin-product branch never changes it, and the IAP branch overwrites
		// it only when the bundle holds a PowerupExtraMoves gift.
		int extraMoves = 5;

		LocalSaveData.setInt("OutOfMovesSaleFails", 0);

		string sProductID = GetOutOfMovesProductID();

		CoinPurchaseProduct product = CoinPurchaseProducts.instance.getProduct(sProductID);
		if (product != null)
		{
			// The config value indexes the first-time offer list, falling back to index 0. The
			// intro flag is recorded only when the bought product is that offer.
			if (sProductID == MORE_MOVES_FIRST_TIME_PRODUCTS[GameConfig.getValue("FirstTimeOutOfMovesOfferType", 0)])
			{
				zCurrentUser.instance.addInt("HasPurchasedMoreMovesIntro", 1, 0, UserDataStore.LocalAndServer);
			}

			foreach (CoinPurchaseProduct.IncludedGift gift in product.m_IncludedGifts)
			{
				if (gift.m_InBox)
				{
					GiftParameters giftParams = new GiftParameters(gift.m_GiftType, gift.m_Quantity, "#MapReward_PostCollect_Title");

					UIGlobal.instance.EnqueueGift(giftParams);
				}
				else
				{
					zSybeZoUser.acceptGift(gift.m_GiftType, gift.m_Quantity, false, "More Moves");
				}

				//Only trigger the first powerup for the in-game display.
				if (bOpenPowerupUnset) {
					switch (gift.m_GiftType) {
					case zSybeZoUser.GiftTypes.PowerupFriend:
						bOpenPowerupUnset = false;
						openPowerupTxt = "#Powerup_Friend_Title";
						break;
					case zSybeZoUser.GiftTypes.PowerupDoubleSpatula:
						bOpenPowerupUnset = false;
						openPowerupTxt = "#Powerup_Double_Spatula";
						break;
					}
				}
			}
		}
		else
		{
			// Used when the ID is not a coin product. If neither lookup finds a product, no gifts
			// are granted, but the default extra moves are still added below.
			IAPManager.zIAPProduct product2 = IAPManager.instance.getIAPProduct(sProductID);
			if (product2 != null)
			{
				foreach (IAPManager.zIAPProduct.BundledGift gift in product2.bundledGifts)
				{
					if (gift.m_InBox)
					{
						GiftParameters giftParams = new GiftParameters(gift.m_GiftType, gift.m_Quantity, "#MapReward_PostCollect_Title");

						UIGlobal.instance.EnqueueGift(giftParams);
					}
					else
					{
						zSybeZoUser.acceptGift(gift.m_GiftType, gift.m_Quantity, false, "More Moves");
					}

					//Get the number of moves to add. Only use the last one of these gifts, in the unusual case
					//that more than one is in the product.
					if (gift.m_GiftType == zSybeZoUser.GiftTypes.PowerupExtraMoves) {
						extraMoves = gift.m_Quantity;
					}

					switch (gift.m_GiftType)
					{
					case zSybeZoUser.GiftTypes.PowerupFriend:
						if (bOpenPowerupUnset) {
							bOpenPowerupUnset = false;
							openPowerupTxt = "#Powerup_Friend_Title";
						}
						break;
					case zSybeZoUser.GiftTypes.PowerupDoubleSpatula:
						if (bOpenPowerupUnset) {
							bOpenPowerupUnset = false;
							openPowerupTxt = "#Powerup_Double_Spatula";
						}
						break;
					}
				}
			}
		}

		// On timed levels the same count is handed to BuyTime instead of being added as moves.
		if (puzzleLevelData.isTimed)
		{
			timerEvent.BuyTime(extraMoves);
		}
		else
		{
			movesEvent.BuyMoves(extraMoves);
			m_bQuickFailBombShouldRequestDefusePurchase = false;
		}

		GameConfig.Get.BuildAll();

		CheckExtendAssistApplied();
		
		// Gifts queued above are shown in full before play resumes.
		yield return StartCoroutine(UIGlobal.instance.ShowQueuedGifts());

		m_ActiveOutOfMovesProductID = null;

		//Continue after purchase
		zAudioController.Play("3StarJump");
		ResumeRound();

		//Open the powerup for instant play if there was one in the package.
		if (!string.IsNullOrEmpty (openPowerupTxt)) {
			// Only the first Friend or Double Spatula gift seen sets this text, so at most one
			// powerup is opened here.
			StartCoroutine (crIPowerUp (Game.Get.powerupInventory.getInv (openPowerupTxt), false));
		}
	}
	//Conveyor belt
	IEnumerator MatchThree_crMoveBoardPieces()
	{
		// With no belts nothing moves and no refill runs.
		if (m_ConveyorBelts.Count > 0)
		{
			ZEventSystem.Raise(new ConveyorBeltEvent(true));
			// Every target's helper is built before the animation starts, so all pieces slide in
			// lockstep on the same ratio.
			List<ConveyorHelper> activeConveyorHelpers = new List<ConveyorHelper>(100);
			foreach (Transport conveyor in m_ConveyorBelts)
			{
				foreach (Transport.data conveyorTarget in conveyor.dataSet)
				{
					activeConveyorHelpers.Add(new ConveyorHelper(conveyorTarget));
				}
			}
			float moveTime = 0.5f;
			float startTime = Time.time;
			float ratio;
			// Loops once per frame until the ratio reaches 1. Finish then places each piece at its
			// end position, since the last frame may stop short of it.
			while((ratio = AIUtils.Ratio(Time.time, startTime, startTime + moveTime)) < 1f)
			{
				foreach (ConveyorHelper conveyorHelper in activeConveyorHelpers)
				{
					conveyorHelper.Move(ratio);
				}
				yield return null;
			}
			foreach (ConveyorHelper conveyorHelper in activeConveyorHelpers)
			{
				conveyorHelper.Finish();
			}
			ZEventSystem.Raise(new ConveyorBeltEvent(false));
			// Refills the board after the belts have shifted pieces.
			yield return StartCoroutine(MatchThree_crFillAndWait(PuzzleLevel.MatchBuilder.eTypes.fill));
		}
	}

	//GetMovesLeftRewards
	IEnumerator GetMovesLeftRewards()
	{
		int totalProbweight = 0;
		List<int> listFixedIntervals = new List<int>();
		List<PuzzleLevelGameRes.MovesLeftReward> listProbableRewards = new List<PuzzleLevelGameRes.MovesLeftReward>();
		foreach (PuzzleLevelGameRes.MovesLeftReward movesLeftReward in puzzleLevelData.puzzleLevelGameRes.m_MovesLeftRewards)
		{
			// A reward qualifies when its moves or seconds requirement is no more than what is
			// left and the 1-based level number meets its level requirement.
			if (puzzleLevelData.isTimed ? movesLeftReward.m_SecondsLeftRequirement <= timerEvent.timeLeft && Game.Get.selectedLevelIndex + 1 >= movesLeftReward.m_LevelRequired : movesLeftReward.m_MovesLeftRequirement <= movesEvent.movesLeft && Game.Get.selectedLevelIndex + 1 >= movesLeftReward.m_LevelRequired)
			{
				// Stores each reward's cumulative start. For weights 3, 5 and 2 the starts are 0,
				// 3 and 8, with a total of 10.
				listFixedIntervals.Add(totalProbweight);
				listProbableRewards.Add( movesLeftReward );
				totalProbweight += movesLeftReward.weight;
			}
		}
		// If no reward qualifies, the leftover moves or time are left unspent.
		if (listProbableRewards.Count > 0)
		{
			//Destroy all boardspots' PuzzlePieceMods
			foreach (PuzzlePiece piece in matchingTypes.ToList())
			{
				piece.DestroyMods(m_hsDoggyBagRemoves);
			}

			List<PuzzlePiece> boardSpotsList = new List<PuzzlePiece>();
			bool bAny = false;
			// Each reward subtracts at most what is left, so the count reaches exactly zero and
			// the loop ends.
			while ((puzzleLevelData.isTimed ? timerEvent.timeLeft : movesEvent.movesLeft) > 0)
			{
				// Rebuilds the candidate list only once it is used up. It blows up the pieces from
				// the previous batch first, skips pieces with SPL or that cannot be selected, and
				// retries every 0.2 seconds while none qualify.
				while (boardSpotsList.Count <= 0)
				{
					if (bAny)
					{
						yield return StartCoroutine(crBlowUpPieces());
						bAny = false;
					}
					foreach (PuzzlePiece viewPiece in inViewPieces)
					{
						if (viewPiece.HasSPL || false == viewPiece.IsSelectable)
						{
							continue;
						}
						boardSpotsList.Add(viewPiece);
					}
					if (boardSpotsList.Count > 0)
					{
						AIUtils.Shuffle(boardSpotsList);
					}
					else
					{
						yield return new WaitForSeconds(.2f);
					}
				}

				bAny = true;

				PuzzlePiece piece = AIUtils.PopLast(boardSpotsList);
				// The int Range upper bound is exclusive, so pickedNumber falls in 0..total-1;
				// with starts 0,3,8 and total 10, pick 7 lands in the second reward.
				int pickedNumber = Random.Range(0, totalProbweight);
				PuzzleLevelGameRes.MovesLeftReward reward = null;
				int startIndex = 0;
				int endIndex = listFixedIntervals.Count;
				while (reward == null)
				{
					// Narrows toward the interval holding the pick. With starts 0, 3 and 8 and a
					// pick of 9, index 1 moves the start forward because the next start 8 is no
					// more than 9. Index 2 has no next start, so the third reward is chosen.
					int searchIndex = (startIndex + endIndex) / 2;
					if (listFixedIntervals[searchIndex] > pickedNumber)
					{
						endIndex = searchIndex;
					}
					else if (searchIndex + 1 < listFixedIntervals.Count && listFixedIntervals[searchIndex + 1] <= pickedNumber)
					{
						startIndex = searchIndex;
					}
					else
					{
						reward = listProbableRewards[searchIndex];
					}
					// Fallback for when the search range collapses before a match is found.
					if (startIndex == endIndex)
					{
						reward = listProbableRewards[startIndex];
					}
				}

				if(puzzleLevelData.isTimed)
				{
					timerEvent.AdjustTimeLimit(-Mathf.Min(timerEvent.timeLeft, reward.m_SecondsPerReward));
				}
				else
				{
					movesEvent.AddMoves(-Mathf.Min(movesEvent.movesLeft, reward.m_MovesPerReward));
				}

				PuzzlePiece.eMatchingPieceType pieceType = piece.m_MatchingPieceType;

				// Pieces outside the cherry-to-plum range get a random type. Because the int upper
				// bound is exclusive, the draw runs from cherry up to the type just before plum.
				if (pieceType < PuzzlePiece.eMatchingPieceType.cherry || pieceType > PuzzlePiece.eMatchingPieceType.plum)
				{
					pieceType = (PuzzlePiece.eMatchingPieceType)Random.Range((int)PuzzlePiece.eMatchingPieceType.cherry, (int)PuzzlePiece.eMatchingPieceType.plum);
				}

				GameObject prefabGO = Game.Get.levelSetPrefabs.getPiecePrefab(pieceType, reward.type);

				PuzzlePiece rewardPiece = MakePiece(new BoardModsAndPiece(new PuzzlePieceSet.WeightedPiece(prefabGO.GetComponent<PuzzlePiece>()), null));

				rewardPiece.AttachSpecialPiece(PuzzlePieceMod.GetPowerupMod(reward.type));

				ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.MovesLeftRewardSpawn, true));
				// The reward's flight runs alongside this loop. The spawn time only paces when the
				// next reward is drawn.
				StartCoroutine(crStartMovesLeftRewardMove(rewardPiece, piece));
				yield return new WaitForSeconds(reward.m_SpawnTime);
			}

			// Once all moves or time are spent, further additions are blocked and the completion
			// event is raised for the reward display.
			timerEvent.DisableAdds();
			//Detect moves left reward display box state
			ZEventSystem.Raise(new PuzzlePresentationEvent(PuzzlePresentationEvent.types.MovesLeftRewardSpawnComplete, true));
			//Need extra time to show panel
			yield return new WaitForSeconds(1f);
		}
	}

}
