/// <summary>
/// Two planner kinds, Heuristic and Sampler, taking default values 0 and 1.
/// </summary>
public enum BehaviourPlannerType
{
    Heuristic,
    Sampler,
}
