/*
 * Holds a 3D avoidance record for one avoider car, with a plane given by a point and a normal.
 */
using UnityEngine;

public struct Orca3
{
    public RaceCar avoider;
    public Vector3 relativeVelocity;
    public Vector3 relativePosition;
    public float distanceSq;
    public float combinedRadius;
    public int type;

    public Vector3 point;
    public Vector3 normal;

    static public Orca3 none;
}
