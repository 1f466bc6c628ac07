using System;
using UnityEngine;
using System.Collections.Generic;

public class HeadBase : ZPooledGameObject
{
	[Serializable]
	public class HatOverrides
	{
		public string		m_Hat;
		public Transform	m_AccessoryPoint;
	}

	[Serializable]
	public enum eHeadAccesories
	{
		none,
		random,

		pf_hat_chef = 4,
		cutscene_character,		//Don't put anything here! - The HeadBase should check if we're a cutscene character and act appropriately
	};

	private const float			fRandomHatPercentage	= 0.2f;

	public eGender						m_Type;

	public Transform					m_TAccessories;

	public List<HatOverrides>			m_HatSpecificOverrides;

	//actual heads and meshes	
	public zUser						m_User;
	public Color                        m_SkinColor = Color.black;
	public Color                        m_SkinOutlineColor = Color.black;

	public HeadUse			use { get; set; }

	public bool				m_HatOverridesActive { get; set; }
	public Transform		m_ActiveAccessoryPoint { get; set; }

	[NonSerialized]
	public GameObject		m_pPrefab = null;


	void Awake()
	{
		userHead = GetComponentInChildren<UserHead>();
		m_ActiveAccessoryPoint = m_TAccessories;
		m_HatOverridesActive = true;

	}

	/// <summary>
	/// Clears all hats, then adds the character's hat, if any, chosen according to whether the
	/// user's head texture is ready.
	/// </summary>
	public void ShowCutsceneCharacterHat(CharacterType eType)
	{
		RemoveAllAccessaries();
		bool headTextureIsReady = zFriendFlixUser.isHeadTextureReadyForUse(m_User);
		string cutsceneHat = ChefGuestHeads.Get.GetCharacterHat(eType, headTextureIsReady);
		if (cutsceneHat != null && cutsceneHat != string.Empty)
		{
			GameObject pf = Prefabber.LoadGameObject(cutsceneHat);
			if (pf != null)
			{
				AddAccessary(pf);
			}
		}
	}

	/// <summary>
	/// Sets the accessary. Removes any other accessaries that are already being displayed.
	/// </summary>
	/// <returns>The name of the accessary added.</returns>
	/// <param name="eAccessary">E accessary.</param>
	/// <param name="eAccessaryToExcludeFromRandomList">Prevents an accessary from being seleced from a random selection.</param>
	public String SetAccessary(eHeadAccesories eAccessary, eHeadAccesories removeFromRandomList = eHeadAccesories.none)
	{
		RemoveAllAccessaries();
		return AddAccessary(eAccessary, removeFromRandomList);
	}



	/// <summary>
	/// Adds a hat accessary
	/// </summary>
	/// <returns>The name of the accessary added.</returns>
	/// <param name="eAccessary">E accessary.</param>
	/// <param name="eAccessaryToExcludeFromRandomList">Prevents an accessary from being seleced from a random selection.</param>
	public string AddAccessary(eHeadAccesories eAccessary, eHeadAccesories eAccessaryToExcludeFromRandomList = eHeadAccesories.none)
	{
		string sAccessary = null;
		
		switch (eAccessary)
		{
		case eHeadAccesories.none:
		case eHeadAccesories.cutscene_character:
			sAccessary = null;
			break;
		default:
			sAccessary = eAccessary.ToString();
			break;
		}
		
		if (!string.IsNullOrEmpty(sAccessary))
			AddAccessary(sAccessary);

		return sAccessary;
	}

	/// <summary>
	/// Adds a hat accessary
	/// </summary>
	/// <param name="strAssetName">String asset name.</param>
	public void AddAccessary(string sAssetName)
	{
		var pObject = Resources.Load("CharHeadWear/" + sAssetName) as GameObject;

		if (pObject != null)
			AddAccessary(pObject);
	}


	/// <summary>
	/// Update the Active the accesory point based on the override.
	/// </summary>
	public void SetActiveAccessoryPoint(GameObject accessory)
	{
		bool foundOverride = false;
		if (m_HatOverridesActive)
		{
			foreach(var hatOverride in m_HatSpecificOverrides)
			{
				if (accessory.name.Contains(hatOverride.m_Hat) && m_ActiveAccessoryPoint != hatOverride.m_AccessoryPoint)
				{
					m_ActiveAccessoryPoint = hatOverride.m_AccessoryPoint;
					foundOverride = true;
					break;
				}
			}
		}
		if (!foundOverride)
		{
			m_ActiveAccessoryPoint = m_TAccessories;
		}
	}
	
