/*
 * Lets any code ask actors to play an animation by raising FriendRequestAnimEvent, optionally
 * addressed to one friend ID. Actor builds a lookup from eParams to animator parameters in Awake
 * and listens for that event while enabled. It plays the requested animation when the event has no
 * friend ID or the ID equals its own. Its ParamSet and ParamGet helpers index that lookup by the
 * enum's integer value, so they need Awake to have run and the inherited m_Animator to be set.
 * While enabled it also refreshes a random float parameter every two seconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FriendRequestAnimEvent : ZGameEvent
{
	public Actor.eParams anim
    {
        get;
        private set;
    }

    public string friendID
    {
        get;
        private set;
    }
	
	/// <summary>
	/// A null or empty sFriendID addresses every listening Actor.
	/// </summary>
	public FriendRequestAnimEvent(Actor.eParams eAnim, string sFriendID=null)
    {
        anim = eAnim;
		friendID = sFriendID;
    }
}

/// All characters that visit the board or play the game stem from this class.
public class Actor : Body
{
    /// <summary>
    /// Each member's integer value indexes m_AnimatorParams, so reordering, removing or inserting
    /// members changes the parameter that every later member maps to; the UNUSED entries hold later
    /// members at their current values.
    /// </summary>
    public enum eParams
    {
		Invalid = -1,
        AvatarReady = 0,
        Exit,
        Wait,
        Impatient,
        Happy,
        HammerStart,
        HammerHit,
        BackFlip,
        AmbientWalkInRunOut,
        UNUSED8,
        PullBoardOnFromLeft,
        WalkToAnchorRight,
        Idle,
        PushBoardOnFromLeft,
        Eat,
        WalkToCounter2,
        ReactionCheer1,
        NoRootWalk,
        NoRootRun,
        Cheer,
        PuzzleIntro_PieceGrab, // param used to be "PieceGrab" which collided with old nemisis script
        PuzzleIntro_PiecePlace, // param used to be "PiecePlace" which collided with old nemisis script
        ReactionDance1,
        SignSpinner,
        RunAcrossWaving,
        FoodTruck,
        AmbientReappear,
        BurgerEater,
        EnterCelebrateExit,
        ReactionCheer,
        UNUSED6,
        Somersault,
        SomersaultSlideUnder,
        BusboyRunAcross,
        CollideA, // param used to be "Collide_A" and "Collide A" at some points
        CollideB, // param used to be "Collide_B" and "Collide B" at some points
        HamburglarEnter,
        WalkDropWalk,
        BoardEntryFootDrop,
        WinWand,
        LoseWand,
		WalkToCounter,
        WalkToWait,
        Respawn,
        Random,
        AmbientToGoPickup,
        WinStarShoot,
        UNUSED3,
        MapLoopWalkInRunOut,
        MapLoopRunAcrossWaving,
        OnScreen,
        BoardOn,
        WinBigStar,
        UNUSED1,
		UNUSED2,
        WinStarSpike,
        WinStarCowboy,
        Win2starEat,
        LoseFall,
        WinSkateboardJump,
        ConstructionHammer,
        InsideIce,
        PushLoop,
        Clap,
        LocalPhotoCheer,
        ReactionWave,
        Jackhammer,
        EatCount,
        Hit,
		UNUSED4,
        Touched,
        HouseHat,
        WinFoodExplosion,
        WalkAcrossLeft,
        RickshawPull,
        Cancel,
        MapLoopCarryLarge,
        Counter,
        PathFollowCustomer,
        Shake,
        MapLoopHarvest,
        LoseThrowFood,
        PuzzleIntro_Inflate,
        NewFriendIntro,
        UNUSED7,
        ChapterIntro,
        ChapterMid,
        ChapterOutro,
        Version,
        Chapter,
        UNUSED9,
        UNUSED10,
		PhotoBoothIn,
		PrepareExit,
		PhotoBoothOut,
		PullLoop,
		SitOnStar,
		WinStarBackflip,
		BackHandspringLoop,
		MixerStart,
		MixerMix,
		WinBassistRock,
		TriggerRespawn,
		TriggerLocalPhotoPose,
		DoubleSpatulaStart,
        CrowdSurf,
        Ballet,
		CircusKick,
        DuckWalk,
		StarRun,
		MJDance,
		Cutscene2,
		BoulderSmash,
		GuitarSmash,
		WreckingBallWin,
		WreckingBallLose,
		OutOfMoves,
    }
	
    private List<int> m_AnimatorParams;
	private CustomerTypes m_CustomerType;

	public string friendID
	{
		get;
		set;
	}

	/// <summary>
	/// True only when the component is enabled, its GameObject is active in the hierarchy and, if
	/// it carries ZPooledGameObject, that pooled object is marked active.
	/// </summary>
	public bool isActive
	{
		get
		{
			if(this.enabled && this.gameObject != null && this.gameObject.activeInHierarchy)
			{
				ZPooledGameObject pooled = this.gameObject.GetComponent<ZPooledGameObject>();
				return pooled==null || pooled.pooledObjectActive;
			}
			return false;
		}
	}

    protected override void Awake()
    {
        base.Awake();
        // Fills the lookup that Play and every ParamSet and ParamGet call index; Play skips while
        // it is null, but the other helpers do not check it.
        m_AnimatorParams = AIUtils.ConstructAnimatorParamsLookupFromEnum<eParams>();
    }
	
	protected override void OnEnable()
    {
        base.OnEnable();
        // send anim messages to everyone
        ZEventSystem.AddListener<FriendRequestAnimEvent>(OnFriendRequestAnimEvent);
        // Calls RandomValueUpdater by name immediately and then every 2 seconds, so renaming that
        // method breaks this call.
        InvokeRepeating("RandomValueUpdater", 0.0f, 2.0f);
    }
		
	protected override void OnDisable()
    {
        base.OnDisable();
        ZEventSystem.RemoveListener<FriendRequestAnimEvent>(OnFriendRequestAnimEvent);
    }

    /// <summary>
    /// Events without a friend ID reach every actor; otherwise only the actor whose friendID equals
    /// the event's ID plays.
    /// </summary>
    void OnFriendRequestAnimEvent(FriendRequestAnimEvent e)
    {
		if(string.IsNullOrEmpty(e.friendID) || e.friendID == friendID)
		{
			Play(e.anim);
		}
    }

    public bool isInFtueState { get; set; }
    public CustomerTypes customerType
	{
		get
		{
			return m_CustomerType;
		}
		set
		{
			m_CustomerType = value;
		}
	}
	
    /// <summary>
    /// Sets the parameter as a bool to true and never clears it; does nothing while the animator or
    /// the lookup is missing.
    /// </summary>
    public void Play(eParams play)
    {
        if (m_Animator != null && m_AnimatorParams != null)
        {
            m_Animator.SetBool(m_AnimatorParams[(int)play], true);
        }
    }

    public void ParamSet(eParams param, bool bValue)
    {
        m_Animator.SetBool(m_AnimatorParams[(int)param], bValue);
    }

    public void ParamSet(eParams param, int nValue)
    {
        m_Animator.SetInteger(m_AnimatorParams[(int)param], nValue);
    }

    /// <summary>
    /// Sets an integer parameter and clears it to 0 after 0.2 seconds, so transitions see the value
    /// only briefly; if the object is deactivated first, the coroutine stops and the value stays
    /// set.
    /// </summary>
    public void ParamSetReset(eParams param, int nValue)
    {
        m_Animator.SetInteger(m_AnimatorParams[(int)param], nValue);
        StartCoroutine(IntReset(param));
    }
    
    IEnumerator IntReset(eParams param)
    {
        yield return new WaitForSeconds(0.2f);
        m_Animator.SetInteger(m_AnimatorParams[(int)param], 0); 
    }

    public void ParamSet(eParams param, float fValue)
    {
        m_Animator.SetFloat(m_AnimatorParams[(int)param], fValue);
    }

    public void ParamSetTrigger(eParams param)
    {
        m_Animator.SetTrigger(m_AnimatorParams[(int)param]);
    }

    public bool ParamGetBool(eParams param)
    {
        return m_Animator.GetBool(m_AnimatorParams[(int)param]);
    }

    public int ParamGetInt(eParams param)
    {
        return m_Animator.GetInteger(m_AnimatorParams[(int)param]);
    }

    public float ParamGetFloat(eParams param)
    {
        return m_Animator.GetFloat(m_AnimatorParams[(int)param]);
    }

    /// <summary>
    /// Writes a value from 0 to 1 into the Random float parameter, skipping while no controller is
    /// assigned.
    /// </summary>
    void RandomValueUpdater()
    {
        if (m_Animator.runtimeAnimatorController != null)
        {
            ParamSet(eParams.Random, UnityEngine.Random.Range(0.0f, 1.0f));
        }
    }
	
    //Reset the animator to prepare for character to respawn
	//Use to reset characters who use animation events
	//Resets the animbody and FriendBuilder states
	public void ResetControllerAndEvents()
	{
		ResetMecanimEvents();
		FriendBuilder.SetInactiveControllerForActor(this);
	}
}
