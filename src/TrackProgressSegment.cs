/*
 * A node in a graph of track progress segments built on a Curvy spline segment. It stores primary
 * and alternate links to neighbouring segments, a progress value, boundary points and a rotation.
 * When a RaceController instance exists with reverse mode on, every direction-aware getter swaps
 * its forward and backward (or left and right) backing field, while setters always write the
 * unswapped field. Planes built from the boundaries and rotation are used to test which side of
 * the gate a position is on, whether a move crossed the gate, and where a point lands when clamped
 * onto it. calculateProgressForwards combines these tests to interpolate progress between this
 * segment and its connections.
 */
using FluffyUnderware.Curvy;
using System;
using Calnelia;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// An empty menu path keeps this component out of the Add Component menu.
/// </summary>
[AddComponentMenu("")]
public class TrackProgressSegment : MonoBehaviour, ITrackProgressConnection
{
    [ReadOnly]
    public TrackProgressSpline owner;
    [ReadOnly]
    public CurvySplineSegment segment;

    [Header("Connection Data")]
    [FormerlySerializedAs("_forwardsProgress")]
    public float forwardsProgress;
    [FormerlySerializedAs("_forwardsLength")]
    public float forwardsLength;
    [SerializeField]
    [FormerlySerializedAs("noofIncomingForwards")]
    int _noofIncomingForwards;
    /// <summary>
    /// False when there is no RaceController instance, so edit-time code reads the unswapped
    /// fields.
    /// </summary>
    bool isReversed { get { return RaceController.instance && RaceController.instance.state.isReverseModeEnabled; } }
    public int noofIncomingForwards
    {
        get { return !isReversed ? _noofIncomingForwards : _noofIncomingBackwards; }
        // In reverse mode the getter reads the backward field but this setter still writes the
        // forward field, so a value read back straight after setting can differ.
        set { _noofIncomingForwards = value; }
    }

    [SerializeField]
    [FormerlySerializedAs("primaryForwards")]
    TrackProgressSegment[] _primaryForwards;
    public TrackProgressSegment[] primaryForwards
    {
        get { return !isReversed ? _primaryForwards : _primaryBackwards; }
        set { _primaryForwards = value; }
    }
    /// <summary>
    /// Compares by reference against whichever list the getter returns for the current mode.
    /// </summary>
    public bool isForwardConnection(TrackProgressSegment connection)
    {
        if (primaryForwards == null)
            return false;
        if (primaryForwards.Length == 0)
            return false;

        for (int i = 0; i < primaryForwards.Length; i++)
        {
            TrackProgressSegment candidate = primaryForwards[i];
            if (candidate == connection)
                return true;
        }
        return false;
    }

    [SerializeField]
    [FormerlySerializedAs("noofIncomingBackwards")]
    int _noofIncomingBackwards;
    public int noofIncomingBackwards
    {
        get { return !isReversed ? _noofIncomingBackwards : _noofIncomingForwards; }
        set { _noofIncomingBackwards = value; }
    }

    [SerializeField]
    [FormerlySerializedAs("primaryBackwards")]
    TrackProgressSegment[] _primaryBackwards;
    public TrackProgressSegment[] primaryBackwards
    {
        get { return !isReversed ? _primaryBackwards : _primaryForwards; }
        set { _primaryBackwards = value; }
    }
    public bool isBackwardConnection(TrackProgressSegment connection)
    {
        if (primaryBackwards == null)
            return false;
        if (primaryBackwards.Length == 0)
            return false;

        for (int i = 0; i < primaryBackwards.Length; i++)
        {
            TrackProgressSegment candidate = primaryBackwards[i];
            if (candidate == connection)
                return true;
        }
        return false;
    }
    /// <summary>
    /// Reverse mode swaps the two terms, so the total stays the same.
    /// </summary>
    public int NoofIncomingConnections
    {
        get { return noofIncomingForwards + noofIncomingBackwards; }
    }

    [SerializeField]
    [FormerlySerializedAs("alternateForwards")]
    TrackProgressSegment[] _alternateForwards;
    public TrackProgressSegment[] alternateForwards
    {
        get { return !isReversed ? _alternateForwards : _alternateBackwards; }
        set { _alternateForwards = value; }
    }
    public bool isForwardAltConnection(TrackProgressSegment connection)
    {
        if (alternateForwards == null)
            return false;
        if (alternateForwards.Length == 0)
            return false;

        for (int i = 0; i < alternateForwards.Length; i++)
        {
            TrackProgressSegment candidate = alternateForwards[i];
            if (candidate == connection)
                return true;
        }
        return false;
    }