	public void AddAccessary(GameObject pf)
	{
		SetActiveAccessoryPoint(pf);
		var pfAccessary = Prefabber.Build(pf, m_ActiveAccessoryPoint, true);
		NGUITools.SetLayer(pfAccessary, gameObject.layer);
	}

	/// <summary>
	/// Only children of the current point are destroyed, so hats left under an earlier override
	/// point stay in place. Afterwards the point resets to the default.
	/// </summary>
	public void RemoveAllAccessaries()
	{
		if (m_ActiveAccessoryPoint != null)
		{
			foreach (Transform child in m_ActiveAccessoryPoint)
			{
				if(child != null)
					ZDestroy.Destroy(child.gameObject);
			}
		}

		m_ActiveAccessoryPoint = m_TAccessories;
	}



	/// <summary>
	/// Anchor the character to the Transform
	/// </summary>
	/// <param name="tAnchor">T anchor.</param>
	/// <param name="fScale">F scale.</param>
	public void Anchor(Transform tAnchor, float fScale)
	{
		transform.parent = tAnchor;
		transform.localScale = Vector3.one * fScale;
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		NGUITools.SetLayer(gameObject, tAnchor.gameObject.layer);			
	}

	public void SetHeadScale(float fHeadScale)
	{
		transform.localScale = Vector3.one * fHeadScale;
	}
	
	// Start UserHead
	public UserHead userHead { get; private set; }
	public bool isUserHead {
		get { return userHead != null; }
	}
	//End UserHead


	public bool hasAccessory
	{
		get { return m_ActiveAccessoryPoint.childCount > 0; }
	}


	//TURDBUG-736 handles the case after where get stolen (the inUse count wasn't updated properly when this happened )
	public override void deactivate ()
	{
		if((pool as Pool).dontCount)
			(pool as Pool).dontCount = false;
		else
		{
			(pool as Pool).inUse[use]--;
			if((pool as Pool).inUse[use] < 0)
				(pool as Pool).inUse[use] = 0;
		}
		base.deactivate ();
	}

	public class Pool : ZPool
	{
		public Dictionary<HeadUse, int>				inUse;
		public bool									dontCount;

		private object								m_head;
		public bool isUserHead {get { return m_head is zUser; }}
		public zUser user { get { return isUserHead ? (zUser)m_head : null; } }

		public GameObject							m_pPrefab	{ get; private set; }
		public eGender								gender		{ get; private set; }

		/// <summary>
		/// Every HeadUse starts at 0 uses. A zUser head uses the base head prefab, and a GameObject
		/// head is its own prefab. Gender comes from the first pooled head, and stays neutral if
		/// there is none.
		/// </summary>
		public Pool(object head, int nCount) : base (Game.Get.tBodiesAndHeads)
		{
			inUse = new Dictionary<HeadUse, int>();
			foreach(HeadUse	u in Enum.GetValues(typeof(HeadUse)))
				inUse[u] = 0;
			
			m_head = head;
			
			if (isUserHead)
				m_pPrefab = Game.Get.m_PFBaseHead;
			else if (m_head is GameObject)
				m_pPrefab = (GameObject)m_head;
			
			gender = eGender.nuetral;
			
			make(nCount);
			
			HeadBase hb = (HeadBase)Peek();
			if (hb != null)
			{
				gender = hb.m_Type;
			}
		}
		
		/// <summary>
		/// Sets dontCount so the deactivation of a freshly built head does not lower the in-use
		/// counts.
		/// </summary>
		protected override GameObject make()
		{
			dontCount = true;
			GameObject		pGO = null;
			UserHead uh = null;
			
			if (m_head is zUser)
			{
				pGO = Prefabber.Build(m_pPrefab, m_tParent, true);
				uh = pGO.GetComponentInChildren<UserHead>();
				uh.setup((zUser)m_head);
			}
			else
			{
				pGO = Prefabber.Build(m_pPrefab, m_tParent, true);
			}
			
			NGUITools.SetLayer(pGO, m_tParent.gameObject.layer);
			pGO.SetActive(false);
			name = pGO.name;

			return pGO;
		}
		
		protected override void SetupCreated(ZPooledGameObject pNewlyCreated)
		{
			HeadBase pHead = (HeadBase)pNewlyCreated;
			if (pHead != null)
			{
				pHead.m_pPrefab = m_pPrefab;
			}
		}
		
		public GameObject	forceMake()	{ return make(); }
	}
}
