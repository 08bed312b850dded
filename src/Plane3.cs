/*
 * Describes a plane by a point p and a normal n, or by a transform's position and up axis.
 */
using UnityEngine;



public struct Plane3
{
    public Vector3 p;
    public Vector3 n;

    public Plane3 (Vector3 p, Vector3 n) { this.p = p; this.n = n; }
    public Plane3 (Transform t) { p = t.position; n = t.up; }
}
