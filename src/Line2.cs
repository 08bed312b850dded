/*
 * Plain value type holding two Vector2 fields.
 */
using UnityEngine;

public struct Line2 {
	public Vector2 p;
	public Vector2 d;
}
