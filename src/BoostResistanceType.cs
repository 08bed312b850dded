/// <summary>
/// Ways a car resists boost use; None is zero, the default for unset fields.
/// </summary>
public enum BoostResistanceType
{
	None = 0,
	StagggerIfGreaterThanCharge, // For every charge that should have been consumed, consume an amount of fuel instead.
	StaggerWhenReachesOne, // Immediately stagger the car, but only let it recover to above 1 charge tick.
}
