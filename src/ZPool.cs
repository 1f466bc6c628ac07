using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A pool of copies of one prefab under a parent transform. Get hands out a waiting copy (making
/// one when none waits); a copy comes back through ZPooledGameObject.deactivate.
/// </summary>
public class ZPool
{
	public static readonly Vector3 OffScreen = new Vector3(-10000.0f, -10000.0f, 0.0f);

	public GameObject m_prefab;
	public Transform m_tParent;
	public string name;
	public bool hideOffScreen { get; private set; }

	private List<ZPooledGameObject> m_All = new List<ZPooledGameObject>();
	private List<ZPooledGameObject> m_Available = new List<ZPooledGameObject>();

	/// <summary>
	/// For pools whose subclass sets up its prefab and then calls make(n).
	/// </summary>
	public ZPool(Transform tParent)
	{
		m_tParent = tParent;
	}

	public ZPool(GameObject prefab, Transform tParent, int nPrebuild = 0, bool bHideOffScreen = false)
		: this(tParent)
	{
		m_prefab = prefab;
		name = prefab != null ? prefab.name : string.Empty;
		hideOffScreen = bHideOffScreen;
		make(nPrebuild);
	}

	/// <summary>
	/// Copies waiting in the pool.
	/// </summary>
	public int available { get { return m_Available.Count; } }
	/// <summary>
	/// Copies handed out.
	/// </summary>
	public int inuse { get { return m_All.Count - m_Available.Count; } }
	public int count { get { return m_All.Count; } }

	public ZPooledGameObject Get()
	{
		// Copies destroyed with something they were parented to are dropped.
		m_Available.RemoveAll(zp => zp == null);
		m_All.RemoveAll(zp => zp == null);
		if (m_Available.Count == 0)
			make(1);
		if (m_Available.Count == 0)
			return null;

		ZPooledGameObject zp = m_Available[m_Available.Count - 1];
		m_Available.RemoveAt(m_Available.Count - 1);
		zp.pooledObjectActive = true;
		zp.activate();
		return zp;
	}

	/// <summary>
	/// The copy Get would hand out next, or null when none waits.
	/// </summary>
	public ZPooledGameObject Peek()
	{
		return m_Available.Count > 0 ? m_Available[m_Available.Count - 1] : null;
	}

	/// <summary>
	/// The first copy the pool made, handed out or not.
	/// </summary>
	public ZPooledGameObject First()
	{
		return m_All.Count > 0 ? m_All[0] : null;
	}

	public void AddAvailable(ZPooledGameObject zp)
	{
		zp.pooledObjectActive = false;
		if (!m_Available.Contains(zp))
			m_Available.Add(zp);
	}

	/// <summary>
	/// Grows the pool to nCount copies, or shrinks it by destroying waiting copies.
	/// </summary>
	public void SetCapacity(int nCount)
	{
		if (m_All.Count < nCount)
		{
			make(nCount - m_All.Count);
			return;
		}
		while (m_All.Count > nCount && m_Available.Count > 0)
		{
			ZPooledGameObject zp = m_Available[m_Available.Count - 1];
			m_Available.RemoveAt(m_Available.Count - 1);
			m_All.Remove(zp);
			if (zp != null)
				Object.Destroy(zp.gameObject);
		}
	}

	/// <summary>
	/// Destroys every copy, handed out or waiting; the pool makes new ones when asked again.
	/// </summary>
	public void DestroyAll()
	{
		foreach (ZPooledGameObject zp in m_All)
		{
			if (zp != null)
				Object.Destroy(zp.gameObject);
		}
		m_All.Clear();
		m_Available.Clear();
	}

	/// <summary>
	/// Makes nCount new copies and puts them in the pool.
	/// </summary>
	protected void make(int nCount)
	{
		for (int i = 0; i < nCount; ++i)
		{
			GameObject go = make();
			if (go == null)
				return;
			ZPooledGameObject zp = go.GetComponent<ZPooledGameObject>();
			if (zp == null)
				zp = go.AddComponent<ZPooledGameObject>();
			zp.pool = this;
			m_All.Add(zp);
			SetupCreated(zp);
			build(zp);
		}
	}

	/// <summary>
	/// Makes one copy of the prefab under the parent.
	/// </summary>
	protected virtual GameObject make()
	{
		if (m_prefab == null)
			return null;
		GameObject go = Object.Instantiate(m_prefab);
		go.name = m_prefab.name;
		if (m_tParent != null)
			go.transform.SetParent(m_tParent, false);
		return go;
	}

	/// <summary>
	/// Called once for each new copy before it is built.
	/// </summary>
	protected virtual void SetupCreated(ZPooledGameObject pNewlyCreated)
	{
	}

	/// <summary>
	/// Places a new copy as the prefab lies under the parent, and puts it in the pool.
	/// </summary>
	protected virtual void build(ZPooledGameObject zp)
	{
		if (m_prefab != null)
		{
			Transform t = zp.transform;
			Transform tPrefab = m_prefab.transform;
			t.localPosition = tPrefab.localPosition;
			t.localRotation = tPrefab.localRotation;
			t.localScale = tPrefab.localScale;
		}
		zp.deactivate();
	}
}
