/*
 * Holds a 2D avoidance record for one avoider car: both positions and velocities, combined radius,
 * and apex, starboard and port vectors.
 */
using UnityEngine;

public struct Rvo2
{
    public RaceCar avoider;
    public float combinedRadius;

    public Vector2 selfPosition2;
    public Vector2 selfVelocity2;

    public Vector2 otherPosition2;

    public Vector2 otherVelocity2;

    public Vector2 relativePosition;

    public Vector2 averageVelocity;

    public Vector2 apex;
    public Vector2 starboard;
    public Vector2 port;

    static public Rvo2 none;
}
