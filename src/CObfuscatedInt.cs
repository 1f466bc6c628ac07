using System;

/// <summary>
/// An int kept in memory only masked with a random key, so a memory scan for the shown value finds
/// nothing; it reads and writes as a plain int.
/// </summary>
[Serializable]
public struct CObfuscatedInt
{
	private static readonly Random ms_Random = new Random();

	private int m_nMasked;
	private int m_nMask;

	public CObfuscatedInt(int nValue)
	{
		lock (ms_Random)
		{
			m_nMask = ms_Random.Next(int.MinValue, int.MaxValue);
		}
		m_nMasked = nValue ^ m_nMask;
	}

	public CObfuscatedInt(CObfuscatedInt oOther) : this(oOther.value)
	{
	}

	public int value
	{
		get { return m_nMasked ^ m_nMask; }
	}

	public static implicit operator int(CObfuscatedInt oValue)
	{
		return oValue.value;
	}

	public static implicit operator CObfuscatedInt(int nValue)
	{
		return new CObfuscatedInt(nValue);
	}

	public override string ToString()
	{
		return value.ToString();
	}
}
