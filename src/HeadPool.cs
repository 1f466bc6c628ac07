using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hands out heads: the player's own, the users that play the story characters, friends with a
/// photo and the premade guest heads. Each face has its own HeadBase.Pool; pools are made the
/// first time a face is asked for.
/// </summary>
public class HeadPool
{
	private List<HeadBase.Pool> m_GuestPools;
	private Dictionary<string, HeadBase.Pool> m_UserPools = new Dictionary<string, HeadBase.Pool>();
	private Dictionary<CharacterType, HeadBase.Pool> m_CharacterPools = new Dictionary<CharacterType, HeadBase.Pool>();

	/// <summary>
	/// A head for a body of the given gender (nuetral takes any): the forced user's head when
	/// sForceLocalID names one, otherwise the face least used for this purpose among friends with
	/// a photo and the guest heads, ties broken at random.
	/// </summary>
	public HeadBase GetHead(eGender type, string sForceLocalID, HeadUse use)
	{
		HeadBase.Pool pool = null;
		if (!string.IsNullOrEmpty(sForceLocalID))
		{
			zUser pUser = zUserManager.instance.getUser(sForceLocalID);
			if (pUser != null)
			{
				pool = GetUserPool(pUser);
			}
		}

		if (pool == null)
		{
			pool = PickPool(type, use);
		}
		return Take(pool, use);
	}

	/// <summary>
	/// A head showing the current player.
	/// </summary>
	public HeadBase GetHeadUser()
	{
		return Take(GetUserPool(zCurrentUser.instance), HeadUse.defaultUse);
	}

	/// <summary>
	/// The head of the user who plays the character (the player for the Chef); null when nobody
	/// has been met for it yet.
	/// </summary>
	public HeadBase GetCharacterHead(CharacterType eType)
	{
		if (eType == CharacterType.Chef)
		{
			return GetHeadUser();
		}

		HeadBase.Pool pool;
		if (!m_CharacterPools.TryGetValue(eType, out pool))
		{
			zUser pUser = FindCharacterUser(eType);
			if (pUser == null)
			{
				return null;
			}
			pool = new HeadBase.Pool(pUser, 1);
			m_CharacterPools[eType] = pool;
		}
		return Take(pool, HeadUse.defaultUse);
	}

	/// <summary>
	/// Makes pUser the face of the story character: saved on the user (and the user's Facebook id
	/// under the character, so one friend plays one character), with a fresh pool showing the
	/// user's current face.
	/// </summary>
	public void AddCutsceneCharacterHead(zUser pUser, CharacterType eType)
	{
		pUser.setString("CutsceneCharacterType", CharacterRes.GetCharacterStringFromType(eType));
		LocalSaveData.setString(CharacterRes.GetFacebookIDSaveDataKeyForType(eType),
			pUser.getString(zUser.data.FacebookId, "None", UserDataStore.LocalAndServer));

		m_CharacterPools[eType] = new HeadBase.Pool(pUser, 1);
	}

	zUser FindCharacterUser(CharacterType eType)
	{
		foreach (zUser pFriend in zCurrentUser.instance.getLocalFriends())
		{
			string sType = pFriend.getString("CutsceneCharacterType", "None", UserDataStore.LocalAndServer);
			if (sType != "None" && CharacterRes.GetCharacterTypeFromString(sType) == eType)
			{
				return pFriend;
			}
		}
		return null;
	}

	HeadBase.Pool GetUserPool(zUser pUser)
	{
		HeadBase.Pool pool;
		if (!m_UserPools.TryGetValue(pUser.localID, out pool))
		{
			pool = new HeadBase.Pool(pUser, 1);
			m_UserPools[pUser.localID] = pool;
		}
		return pool;
	}

	List<HeadBase.Pool> GetGuestPools()
	{
		if (m_GuestPools == null)
		{
			m_GuestPools = new List<HeadBase.Pool>();
			foreach (ChefGuestHeads.GuestHead head in ChefGuestHeads.Get.m_GuestHeads)
			{
				GameObject pf = Prefabber.LoadGameObject(head.m_ResourceName);
				if (pf != null)
				{
					m_GuestPools.Add(new HeadBase.Pool(pf, 1));
				}
			}
		}
		return m_GuestPools;
	}

	HeadBase.Pool PickPool(eGender type, HeadUse use)
	{
		List<HeadBase.Pool> candidates = new List<HeadBase.Pool>(GetGuestPools());
		foreach (zUser pFriend in zCurrentUser.instance.getLocalFriends())
		{
			// Friends who play a story character keep to that part.
			if (zFriendFlixUser.isHeadTextureReadyForUse(pFriend) &&
				pFriend.getString("CutsceneCharacterType", "None", UserDataStore.LocalAndServer) == "None")
			{
				candidates.Add(GetUserPool(pFriend));
			}
		}

		List<HeadBase.Pool> best = new List<HeadBase.Pool>();
		int nLowest = int.MaxValue;
		foreach (HeadBase.Pool pool in candidates)
		{
			if (type != eGender.nuetral && pool.gender != eGender.nuetral && pool.gender != type)
			{
				continue;
			}

			int nInUse = pool.inUse[use];
			if (nInUse < nLowest)
			{
				nLowest = nInUse;
				best.Clear();
			}
			if (nInUse == nLowest)
			{
				best.Add(pool);
			}
		}

		if (best.Count == 0)
		{
			// No face of that gender: any face will do.
			return AIUtils.RandomElement(candidates);
		}
		return AIUtils.RandomElement(best);
	}

	static HeadBase Take(HeadBase.Pool pool, HeadUse use)
	{
		if (pool == null)
		{
			return null;
		}

		HeadBase pHead = (HeadBase)pool.Get();
		if (pHead != null)
		{
			pHead.use = use;
			pool.inUse[use]++;
		}
		return pHead;
	}
}
