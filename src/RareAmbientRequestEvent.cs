/// <summary>
/// Carries which rare ambient character is requested; only the constructor sets state.
/// </summary>
public class RareAmbientRequestEvent : ZGameEvent
{
 public enum eStates
 {
  Hamburglar,
  Skateboarder
 };

 public RareAmbientRequestEvent( eStates eState )
 {
  this.state = eState;
 }

 public eStates state { get; private set; }
}
