/// <summary>
/// Raised when a match creates a special piece.
/// </summary>
public class CreateSpecialPieceEvent : ZGameEvent
{
}
