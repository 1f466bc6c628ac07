/*
 * Runs the out-of-moves panel. Awake reads puzzle progress to record whether the level can still
 * fail. It then picks a character animation, builds the character with matching attachments and
 * gives it the out-of-moves animator controller. Start relies on that: it activates the default
 * button group and hides it when buying more is refused, looks up the product named by
 * m_CoinProductID, may show a sale price kept in local save data, plays the animation and logs the
 * offer. The quit and play-on handlers disable the buttons and log the choice, coin store events
 * hide and restore the character, and the static CalcExplanation builds the explanation text from
 * the level goal.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class UIOutOfMoves : MonoBehaviour
{
	// Data structures.
	[Serializable]
	public class EncourageAnimAttachments
	{
		/// <summary>
		/// Pairs an animation choice with an attachment. CalcEncourageCharacterType adds every
		/// attachment whose m_Anim equals the chosen animation to the character builder, so several
		/// entries may share one value.
		/// </summary>
		public EncourageAnim m_Anim;
		public Body.Attachment m_Attachment;
	}
	
	[Serializable]
	public class ButtonGroup
	{
		public GameObject m_GameObject = null;
		public GameObject m_UIBuyButton = null;
		public UIPurchaseContentsList m_ContentsList = null;
		public UILabel m_CostLabel = null;

		/// <summary>
		/// Writes the product's cost into the label and fills the contents list for the extra-moves
		/// gift type. Start calls it only with a non-null product and only after m_ButtonGroup has
		/// been assigned.
		/// </summary>
		public void Setup(CoinPurchaseProduct product)
		{
			UIGlobal.setLabelTextSafe(m_CostLabel, product.Cost.ToString());
			m_ContentsList.Setup(product, zFriendFlixUser.GiftTypes.PowerupExtraMoves);
		}

		public void DisableButtons()
		{
			if (m_UIBuyButton != null)
			{
				UIGlobal.setButtonEnabledSafe(m_UIBuyButton.GetComponent<UIButton>(), false);
			}
		}
	}
	
	/// <summary>
	/// None means no character animation plays and the panel switches to its NoCharAnim layout.
	/// Count is never chosen, since only Sad, Energetic and Urge are drawn.
	/// </summary>
	public enum EncourageAnim
	{
		None = 0,
		Sad = 1,
		Energetic = 2,
		Urge = 3,
		Count = 4,
	}

	// Members.
	private const int		MIN_SALE_INCREMENT = 1;

	public GameObject m_EndGameButton = null;

	/// <summary>
	/// Product key read in Start and again in GetCost. It must be assigned before Start runs,
	/// because the lookup happens there.
	/// </summary>
	public string m_CoinProductID
	{
		set;
		get;
	}

	public GameObject m_EncourageCharMarker = null;
	public ButtonGroup m_DefaultGroup = null;
	private ButtonGroup m_ButtonGroup = null;
	public List<EncourageAnimAttachments> m_EncourageAnimAttachments;

	private Animator		m_EncourageCharAnimator = null;
	private Renderer[]		m_EncourageCharRenderers = null;
	private EncourageAnim	m_eEncourageAnim = EncourageAnim.None;
	private bool			m_bNoMorePossibleMoves = false;
	/// <summary>
	/// Stays at -1 unless TrySetupSale computes a sale price; HasSaleCost treats only positive
	/// values as a sale.
	/// </summary>
	private int				m_nSaleCost = -1;
	// Values displayed on screen
	public UILabel	m_SaleLabel = null;

	// So we can disable/enable things with that
	public GameObject m_SaleGroup = null;
	

	// Methods.
	void Awake()
	{
		// Awake runs before OnEnable and Start, so the no-fail flag, the chosen animation, the
		// built character and its animator are all ready when Start plays the animation and logs
		// the offer.
		PuzzleLevelData pLevelData = Puzzle.get.puzzleLevelData;
		PuzzleProgressEvent pProgressEvent = Puzzle.get.progressEvent;

		bool bIsTimed = pLevelData.isTimed;
		bool bNoMoreMoves = pProgressEvent.noPossibleFail;
		bool bAcheivedCollectibles = pProgressEvent.collectiblesAchieved;

		// The buy group is hidden when no fail is possible, or on a collectible round whose
		// collectibles are already achieved. m_ButtonGroup is only assigned in Start, so this
		// branch never runs here and Start hides the group instead.
		bool bShowOutOfMovesModal = !bNoMoreMoves && (!pLevelData.isCollectibleRound || !bAcheivedCollectibles);
		if (!bShowOutOfMovesModal && m_ButtonGroup != null)
		{
			UIGlobal.setActiveSafe(m_ButtonGroup.m_GameObject, false);
		}
		m_bNoMorePossibleMoves = bNoMoreMoves;
		CalcEncourageCharacterType();
	}

	/// <summary>
	/// Same test as in Awake: buying more is refused when the level cannot fail, or on a
	/// collectible round whose collectibles are all achieved.
	/// </summary>
	private bool CanBuyMore()
	{
		PuzzleLevelData pLevelData = Puzzle.get.puzzleLevelData;
		PuzzleProgressEvent pProgressEvent = Puzzle.get.progressEvent;

		bool bNoMoreMoves = pProgressEvent.noPossibleFail;
		bool bAcheivedCollectibles = pProgressEvent.collectiblesAchieved;

		bool bCanBuyMore = !bNoMoreMoves && (!pLevelData.isCollectibleRound || !bAcheivedCollectibles);
		return bCanBuyMore;
	}

	/// <summary>
	/// Shows or hides the group to match the condition, and adopts it as m_ButtonGroup only when
	/// the condition is true, otherwise keeping the previous group; returns the condition
	/// unchanged.
	/// </summary>
	private bool CheckGroup(bool condition, ButtonGroup group)
	{
		group.m_GameObject.SetActive(condition);
		m_ButtonGroup = !condition ? m_ButtonGroup : group;
		return condition;
	}

	void Start()
	{
		// Leaving this here, but the condition is always false now
		bool bShowChefShopButton = false;
		// With the flag false the condition is true, so m_DefaultGroup is activated and becomes
		// m_ButtonGroup before the buy check can hide it.
		CheckGroup(!bShowChefShopButton, m_DefaultGroup);
		if (!CanBuyMore() && m_ButtonGroup != null)
		{
			UIGlobal.setActiveSafe(m_ButtonGroup.m_GameObject, false);
		}

		// TrySetupSale runs even when the lookup returns null; ShouldShowOutOfMovesSale then
		// returns false and the sale group stays hidden.
		CoinPurchaseProduct coinProduct = CoinPurchaseProducts.instance.getProduct(m_CoinProductID);
		TrySetupSale(coinProduct);
		if (coinProduct != null && m_ButtonGroup != null)
		{
			m_ButtonGroup.Setup(coinProduct);
		}

		if (m_EncourageCharAnimator != null)
		{
			string eAnimTrigger = string.Empty;
			// Energetic also sets StarLevel to 3. None leaves the trigger empty, so nothing below
			// is sent to the animator.
			switch (m_eEncourageAnim)
			{
				case EncourageAnim.Sad:
				{
					eAnimTrigger = "OutOfMoves_Sad";
					break;
				}
				case EncourageAnim.Energetic:
				{
					eAnimTrigger = "OutOfMoves_Energetic";
					m_EncourageCharAnimator.SetInteger("StarLevel", 3);
					break;
				}
				case EncourageAnim.Urge:
				{
					eAnimTrigger = "OutOfMoves_Urge";
					break;
				}
			}

			if (eAnimTrigger != string.Empty)
			{
				// Fires the shared OutOfMoves trigger and sets the bool named after the chosen
				// variant.
				m_EncourageCharAnimator.SetTrigger("OutOfMoves");
				m_EncourageCharAnimator.SetBool(eAnimTrigger, true);
			}
		}

		// Skipped when the level cannot fail, matching the declined and accepted logs in the
		// choice handlers.
		if (ShouldPresentAnalyticsOffer())
		{
			Analytics.Offer(GetAnalyticsOfferID(), Analytics.eAMOfferAction.presented);
		}
		ToggleForType pToggleForType = GetComponent<ToggleForType>();
		if (pToggleForType != null)
		{
			// No character animation selects the NoCharAnim layout; any variant clears the
			// specified type.
			if (m_eEncourageAnim == EncourageAnim.None)
			{
				pToggleForType.SetSpecifiedType("NoCharAnim");
			}
			else
			{
				pToggleForType.SetSpecifiedType(string.Empty);
			}
		}
	}

	/// <summary>
	/// Hides the sale group first, so it shows only when every check passes. The price rounds
	/// coins+1 down to a multiple of ten and clamps it between the configured minimum and the full
	/// cost. For example, 37 coins and a cost of 50 give 38/10 = 3.8, floored to 3, so 30; 5 coins
	/// give 0, which is raised to the default minimum 3.
	/// </summary>
	void TrySetupSale(CoinPurchaseProduct product)
	{
		UIGlobal.setActiveSafe(m_SaleGroup, false);
		if (ShouldShowOutOfMovesSale(product))
		{
			int iCoins = zFriendFlixUser.coins((zUser)zCurrentUser.instance);
			int iCost = product.Cost;
			if(iCoins < iCost -1)
			{
				int iMinSaleCost = GameConfig.getValue<int>("OutOfMovesSaleMinAmount", 3);
				m_nSaleCost = Mathf.FloorToInt((iCoins + 1) / 10.0f) * 10;
				m_nSaleCost = Mathf.Clamp(m_nSaleCost, iMinSaleCost, iCost);
				// While the saved offer has not lapsed, its stored price is reused, clamped the
				// same way, so the same price keeps appearing. Once it has lapsed, the new price
				// and the current time are saved.
				bool bExpiredOutOfMoveSale = zFriendFlixUser.hasTimeLapsed(true, "OutOfMovesSaleLastOfferDateTime", FBUtil.GetDateFormat(), "OutOfMovesSaleOfferLength", DateTime.MinValue, string.Empty, 1, 24);
				if(bExpiredOutOfMoveSale == false)
				{
					m_nSaleCost = LocalSaveData.getInt("OutOfMovesSaleLastOffer", 0);
					m_nSaleCost = Mathf.Clamp(m_nSaleCost, iMinSaleCost, iCost);
				}
				else
				{
					LocalSaveData.setInt("OutOfMovesSaleLastOffer", m_nSaleCost);
					LocalSaveData.setDate("OutOfMovesSaleLastOfferDateTime", System.DateTime.Now, FBUtil.GetDateFormat());
				}
				UIGlobal.setActiveSafe(m_SaleGroup, true);
				UIGlobal.setLabelTextSafe(m_SaleLabel, m_nSaleCost.ToString());
			}
		}
	}

	/// <summary>
	/// Not a pure query: once past the early checks it writes the stored level and increments the
	/// stored fail count, so each call counts as one more fail. Start reaches it once per panel
	/// through TrySetupSale.
	/// </summary>
	public bool ShouldShowOutOfMovesSale(CoinPurchaseProduct product)
	{
		// Products that bundle any gifts, or whose gift list is null, never get the sale.
		if (product == null
			|| product.m_IncludedGifts == null
			|| product.m_IncludedGifts.Count > 0
			)
		{
			return false;
		}
		if (!GameConfig.getValue<bool>("OutOfMovesSaleActive", true))
		{
			return false;
		}
		int iMinLevel = GameConfig.getValue<int>("OutOfMovesSaleMinLevel",15);
		// levelIndex > min-1 means at least the minimum: with the default 15, index 14 fails and
		// 15 passes.
		bool bPastLevelRequirement = Game.Get.progressTracking.maxLevel.levelInfo.levelIndex > iMinLevel - 1;
		if (!bPastLevelRequirement)
		{
			return false;
		}
		bool bConversionFunnelBlocker = GameConfig.Get.IsConverted && !GameConfig.Get.IsLapsedPayer;
		if (bConversionFunnelBlocker)
		{
			return false;
		}
		int iCoins = zFriendFlixUser.coins((zUser)zCurrentUser.instance);
		int iCost = product.Cost;
		// The player must be short by at least two coins: with a cost of 50, 48 coins qualify and
		// 49 do not.
		if(iCoins < iCost -1)
		{
			bool bExpiredOutOfMoveSale = zFriendFlixUser.hasTimeLapsed(true, "OutOfMovesSaleLastOfferDateTime", FBUtil.GetDateFormat(), "OutOfMovesSaleOfferLength", DateTime.MinValue, string.Empty, 1, 48);
			// if the out of moves sale has not timed out then we want to use the cached saleValue
			if(bExpiredOutOfMoveSale == false)
			{
				int iLastOfferSaleVal = LocalSaveData.getInt("OutOfMovesSaleLastOffer", 0);
				// make sure their coins do not exceed the actual last sale value
				if(iCoins >= iLastOfferSaleVal)
				{
					return false;
				}
			}
			

			// When LimitToSameLevel is set, fails are counted per level: moving to another level
			// resets the count to zero before this fail is added. Early returns above never touch
			// the counter.
			if (GameConfig.getValue<bool>("OutOfMovesSaleUseLevelLogic", true))
			{
				if (GameConfig.getValue<bool>("OutOfMovesSaleLimitToSameLevel", true))
				{
					int iLastLevelId = LocalSaveData.getInt("OutOfMovesSaleLevel", -1);
					if (iLastLevelId != Game.Get.selected.levelIndex)
					{
						LocalSaveData.setInt("OutOfMovesSaleFails", 0);
					}
				}
				LocalSaveData.setInt("OutOfMovesSaleLevel",Game.Get.selected.levelIndex);

				// With the default of 4 required, the fourth counted fail on a level is the first
				// to return true. Later calls keep returning true until the count is reset.
				int iFails = LocalSaveData.getInt("OutOfMovesSaleFails", 0);
				iFails++;

				LocalSaveData.setInt("OutOfMovesSaleFails",iFails);
				
				// if we didnt pass our failure criteria to show, we return false
				if(iFails < GameConfig.getValue<int>("OutOfMovesSaleFailsRequired", 4))
				{
					return false;
				}
			}

			return true;
		}
		return false;
	}

	public bool HasSaleCost()
	{
		return m_nSaleCost > 0;
	}

	/// <summary>
	/// Returns the sale price when TrySetupSale set one; otherwise it looks up the product by
	/// m_CoinProductID and returns its full cost.
	/// </summary>
	public int GetCost()
	{
		if (HasSaleCost())
		{
			return m_nSaleCost;
		}
		CoinPurchaseProduct product = CoinPurchaseProducts.instance.getProduct(m_CoinProductID);
		return product.Cost;
	}

	/// <summary>
	/// m_bNoMorePossibleMoves is set in Awake, so the result only reflects the level after Awake
	/// has run.
	/// </summary>
	public bool ShouldPresentAnalyticsOffer()
	{
		return !m_bNoMorePossibleMoves;
	}
	
	/// <summary>
	/// Builds IDs such as OutOfMoves_None or OutOfMoves_Sad_Chef; the suffix is added whenever a
	/// character variant was chosen.
	/// </summary>
	public string GetAnalyticsOfferID()
	{
		string e_OfferID = "OutOfMoves_"+m_eEncourageAnim.ToString();
		if (m_eEncourageAnim != EncourageAnim.None)
		{
			e_OfferID += "_Chef";
		}
		return e_OfferID;
	}
	
	/// <summary>
	/// Without a marker the animation stays None and nothing is built. Random.Range with integer
	/// bounds excludes the upper one, so indices 0 to 2 pick one of the three variants. When no
	/// fail is possible, Sad overrides the draw.
	/// </summary>
	void CalcEncourageCharacterType()
	{
		m_eEncourageAnim = EncourageAnim.None;
		if (m_EncourageCharMarker != null)
		{
			List<EncourageAnim> pPossibleAnims = new List<EncourageAnim>();
			pPossibleAnims.Add(EncourageAnim.Sad);
			pPossibleAnims.Add(EncourageAnim.Energetic); 
			pPossibleAnims.Add(EncourageAnim.Urge);
			
			List<EncourageAnim> pAllowedAnims = pPossibleAnims;
			if (pAllowedAnims.Count > 0)
			{
				int iIndex = UnityEngine.Random.Range(0, pAllowedAnims.Count);
				m_eEncourageAnim = pAllowedAnims[iIndex];
			}
			
			if (m_bNoMorePossibleMoves)
			{
				m_eEncourageAnim = EncourageAnim.Sad;
			}
		}
		
		if (m_eEncourageAnim != EncourageAnim.None && m_EncourageCharMarker != null)
		{
			// Matching attachments are added to the builder's list before BuildChef, so they are
			// part of the built character. If no ChefBuilder is found, the animation stays chosen
			// but no animator is stored, and Start plays nothing.
			ChefBuilder pBuilder = m_EncourageCharMarker.GetComponentInChildren<ChefBuilder>();
			if (pBuilder != null)
			{
				foreach (EncourageAnimAttachments oEncourageAnimAtts in m_EncourageAnimAttachments)
				{
					if (oEncourageAnimAtts.m_Anim == m_eEncourageAnim)
					{
						pBuilder.m_Attachments.Add(oEncourageAnimAtts.m_Attachment);
					}
				}
				
				pBuilder.BuildChef(true);
				if (pBuilder.chef != null)
				{
					// The same out-of-moves controller goes to both the animator and the event
					// emitter. Storing the animator here is what lets Start and the choice
					// handlers drive it.
					RuntimeAnimatorController pOutOfMovesClipSet = FriendBuilder.GetControllerForState(Actor.eParams.OutOfMoves);
					Animator pAnimator = pBuilder.chef.gameObject.GetComponent<Animator>();
					if (pAnimator != null)
					{
						pAnimator.runtimeAnimatorController = pOutOfMovesClipSet;
						m_EncourageCharAnimator = pAnimator;
					}
					
					MecanimEventEmitter pMecEventEmitter = pBuilder.chef.gameObject.GetComponent<MecanimEventEmitter>();
					if (pMecEventEmitter != null)
					{
						pMecEventEmitter.animatorController = pOutOfMovesClipSet;
					}
					
					// Cached so the coin store events can hide and restore the character.
					m_EncourageCharRenderers = pBuilder.chef.gameObject.GetComponentsInChildren<Renderer>();
				}
			}
		}
	}

	// Choice handing.
	private void DisableButtons()
	{
		// Disables the group's buy button and the end-game button; both choice handlers call this
		// before logging.
		if (m_ButtonGroup != null)
		{
			m_ButtonGroup.DisableButtons();
		}
		if (m_EndGameButton != null)
		{
			UIGlobal.setButtonEnabledSafe(m_EndGameButton.GetComponent<UIButton>(), false);
		}
	}

	// This is called by the UIButton that is made for this operation.
	public void DoQuitChoice()
	{
		DisableButtons();
		if (ShouldPresentAnalyticsOffer())
		{
			Analytics.Offer(GetAnalyticsOfferID(), Analytics.eAMOfferAction.declined);
		}
		// No animator is stored unless a variant was chosen, so with None there is nothing to
		// play.
		if (m_eEncourageAnim == EncourageAnim.None)
		{
			return;
		}
		
		if (m_EncourageCharAnimator != null)
		{
			m_EncourageCharAnimator.SetTrigger("OutOfMoves_Quit");
		}
	}

	// This is called by the UIButton that is made for this operation.
	public void DoPlayOnChoice()
	{
		DisableButtons();
		if (ShouldPresentAnalyticsOffer())
		{
			Analytics.Offer(GetAnalyticsOfferID(), Analytics.eAMOfferAction.accepted);
		}
		if (m_EncourageCharAnimator != null)
		{
			m_EncourageCharAnimator.SetTrigger("OutOfMoves_Continue");
		}
	}

	// Event handling.
	ZEventBank m_EventBank;

	void OnEnable()
	{
		// Listeners are created on every enable and removed on disable, so coin store events only
		// reach the panel while it is active.
		m_EventBank = new ZEventBank(
				ZEventBank.Listener<UIMessageEvent>(OnUIMessageEvent),
				ZEventBank.Listener<ShowCoinStoreEvent>(OnShowCoinStoreEvent),
				ZEventBank.Listener<RequestRemoveCoinStoreEvent>(OnRequestRemoveCoinStoreEvent));
	}

	void OnDisable()
	{
		m_EventBank.RemoveAll();
	}

	void OnUIMessageEvent(UIMessageEvent e)
	{
	}

	/// <summary>
	/// Hides every cached character renderer while the coin store shows, and
	/// OnRequestRemoveCoinStoreEvent re-enables them. Entries that compare equal to null, such as
	/// destroyed renderers, are skipped.
	/// </summary>
	void OnShowCoinStoreEvent(ShowCoinStoreEvent e)
	{
		if (m_EncourageCharRenderers != null)
		{
			foreach (Renderer pRenderer in m_EncourageCharRenderers)
			{
				if (pRenderer != null)
				{
					pRenderer.enabled = false;
				}
			}
		}
	}

	void OnRequestRemoveCoinStoreEvent(RequestRemoveCoinStoreEvent e)
	{
		if (m_EncourageCharRenderers != null)
		{
			foreach (Renderer pRenderer in m_EncourageCharRenderers)
			{
				if (pRenderer != null)
				{
					pRenderer.enabled = true;
				}
			}
		}
	}
	
	// Calculate
	public static string CalcExplanation(out bool bIsCloseToObjective)
	{
		// Static and independent of the panel's state. It returns either an unresolved
		// localization key such as #Out_Of_Moves or already localized, formatted text, so callers
		// must handle both. The out flag is true only in the formatted close-to-goal cases.
		bIsCloseToObjective = false;

		string e_Message = string.Empty;
		PuzzleLevelData pLevelData = Puzzle.get.puzzleLevelData;
		if (pLevelData.isCollectibleRound)
		{
			List<Collectible> pLevelCollectibles = pLevelData.collectibleManager.collectibles;
			if (pLevelCollectibles == null ||
				pLevelCollectibles.Count <= 0)
			{
				// Out of moves because they need nothing.
				if (pLevelData.isTimed)
				{
					e_Message = "#Out_Of_Time";
				}
				else
				{
					e_Message = "#Out_Of_Moves";
				}
				return e_Message;
			}
			
			// Figure out the LOWEST type there is.
			Dictionary<PuzzleLevel.CollectibleRequirement.CTypes, int> pCountsPerType = new Dictionary<PuzzleLevel.CollectibleRequirement.CTypes, int>();
			// Sums the remaining count per requirement type, skipping None: two customer orders
			// with 1 and 2 left give CustomerOrder 3.
			foreach (Collectible pCol in pLevelCollectibles)
			{
				PuzzleLevel.CollectibleRequirement.CTypes eType = pCol.requirement.m_Type;

				if (eType == PuzzleLevel.CollectibleRequirement.CTypes.None)
				{
					continue;
				}
				
				int iLeft = pCol.left;
				int iPrevLeft = 0;
				pCountsPerType.TryGetValue(eType, out iPrevLeft);
				
				iPrevLeft += iLeft;
				pCountsPerType[eType] = iPrevLeft;
			}

			PuzzleLevel.CollectibleRequirement.CTypes eLowestType = PuzzleLevel.CollectibleRequirement.CTypes.None;
			int iLowestAmount = 0;
			// The first entry is always taken because the type starts as None. Later entries
			// replace it only when strictly lower, so a tie keeps the one enumerated first. For
			// example, CustomerOrder 3 and Jelly 5 give CustomerOrder 3.
			foreach (KeyValuePair<PuzzleLevel.CollectibleRequirement.CTypes, int> kvPair in pCountsPerType)
			{
				if (kvPair.Value < iLowestAmount || eLowestType == PuzzleLevel.CollectibleRequirement.CTypes.None)
				{
					eLowestType = kvPair.Key;
					iLowestAmount = kvPair.Value;
				}
			}
			
			string e_SpecialConfigValue = null;
			// Jelly uses the ice threshold; every other type uses the customer threshold.
			switch (eLowestType)
			{
				case PuzzleLevel.CollectibleRequirement.CTypes.CustomerOrder:
				{
					e_SpecialConfigValue = "OutOfMovesCustomerCloseThreshold";
					break;
				}
				case PuzzleLevel.CollectibleRequirement.CTypes.Jelly:
				{
					e_SpecialConfigValue = "OutOfMovesIceCloseThreshold";
					break;
				}
				default:
				{
					e_SpecialConfigValue = "OutOfMovesCustomerCloseThreshold";
					break;
				}
			}

			// Check to see if we are close to the objective.
			int iCloseThreshold = GameConfig.getValue<int>(e_SpecialConfigValue, /*default*/1);
			// With the default threshold of 1, CustomerOrder 3 is not close and yields
			// #OutOfMoves_Customer_Desc. Exactly one left is close and picks the _Singular object
			// key.
			if (iLowestAmount <= iCloseThreshold)
			{
				bIsCloseToObjective = true;

				string e_LowestType = "#Objective_Object_";
				switch (eLowestType)
				{
					case PuzzleLevel.CollectibleRequirement.CTypes.CustomerOrder:
					{
						e_LowestType += "Customer";
						break;
					}
					case PuzzleLevel.CollectibleRequirement.CTypes.Jelly:
					{
						e_LowestType += "Ice";
						break;
					}
				}

				if (iLowestAmount == 1)
				{
					e_LowestType += "_Singular";
				}
				else
				{
					e_LowestType += "_Plural";
				}

				e_Message = string.Format(Localization.Get("#OutOfMoves_Close_Desc_Generic"),
					iLowestAmount,
					Localization.Get(e_LowestType)
				);
			}
			else
			{
				bIsCloseToObjective = false;
				// Types other than CustomerOrder and Jelly leave the message empty here.
				switch (eLowestType)
				{
					case PuzzleLevel.CollectibleRequirement.CTypes.CustomerOrder:
					{
						e_Message = "#OutOfMoves_Customer_Desc";
						break;
					}
					case PuzzleLevel.CollectibleRequirement.CTypes.Jelly:
					{
						e_Message = "#OutOfMoves_Ice_Desc";
						break;
					}
				}
			}
		}
		else
		{
			// A score above the goal makes this negative, which also counts as close. For example,
			// a goal of 20000 and a score of 16500 leave 3500, within the default 5000, so the
			// plural score text is used.
			int iLeft = pLevelData.scoreGoal - Puzzle.get.progressEvent.score;
			int iCloseThreshold = GameConfig.getValue<int>("OutOfMovesScoreCloseThreshold", /*default*/5000);
			if (iLeft <= iCloseThreshold)
			{
				bIsCloseToObjective = true;
				e_Message = string.Format(Localization.Get("#OutOfMoves_Score_Close"), iLeft);
				if (iLeft == 1)
				{
					e_Message = string.Format(Localization.Get("#OutOfMoves_Close_Generic"),
						iLeft,
						Localization.Get("#Objective_Object_Score_Singular")
					);
				}
				else
				{
					e_Message = string.Format(Localization.Get("#OutOfMoves_Close_Generic"),
						iLeft,
						Localization.Get("#Objective_Object_Score_Plural")
					);
				}
			}
			else
			{
				bIsCloseToObjective = false;
				if (Game.Get.selected.isQuest)
				{
					e_Message = "#OutOfMoves_Score_Quest_Desc";
				}
				else
				{
					e_Message = "#OutOfMoves_Score_Desc";
				}
			}
		}

		return e_Message;
	}
}
