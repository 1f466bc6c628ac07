/*
 * Drives the customer and bystander characters around the puzzle board by reacting to game events,
 * which are subscribed through a ZEventBank in OnEnable and dropped in OnDisable. Each queued
 * order collectible runs its own crCustomer coroutine. That coroutine builds a body through
 * crBuildCustomer and BuildActor, parks it in m_NewCustomers, and takes it back with
 * GetNewCustomer. Three ticket counters let order customers move through the wait area and up to
 * the counter one at a time. Between orders, crAmbientCustomers checks once a second and puts an
 * eating or to-go customer at the empty counter, sometimes firing a once-per-session rare event
 * instead. Cheers and attaboy reactions are driven by collectible and block-destroy events.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

public class ActorManager : MonoBehaviour
{  
 /// <summary>
 /// Seconds before the next queued customer is let into the wait area, counted from when this
 /// customer starts toward the counter; time already spent waiting for the front slot is
 /// subtracted.
 /// </summary>
 public float m_AfterCustomerLeavesWaitAreaDelay = 1.0f;
 public float m_BubbleDisappearAfterOrderDelay = 2.0f;
 /// <summary>
 /// The bubble delay is subtracted from this and the result is clamped at zero, so the defaults of
 /// 3 and 2 add one more second before the front ticket advances.
 /// </summary>
 public float m_NextCustomerWalksToCounterDelay = 3.0f;
 /// <summary>
 /// Added to the wait-area delay only for a customer whose ticket was already at the front when it
 /// was queued.
 /// </summary>
 public float m_SkipToCounterOffset = 2.0f;

 public List<GameObject> m_ReactionPrefabs;

 public List<GameObject> m_RoundOverPrefabs;

 public GameObject pfHamburglar;

 public GameObject m_UICustomerOrder;

 public GameObject pfDoggyBag;

 public int m_MatchReactionMinCount = 6;

 public int m_MatchReactionPiecesTilReplay = 50;

 public float m_DropperReactionPercentage = 0.5f;

 public float m_LockReactionPercentage = 0.5f;

 public int m_DestructionCountForReaction = 7;

 /// <summary>
 /// Chance in [0,1) that an ambient actor that finishes is shifted by m_AmbientReappearOffset and
 /// replayed instead of being destroyed.
 /// </summary>
 public float m_AmbientReappearPercentage = 0.25f;

 public Vector3 m_AmbientReappearOffset = new Vector3(-3.0f, -5.0f, 0);

 public float m_RareEventPercentage = 0.5f;

 /// <summary>
 /// TryRareEvent rolls only once pieces removed exceed this count.
 /// </summary>
 public int m_RareEventPieceCountBeforeCheck = 30;

 public GameObject m_ReactionBanner;

 public List<string> m_ReactionStrings = new List<string>();

 /// <summary>
 /// A no-progress move marks the order customer impatient once its collectible has been active for
 /// at least this many moves.
 /// </summary>
 public int m_MovesTilImpatient = 5;

 public Vector3 m_ZbackOffset = new Vector3(0, 0, 0.25f);

 public float m_AmbientToGoPercentage = 0.25f;

 [HideInInspector]
 static public bool m_bRareEventTriggeredThisSession = false;

 GameObject m_pCurrentReaction;
 /// <summary>
 /// IsReactionToastInProgress counts the reaction as running while this is under one second.
 /// </summary>
 float m_fCurrentReactionTime;
 /// <summary>
 /// Number of live reaction banners; raised in TryTriggerReactionText and lowered, never below
 /// zero, on PuzzleToastFinished.
 /// </summary>
 int m_nCurrentReactionBannerRefCount;

 int m_NumAttaboysPlayedThisGame = 0;
 /// <summary>
 /// Queue tickets: queueAssignNumber hands one to each order customer, middleQueueNumber names the
 /// ticket allowed into the wait area, and frontQueueNumber the ticket allowed to the counter. All
 /// three only increase.
 /// </summary>
 int queueAssignNumber = 0;
 int middleQueueNumber = 0;
 int frontQueueNumber = 0;
 float m_fQueueDelay = 3.0f;

 ZEventBank m_EventBank;
 GameObject m_CurrentRoundOverObject;

 /// <summary>
 /// Built actors waiting to be claimed; GetNewCustomer takes them with AIUtils.PopLast.
 /// </summary>
 List<Actor> m_NewCustomers;
 AmbientActorType m_AmbientActorType = AmbientActorType.None;
 
 bool m_bAmbientRoundOver = false;

 enum AmbientActorType
 {
  None,
  Eater,
  ToGo
 };

 /// <summary>
 /// m_ActorAtCounter is the ambient customer; m_ActorOrdering is the order customer last sent to
 /// the counter.
 /// </summary>
 Actor m_ActorAtCounter;
 Actor m_ActorOrdering;

 /// <summary>
 /// Actors that join cheers; entries can become destroyed objects, which GetReactionActors removes.
 /// </summary>
 List<Actor> m_ReactionActors = new List<Actor>();

 /// <summary>
 /// Latest undimmed types while FTUE dimming is active, replayed to customers created during it.
 /// </summary>
 List<FTUEFocusable.FTUEDimType> m_UndimmedTypes = null;

 /// <summary>
 /// Set by OnCollectibleUpdateEvent and cleared by crCustomer when it plays Impatient.
 /// </summary>
 bool m_bImpatient = false;
 int m_CollectiblesCollectedAtEndOfMove = 0;
 bool m_CheerPlayed = false;

 /// <summary>
 /// Limits this instance to one rare-event roll, while the static flag limits successes per
 /// session.
 /// </summary>
 bool m_bRareEventAttempted = false;
 bool m_bRareEventInProgress = false;
 /// <summary>
 /// True while crSendCustomer walks a customer in; it blocks ambient customers and other sends.
 /// </summary>
 bool m_CustomerBeintSent = false;

 void OnEnable()
 {
  m_NewCustomers = new List<Actor>();
  
  // Handlers fire only while enabled, because OnDisable calls RemoveAll on this bank.
  m_EventBank = new ZEventBank( new ZEventBank.ListenerSet[] {
     ZEventBank.Listener<AnimatorEvent>(OnAnimatorEvent),
     ZEventBank.Listener<PuzzlePresentationEvent>(OnPuzzlePresentationEvent),
     ZEventBank.Listener<SelectionListEvent>(OnSelectionListEvent),
     ZEventBank.Listener<CollectibleUpdateEvent>(OnCollectibleUpdateEvent),
     ZEventBank.Listener<DestroyBlockEvent>(OnDestroyBlockEvent),
     ZEventBank.Listener<PuzzleRoundOverEvent>(OnPuzzleRoundOverEvent),
     ZEventBank.Listener<RareAmbientRequestEvent>(OnRareAmbientRequestEvent),
     ZEventBank.Listener<CounterPropUpdateEvent>(OnCounterPropUpdateEvent),
     ZEventBank.Listener<FTUEDimEvent>(OnFTUEDimEvent),
     ZEventBank.Listener<FTUEDimEnd>(OnFTUEDimEnd),
     ZEventBank.Listener<PuzzleMoveCompleteEvent>(OnPuzzleMoveCompleteEvent)
    });
 }

 void OnDisable()
 {
  m_EventBank.RemoveAll();
 }

 void OnPuzzlePresentationEvent(PuzzlePresentationEvent e)
 {
  switch( e.type )
  {
  case PuzzlePresentationEvent.types.IntroComplete:
   m_NumAttaboysPlayedThisGame = 0;
   break;

  case PuzzlePresentationEvent.types.IntroFTUEComplete:
   // Ambient customers run only on non-service levels that are not BuildPath and do not use a
   // boss.
   if( !Puzzle.get.puzzleLevelData.isService && Puzzle.get.puzzleLevelData.collectibleType != PuzzleLevel.CollectibleRequirement.CTypes.BuildPath )
   {
    if( Puzzle.get.puzzleLevelData.puzzleLevel.m_BossData == null || 
     !Puzzle.get.puzzleLevelData.puzzleLevel.m_BossData.m_UseBossOnThisLevel )
    {
     StartCoroutine( crAmbientCustomers() );
    }
   }
   break;

  case PuzzlePresentationEvent.types.MovesLeftRewardSpawnComplete:
   // A random round-over prefab is placed at the top puzzle anchor and destroyed on
   // PuzzleRoundOverEvent.
   if( m_RoundOverPrefabs != null && m_RoundOverPrefabs.Count > 0 )
   {
    GameObject prefab = m_RoundOverPrefabs[ UnityEngine.Random.Range(0,m_RoundOverPrefabs.Count) ];

    m_CurrentRoundOverObject = Prefabber.Build( prefab, Puzzle.get.tPuzzleViewParent );

    m_CurrentRoundOverObject.transform.position = UIGameHUD.get.m_AnchorPuzzleTop.position;
   }
   break;

  case PuzzlePresentationEvent.types.RoundOverLastCall:
  case PuzzlePresentationEvent.types.RoundOverGoalAchieved:
   // Ends the ambient loop and sends the counter actor away on its next pass.
   m_bAmbientRoundOver = true;
   break;
  case PuzzlePresentationEvent.types.FTUEDialogOn:
   // isInFtueState makes sure the one-unit z push is applied once and undone once; crCustomer also
   // undoes it when the customer is served.
   if ( null != m_ActorOrdering && !m_ActorOrdering.isInFtueState )
   {
    m_ActorOrdering.Play( Actor.eParams.Impatient );
    m_ActorOrdering.transform.localPosition += new Vector3(0, 0, 1);
    m_ActorOrdering.isInFtueState = true;
   }
   break;
  case PuzzlePresentationEvent.types.FTUEDialogOff:
   if ( null != m_ActorOrdering && m_ActorOrdering.isInFtueState )
   {
    m_ActorOrdering.transform.localPosition -= new Vector3(0, 0, 1);
    m_ActorOrdering.isInFtueState = false;
   }
   break;
  }
 }

 void OnPuzzleRoundOverEvent( ZGameEvent e )
 {
  SimpleRes<OtherCustomerTypes>.ClearCache(true);

  // Also marks the ambient loop as finished, in case no round-over presentation event arrived.
  m_bAmbientRoundOver = true;

  if( m_CurrentRoundOverObject != null )
  {
   ZDestroy.Destroy( m_CurrentRoundOverObject );
   m_CurrentRoundOverObject = null;
  }
 }

 /// <summary>
 /// True when a reaction exists and it is either younger than one second or still has a banner
 /// alive.
 /// </summary>
 public bool IsReactionToastInProgress()
 {
  if( m_pCurrentReaction == null )
  {
   return false;
  }
  else
  {
   if( m_fCurrentReactionTime < 1.0f )
   {
    return true;
   }

   return m_nCurrentReactionBannerRefCount > 0;
  }
 }

 void TryTriggerReactionText()
 {
  // Only one banner is shown at a time.
  if( m_nCurrentReactionBannerRefCount == 0 )
  {
   int nRandIndex = UnityEngine.Random.Range( 0, m_ReactionStrings.Count );
   string strLookupText = m_ReactionStrings[nRandIndex];
   
   UIPrefabber.Build( m_ReactionBanner, Localization.Get(strLookupText) );
   
   m_nCurrentReactionBannerRefCount++;

   ZEventSystem.Raise( new PuzzlePresentationEvent( PuzzlePresentationEvent.types.AttaboyReactionTextCreated ) );
  }
 }

 void DecrementReactionBannerRefCount()
 {
  // Clamped so extra finish events cannot drive the count negative.
  m_nCurrentReactionBannerRefCount = Math.Max(0, m_nCurrentReactionBannerRefCount - 1 );
 }

 void OnAnimatorEvent( AnimatorEvent e )
 {
  switch( e.animatorEvent )
  {
  case "Order":
   break;

  case "Kill":
   ZDestroy.Destroy( e.gameObject );
   break;

  case "AmbientFinished":
   {
    // Each finished ambient actor is either reappeared or destroyed.
    if( UnityEngine.Random.Range(0.0f,1.0f) < m_AmbientReappearPercentage )
    {
     DoAmbientReappearance(e.gameObject);
    }
    else
    {
     ZDestroy.Destroy( e.gameObject );
    }
    break;
   }
  case "HamburglarFinished":
   {
    // Clearing the flag lets crAmbientCustomers resume placing customers, and the hamburglar
    // always reappears.
    m_bRareEventInProgress = false;
    DoAmbientReappearance(e.gameObject);
    break;
   }


  case "Zback":
   {
    e.gameObject.transform.Translate(m_ZbackOffset, Space.Self);
    break;
   }
  case "ReactionText":
   TryTriggerReactionText();
   break;
  case "PuzzleToastFinished":
   DecrementReactionBannerRefCount();
   break;
  }
 }

 /// <summary>
 /// Raises CustomerEnterEvent only when an actor is available and returns null when the list is
 /// empty.
 /// </summary>
 Actor GetNewCustomer()
 {
  if( m_NewCustomers.Count > 0 )
  {
   ZEventSystem.Raise( new CustomerEnterEvent() );
   return AIUtils.PopLast( m_NewCustomers );
  }

  return null;
 }

 List<Actor> GetReactionActors()
 {
  for (int i = 0; i < m_ReactionActors.Count; i++)
  {
   if (null == m_ReactionActors[i])
   {
    // Stepping i back after RemoveAt keeps the element that shifted into slot i from being
    // skipped.
    m_ReactionActors.RemoveAt(i);
    i--;
   }
  }

  return m_ReactionActors;
 }

 /// <summary>
 /// Makes up to 100 attempts and waits three frames each time for the actor to become active;
 /// inactive actors are destroyed. If every attempt fails, nothing is added.
 /// </summary>
 IEnumerator crBuildCustomer( Collectible.sub s = null )
 {
  for( int nRetries=0; nRetries<100; nRetries++)
  {
   Actor newActor = BuildActor(s);
   yield return null;
   yield return null;
   yield return null;

   if( newActor != null && newActor.isActive)
   {
    RandomizeCustomerVariantParameters( newActor );

     m_NewCustomers.Add( newActor );

    break;
   }
   else if(newActor != null)
   {
    ZDestroy.Destroy(newActor.gameObject);
   }
  }
 }

 /// <summary>
 /// Picks the requested character when it is available, otherwise the requested other-customer
 /// prefab, otherwise a random pooled body. Only pooled bodies without a character controller get
 /// the default WalkToCounter controller, and every result is added to m_ReactionActors.
 /// </summary>
 public Actor BuildActor( Collectible.sub s = null )
 {
  bool bHasCustomerController = false;
  Actor newActor = null;
  if( s != null && s.subRequirement.m_Character != CharacterType.None &&
   CharacterRes.Get.IsAvailable(s.subRequirement.m_Character) )
  {
   newActor = Game.Get.bodyPool.GetBody(Environment.get.m_CustomerAnchor, s.subRequirement.m_Character, HeadUse.customerOrder );
   newActor.headBase.ShowCutsceneCharacterHat(s.subRequirement.m_Character);

   CharacterRes.Character characterData = CharacterRes.Get.GetCharacter(s.subRequirement.m_Character);
   if (characterData != null && characterData.m_CustomerAnimationController != null)
   {
    FriendBuilder.SetupControllerForActor(newActor, characterData.m_CustomerAnimationController);
    bHasCustomerController = true;
    newActor.Attach(characterData.m_CustomerAttachments);
   }
  }
  else if( s != null && s.subRequirement.m_OtherCustomerType != CustomerTypes.None )
  {
   OtherCustomerTypes.Info oInfo = OtherCustomerTypes.GetInfo( s.subRequirement.m_OtherCustomerType );
   GameObject oNewCustomerObject = Prefabber.Build( oInfo.m_Prefab, Environment.get.m_CustomerAnchor, true );

   newActor = oNewCustomerObject.GetComponent<Actor>();

   newActor.customerType = oInfo.m_Type;
   bHasCustomerController = true;
  }
  else
  {
   newActor = Game.Get.bodyPool.GetBody(Environment.get.m_CustomerAnchor, HeadUse.customerOrder);
   FriendBuilder.MatchHatWithBody(newActor);
  }

  m_ReactionActors.Add(newActor);

  if( ! bHasCustomerController )
  {
   FriendBuilder.SetupControllerForActor( newActor, Actor.eParams.WalkToCounter );
  }

  return newActor;
 }

 static void RandomizeCustomerVariantParameters( Actor actor )
 {
  Animator animator = actor.GetAnimator();
  // Random.Range with ints excludes the upper bound, so a count of 3 yields an index from 0 to 2.
  int nIdleVariants = animator.GetInteger("IdleVarCount");
  animator.SetInteger("IdleVar", UnityEngine.Random.Range(0, nIdleVariants));

  nIdleVariants = animator.GetInteger("CheerVarCount");
  animator.SetInteger( "CheerVar", UnityEngine.Random.Range(0, nIdleVariants) );
  
 }



 IEnumerator crAmbientCustomers()
 {
  yield return new WaitForSeconds(1.0f);

  // Piece count at which the current eater leaves.
  int nExit = -1;

  m_ActorAtCounter = null;
  

  Puzzle p = Puzzle.get;

  while( true )
  {
   yield return new WaitForSeconds(1.0f);

   if( p == null )
   {
    yield break;
   }

   PuzzleMovesEvent om = p.movesEvent;
   if( om == null )
   {
    yield break;
   }

   // Sampled before the waits below, so the exit check uses the count from the start of this pass.
   int nPieces = om.piecesRemoved;

   if( !actorAtCounterValid() )
   {
    // With the counter empty, it waits 4 more seconds, then stops on round over and skips the pass
    // during FTUE, a rare event or a sent customer.
    yield return new WaitForSeconds(4.0f);

    if( m_bAmbientRoundOver )
    {
     yield break;
    }

    if( p.activeFTUE )
    {
     continue;//Don't do anything until out of FTUE.
    }
    
    TryRareEvent( om.piecesRemoved );
    if( m_bRareEventInProgress )
    {
     continue;
    }
    

    if( m_CustomerBeintSent )
    {
     continue;
    }
    
    yield return StartCoroutine( crBuildCustomer() );

    m_ActorAtCounter = GetNewCustomer();

    // A to-go pickup happens only when the counter holds no props, and the chef places a doggy bag
    // for it.
    if( m_AmbientToGoPercentage > UnityEngine.Random.Range(0.0f,1.0f) && CounterProps.get.Count == 0 )
    {
     MakeDoggyBag();
     m_AmbientActorType = AmbientActorType.ToGo;
     m_ActorAtCounter.Play( Actor.eParams.AmbientToGoPickup ); 
    }
    else
    {
     m_AmbientActorType = AmbientActorType.Eater;
     m_ActorAtCounter.Play( Actor.eParams.WalkToCounter2 );
     

     // If food is already on the counter, the eater starts eating right away.
     if( CounterProps.get.Count > 0 )
     {
      //handle eat condition two ways, when customer already at counter, or goes to counter first.
      m_ActorAtCounter.Play(Actor.eParams.Eat);
     }
    }

    yield return new WaitForSeconds(3.0f);
    // The integer range excludes 20, so with 40 pieces removed the eater leaves somewhere between
    // 46 and 59.
    nExit = nPieces + UnityEngine.Random.Range(6,20);
   }

   if( actorAtCounterValid() )
   {
    if( m_AmbientActorType == (AmbientActorType.Eater) && CounterProps.get.Count > 0 )
    {
     m_ActorAtCounter.Play(Actor.eParams.Eat);
    }

    // Eaters leave at the piece threshold, and any ambient type leaves on round over.
    if( (m_AmbientActorType == (AmbientActorType.Eater) && nPieces >= nExit) || m_bAmbientRoundOver )
    {
     yield return new WaitForSeconds(1.0f);
     
     // Checked again because the actor may have gone inactive during the one-second wait.
     if( actorAtCounterValid() )
     {
      m_ActorAtCounter.Play(Actor.eParams.Happy);
      m_ActorAtCounter.Play(Actor.eParams.Exit);
      m_ActorAtCounter.ParamSet(Actor.eParams.Eat,false);

      m_ActorAtCounter = null;
     }
    }
   }

  }
 }

 /// <summary>
 /// Also clears a stale reference once the actor is inactive, so callers see the counter as free.
 /// </summary>
 bool actorAtCounterValid()
 {
  if( m_ActorAtCounter != null )
  {
   if( m_ActorAtCounter.isActive )
   {
    return true;
   }
   else
   {
    m_ActorAtCounter = null;
   }
  }

  return false;
 }


 void OnSelectionListEvent( SelectionListEvent e )
 {
  switch( e.action )
  {
  case SelectionListEvent.eActions.activation:
   if( actorAtCounterValid() )
   {
    m_ActorAtCounter.Play(Actor.eParams.Cheer);
   }
   break;
  }
 }

 void OnFTUEDimEvent( FTUEDimEvent e )
 {
  m_UndimmedTypes = e.m_UndimmedTypes;
 }

 void OnFTUEDimEnd( FTUEDimEnd e )
 {
  m_UndimmedTypes = null;
 }

 /// <summary>
 /// Runs for one queued order customer: it takes a ticket, builds and dresses the actor, then waits
 /// its turn for the wait area, for its order to go active, and for the counter. It then stays
 /// until the order completes, exits, and advances the queue.
 /// </summary>
 IEnumerator crCustomer( Collectible c )
 {
  int queueNumber = queueAssignNumber;
  queueAssignNumber++;

  // True when no earlier customer is still ahead, so this one goes straight to the counter without
  // the wait area.
  bool skippedWait = (queueNumber == frontQueueNumber);
  
  List<Collectible.sub> subs = c.nextSubs;
  yield return StartCoroutine( crBuildCustomer( subs[0] ) );

  Actor actor = GetNewCustomer();

  // FTUE focusables on the body, its movement and the bubble are tagged Customer, plus
  // FirstCustomer or SecondCustomer for tickets 0 and 1.
  FTUEFocusableRenderer ftueFocus = actor.gameObject.AddComponent<FTUEFocusableRenderer>();
  ftueFocus.m_Types = new List<FTUEFocusable.FTUEDimType>();

  FTUEFocusableMove moveFtueFocus = actor.gameObject.AddComponent<FTUEFocusableMove>();
  moveFtueFocus.m_Types = new List<FTUEFocusable.FTUEDimType>();

  GameObject oCoClone = actor.Attach( m_UICustomerOrder, Body.Attachment.joints.neck_joint, 1.0f, false );
  FTUEFocusable coFtueFocus = oCoClone.AddComponent<FTUEFocusable>();
  coFtueFocus.m_Types = new List<FTUEFocusable.FTUEDimType>();

  UICustomerOrder customerOrder = oCoClone.GetComponent<UICustomerOrder>();

  customerOrder.Setup( c, subs, c.newFirstCustomer, actor );
  // Only the first customer's bubble receives newFirstCustomer.
  c.newFirstCustomer = false;

  ftueFocus.m_Types.Add(FTUEFocusable.FTUEDimType.Customer);
  coFtueFocus.m_Types.Add( FTUEFocusable.FTUEDimType.Customer );
  moveFtueFocus.m_Types.Add(FTUEFocusable.FTUEDimType.Customer);

  if( queueNumber == 0 )
  {
   ftueFocus.m_Types.Add(FTUEFocusable.FTUEDimType.FirstCustomer);
   coFtueFocus.m_Types.Add(FTUEFocusable.FTUEDimType.FirstCustomer);
   moveFtueFocus.m_Types.Add(FTUEFocusable.FTUEDimType.FirstCustomer);
  }

  if( queueNumber == 1 )
  {
   ftueFocus.m_Types.Add( FTUEFocusable.FTUEDimType.SecondCustomer );
   coFtueFocus.m_Types.Add( FTUEFocusable.FTUEDimType.SecondCustomer );
   moveFtueFocus.m_Types.Add(FTUEFocusable.FTUEDimType.SecondCustomer);
  }

  if( null != m_UndimmedTypes )
  {
   FTUEDimEvent resend = new FTUEDimEvent( m_UndimmedTypes, false );
   ftueFocus.OnFTUEDimEvent( resend );
   coFtueFocus.OnFTUEDimEvent( resend );
   moveFtueFocus.OnFTUEDimEvent(resend);
  }

  
  actor.PopProp();
  // The bubble moves to the torso joint, and UIOrderTorsoFollow keeps it tracking the neck.
  actor.Attach( oCoClone.transform, Body.Attachment.joints.torso_joint, false );
  oCoClone.transform.localRotation = Quaternion.identity;

  UIOrderTorsoFollow followScript = oCoClone.AddComponent<UIOrderTorsoFollow>();
  followScript.Setup( actor.GetAnchor(Body.Attachment.joints.neck_joint) );

  // Holds until this ticket is admitted to the wait area.
  while( middleQueueNumber != queueNumber )
  {
   yield return null;
  }

  if( !skippedWait )
  {
   actor.Play( Actor.eParams.WalkToWait );

  }

  // nextSubs changes once this order becomes the active one.
  while( c.nextSubs == subs )
  {
    yield return null;
  }

  float fStartTime = Time.time;

  while( queueNumber != frontQueueNumber )
  {
   yield return null;
  }

  


  MakeDoggyBag();

  // Removed so cheers no longer trigger the customer who is ordering.
  m_ReactionActors.Remove(actor);
  m_ActorOrdering = actor;

  actor.Play( Actor.eParams.WalkToCounter );

  // Example: after skipping the wait, with an offset of 2, a delay of 1 and 0.5 s already spent
  // waiting, this waits 2.5 s before admitting the next ticket.
  yield return new WaitForSeconds( (skippedWait ? m_SkipToCounterOffset : 0.0f) + m_AfterCustomerLeavesWaitAreaDelay - (Time.time - fStartTime) );
  
  middleQueueNumber++;

  // Waits while this order is still active and has parts left, playing Impatient each time the
  // flag is set.
  while( c.activeSubs == subs && c.activeSubs.Count > 0 )
  {
   if( m_bImpatient )
   {
    m_bImpatient = false;
    actor.Play( Actor.eParams.Impatient );
   }

   yield return null;
  }

  if ( actor.isInFtueState )
  {
   actor.transform.localPosition -= new Vector3( 0, 0, 1 );
   actor.isInFtueState = false;
  }
  ZEventSystem.Raise( new CustomerServedEvent() );
  actor.Play( Actor.eParams.Happy );
  actor.Play( Actor.eParams.Exit );

  // Removes the focusables so the leaving customer no longer takes part in FTUE dimming.
  GameObject.Destroy(ftueFocus);
  GameObject.Destroy(coFtueFocus);
  GameObject.Destroy(moveFtueFocus);

  yield return new WaitForSeconds( m_BubbleDisappearAfterOrderDelay );

  if( oCoClone != null )
  {
   StartCoroutine( customerOrder.DestroyWhenAble() );
   ZDestroy.Destroy( oCoClone.gameObject );
  }
  
  yield return new WaitForSeconds( Mathf.Max(m_NextCustomerWalksToCounterDelay - m_BubbleDisappearAfterOrderDelay,0) );
  
  // Lets the next ticket walk to the counter.
  frontQueueNumber++;

  yield return new WaitForSeconds(2.0f);

  // Only other-customer-type prefabs are destroyed here.
  if( actor.customerType != CustomerTypes.None )
  {
   ZDestroy.Destroy(actor.gameObject);
  }
 }


 void OnCollectibleUpdateEvent( CollectibleUpdateEvent e )
 {
  if( e.collectible.isCustomer )
  {
   switch( e.action )
   {
   case CollectibleUpdateEvent.eAction.queued:
    StartCoroutine( crCustomer(e.collectible) );
    break;
   case CollectibleUpdateEvent.eAction.moveNoProgress:
    if( e.collectible.movesActive >= m_MovesTilImpatient )
    {
     m_bImpatient = true;
    }
    break;
   }
  }

  // Example: 12 collected at the end of the previous move and 15 now gives an increase of 3.
  int nIncreaseOverPrevMove = e.collectible.collected - m_CollectiblesCollectedAtEndOfMove;

  if( Puzzle.get.puzzleLevelGameRes.m_AttaboySettings.EnoughCollectiblesForCheer( e.collectible.requirement.m_Type, nIncreaseOverPrevMove ) )
  {
   PlayCheer();
  }
 }

 void OnPuzzleMoveCompleteEvent( PuzzleMoveCompleteEvent e )
 {
  m_CheerPlayed = false;
  List<Collectible> collectibles = Puzzle.get.puzzleLevelData.collectibleManager.collectibles;
  // Only the first collectible's count is kept as the baseline.
  m_CollectiblesCollectedAtEndOfMove = collectibles.Count > 0 ? collectibles[0].collected : 0;
 }

 void PlayCheer()
 {
  // Allows at most one cheer per move, reset in OnPuzzleMoveCompleteEvent.
  if( !m_CheerPlayed )
  {
   m_CheerPlayed = true;

   foreach (Actor reactionActor in GetReactionActors())
   {
    reactionActor.ParamSetTrigger(Actor.eParams.ReactionCheer);
   }

   ZEventSystem.Raise( new ChefRequestAnimEvent( Chef.eParams.ReactionCheer ) );

   ObjectiveCharacter.get.DoCheer();
  }
 }

 void OnDestroyBlockEvent( DestroyBlockEvent e )
 {
  int nMinDestroyedForReaction = Puzzle.get.puzzleLevelGameRes.m_AttaboySettings.m_CascadeCount;
  // The attaboy threshold comes from the level's attaboy settings.
  if( e.cascadeCount >= nMinDestroyedForReaction )
  {
   PlayAttaboy();
  }
 }

 void OnCounterPropUpdateEvent( CounterPropUpdateEvent e )
 {
  if( actorAtCounterValid() )
  {
   // EatCount mirrors the prop count, and Eat is turned off when the counter is empty.
   m_ActorAtCounter.ParamSet( Actor.eParams.EatCount, e.itemCount );

   if( e.itemCount > 0 )
   {
    m_ActorAtCounter.Play(Actor.eParams.Eat);
   }
   else
   {
    m_ActorAtCounter.ParamSet(Actor.eParams.Eat, false);
   }
  }
 }

 public void SendCustomer(GameObject customer)
 {
  // Sent customers are used only when the active collectible type is not CustomerOrder.
  if (Game.Get.GetActiveCollectibleType() != PuzzleLevel.CollectibleRequirement.CTypes.CustomerOrder)
  {
   StartCoroutine(crSendCustomer(customer));
  }
 }

 IEnumerator crSendCustomer(GameObject customer)
 {
  customer.transform.parent = Environment.get.m_CustomerAnchor;

  BodyBase oBodyBase = customer.GetComponent<BodyBase>();
  oBodyBase.Anchor( Environment.get.m_CustomerAnchor );

  Actor oNewActor = oBodyBase.GetComponent<Actor>();


  FriendBuilder.SetupControllerForActor( oNewActor, Actor.eParams.WalkToCounter );

  // Waits until no other send is running and the ambient counter slot is free.
  while( m_CustomerBeintSent || actorAtCounterValid() )
  {
   yield return null;
  } 


  m_CustomerBeintSent = true;

  // Pushed and popped right away, so it passes through GetNewCustomer and raises
  // CustomerEnterEvent.
  m_NewCustomers.Add( oNewActor );

  var actor = GetNewCustomer();
  MakeDoggyBag();


  actor.Play( Actor.eParams.PathFollowCustomer );

  yield return new WaitForSeconds(3.5f);

  // Clearing the flag after 3.5 s lets ambient customers and other sends resume before this object
  // is destroyed 4 s later.
  m_CustomerBeintSent = false;

  //close enough to being done, make sure the counter, when enabled has enough room for other customers
  yield return new WaitForSeconds(4.0f);

  ZDestroy.Destroy( customer );
 }

 void PlayAttaboy()
 {
  // An attaboy needs remaining per-game quota, an untimed level, more than one move left and no
  // reaction currently showing.
  if( m_NumAttaboysPlayedThisGame < Puzzle.get.puzzleLevelGameRes.m_AttaboySettings.m_MaxPerGame )
  {
   Puzzle p = Puzzle.get;
   if( p != null && !p.puzzleLevelData.isTimed && p.movesEvent != null && p.movesEvent.movesLeft > 1 && m_ReactionPrefabs != null && m_ReactionPrefabs.Count > 0 && m_pCurrentReaction == null )
   {
    int nRandIndex = UnityEngine.Random.Range(0, m_ReactionPrefabs.Count);

    if( m_ReactionPrefabs[nRandIndex] != null )
    {
     m_pCurrentReaction = Prefabber.Build( m_ReactionPrefabs[nRandIndex] );
     m_NumAttaboysPlayedThisGame++;
     m_fCurrentReactionTime = 0.0f;
    }
   }
  }
 }


 void DoAmbientReappearance( GameObject ambientObject )
 {
  Actor oActor          = ambientObject.GetComponent<Actor>();

  // Transform.Translate defaults to local space, so the offset follows the actor's orientation.
  ambientObject.transform.Translate( m_AmbientReappearOffset );

  oActor.Play( Actor.eParams.AmbientReappear );
 }

 void OnRareAmbientRequestEvent( RareAmbientRequestEvent e )
 {
  switch( e.state )
  {
  case RareAmbientRequestEvent.eStates.Hamburglar:
   // Only the Hamburglar state builds anything; other states are ignored.
   Prefabber.Build( pfHamburglar, Environment.get.m_CustomerAnchor, true );
   break;
  default:
   break;
  }

 }

 void TryRareEvent(int piecesRemoved)
 {
  // Example: with 31 pieces removed, more than 30, a roll of 0.3 below 0.5 fires the event; a
  // failed roll is never retried by this instance.
  if( !m_bRareEventTriggeredThisSession && !m_bRareEventAttempted && piecesRemoved > m_RareEventPieceCountBeforeCheck)
  {
   m_bRareEventAttempted = true;

   if( UnityEngine.Random.Range(0.0f,1.0f) < m_RareEventPercentage )
   {
    m_bRareEventTriggeredThisSession = true;
    m_bRareEventInProgress = true;
    ZEventSystem.Raise(new RareAmbientRequestEvent( RareAmbientRequestEvent.eStates.Hamburglar ) );
   }
  }
 }

 void MakeDoggyBag()
 {
  ZEventSystem.Raise( new ChefRequestAnimEvent( Chef.eParams.PlaceDoggyBag, pfDoggyBag ) );
 }
}
