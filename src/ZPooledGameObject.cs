using UnityEngine;

/// <summary>
/// An object that a ZPool hands out and takes back. activate runs when the pool hands it out,
/// deactivate returns it to its pool (ZDestroy.Destroy calls it for pooled objects).
/// </summary>
public class ZPooledGameObject : MonoBehaviour
{
	/// <summary>
	/// The pool that made this object; null for an object placed or built outside a pool.
	/// </summary>
	public ZPool pool { get; set; }

	/// <summary>
	/// True while handed out by its pool, false while waiting in it.
	/// </summary>
	public bool pooledObjectActive { get; set; }

	/// <summary>
	/// Gives the object back to its pool (destroys it when it has none).
	/// </summary>
	public void ReturnToPool()
	{
		ZDestroy.Destroy(gameObject);
	}

	public virtual void activate()
	{
		gameObject.SetActive(true);
	}

	/// <summary>
	/// The object goes back under its pool's parent; a pool that hides off screen keeps it active
	/// and parks it far away.
	/// </summary>
	public virtual void deactivate()
	{
		if (pool != null && pool.m_tParent != null && transform.parent != pool.m_tParent)
			transform.SetParent(pool.m_tParent, false);
		if (pool != null && pool.hideOffScreen)
			transform.position = ZPool.OffScreen;
		else
			gameObject.SetActive(false);

		if (pool != null)
			pool.AddAvailable(this);
	}
}
