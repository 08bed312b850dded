/*
 * Race car colour slots, numbered from zero in listed order.
 */
using UnityEngine;

public enum RaceCarColorType
{
	Primiary = 0,
	Livery,
	Trim,
	Rim,
    Emission,
    EmissionPower,
	Track,
	Glow,
}
