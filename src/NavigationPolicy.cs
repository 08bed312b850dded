/*
 * Navigation choices with fixed values 0 to 8, from four routes through Unknown.
 */
using UnityEngine;

public enum NavigationPolicy {
	Route0 = 0,
	Route1 = 1,
	Route2 = 2,
	Route3 = 3,
	Team0 = 4,
	Team1 = 5,
	Distance = 6,
	Angles = 7,
	Unknown = 8,
}
