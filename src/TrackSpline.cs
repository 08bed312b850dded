/*
 * Links a TrackContainer owner to its Curvy spline; both fields are marked ReadOnly.
 */
using UnityEngine;


using FluffyUnderware.Curvy;

[AddComponentMenu("")]
public class TrackSpline : MonoBehaviour
{
    [ReadOnly]
    public TrackContainer owner;

    [ReadOnly]
    public CurvySpline trackSpline;
}
