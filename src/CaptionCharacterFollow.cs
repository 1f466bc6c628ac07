/*
 * Waits until a Body exists under the character builder, then slips a new holder, placed at the
 * body's torso anchor, between this object and its parent, and lets a torso-follow component drive
 * that holder.
 */
using System.Collections;
using UnityEngine;

public class CaptionCharacterFollow : MonoBehaviour
{
	public GameObject m_CharacterBuilder;

	private void Start()
	{
		if (!(m_CharacterBuilder == null))
		{
			StartCoroutine(crAttachToTorso());
		}
	}

	private IEnumerator crAttachToTorso()
	{
		Body body = m_CharacterBuilder.GetComponentInChildren<Body>();
		// Checks once per frame, because the Body may not exist yet when Start runs.
		while (body == null)
		{
			yield return null;
			body = m_CharacterBuilder.GetComponentInChildren<Body>();
		}
		Transform tTorso = body.GetAnchor(Body.Attachment.joints.torso_joint);
		GameObject gameObject = new GameObject("offset_caption_character_follow");
		gameObject.transform.position = tTorso.position;
		gameObject.transform.parent = base.transform.parent;
		base.transform.parent = gameObject.transform;
		UIOrderTorsoFollow uIOrderTorsoFollow = gameObject.AddComponent<UIOrderTorsoFollow>();
		uIOrderTorsoFollow.Setup(tTorso);
	}
}
