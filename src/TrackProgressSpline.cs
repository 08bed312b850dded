/*
 * Holds the default left and right boundary reference objects for a track progress spline. While a
 * RaceController instance exists with reverse mode on, each getter returns the opposite side's
 * object, so left and right follow the driving direction; the setters always write the unswapped
 * field.
 */
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Utils;
using System;
using Calnelia;
using UnityEngine;
using UnityEngine.Serialization;

[AddComponentMenu("Track Progress Spline")]
public class TrackProgressSpline : MonoBehaviour
{
    [Header("Default Boundary")]

    [SerializeField]
    [FormerlySerializedAs("leftBoundaryReference")]
    GameObject _leftBoundaryReference;
    public GameObject leftBoundaryReference
    {
        get
        {
            // Checked on every read, so the result follows mode changes without any cached state.
            bool isReversed = RaceController.instance && RaceController.instance.state.isReverseModeEnabled;
            return !isReversed ? _leftBoundaryReference : _rightBoundaryReference;
        }
        set { _leftBoundaryReference = value; }
    }

    [SerializeField]
    [FormerlySerializedAs("rightBoundaryReference")]
    GameObject _rightBoundaryReference;
    public GameObject rightBoundaryReference
    {
        get
        {
            bool isReversed = RaceController.instance && RaceController.instance.state.isReverseModeEnabled;
            return !isReversed ? _rightBoundaryReference : _leftBoundaryReference;
        }
        set { _rightBoundaryReference = value; }
    }
}
