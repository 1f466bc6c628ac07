/// <summary>
/// Raised after each successful experiment fetch, once the variables are updated.
/// </summary>
public class ExperimentEvent : ZGameEvent
{
}
