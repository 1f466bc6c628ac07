using UnityEngine;

/// <summary>
/// Asks UIGlobal to tween a value of an object from one vector to another over a time; setter
/// (e.g. TransformLocalPosition) applies each step. done turns true at the end.
/// </summary>
public class ZTweenerEvent : ZGameEvent
{
	public delegate void Setter(GameObject go, Vector3 v);

	public static readonly Setter TransformLocalPosition = (go, v) => go.transform.localPosition = v;
	public static readonly Setter TransformLocalScale = (go, v) => go.transform.localScale = v;

	public ZTweenerEvent(GameObject goTarget, float fTime, Setter fnSetter, Vector3 vFrom, Vector3 vTo)
	{
		go = goTarget;
		time = fTime;
		setter = fnSetter;
		from = vFrom;
		to = vTo;
	}

	public GameObject go { get; private set; }
	public float time { get; private set; }
	public Setter setter { get; private set; }
	public Vector3 from { get; private set; }
	public Vector3 to { get; private set; }
	public bool done { get; set; }
}