    [SerializeField]
    [FormerlySerializedAs("alternateBackwards")]
    TrackProgressSegment[] _alternateBackwards;
    public TrackProgressSegment[] alternateBackwards
    {
        get { return !isReversed ? _alternateBackwards : _alternateForwards; }
        set { _alternateBackwards = value; }
    }
    public bool isBackwardAltConnection(TrackProgressSegment connection)
    {
        if (alternateBackwards == null)
            return false;
        if (alternateBackwards.Length == 0)
            return false;

        for (int i = 0; i < alternateBackwards.Length; i++)
        {
            TrackProgressSegment candidate = alternateBackwards[i];
            if (candidate == connection)
                return true;
        }
        return false;
    }

    [FormerlySerializedAs("navigationPortals")]
    public TrackNavigationPortal[] forwardsNavigationPortals;
    public TrackNavigationPortal[] reverseNavigationPortals;
    /// <summary>
    /// Read-only; it picks one of the two serialized arrays by mode.
    /// </summary>
    public TrackNavigationPortal[] navigationPortals
    {
        get { return !isReversed ? forwardsNavigationPortals : reverseNavigationPortals; }
    }

    [Header("Boundary Data")]
    public RotationSourceOption rotationSource;
    public enum RotationSourceOption { FromSplineTangent, FromControlPoint }
    [Range(-1, 1)]
    public float positionSource;
    [SerializeField]
    [FormerlySerializedAs("leftBoundaryReference")]
    GameObject _leftBoundaryReference;
    public GameObject leftBoundaryReference
    {
        get { return !isReversed ? _leftBoundaryReference : _rightBoundaryReference; }
        set { _leftBoundaryReference = value; }
    }
    [SerializeField]
    [FormerlySerializedAs("rightBoundaryReference")]
    GameObject _rightBoundaryReference;
    public GameObject rightBoundaryReference
    {
        get { return !isReversed ? _rightBoundaryReference : _leftBoundaryReference; }
        set { _rightBoundaryReference = value; }
    }

    [SerializeField]
    [FormerlySerializedAs("rotation")]
    Quaternion _rotation;
    public Quaternion rotation
    {
        // Reverse mode applies a 180° turn about the segment's own up axis, so forward and back
        // swap while up stays the same.
        get { return !isReversed ? _rotation : _rotation * Quaternion.AngleAxis(180, Vector3.up); }
        set { _rotation = value; }
    }

    [ReadOnly]
    public Vector3 position;

    [SerializeField]
    [FormerlySerializedAs("leftBoundary")]
    Vector3 _leftBoundary;
    public Vector3 leftBoundary
    {
        get { return !isReversed ? _leftBoundary : _rightBoundary; }
        set { _leftBoundary = value; }
    }

    [SerializeField]
    [FormerlySerializedAs("rightBoundary")]
    Vector3 _rightBoundary;
    public Vector3 rightBoundary
    {
        get { return !isReversed ? _rightBoundary : _leftBoundary; }
        set { _rightBoundary = value; }
    }

    public Vector3 up
    {
        get { return rotation * Vector3.up; }
    }
    public Vector3 down
    {
        get { return rotation * Vector3.down; }
    }
    public Vector3 forward
    {
        get { return rotation * Vector3.forward; }
    }

