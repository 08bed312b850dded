/*
 * Stores a barrier as a relative point and direction, with a convex flag and an index.
 */
using UnityEngine;

public struct AvoidanceBarrier
{
    public Vector2 relativePoint;
    public Vector2 relativeDirection;
    public bool convex;
    public int index;

    public AvoidanceBarrier ( Vector2 relativePoint, Vector2 relativeDirection )
    {
	this.relativePoint = relativePoint;
	this.relativeDirection = relativeDirection;
	convex = false;
        // Index -1 lies outside every array range.
        index = -1;
    }
}
