/// <summary>
/// Fixed-capacity ring buffer. Once full, each Add drops the oldest entry. The tail is the oldest
/// entry, the head the newest.
/// </summary>
public class CircularArray<T>
{
	private T[] m_Items;
	private int m_nStart;
	private int m_nCount;

	public CircularArray(int nCapacity)
	{
		m_Items = new T[System.Math.Max(1, nCapacity)];
	}

	public int Size { get { return m_nCount; } }
	public bool IsFull { get { return m_nCount == m_Items.Length; } }

	public void Add(T item)
	{
		if (IsFull)
		{
			m_Items[m_nStart] = item;
			m_nStart = (m_nStart + 1) % m_Items.Length;
		}
		else
		{
			m_Items[(m_nStart + m_nCount) % m_Items.Length] = item;
			m_nCount++;
		}
	}

	/// <summary>
	/// The entry nIndex places after the oldest one; 0 is the oldest.
	/// </summary>
	public T GetTail(int nIndex = 0)
	{
		return m_Items[(m_nStart + nIndex) % m_Items.Length];
	}

	/// <summary>
	/// The entry nIndex places before the newest one; 0 is the newest.
	/// </summary>
	public T GetHead(int nIndex = 0)
	{
		return m_Items[(m_nStart + m_nCount - 1 - nIndex + 2 * m_Items.Length) % m_Items.Length];
	}
}