    /// <summary>
    /// Needs a live RaceController.instance, which is read here without a null test. The position
    /// is first assigned to a side with onForwardSide. For each primary connection on that side,
    /// the position is clamped onto this gate and onto the connection's gate. The ratio returned by
    /// Vectorx.calculateSegmentTween for those points is then used as the Lerp factor between the
    /// two progress values, and the per-connection results are averaged.
    /// </summary>
    internal float calculateProgressForwards(Vector3 currentPosition)
    {
        float result = 0;
        float noofConnections = 0;

        bool reverseModeOn = RaceController.instance.state.isReverseModeEnabled;

        bool isForward = onForwardSide(currentPosition);
        if (isForward)
        {
            Vector3 closestFwdPosition = closestPointWithinBounds(currentPosition);

            for (int i = 0; i < primaryForwards.Length; i++)
            {
                noofConnections++;

                TrackProgressSegment connection = primaryForwards[i];

                // A forward connection at progress 0 is treated as 1, so a segment at 0.95
                // interpolates towards 1 instead of back to 0. With the ratio at halfway, that
                // gives 0.975.
                float f1 = forwardsProgress;
                float f2 = connection.forwardsProgress;

                //NOTE: do not switch f1 and f2 for one way tracks
                if (!reverseModeOn && f2 == 0)
                    f2 = 1;
                else if (reverseModeOn && f1 == 0)
                    f1 = 1;

                // Mirrors progress. Example in reverse: this segment is at 0, so f1 becomes 1 and
                // then 0, and a connection at 0.95 becomes 0.05, so interpolation runs from 0 to
                // 0.05.
                if (reverseModeOn)
                {
                    f1 = 1 - f1;
                    f2 = 1 - f2;
                }

                Vector3 closestFromPosition = connection.closestPointWithinBounds(currentPosition);
                float rat = Vectorx.calculateSegmentTween(closestFwdPosition, closestFromPosition, currentPosition);
                float p = Mathf.Lerp(f1, f2, rat);
                result += p;
            }
        }
        else
        {
            Vector3 closestBackPosition = closestPointWithinBounds(currentPosition);

            // On the backward side, it is this segment's own 0 that becomes 1. A segment at 0 with
            // a connection at 0.95 therefore interpolates from 1 down towards 0.95.
            for (int i = 0; i < primaryBackwards.Length; i++)
            {
                noofConnections++;
                TrackProgressSegment connection = primaryBackwards[i];

                float f1 = forwardsProgress;
                float f2 = connection.forwardsProgress;

                //NOTE: do not switch f1 and f2 for one way tracks
                if (!reverseModeOn && f1 == 0)
                    f1 = 1;
                else if (reverseModeOn && f2 == 0)
                    f2 = 1;

                if (reverseModeOn)
                {
                    f1 = 1 - f1;
                    f2 = 1 - f2;
                }

                Vector3 closestFromPosition = connection.closestPointWithinBounds(currentPosition);
                float rat = Vectorx.calculateSegmentTween(closestBackPosition, closestFromPosition, currentPosition);
                float p = Mathf.Lerp(f1, f2, rat);
                result += p;
            }
        }

        // With no connection on the chosen side, the segment's own progress is returned, mirrored
        // in reverse mode.
        if (noofConnections == 0)
            return reverseModeOn ? 1 - forwardsProgress : forwardsProgress;

        // Averages the branches. For example, two connections giving 0.4 and 0.6 produce 0.5.
        return result / noofConnections;
    }

    public Vector3 back { get { return rotation * Vector3.back; } }

    public Plane upPlane { get { return new Plane(up, position); } }
    public Plane downPlane { get { return new Plane(down, position); } }
    /// <summary>
    /// The plane passes through both boundaries and a point one unit up from their midpoint.
    /// backwardPlane lists the boundaries in the opposite order, so its normal points the other
    /// way.
    /// </summary>
    public Plane forwardPlane { get { return new Plane(leftBoundary, rightBoundary, Vector3.Lerp(leftBoundary, rightBoundary, 0.5f) + up); } }
    public Plane backwardPlane { get { return new Plane(rightBoundary, leftBoundary, Vector3.Lerp(leftBoundary, rightBoundary, 0.5f) + up); } }
    /// <summary>
    /// The side planes stand at each boundary and contain forward and up, and their normals come
    /// from the point order. A gate crossing on the positive side of either plane counts as outside
    /// the track.
    /// </summary>
    public Plane leftPlane { get { return new Plane(leftBoundary, leftBoundary + forward, leftBoundary + up); } }
    public Plane rightPlane { get { return new Plane(rightBoundary, rightBoundary + up, rightBoundary + forward); } }

    internal bool onForwardSide(Vector3 currentPosition)
    {
        return forwardPlane.GetSide(currentPosition);
    }

    internal bool onBackwardSide(Vector3 currentPosition)
    {
        return backwardPlane.GetSide(currentPosition);
    }

    [Range(-1f, 1f)]
    [Header("Respawning")]
    public float horizontalRespawnOffset;

