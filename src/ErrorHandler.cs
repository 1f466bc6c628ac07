using System.Threading;

/// <summary>
/// Catches game code running off the main thread. The main thread is the one that first touches
/// this class (zApplication.Awake).
/// </summary>
public static class ErrorHandler
{
	public delegate void ThreadHandler(string sMessage);

	/// <summary>
	/// Told of each call made off the main thread.
	/// </summary>
	public static event ThreadHandler ThreadHandlers;

	private static readonly int ms_nMainThreadID = Thread.CurrentThread.ManagedThreadId;

	public static bool IsUnityThread
	{
		get { return Thread.CurrentThread.ManagedThreadId == ms_nMainThreadID; }
	}

	public static void CheckUnityThread(string sClass, string sMessage)
	{
		if (IsUnityThread)
			return;
		ThreadHandler oHandlers = ThreadHandlers;
		if (oHandlers != null)
			oHandlers(sClass + " called off the main thread" + (sMessage != null ? ": " + sMessage : string.Empty));
	}
}
