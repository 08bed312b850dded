/// <summary>
/// Outcome of a path check, with fixed values; NoPath is zero.
/// </summary>
public enum PathCheckResult {
	NoPath = 0,
	NoPathLoop = 1,
	HasPath = 2,
}
