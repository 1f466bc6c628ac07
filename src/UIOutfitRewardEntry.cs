/*
 * One row of the outfit reward grid. When the outfit is not owned, setup dims the labels, the
 * sprites of outfit-specific objects and their material colours to m_LockedAlpha (80/255, about
 * 0.31). It shows the objects listed for the outfit's product identifier and hides the rest, and
 * for an owned outfit it anchors the user's head at the marker wearing the first loadable hat.
 * disableHead hides that marker.
 */
using UnityEngine;
using System.Collections.Generic;

public class UIOutfitRewardEntry : MonoBehaviour
{
	[System.Serializable]
	public class Item
	{
		public string m_OutfitID;
		public List<GameObject> m_OutfitSpecificObjects;
	}

	public UIPanel m_Panel;
	public UILabel m_OutfitName;
	public UILabel m_OutfitBonusQuantity;
	public UILabel m_PlusSign;
	public GameObject m_Checkmark;
	public Transform m_HeadMarker;
	public List<Item> m_Items;
	public float m_LockedAlpha = 80.0f / 255.0f;

	public void setup(ChefShopManager.ChefOutfit outfit, bool bOwned) 
	{
		if (m_OutfitName != null &&
			m_OutfitBonusQuantity != null)
		{
			m_OutfitName.alpha = !bOwned ? m_LockedAlpha : 1.0f;
			m_OutfitBonusQuantity.alpha = !bOwned ? m_LockedAlpha : 1.0f;
			m_PlusSign.alpha = !bOwned ? m_LockedAlpha : 1.0f;
		}

		UIGlobal.setActiveSafe(m_Checkmark, bOwned);
		UIGlobal.setLabelTextSafe(m_OutfitBonusQuantity, outfit.m_DailyBonus.ToString());
		UIGlobal.setLabelTextSafe(m_OutfitName, UIGlobal.Localize(new string[] { outfit.m_DisplayName }));

		List<GameObject> pObjectsToShow = new List<GameObject>();
		// All hiding happens before any showing, so an object listed under both a matching and a
		// non-matching item ends up active.
		foreach (Item item in m_Items)
		{
			bool bIsCorrectOutfit = outfit.m_CoinProductIdentifier == item.m_OutfitID;
			if (bIsCorrectOutfit)
			{
				pObjectsToShow.AddRange(item.m_OutfitSpecificObjects);
			}
			else
			{
				foreach (GameObject pObjectToHide in item.m_OutfitSpecificObjects)
				{
					UIGlobal.setActiveSafe(pObjectToHide, false);
				}
			}
		}

		foreach (GameObject pObjectToActivate in pObjectsToShow)
		{
			UIGlobal.setActiveSafe(pObjectToActivate, true);
			
			// Modify sprites to have inactive alpha if outfit is not owned.
			UISprite pSprite = pObjectToActivate.GetComponentInChildren<UISprite>();
			if (pSprite != null)
			{
				pSprite.alpha = !bOwned ? m_LockedAlpha : 1.0f;
			}
			MeshRenderer[] pMeshRenderers = pObjectToActivate.GetComponentsInChildren<MeshRenderer>();
			if (pMeshRenderers != null)
			{
				foreach (MeshRenderer oMeshRenderer in pMeshRenderers)
				{
					// Reading materials gives the renderer its own material instances, so the
					// alpha change does not reach the shared material assets. Only materials with
					// a _Color property are touched.
					foreach (Material oMaterial in oMeshRenderer.materials)
					{
						if (oMaterial.HasProperty("_Color"))
						{
							Color pMaterialColor = oMaterial.color;
							pMaterialColor.a = !bOwned ? m_LockedAlpha : 1.0f;
							oMaterial.color = pMaterialColor;
						}
					}
				}
			}
		}

		if (m_HeadMarker != null)
		{
			if (bOwned)
			{
				HeadBase pHead = Game.Get.headPool.GetHeadUser();
				if (pHead != null)
				{
					pHead.Anchor(m_HeadMarker, 1);
					GameObject pHatPrefab = null;
					// Variations are tried in order: the first with a non-empty name whose prefab
					// loads is used, and existing accessories are removed only when one is found.
					foreach (ChefShopManager.ChefOutfit.Variation pVariation in outfit.m_Variations)
					{
						if(!string.IsNullOrEmpty(pVariation.m_HatPrefabName))
						{
							pHatPrefab = (GameObject)Resources.Load(pVariation.m_HatPrefabName);
							if (pHatPrefab != null)
							{
								break;
							}
						}
					}

					if (pHatPrefab != null)
					{
						pHead.RemoveAllAccessaries();
						pHead.AddAccessary(pHatPrefab);
					}
				}

			}
		}
	}

	public void disableHead()
	{
		if (m_HeadMarker != null)
		{
			UIGlobal.setActiveSafe(m_HeadMarker.gameObject, false);
		}
	}
}
