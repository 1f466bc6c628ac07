using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Builds the player's chef: the equipped outfit's body (or the default one) with the current
/// user's head, the outfit's hat (or the chef hat) and any attachments.
/// </summary>
public class ChefBuilder : MonoBehaviour
{
	public Transform				m_Anchor;				// where to build the chef; this object when empty
	public GameObject				m_ChefBodyPrefab;		// body used when the outfit names none
	public List<Body.Attachment>	m_Attachments = new List<Body.Attachment>();
	public string					m_CutsceneActorID;

	private Chef					m_Chef;
	private string					m_sHeadAccessory;

	public Chef chef { get { return m_Chef; } }

	/// <summary>
	/// Builds in Start unless something built the chef already.
	/// </summary>
	void Start()
	{
		if (m_Chef == null)
		{
			BuildChef();
		}
	}

	/// <summary>
	/// Builds the chef once; bRebuild throws away the chef already built and builds again, so a
	/// changed outfit or head shows.
	/// </summary>
	public void BuildChef(bool bRebuild = false)
	{
		if (m_Chef != null)
		{
			if (!bRebuild)
			{
				return;
			}
			m_Chef.RemoveHead();
			ZDestroy.Destroy(m_Chef.gameObject);
			m_Chef = null;
		}

		if (m_Anchor == null)
		{
			m_Anchor = transform;
		}

		GameObject pfBody = m_ChefBodyPrefab;
		GameObject pfHat = null;
		ChefShopManager.ChefOutfit.Variation variation = ChefShopManager.Get.GetEquippedOutfitVariation(zCurrentUser.instance);
		if (variation != null)
		{
			if (!string.IsNullOrEmpty(variation.m_ChefOutfitPrefabName))
			{
				GameObject pfOutfit = Resources.Load<GameObject>(variation.m_ChefOutfitPrefabName);
				if (pfOutfit != null)
				{
					pfBody = pfOutfit;
				}
			}
			if (!string.IsNullOrEmpty(variation.m_HatPrefabName))
			{
				pfHat = Resources.Load<GameObject>(variation.m_HatPrefabName);
			}
		}

		if (pfBody == null)
		{
			return;
		}

		GameObject goBody = Prefabber.Build(pfBody, m_Anchor, true);
		BodyBase pBodyBase = goBody.GetComponent<BodyBase>();
		if (pBodyBase != null)
		{
			pBodyBase.m_pPrefab = pfBody;
			pBodyBase.Anchor(m_Anchor);
		}

		m_Chef = goBody.GetComponent<Chef>();
		if (m_Chef == null)
		{
			return;
		}

		m_Chef.AttachHead(Game.Get.headPool.GetHeadUser(), true);
		m_Chef.ShowChefHat(true, pfHat);
		m_sHeadAccessory = pfHat != null ? pfHat.name : HeadBase.eHeadAccesories.pf_hat_chef.ToString();

		m_Chef.Attach(m_Attachments);
	}

	/// <summary>
	/// What a cutscene needs to rebuild this chef: the user's head, the body prefab and the hat.
	/// Null when no chef is built.
	/// </summary>
	public CutsceneAnimInfo.ActorInfo CalcCutsceneAnimActorInfo()
	{
		if (m_Chef == null || m_Chef.headBase == null)
		{
			return null;
		}

		CutsceneAnimInfo.ActorInfo pActorInfo = new CutsceneAnimInfo.ActorInfo();
		HeadBase pHead = m_Chef.headBase;
		if (pHead.m_User != null)
		{
			pActorInfo.m_pHeadUserOrPrefab = pHead.m_User;
		}
		else
		{
			pActorInfo.m_pHeadUserOrPrefab = pHead.m_pPrefab;
		}

		BodyBase pBody = m_Chef.GetComponent<BodyBase>();
		if (pBody != null)
		{
			pActorInfo.m_pBodyPrefab = pBody.m_pPrefab;
		}

		pActorInfo.m_sHeadAccessory = m_sHeadAccessory;
		return pActorInfo;
	}
}