    /// <summary>
    /// Returns true only when the previous position was not on the forward plane's positive side,
    /// the current one is, and the crossing point lies between the two side planes.
    /// </summary>
    internal bool hasProgressedForward(Vector3 currentPosition, Vector3 previousPosition)
    {
        Plane forwardPlane = this.forwardPlane;
        bool thisSide = forwardPlane.GetSide(currentPosition);
        bool prevSide = forwardPlane.GetSide(previousPosition);
        // Already ahead on the last step, or still behind now, means the gate was not crossed
        // during this move.
        if (prevSide || !thisSide)
            return false;

        Vector3 sectorPosition;
        // Returns false if Vectorx cannot produce a crossing point on the plane.
        if (!Vectorx.calculateSegmentPlanePoint(previousPosition, currentPosition, forwardPlane, out sectorPosition))
        {
            return false;
        }

        Plane leftPlane = this.leftPlane;
        bool farRight = leftPlane.GetSide(sectorPosition);
        if (farRight)
        {
            return false;
        }

        Plane rightPlane = this.rightPlane;
        bool farLeft = rightPlane.GetSide(sectorPosition);
        if (farLeft)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Mirrors hasProgressedForward using the backward plane. The crossing point comes from a ray
    /// cast from the previous position along the movement.
    /// </summary>
    internal bool hasProgressedBackward(Vector3 currentPosition, Vector3 previousPosition)
    {
        Plane backwardPlane = this.backwardPlane;
        bool thisSide = backwardPlane.GetSide(currentPosition);
        bool prevSide = backwardPlane.GetSide(previousPosition);
        if (prevSide || !thisSide)
            return false;

        Vector3 velocity = currentPosition - previousPosition;
        Ray velocityRay = new Ray(previousPosition, velocity);

        float planeProjectionDistance = 0;
        bool planePositionFound = backwardPlane.Raycast(velocityRay, out planeProjectionDistance);

        Vector3 planePosition = velocityRay.GetPoint(planeProjectionDistance);

        Plane leftPlane = this.leftPlane;
        bool farRight = leftPlane.GetSide(planePosition);
        if (farRight)
        {
            return false;
        }

        Plane rightPlane = this.rightPlane;
        bool farLeft = rightPlane.GetSide(planePosition);
        if (farLeft)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Projects the point onto the gate plane, then onto the horizontal plane through the segment
    /// position, then pulls it back inside the side planes if it lies beyond one of them.
    /// </summary>
    internal Vector3 closestPointWithinBounds(Vector3 sourcePosition)
    {
        //NOTE: now projecting to the closest position on the bounds
        Plane forwardPlane = this.forwardPlane;
        float dist1 = forwardPlane.GetDistanceToPoint(sourcePosition);
        Vector3 result = sourcePosition - (dist1 * forwardPlane.normal);

        Plane upPlane = this.upPlane;
        float dist2 = upPlane.GetDistanceToPoint(result);
        result -= dist2 * upPlane.normal;

        Plane leftPlane = this.leftPlane;
        float left = leftPlane.GetDistanceToPoint(result);
        Plane rightPlane = this.rightPlane;
        float right = rightPlane.GetDistanceToPoint(result);
        // Same-sign distances return the point unclamped. Only when exactly one distance is
        // positive is the point moved onto that plane.
        if ((left <= 0) == (right <= 0))
            return result;

        float sideDistance = left;
        Vector3 sideNormal = leftPlane.normal;

        // When the right distance is positive it is used; otherwise the positive distance is the
        // left one.
        if (right > 0)
        {
            sideDistance = right;
            sideNormal = rightPlane.normal;
        }

        // Subtracting the signed distance along the unit normal puts the point exactly on that
        // side plane.
        result -= sideDistance * sideNormal;

        return result;
    }

    [Header("Camera Properties")]
    public CameraRotationMode cameraRotationMode = CameraRotationMode.None;
    [Range(-1, 1)]
    public float cameraRotation = 0;
    /// <summary>
    /// cameraRotation in [-1, 1] times 90 gives the angle, for example 0.5 gives 45° of roll about
    /// back. The axes come from the reverse-aware rotation and planes, so they flip with reverse
    /// mode.
    /// </summary>
    public Quaternion calculateCameraRotation()
    {
        switch (cameraRotationMode)
        {
            case CameraRotationMode.Roll:
                return Quaternion.AngleAxis(cameraRotation * 90, back);

            case CameraRotationMode.Pitch:
                return Quaternion.AngleAxis(cameraRotation * 90, leftPlane.normal);

            case CameraRotationMode.Yaw:
                return Quaternion.AngleAxis(cameraRotation * 90, up);

            case CameraRotationMode.None:
            default:
                break;
        }

        return Quaternion.identity;
    }
}
