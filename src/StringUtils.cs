public static class StringUtils
{
	/// <summary>
	/// Cuts the string to at most nMaxLength characters; null stays null.
	/// </summary>
	public static string Truncate(this string s, int nMaxLength)
	{
		if (s == null || s.Length <= nMaxLength)
			return s;
		return s.Substring(0, nMaxLength);
	}

	public static int CharCount(string s, char c)
	{
		int n = 0;
		foreach (char ch in s)
		{
			if (ch == c)
				n++;
		}
		return n;
	}
}
