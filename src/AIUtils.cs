using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Small list, maths, enum and resource helpers shared by the characters, the board and the UI.
/// </summary>
public static class AIUtils
{
	private static readonly DateTime ms_UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	#region Lists

	/// <summary>
	/// Shuffles the list in place (Fisher-Yates) and returns it.
	/// </summary>
	public static IList<T> Shuffle<T>(this IList<T> list)
	{
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			T tmp = list[i];
			list[i] = list[j];
			list[j] = tmp;
		}
		return list;
	}

	/// <summary>
	/// Removes and returns the first item; default when the list is empty.
	/// </summary>
	public static T PopFirst<T>(this IList<T> list)
	{
		if (list.Count == 0)
		{
			return default(T);
		}
		T item = list[0];
		list.RemoveAt(0);
		return item;
	}

	/// <summary>
	/// Removes and returns the last item; default when the list is empty.
	/// </summary>
	public static T PopLast<T>(this IList<T> list)
	{
		if (list.Count == 0)
		{
			return default(T);
		}
		T item = list[list.Count - 1];
		list.RemoveAt(list.Count - 1);
		return item;
	}

	/// <summary>
	/// The items in a random order (the source is left as it is).
	/// </summary>
	public static IEnumerable<T> EShuffle<T>(this IEnumerable<T> items)
	{
		return new List<T>(items).Shuffle();
	}

	/// <summary>
	/// first, then the other items without it.
	/// </summary>
	public static IEnumerable<T> BeginWith<T>(this IEnumerable<T> items, T first)
	{
		yield return first;
		EqualityComparer<T> comparer = EqualityComparer<T>.Default;
		foreach (T item in items)
		{
			if (!comparer.Equals(item, first))
			{
				yield return item;
			}
		}
	}

	/// <summary>
	/// The item at nIndex, or def when nIndex is outside the list.
	/// </summary>
	public static T TryGet<T>(this IList<T> list, int nIndex, T def)
	{
		return (list != null && nIndex >= 0 && nIndex < list.Count) ? list[nIndex] : def;
	}

	/// <summary>
	/// The item nBack places from the end (0 is the last); default when out of range.
	/// </summary>
	public static T Last<T>(this IList<T> list, int nBack)
	{
		return list.TryGet(list.Count - 1 - nBack, default(T));
	}

	/// <summary>
	/// Removes every item that matches; returns how many went.
	/// </summary>
	public static int RemoveItemsWhere<T>(this ICollection<T> items, Func<T, bool> match)
	{
		List<T> doomed = new List<T>();
		foreach (T item in items)
		{
			if (match(item))
			{
				doomed.Add(item);
			}
		}
		foreach (T item in doomed)
		{
			items.Remove(item);
		}
		return doomed.Count;
	}

	/// <summary>
	/// The items followed by one more.
	/// </summary>
	public static IEnumerable<T> Add<T>(IEnumerable<T> items, T item)
	{
		foreach (T t in items)
		{
			yield return t;
		}
		yield return item;
	}

	/// <summary>
	/// The last item, or default when the list is empty.
	/// </summary>
	public static T Last<T>(IList<T> list)
	{
		return list.Count > 0 ? list[list.Count - 1] : default(T);
	}

	/// <summary>
	/// The item at nIndex clamped into the list, e.g. index 5 of a 3-item list gives the last
	/// item; default when the list is empty.
	/// </summary>
	public static T Clamp<T>(IList<T> list, int nIndex)
	{
		if (list == null || list.Count == 0)
		{
			return default(T);
		}
		return list[Mathf.Clamp(nIndex, 0, list.Count - 1)];
	}

	/// <summary>
	/// A random item, or default when the list is empty.
	/// </summary>
	public static T RandomElement<T>(IList<T> list)
	{
		if (list == null || list.Count == 0)
		{
			return default(T);
		}
		return list[UnityEngine.Random.Range(0, list.Count)];
	}

	/// <summary>
	/// Picks an item with probability proportional to its weight; items of weight 0 or less are
	/// never picked. Default when nothing has weight.
	/// </summary>
	public static T GetWeightedRandom<T>(IEnumerable<T> items, Func<T, float> weight)
	{
		float fTotal = 0.0f;
		foreach (T item in items)
		{
			fTotal += Mathf.Max(0.0f, weight(item));
		}
		if (fTotal <= 0.0f)
		{
			return default(T);
		}

		float fPick = UnityEngine.Random.Range(0.0f, fTotal);
		T last = default(T);
		foreach (T item in items)
		{
			float w = weight(item);
			if (w <= 0.0f)
			{
				continue;
			}
			last = item;
			if (fPick < w)
			{
				return item;
			}
			fPick -= w;
		}
		// Rounding can leave a sliver past the end; it belongs to the last weighted item.
		return last;
	}

	public static V GetOrDefault<K, V>(IDictionary<K, V> dictionary, K key)
	{
		V value;
		if (dictionary != null && key != null && dictionary.TryGetValue(key, out value))
		{
			return value;
		}
		return default(V);
	}

	#endregion

	#region Maths

	public static float Square(this float f)
	{
		return f * f;
	}

	/// <summary>
	/// Inclusive on both ends.
	/// </summary>
	public static bool InRange(this int n, int nMin, int nMax)
	{
		return n >= nMin && n <= nMax;
	}

	/// <summary>
	/// True when both components lie inside the box from vMin to vMax, edges included.
	/// </summary>
	public static bool InRange(this Vector2 v, Vector2 vMin, Vector2 vMax)
	{
		return v.x >= vMin.x && v.x <= vMax.x && v.y >= vMin.y && v.y <= vMax.y;
	}

	public static Vector2 Inverse(this Vector2 v)
	{
		return new Vector2(1.0f / v.x, 1.0f / v.y);
	}

	public static Vector2 DividedBy(this Vector2 a, Vector2 b)
	{
		return new Vector2(a.x / b.x, a.y / b.y);
	}

	public static Vector3 Inverse(this Vector3 v)
	{
		return new Vector3(1.0f / v.x, 1.0f / v.y, 1.0f / v.z);
	}

	/// <summary>
	/// Where f lies between fStart (0) and fEnd (1); not clamped, so callers can tell when the
	/// end has been passed.
	/// </summary>
	public static float Ratio(float f, float fStart, float fEnd)
	{
		if (fEnd == fStart)
		{
			return f >= fEnd ? 1.0f : 0.0f;
		}
		return (f - fStart) / (fEnd - fStart);
	}

	/// <summary>
	/// Wraps f into the range fMin..fMax, e.g. an angle of -6.2 into -PI..PI gives about 0.08.
	/// </summary>
	public static float Wrap(float f, float fMin, float fMax)
	{
		float fRange = fMax - fMin;
		if (fRange <= 0.0f)
		{
			return fMin;
		}
		return f - fRange * Mathf.Floor((f - fMin) / fRange);
	}

	/// <summary>
	/// Cubic Hermite curve at t (0..1) through p[0] with tangent p[1] to p[2] with tangent p[3].
	/// </summary>
	public static Vector3 Spline(float t, Vector3[] p)
	{
		float t2 = t * t;
		float t3 = t2 * t;
		float h00 = 2.0f * t3 - 3.0f * t2 + 1.0f;
		float h10 = t3 - 2.0f * t2 + t;
		float h01 = -2.0f * t3 + 3.0f * t2;
		float h11 = t3 - t2;
		return p[0] * h00 + p[1] * h10 + p[2] * h01 + p[3] * h11;
	}

	public static long ToUnixTime(DateTime date)
	{
		return (long)(date.ToUniversalTime() - ms_UnixEpoch).TotalSeconds;
	}

	#endregion

	#region Transforms

	/// <summary>
	/// Puts the transform at its parent's origin with no rotation and unit scale.
	/// </summary>
	public static void ResetLocal(this Transform t)
	{
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
	}

	#endregion

	#region Enums

	public static T[] GetEnumValues<T>() where T : struct, Enum
	{
		return (T[])Enum.GetValues(typeof(T));
	}

	/// <summary>
	/// Parses a value name (case ignored) or number; defaultValue when it doesn't name one.
	/// </summary>
	public static T ParseEnum<T>(string s, T defaultValue) where T : struct, Enum
	{
		T value;
		if (!string.IsNullOrEmpty(s) && Enum.TryParse<T>(s.Trim(), true, out value))
		{
			return value;
		}
		return defaultValue;
	}

	/// <summary>
	/// Animator parameter ids indexed by enum value: entry n holds the id of the parameter named
	/// after the value n. Negative values (like Invalid) get no entry.
	/// </summary>
	public static List<int> ConstructAnimatorParamsLookupFromEnum<T>() where T : struct, Enum
	{
		List<int> lookup = new List<int>();
		foreach (T value in GetEnumValues<T>())
		{
			int n = Convert.ToInt32(value);
			if (n < 0)
			{
				continue;
			}
			while (lookup.Count <= n)
			{
				lookup.Add(0);
			}
			lookup[n] = Animator.StringToHash(value.ToString());
		}
		return lookup;
	}

	#endregion

	#region Resources

	public static T LoadRes<T>(string sPath) where T : UnityEngine.Object
	{
		return Resources.Load<T>(sPath);
	}

	public static ResourceRequest LoadResAsync<T>(string sPath) where T : UnityEngine.Object
	{
		return Resources.LoadAsync<T>(sPath);
	}

	#endregion
}
