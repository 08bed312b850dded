/*
 * Stores nothing but a public reference to a RaceCarCosmetics instance.
 */
using UnityEngine;

public class RaceCarCosmeticBehaviour : MonoBehaviour {
	public RaceCarCosmetics owner;
}
