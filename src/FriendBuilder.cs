/*
 * Builds a character body under an anchor transform, attaches a head, hat and attachments, assigns
 * an animator controller and starts its first animation. BuildFriend runs from Start unless
 * m_BuildImmediately is off or a body already exists. It takes its actor from, in order: a forced
 * argument, a cutscene character type, a local friend's headshot, a default head prefab, or a body
 * chosen by use or asset name. Controllers come from a static table that is loaded once from the
 * ControllerMappings resource and shared by every instance. Child renderers stay hidden for two
 * frames after building, and OnDisable restores them and removes the render-queue overrides this
 * component added.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//-----------------------------------------------------------------
/// <summary>
/// Builds the friend body in AFD chef head and applies anm state
/// </summary>
public class FriendBuilder : MonoBehaviour
{
	/// <summary>
	/// Only Local changes behaviour in BuildFriend, where it looks up a local friend by
	/// m_ForceLocalFriendIndex; Auto skips that headshot lookup.
	/// </summary>
	public enum FriendType
	{
		Auto,
		Local
	}

	/// <summary>
	/// When true, BuildFriend sets the animator parameters and plays m_State right after the
	/// controller is assigned.
	/// </summary>
	public bool m_PlayStartAnimImmediately = true;

	public Transform m_Anchor;					//where to build friend underneath
	public Actor.eParams m_State;				//state the friend should be in
	/// <summary>
	/// If set, this controller is used instead of the one mapped to m_State.
	/// </summary>
	public RuntimeAnimatorController m_SpecifyController;
	public bool m_ApplyRootMotion;
	/// <summary>
	/// Written into the Counter animator parameter by SetAnimParameters; FriendsStatsScreen also
	/// reads it back as the slot index of the selected friend.
	/// </summary>
	public int m_Counter;						//counter for the index into state
	public string m_FriendID;					//provided in friendBuilder for main ChefHeadFriend scene
	/// <summary>
	/// When non-empty and a cutscene anim info is current, BuildFriend registers this actor's head,
	/// body and hat under this ID.
	/// </summary>
	public string m_CutsceneActorID;
	public List<Body.Attachment> m_Attachments;	//attachments for chef and hat
	public string m_SpecifyBodyAssetName;       // if you need to specify the body asset name
	/// <summary>
	/// BuildFriend resets this to None if the character resources report the type as unavailable,
	/// so a random body is used instead.
	/// </summary>
	public CharacterType m_CutsceneCharacterType;    

	public HeadUse intendedUse;
	/// <summary>
	/// Applied to all three axes of the head's local scale after hats are set up; 0 leaves the
	/// scale as built.
	/// </summary>
	[Tooltip("Set 0 for default.")]
	public float m_HeadScale;
	/// <summary>
	/// Negates the head's x scale after any m_HeadScale is applied, which mirrors the head.
	/// </summary>
	public bool m_HeadFlipX;


	/// <summary>
	/// random picks a hat that matches the body through MatchHatWithBody, and none strips every
	/// accessory; see SetupHats.
	/// </summary>
	public HeadBase.eHeadAccesories m_HeadAccessory = HeadBase.eHeadAccesories.random;	//hat for the chef head

	/// <summary>
	/// Set only at the end of BuildFriend; Start checks it so the friend is not built twice.
	/// </summary>
	Body m_Body;

	public FriendType m_FriendType = FriendType.Auto;

	public GameObject m_SpecificDefaultHeadPrefab;			// if entered, once friend picture has downloaded, destroy the default head replaced by the friend's downloaded face.
	/// <summary>
	/// Head object from buildAndAttachHead or RebuildHead. When it is set, scale and flip apply to
	/// it instead of actor.headBase, and RebuildHead destroys it before building a new one.
	/// </summary>
	public GameObject m_BuiltDefaultHead;
    /// <summary>
    /// Hat name recorded by SetupHats (null when no hat matched) and copied into the cutscene actor
    /// info.
    /// </summary>
    private string m_sHeadAccessory;

    /// <summary>
    /// One inspector-editable animator parameter. The value is stored as a float for all three
    /// lists and is cast to int, or compared with zero for bool, in SetAnimParameters.
    /// </summary>
    [Serializable]
	public class ActorAnimatorParam
	{
		public Actor.eParams parameter;
		public float value;

		public ActorAnimatorParam(Actor.eParams param, float val)
		{
			parameter = param;
			value = val;
		}
	}


	/// <summary>
	/// Pushed to the animator each time PlayStartAnim runs, in the order int, bool, float.
	/// </summary>
	public List<ActorAnimatorParam> m_IntAnimatorParams;
	public List<ActorAnimatorParam> m_BoolAnimatorParams;
	public List<ActorAnimatorParam> m_FloatAnimatorParams;

	/// <summary>
	/// Any value above 0 makes BuildFriend add RenderQueueOverride components that use this queue.
	/// </summary>
	public int m_GeoRenderQueue = 0;
	/// <summary>
	/// Renderers hidden by crDelayVisibility; kept so OnDisable can re-enable them if the component
	/// is disabled during the delay.
	/// </summary>
	Renderer[] m_DisabledRenderers = null;
	List<RenderQueueOverride> m_OverrideScripts;

	#region State to Controller

	/// <summary>
	/// Filled lazily by InitControllerDictionary; null means the mappings have not been loaded yet.
	/// </summary>
	static Dictionary<Actor.eParams, RuntimeAnimatorController> ControllerDictionary;
	static RuntimeAnimatorController DefaultAnimatorController;
	static RuntimeAnimatorController InactiveAnimatorController;
	static RuntimeAnimatorController SimpleAnimatorController;

	#endregion


	#region Properties
	public Body body { get { return m_Body; } }
	public bool m_BuildImmediately = true;
	
	/// <summary>
	/// Starts at -1; passed to getLocalFriend when m_FriendType is Local.
	/// </summary>
	private int localForceLocalFriendIndex = -1;
	public int m_ForceLocalFriendIndex { get { return localForceLocalFriendIndex; } set { localForceLocalFriendIndex = value; } }
	/// <summary>
	/// Assigned during BuildFriend; m_Body receives the same actor only at the end of that method.
	/// </summary>
	public Actor actor { get; private set; } //just an accessor for m_Body
	#endregion
	
	#region MonoBehaviour
	void Start()
	{
		// Let Gallery handle friend creation instead
		if (m_BuildImmediately && m_Body == null)
		{
			BuildFriend();
		}
	}
	#endregion

	#region Build & setup
	//---------------------------------------------------------
	public void BuildFriend(Actor pForceSpecificActor = null)
	{
		//Check to see if incoming character type is available in this project (without triggering a load just yet)
		if ((m_CutsceneCharacterType != CharacterType.None) && !CharacterRes.Get.IsAvailable(m_CutsceneCharacterType))
		{
			m_CutsceneCharacterType = CharacterType.None;		//clear it then, and just use random
		}

		// Without an anchor the body is built under this object.
		if (m_Anchor == null)
		{
			m_Anchor = this.transform;
		}
		BodyPool poolBody = Game.Get.bodyPool;

		//Use the provided actor, otherwise just grab whatever is thre
		if (pForceSpecificActor != null)
		{
			// A forced actor skips every pool lookup below.
			actor = pForceSpecificActor;
		}
        else if (m_CutsceneCharacterType != CharacterType.None)
        {
            // If this yields null, the fallback chain below still runs.
            actor = poolBody.GetBody(m_Anchor, m_CutsceneCharacterType, this.intendedUse);
        }

        // Fallback chain: a Local friend whose head texture is ready supplies a user ID; with no
        // such ID, a default head prefab (if set) is built and attached; otherwise a body is taken
        // from the pool by intended use or by asset name.
        if ( actor == null )
		{
			//look for if the user had a custom headshot set
			string sUserIDForCustomHeadshot = null;
			GameObject customHeadShotOrBlank = null;
			switch ( m_FriendType )
			{
			case FriendType.Local:
				zUser tmpFriend = zCurrentUser.instance.getLocalFriend(m_ForceLocalFriendIndex);

				if (zFriendFlixUser.isHeadTextureReadyForUse(tmpFriend))
				{
					sUserIDForCustomHeadshot = tmpFriend.localID;
				}
				break;
			}

			//If there is no avatar headshot, get default headshot
			if ( sUserIDForCustomHeadshot == null && m_SpecificDefaultHeadPrefab != null )
			{
				customHeadShotOrBlank = m_SpecificDefaultHeadPrefab;
			}

			//Grab the desired bodyasset
			if (customHeadShotOrBlank != null)
			{
                // Both branches differ only in passing null or m_SpecifyBodyAssetName as the body
                // asset.
                if( string.IsNullOrEmpty(m_SpecifyBodyAssetName))
                {
                    actor = poolBody.buildAndAttachHead(m_Anchor, customHeadShotOrBlank, out m_BuiltDefaultHead, sUserIDForCustomHeadshot, null);
                }
                else
                {
                    actor = poolBody.buildAndAttachHead(m_Anchor, customHeadShotOrBlank, out m_BuiltDefaultHead, sUserIDForCustomHeadshot, m_SpecifyBodyAssetName);
                }
                
			}
            
            else if( string.IsNullOrEmpty(m_SpecifyBodyAssetName))
			{
                // GetCharacterHead is null here unless a cutscene type is set and the character
                // lookup above returned no actor.
                actor = poolBody.GetBody(m_Anchor, intendedUse, eGender.nuetral, sUserIDForCustomHeadshot, GetCharacterHead());
			}
			else
			{
                actor = poolBody.GetBody(m_Anchor, m_SpecifyBodyAssetName, intendedUse, (GameObject)null, (HeadBase)null);
			}
		}

		// Must run after the actor exists, because it walks the actor's transforms and the head's
		// accessory point.
		if (m_GeoRenderQueue > 0)
		{
			AddGeometryRenderQueueOverride();
		}

		//Apply the controller
		if (m_SpecifyController != null)
		{
			SetupControllerForActor(actor, m_SpecifyController);
		}
		else
		{
			SetupControllerForActor(actor, m_State);
		}

		if (m_ApplyRootMotion)
		{
			actor.ApplyRootMotion(true);
		}

		actor.friendID = m_FriendID;

		//Check if this friend should play intro anim
		if (m_PlayStartAnimImmediately)
		{
			// The controller is already assigned at this point, so the parameters set by
			// PlayStartAnim reach the right animator controller.
			PlayStartAnim();
		}

		//Attachments
		actor.Attach(m_Attachments);

		//Setup hats
		SetupHats();

		// delay visbility to make sure we don't render in a bad state, as lots of systems need a frame to initialize
		// before we show the characters
		StartCoroutine(crDelayVisibility());

		if (!string.IsNullOrEmpty(m_CutsceneActorID) && Game.Get.m_pCurrentCutsceneAnimInfo != null)
		{
			var pActorInfo = CalcCutsceneAnimActorInfo();
			if (pActorInfo != null) 
			{
				Game.Get.m_pCurrentCutsceneAnimInfo.AddActorInfo(m_CutsceneActorID, pActorInfo);
			}
		}

		// do scale here after body has hat and everything.
		HeadBase headBase = actor.headBase;
		// A built default head replaces actor.headBase as the target for scale and flip.
		if(m_BuiltDefaultHead != null)
		{
			headBase = m_BuiltDefaultHead.GetComponent<HeadBase>();
		}
        // Example: m_HeadScale 1.5 gives a scale of (1.5, 1.5, 1.5); with m_HeadFlipX also set, it
        // becomes (-1.5, 1.5, 1.5).
        if (m_HeadScale != 0)
        {
            headBase.transform.localScale = new Vector3(m_HeadScale, m_HeadScale, m_HeadScale);
        }
        if( m_HeadFlipX)
        {
            Vector3 tempScale = headBase.transform.localScale;
            tempScale.x = tempScale.x * -1;
            headBase.transform.localScale = tempScale;
        }

		// Assigned last; the body property and the guard in Start both read this field.
		m_Body = actor;
	}

    /// <summary>
    /// Strips all head accessories, then looks up the hat mapped to the body prefab's name and adds
    /// it with a chance of m_HatPercentage out of 100. For example, with 30 a Random.value of 0.25
    /// gives 25 &lt; 30, so the hat is added. Returns the hat name, or null when there is no body
    /// prefab, no mapping, or the roll fails.
    /// </summary>
    public static string MatchHatWithBody(Actor actor)
    {
        actor.headBase.RemoveAllAccessaries();

        // match the hat to the body      
        BodyBase chefBody = actor.GetComponent<BodyBase>();
        if (chefBody != null && chefBody.m_pPrefab != null)
        {
            string sHat = ChefGuestHeads.Get.GetHat(chefBody.m_pPrefab.name);
            if (sHat != null && UnityEngine.Random.value * 100f < ChefGuestHeads.Get.m_HatPercentage)
            {
                actor.headBase.AddAccessary(sHat);
                return sHat;
            }
        }

        return null;
    }

    /// <summary>
    /// Null without a cutscene character type; otherwise the head pool supplies that character's
    /// head.
    /// </summary>
    public HeadBase GetCharacterHead()
    {
        if ((this.m_CutsceneCharacterType == CharacterType.None))
        {
            return null;
        }
        return Game.Get.headPool.GetCharacterHead(this.m_CutsceneCharacterType);
    }

	/// <summary>
	/// Returns null when the actor has no head. The head entry prefers the head's user over its
	/// prefab, the body prefab stays unset if there is no BodyBase, and the hat is whatever
	/// SetupHats last recorded.
	/// </summary>
	public CutsceneAnimInfo.ActorInfo CalcCutsceneAnimActorInfo()
	{
		HeadBase pHead = actor.headBase;
		if (pHead == null)
		{
			return null;
		}

		CutsceneAnimInfo.ActorInfo pActorInfo = new CutsceneAnimInfo.ActorInfo();

        // head
        if (pHead.m_User != null)
        {
            pActorInfo.m_pHeadUserOrPrefab = pHead.m_User;
        }
        else
        {
            pActorInfo.m_pHeadUserOrPrefab = pHead.m_pPrefab;
        }

        // body
        BodyBase pBody = actor.gameObject.GetComponent<BodyBase>();
		if (pBody != null)
		{
			pActorInfo.m_pBodyPrefab = pBody.m_pPrefab;
		}

		// hat
		pActorInfo.m_sHeadAccessory = m_sHeadAccessory;

		return pActorInfo;
	}

	/// <summary>
	/// The first matching rule wins. none strips accessories. cutscene_character with a type set
	/// shows that character's hat. Otherwise, only when the head's user has no equipped outfit
	/// variation and no cutscene type is set, random matches a hat to the body, and any other value
	/// is set with pf_hat_chef as the second argument. In all remaining cases the head and
	/// m_sHeadAccessory are left unchanged.
	/// </summary>
	void SetupHats()
	{
		if( m_HeadAccessory == HeadBase.eHeadAccesories.none)
		{
			actor.headBase.RemoveAllAccessaries();
		}
		else if(m_HeadAccessory == HeadBase.eHeadAccesories.cutscene_character && m_CutsceneCharacterType != CharacterType.None)
		{
			actor.headBase.ShowCutsceneCharacterHat(m_CutsceneCharacterType);
		}
		else if (ChefShopManager.Get.GetEquippedOutfitVariation(actor.headBase.m_User) == null && m_CutsceneCharacterType == CharacterType.None)
		{
            if (m_HeadAccessory == HeadBase.eHeadAccesories.random)
            {
				m_sHeadAccessory = MatchHatWithBody(actor);
            }
            else
            {
                m_sHeadAccessory = actor.headBase.SetAccessary(m_HeadAccessory, HeadBase.eHeadAccesories.pf_hat_chef);
            }
		}
	}

	/// <summary>
	/// Replaces the head with a base head set up for pUser. It destroys any previously built head,
	/// builds the base head prefab under this transform, attaches it to the actor, reapplies hats,
	/// and records the new head in m_BuiltDefaultHead. Does nothing and returns null before a
	/// build.
	/// </summary>
	public GameObject RebuildHead(zUser pUser)
	{
		if (actor != null)
		{
			if (m_BuiltDefaultHead != null)
			{
				ZDestroy.Destroy(m_BuiltDefaultHead, 0.0f, true);
				m_BuiltDefaultHead = null;
			}
			GameObject pNewUserHeadObj = Prefabber.Build(Game.Get.m_PFBaseHead, transform, true, false);
			UserHead pUserHead = pNewUserHeadObj.GetComponentInChildren<UserHead>();
			pUserHead.setup(pUser);
			HeadBase pHeadBase = pUserHead.m_HeadBase;
			pHeadBase.m_User = pUser;
			actor.AttachHead(pHeadBase, true);
			SetupHats();
			m_BuiltDefaultHead = actor.headBase.gameObject;
			return m_BuiltDefaultHead;
		}
		return null;
	}


	//----------------------------------------------------------
	//NOTE: Add any other anim state play stuff in here
	public void PlayStartAnim()
	{
		// Parameters are set first so the state being played reads the current Counter and list
		// values.
		SetAnimParameters();
		actor.Play(m_State);
	}


	/// <summary>
	/// Subscribes to animator events, and replays the start animation if an active actor was
	/// already built before this enable.
	/// </summary>
	void OnEnable()
	{
		ZEventSystem.AddListener<AnimatorEvent>(OnAnimatorEvent);

		//if this FriendBuilder was built before this component was enabled
		if (actor != null && actor.isActive)
		{
			PlayStartAnim();
		}
	}

	/// <summary>
	/// Removes the render-queue overrides and re-shows any renderers that the visibility coroutine
	/// left hidden when it was cut off by disabling.
	/// </summary>
	void OnDisable()
	{
		ZEventSystem.RemoveListener<AnimatorEvent>(OnAnimatorEvent);

		RemoveGeometryRenderQueueOverride();
		SetRenderersEnabled(m_DisabledRenderers, true);
		m_DisabledRenderers = null;
	}

	/// <summary>
	/// A Kill animator event destroys the game object carried by the event, with no delay.
	/// </summary>
	void OnAnimatorEvent(AnimatorEvent e)
	{
		switch (e.animatorEvent)
		{
		case "Kill":
			ZDestroy.Destroy(e.gameObject, 0.0f, true);
			break;
		}
		
	}

	/// <summary>
	/// Hides every child renderer present at build time for two frames so the body's systems can
	/// initialize before it is drawn.
	/// </summary>
	IEnumerator crDelayVisibility()
	{
		m_DisabledRenderers = GetComponentsInChildren<Renderer>();
		SetRenderersEnabled(m_DisabledRenderers, false);
		yield return null;

		//- give the body a chance to initialize its animator first.
		yield return null;

		SetRenderersEnabled(m_DisabledRenderers, true);
		m_DisabledRenderers = null;
	}

	/// <summary>
	/// Skips a null array and destroyed renderers.
	/// </summary>
	void SetRenderersEnabled(Renderer[] renderers, bool enableRenderer)
	{
		if (renderers != null)
		{
			foreach (Renderer r in renderers)
			{
				if (r != null)
				{
					r.enabled = enableRenderer;
				}
			}
		}
	}

	/// <summary>
	/// Adds an override to every child transform named geo, plus one to the head's active accessory
	/// point. All of them use m_GeoRenderQueue and update child renderers, and the list is
	/// recreated on each call.
	/// </summary>
	void AddGeometryRenderQueueOverride()
	{
		m_OverrideScripts = new List<RenderQueueOverride>();

		Transform[] actorTransforms = actor.transform.GetComponentsInChildren<Transform>();
		for (int i = 0; i < actorTransforms.Length; ++i)
		{
			Transform trans = actorTransforms[i];
			if (trans.name == "geo")
			{
				RenderQueueOverride ro = trans.gameObject.AddComponent<RenderQueueOverride>();
				ro.m_RenderQueue = m_GeoRenderQueue;
				ro.m_UpdateChildRenderers = true;
				m_OverrideScripts.Add(ro);
			}
		}

		{
			RenderQueueOverride ro = actor.headBase.m_ActiveAccessoryPoint.gameObject.AddComponent<RenderQueueOverride>();
			ro.m_RenderQueue = m_GeoRenderQueue;
			ro.m_UpdateChildRenderers = true;
			m_OverrideScripts.Add(ro);
		}
	}

	/// <summary>
	/// Destroys the overrides from the last build; the list itself is kept.
	/// </summary>
	void RemoveGeometryRenderQueueOverride()
	{
		if (m_OverrideScripts != null)
		{
			foreach (RenderQueueOverride ro in m_OverrideScripts)
			{
				if (ro != null)
				{
					UnityEngine.Object.Destroy(ro);
				}
			}
		}
	}

	//enable the body's animator, kicking off the friend's initial animation
	// OR - set trigger for respawn if already active
	public void RestartAnim()
	{
		// Does nothing before a build.
		if (actor != null)
		{
			PlayStartAnim();
			actor.ParamSetTrigger(Actor.eParams.TriggerRespawn);
		}
	}

	void SetAnimParameters()
	{
		//Set the action index so it can play whatever animation is appropriate
		actor.ParamSet(Actor.eParams.Counter, m_Counter);

		foreach (ActorAnimatorParam param in m_IntAnimatorParams)
		{
			// Float values are truncated, so 2.9 becomes 2.
			actor.ParamSet(param.parameter, (int)param.value);
		}
		foreach (ActorAnimatorParam param in m_BoolAnimatorParams)
		{
			// Any non-zero value counts as true.
			actor.ParamSet(param.parameter, param.value != 0);
		}
		foreach (ActorAnimatorParam param in m_FloatAnimatorParams)
		{
			actor.ParamSet(param.parameter, (float)param.value);
		}
	}

	/// <summary>
	/// States with no mapping fall back to the default controller.
	/// </summary>
	public static RuntimeAnimatorController GetControllerForState(Actor.eParams state)
	{
		if (ControllerDictionary == null)
		{
			InitControllerDictionary();
		}

		RuntimeAnimatorController controller;
		if (!ControllerDictionary.TryGetValue(state, out controller))
		{
			controller = DefaultAnimatorController;
		}

		return controller;
	}

	/// <summary>
	/// Loads the ControllerMappings asset and flattens each mapping's state list into one
	/// dictionary; a state listed twice makes Add throw.
	/// </summary>
	static void InitControllerDictionary()
	{
		ControllerMappings mappings = (ControllerMappings)Resources.Load("ControllerMappings");

		ControllerDictionary = new Dictionary<Actor.eParams, RuntimeAnimatorController>();
		DefaultAnimatorController   = mappings.m_DefaultController;
		InactiveAnimatorController  = mappings.m_InactiveController;
		SimpleAnimatorController    = mappings.m_SimpleController;

		foreach (ControllerMapping mapping in mappings.m_ControllerMappings)
		{
			foreach (Actor.eParams state in mapping.m_States)
			{
				ControllerDictionary.Add(state, mapping.m_Controller);
			}
		}

	}

	public static void SetupControllerForActor(Actor actor, Actor.eParams state)
	{
		RuntimeAnimatorController controller = GetControllerForState(state);
		SetupControllerForActor(actor, controller);
	}

	/// <summary>
	/// Initializes the static table first so the static default controllers exist. The actor must
	/// have both an Animator and a MecanimEventEmitter, and both receive the same controller.
	/// </summary>
	public static void SetupControllerForActor(Actor actor, RuntimeAnimatorController controller, bool force = false)
	{
		if (ControllerDictionary == null)
		{
			InitControllerDictionary();
		}

		Animator animator = actor.GetComponent<Animator>();
		animator.runtimeAnimatorController = controller;

		// event emitter
		MecanimEventEmitter eventEmitter = actor.GetComponent<MecanimEventEmitter>();
		eventEmitter.SetController(controller);
	}

	public static void SetDefaultControllerForActor(Actor actor)
	{
		// Each of these three helpers loads the mappings before reading its static controller
		// field.
		if (ControllerDictionary == null) InitControllerDictionary();
		SetupControllerForActor(actor, DefaultAnimatorController);
	}

	public static void SetInactiveControllerForActor(Actor actor)
	{
		if (ControllerDictionary == null) InitControllerDictionary();
		SetupControllerForActor(actor, InactiveAnimatorController, true);
	}

	public static void SetSimpleControllerForActor(Actor actor)
	{
		if (ControllerDictionary == null) InitControllerDictionary();
		SetupControllerForActor(actor, SimpleAnimatorController);
	}

	#endregion
}
