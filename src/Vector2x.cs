using UnityEngine;

public static class Vector2x
{
	public static float Determinant(Vector2 a, Vector2 b)
	{
		return a.x * b.y - a.y * b.x;
	}

	public static float LeftOf(Vector2 a, Vector2 b, Vector2 c)
	{
		return Determinant(a - c, b - a);
	}

	// The XZ plane of a 3D vector as a 2D vector, and back with y at 0.
	public static Vector2 swapYZ(Vector3 v)
	{
		return new Vector2(v.x, v.z);
	}

	public static Vector3 swapYZ(Vector2 v)
	{
		return new Vector3(v.x, 0f, v.y);
	}
}
