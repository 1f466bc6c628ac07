using System;
using UnityEngine;

/// <summary>
/// The pooled part of a character body; it sits beside the Actor on the body's root and knows the
/// body's gender and the prefab it was built from.
/// </summary>
public class BodyBase : ZPooledGameObject
{
	/// <summary>
	/// One pool per body prefab. Generic bodies carry CharacterType.None; a story character's own
	/// body carries that character.
	/// </summary>
	public class Pool : ZPool
	{
		public CharacterType m_CharacterType { get; private set; }

		public Pool(GameObject prefab, Transform tParent, int nCount, CharacterType eCharacterType)
			: base(prefab, tParent, nCount)
		{
			m_CharacterType = eCharacterType;
		}

		protected override void SetupCreated(ZPooledGameObject pNewlyCreated)
		{
			BodyBase pBody = pNewlyCreated as BodyBase;
			if (pBody != null)
			{
				pBody.m_pPrefab = m_prefab;
			}
		}
	}

	public eGender m_Type;

	[NonSerialized]
	public GameObject m_pPrefab = null;

	/// <summary>
	/// Stands the body on the anchor: parented there at its origin, unrotated, on its layer; the
	/// body keeps its own scale.
	/// </summary>
	public void Anchor(Transform tAnchor)
	{
		transform.SetParent(tAnchor, false);
		transform.localPosition = Vector3.zero;
		transform.localRotation = Quaternion.identity;
		NGUITools.SetLayer(gameObject, tAnchor.gameObject.layer);
	}
}
