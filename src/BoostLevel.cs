/// <summary>
/// None is -1, so Level1 is 0 and NumOfBoostLevels equals 3, the number of real levels.
/// </summary>
public enum BoostLevel
{
	None = -1,
	Level1,
	Level2,
	Level3,

	NumOfBoostLevels,
}
