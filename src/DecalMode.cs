/*
 * Decal rendering modes: Default, Diffuse and Normals.
 */
using UnityEngine;

public enum DecalMode {
	Default,
	Diffuse,
	Normals,
}
