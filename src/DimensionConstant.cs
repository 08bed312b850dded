/// <summary>
/// Chooses whether time or distance stays fixed; FixedTime is the zero default.
/// </summary>
public enum DimensionConstant 
{
	FixedTime,
	FixedDistance,
}
