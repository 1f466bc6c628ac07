using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The premade guest heads a player or friend can wear instead of a photo, the hats that suit
/// each body, and lookups of a story character's body and hats.
/// </summary>
public class ChefGuestHeads : SimpleRes<ChefGuestHeads>
{
	[Serializable]
	public class GuestHead
	{
		public string m_Name;				// saved as a user's "GuestHeadName"
		public string m_ResourceName;		// head prefab ('@' for an asset bundle)
	}

	[Serializable]
	public class BodyHats
	{
		public string m_BodyName;			// body prefab name
		public List<string> m_Hats;			// hats under CharHeadWear/ that suit it
	}

	public List<GuestHead> m_GuestHeads;
	public List<BodyHats> m_BodyHats;

	/// <summary>
	/// Chance in percent that a random body gets its matching hat.
	/// </summary>
	public float m_HatPercentage = 50.0f;

	public new static ChefGuestHeads Get
	{
		get
		{
			if (instance == null)
			{
				LoadInstance("CharacterStuff/ChefGuestHeads");
			}
			return instance;
		}
	}

	/// <summary>
	/// The head prefab for a guest head name, looked up among the guest heads and then the story
	/// characters' default heads; null for an unknown name.
	/// </summary>
	public string GetGuestHeadResource(string sName)
	{
		if (string.IsNullOrEmpty(sName))
		{
			return null;
		}

		foreach (GuestHead head in m_GuestHeads)
		{
			if (head.m_Name == sName)
			{
				return head.m_ResourceName;
			}
		}

		foreach (CharacterRes.Character character in CharacterRes.Get.m_Characters)
		{
			if (character.m_DefaultHead != null && character.m_DefaultHead.m_Name == sName)
			{
				return character.m_DefaultHead.m_ResourceName;
			}
		}
		return null;
	}

	/// <summary>
	/// The hat a story character wears: one for a photo face, another on its default head. Null
	/// when the character isn't available.
	/// </summary>
	public string GetCharacterHat(CharacterType eType, bool bHeadTextureIsReady)
	{
		CharacterRes.Character character = CharacterRes.Get.GetCharacter(eType);
		if (character == null)
		{
			return null;
		}
		return bHeadTextureIsReady ? character.m_HatResourceForPhoto : character.m_HatResourceForDefaultHead;
	}

	/// <summary>
	/// The story character's own body asset; empty when it has none or isn't available.
	/// </summary>
	public string GetCharacterBodyResource(CharacterType eType)
	{
		CharacterRes.Character character = CharacterRes.Get.GetCharacter(eType);
		if (character == null || character.m_BodyResource == null)
		{
			return string.Empty;
		}
		return character.m_BodyResource;
	}

	/// <summary>
	/// A random hat that suits the body prefab; null when none is listed for it.
	/// </summary>
	public string GetHat(string sBodyName)
	{
		foreach (BodyHats bodyHats in m_BodyHats)
		{
			if (bodyHats.m_BodyName == sBodyName)
			{
				return AIUtils.RandomElement(bodyHats.m_Hats);
			}
		}
		return null;
	}
}
