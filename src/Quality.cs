/*
 * Graphics quality tiers with fixed values 0 to 4, VeryLow to VeryHigh.
 */
using UnityEngine;

public enum Quality {
	VeryLow = 0,
	Low = 1,
	Medium = 2,
	High = 3,
	VeryHigh = 4,
}
