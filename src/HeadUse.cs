/// <summary>
/// What a pooled head is used for; HeadBase.Pool counts heads in use per kind, so the pool can
/// spread faces across kinds.
/// </summary>
public enum HeadUse
{
	defaultUse = 0,
	customerOrder,
}
