/// <summary>
/// A debug toggle that can be False, True or Random.
/// </summary>
public enum DebugModeBool
{
    False,
    True,
    Random,
}
