/// <summary>
/// Raised when a CParseWrapper operation has finished, and whether it succeeded.
/// </summary>
public class CParseOperationEvent : ZGameEvent
{
	public CParseOperationEvent(CParseWrapper.EOperation eOperation, bool bSuccess = true)
	{
		Operation = eOperation;
		Success = bSuccess;
	}

	public CParseWrapper.EOperation Operation { get; private set; }
	public bool Success { get; private set; }
}
