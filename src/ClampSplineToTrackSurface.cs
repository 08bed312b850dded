/*
 * Holds a layer mask beside a required CurvySpline; defines no behaviour itself.
 */
using UnityEngine;
using FluffyUnderware.Curvy;


[RequireComponent(typeof(CurvySpline))]
public class ClampSplineToTrackSurface : MonoBehaviour
{

    public LayerMask layerMask;
}
