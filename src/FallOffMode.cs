/// <summary>
/// Selects linear or logarithmic fall-off; Linear is the zero default.
/// </summary>
public enum FallOffMode
{
	Linear, 
	Logarithmic,
}
