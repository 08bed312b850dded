/*
 * Holds a 2D avoidance record for one avoider car: relative motion, combined radius, a line as
 * point and direction, and leg directions.
 */
using UnityEngine;

public struct Orca2
{
    public RaceCar avoider;
    public Vector2 relativeVelocity;
    public Vector2 relativePosition;
    public float distanceSq;
    public float combinedRadius;

    public Vector2 point;
    public Vector2 direction;
    public int type;
    public Color color;

    public Vector2 legDirectionLeft;
    public Vector2 legDirectionRight;

    static public Orca2 none;
}
