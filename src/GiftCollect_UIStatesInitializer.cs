/// <summary>
/// Tells a gift popup's GiftCollect_UIStates which state to start in.
/// </summary>
public abstract class GiftCollect_UIStatesInitializer : UnityEngine.MonoBehaviour
{
	public abstract GiftCollect GetState();
}
