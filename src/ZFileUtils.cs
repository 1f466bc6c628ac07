using System;
using System.IO;

/// <summary>
/// File helpers that report failure as an error text instead of throwing; null means success.
/// </summary>
public static class ZFileUtils
{
	/// <summary>
	/// True when the error text tells of a full disk.
	/// </summary>
	public static bool IsDiskFull(string sError)
	{
		if (string.IsNullOrEmpty(sError))
			return false;
		string s = sError.ToLowerInvariant();
		return s.Contains("disk full") || s.Contains("no space") || s.Contains("not enough space") || s.Contains("0x80070070");
	}

	public static string CreatePath(string sPath)
	{
		return Try(() => Directory.CreateDirectory(sPath));
	}

	/// <summary>
	/// A missing file is no error.
	/// </summary>
	public static string DeleteFile(string sFile)
	{
		return Try(() => { if (File.Exists(sFile)) File.Delete(sFile); });
	}

	public static string SaveFile(string sFile, byte[] aData)
	{
		return Try(() => File.WriteAllBytes(sFile, aData ?? new byte[0]));
	}

	/// <summary>
	/// Moves the file into place, replacing any file already there.
	/// </summary>
	public static string RenameFile(string sFrom, string sTo)
	{
		return Try(() => File.Move(sFrom, sTo, true));
	}

	public static string ReadFileBytes(string sFile, out byte[] aData)
	{
		byte[] aRead = null;
		string sError = Try(() => aRead = File.ReadAllBytes(sFile));
		aData = aRead;
		return sError;
	}

	public static string GetLastWriteTime(string sFile, out DateTime dtTime)
	{
		DateTime dt = DateTime.MinValue;
		string sError = File.Exists(sFile) ? Try(() => dt = File.GetLastWriteTimeUtc(sFile)) : "File not found: " + sFile;
		dtTime = dt;
		return sError;
	}

	static string Try(Action oAction)
	{
		try
		{
			oAction();
			return null;
		}
		catch (Exception e)
		{
			return e.GetType().Name + ": " + e.Message;
		}
	}
}
