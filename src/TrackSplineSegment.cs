/*
 * Stores the data for one control point of a track spline: its links to forward and backward
 * segments, its track type and connection kind, and a left and a right boundary point with a
 * rotation. The boundaries and rotation are not computed here. The class derives from them a
 * centre point, six direction vectors, and plane tests that compare a world position with the
 * boundary line and its two ends. findCrossSection goes from the spline to its track surface mesh,
 * then that mesh's CurvyGenerator, then its first InputSplineShape module, and returns the
 * cross-section shape. The remaining methods draw editor gizmos for the boundary and the
 * connections.
 */
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Generator;
using FluffyUnderware.Curvy.Generator.Modules;
using System;
using UnityEngine;

/// <summary>
/// The empty menu path hides this component from the Add Component menu.
/// </summary>
[AddComponentMenu("")]
public class TrackSplineSegment : MonoBehaviour
{
    /// <summary>
    /// Where a boundary point comes from; findCrossSection searches for a cross-section when at
    /// least one side uses AutomaticFromCrossSection.
    /// </summary>
    public enum BoundaryOption
    {
        AutomaticFromCrossSection,
        AutomaticFromObjectReference,
        AutomaticFromSpline,
        ManualValue
    }

    public enum BoundaryRotation
    {
        FromSplineTangent,
        FromBoundaryPlane,
        FromControlPoint
    }

    /// <summary>
    /// Sets the gizmo colour in OnDrawGizmosSelected; Disabled also makes isDisabled true and makes
    /// other segments skip this one when they draw their connections and boundaries.
    /// </summary>
    public enum ConnectionMeta
    {
        Default,
        OneWay,
        Disabled,
        StartLine
    }

    public enum TypeMeta
    {
        Flat,
        Cylinder
    }

    public enum TypeOption
    {
        AutomaticType,
        ManualType
    }

    // common spline data
    [ReadOnly]
    public TrackSpline owner;
    [ReadOnly]
    public CurvySplineSegment segment;
    [ReadOnly]
    public int noofIncomingForwards;
    [ReadOnly]
    public int noofIncomingBackwards;

    /// <summary>
    /// Total links arriving from both directions, e.g. 2 forward and 1 backward give 3.
    /// </summary>
    public int NoofIncomingConnections
    {
        get
        {
            return noofIncomingForwards + noofIncomingBackwards;
        }
    }
    /// <summary>
    /// Entries may be null or Disabled; the gizmo methods skip both.
    /// </summary>
    [ReadOnly]
    public TrackSplineSegment[] forwards;
    [ReadOnly]
    public TrackSplineSegment[] backwards;

    [Header("Track Type")]
    public TypeOption trackTypeOverride = TypeOption.AutomaticType;
    public TypeMeta trackTypeValue;
    public ConnectionMeta connectionType = ConnectionMeta.Default;
    public bool isDisabled
    {
        get
        {
            return connectionType == ConnectionMeta.Disabled;
        }
    }
    /// <summary>
    /// Orientation of the boundary frame; every direction property and plane test below is derived
    /// from it.
    /// </summary>
    [ReadOnly]
    public Quaternion rotation;

    [Header("Boundary General")]
    public BoundaryRotation boundaryRotation = BoundaryRotation.FromSplineTangent;
    public bool boundaryRotationCorrection = false;

    [Header("Left Boundary")]
    [ReadOnly]
    public Vector3 leftBoundary;
    public GameObject leftBoundaryReference;
    public BoundaryOption leftBoundaryOverride = BoundaryOption.AutomaticFromCrossSection;
    public float leftBoundaryDistance;

    [Header("Right Boundary")]
    [ReadOnly]
    public Vector3 rightBoundary;
    public GameObject rightBoundaryReference;
    public BoundaryOption rightBoundaryOverride = BoundaryOption.AutomaticFromCrossSection;
    public float rightBoundaryDistance;

    [Header("Progress Cache")]
    [ReadOnly]
    public float progressCache;

    [Header("Connectivity")]
    /**
     Dictates whether the forward facing connections should be connected to the spline.
         */
    public bool connectCurvySplineForward = true;

    /**
        Dictates whether the backward facing connections should be connected to the spline.
     */
    public bool connectCurvySplineBackward = true;

    /// <summary>
    /// Midpoint of the two boundary points, e.g. left (0,0,0) and right (10,0,2) give (5,0,1); this
    /// is separate from the Curvy segment position, which the gizmos draw from.
    /// </summary>
    public Vector3 position
    {
        get
        {
            return 0.5f * (leftBoundary + rightBoundary);
        }
    }

    public Vector3 up
    {
        get
        {
            return rotation * Vector3.up;
        }
    }

    public Vector3 down
    {
        get
        {
            return rotation * Vector3.down;
        }
    }

    public Vector3 left
    {
        get
        {
            return rotation * Vector3.left;
        }
    }

    public Vector3 right
    {
        get
        {
            return rotation * Vector3.right;
        }
    }

    public Vector3 forward
    {
        get
        {
            return rotation * Vector3.forward;
        }
    }

    public Vector3 back
    {
        get
        {
            return rotation * Vector3.back;
        }
    }

    /// <summary>
    /// True when the position lies ahead of the boundary midpoint along forward, since
    /// Plane.GetSide reports the side its normal points to.
    /// </summary>
    public bool IsBeyond(Vector3 position)
    {
        var boundaryX = this.position;
        var plane = new Plane(forward, boundaryX);

        return plane.GetSide(position);
    }

    /// <summary>
    /// True when the position is to the right of the left boundary point; with WithinBoundaryRight
    /// this tests whether a point lies between the two boundaries.
    /// </summary>
    public bool WithinBoundaryLeft(Vector3 position)
    {
        var plane = new Plane(right, leftBoundary);

        return plane.GetSide(position);
    }

    /// <summary>
    /// Mirror of WithinBoundaryLeft: the plane through the right boundary faces left, so points
    /// inward from it return true.
    /// </summary>
    public bool WithinBoundaryRight(Vector3 position)
    {
        var plane = new Plane(left, rightBoundary);

        return plane.GetSide(position);
    }

    /// <summary>
    /// Returns null without searching only when neither side uses AutomaticFromCrossSection;
    /// otherwise each missing link in the mesh, generator and module chain throws instead of
    /// returning null.
    /// </summary>
    private CurvySpline findCrossSection()
    {
        // Do no try and find cross-section if manually set
        if (leftBoundaryOverride != BoundaryOption.AutomaticFromCrossSection &&
            rightBoundaryOverride != BoundaryOption.AutomaticFromCrossSection)
        {
            return null;
        }

        var meshRenderer = TrackSurfaceUtility.getTrackSurfaceFromTrackSpline(segment.Spline);

        if (meshRenderer == null)
        {
            throw new Exception("Track Surface Mesh Expected - Didn't find track surface mesh from track spline!");
        }

        var curvyGenerator = TrackSurfaceUtility.getCurvyGeneratorFromTrackSurface(meshRenderer);

        if (curvyGenerator == null)
        {
            throw new Exception("CurvyGenerator Expected - Didn't find CurvyGenerator from track surface mesh!");
        }

        var curvyModules = curvyGenerator.FindModules<InputSplineShape>(true);

        if (curvyModules.Count == 0)
        {
            throw new Exception("InputSplineShape Expected - Didn't find module on CurvyGenerator!");
        }

        // When the generator has several InputSplineShape modules, only the first is used.
        var shapeModule = curvyModules[0];

        return shapeModule.Shape;
    }

    /* debugging */
    public void OnDrawGizmosBoundary()
    {
        // Flat tracks draw a zero-depth box spanning the boundaries with a height of half the
        // width, raised by half that height so its lower edge sits on the boundary line:
        // boundaries 8 apart give an 8 by 4 box centred 2 above the midpoint.
        if (trackTypeValue == TypeMeta.Flat)
        {
            var boundary = rightBoundary - leftBoundary;

            var width = boundary.magnitude;

            var height = width * 0.5f;

            Gizmos.matrix = Matrix4x4.TRS(
                position + ((rotation * Vector3.up) * height * 0.5f),
                rotation,
                new Vector3(width, height, 0f));

            Gizmos.DrawCube(Vector3.zero, Vector3.one);

            // Reset to identity because the lines that follow are given in world coordinates.
            Gizmos.matrix = Matrix4x4.identity;

            Gizmos.DrawLine(segment.position, leftBoundary);
            Gizmos.DrawLine(leftBoundary, leftBoundary + rotation * Vector3.up * height);

            Gizmos.DrawLine(segment.position, rightBoundary);
            Gizmos.DrawLine(rightBoundary, rightBoundary + rotation * Vector3.up * height);

            Gizmos.DrawLine(leftBoundary, rightBoundary);

            var leftToRight = rightBoundary - leftBoundary;
            var rightToLeft = leftBoundary - rightBoundary;

            // Two 5-unit forward rays start a quarter of the way in from each boundary, marking
            // the direction of travel.
            Gizmos.DrawRay(leftBoundary + 0.25f * (leftToRight), rotation * Vector3.forward * 5f);
            Gizmos.DrawRay(rightBoundary + 0.25f * (rightToLeft), rotation * Vector3.forward * 5f);
        }
        else if (trackTypeValue == TypeMeta.Cylinder)
        {
            // Cylinder tracks draw a flat 10 by 10 disc at the midpoint, because the zero z scale
            // squashes the unit sphere.
            Gizmos.matrix = Matrix4x4.TRS(position,
                rotation,
                new Vector3(10f, 10f, 0f));
            Gizmos.DrawSphere(Vector3.zero, 1f);

            Gizmos.matrix = Matrix4x4.identity;
            Gizmos.DrawRay(position, rotation * Vector3.forward * 2f);
        }
    }

    /// <summary>
    /// Shifts all lines by (-1,1,0), while backward links use (1,1,0), so two links between the
    /// same pair of segments are drawn apart.
    /// </summary>
    public void OnDrawGizmosForwardConnections()
    {
        Gizmos.matrix = Matrix4x4.TRS(Vector3.up + Vector3.left, Quaternion.identity, Vector3.one);

        foreach (var connection in forwards)
        {
            if (connection == null)
            {
                continue;
            }

            if (connection.connectionType == ConnectionMeta.Disabled)
            {
                continue;
            }

            Gizmos.DrawLine(this.segment.position, connection.segment.position);
        }
    }

    /// <summary>
    /// Draws the boundary of each enabled forward neighbour in the current gizmo colour.
    /// </summary>
    public void OnDrawGizmosForwardBoundaries()
    {
        if (forwards == null)
        {
            return;
        }

        if (forwards.Length == 0)
        {
            return;
        }

        foreach (var connection in forwards)
        {
            if (connection == null)
            {
                continue;
            }

            if (connection.connectionType == ConnectionMeta.Disabled)
            {
                continue;
            }

            connection.OnDrawGizmosBoundary();
        }
    }

    /// <summary>
    /// Returns before setting the offset matrix when there are no backward links.
    /// </summary>
    public void OnDrawGizmosBackwardConnections()
    {
        if (backwards == null)
        {
            return;
        }

        if (backwards.Length == 0)
        {
            return;
        }

        Gizmos.matrix = Matrix4x4.TRS(Vector3.up + Vector3.right, Quaternion.identity, Vector3.one);

        foreach (var connection in backwards)
        {
            if (connection == null)
            {
                continue;
            }

            if (connection.connectionType == ConnectionMeta.Disabled)
            {
                continue;
            }

            Gizmos.DrawLine(this.segment.position, connection.segment.position);
        }
    }

    public void OnDrawGizmosBackwardBoundaries()
    {
        if (backwards == null)
        {
            return;
        }

        if (backwards.Length == 0)
        {
            return;
        }

        foreach (var connection in backwards)
        {
            if (connection == null)
            {
                continue;
            }

            if (connection.connectionType == ConnectionMeta.Disabled)
            {
                continue;
            }

            connection.OnDrawGizmosBoundary();
        }
    }

    /// <summary>
    /// Unity calls this while the object is selected: the boundary is drawn in a colour chosen by
    /// connectionType, then forward links in green and backward links in red.
    /// </summary>
    public void OnDrawGizmosSelected()
    {
        switch (connectionType)
        {
            case ConnectionMeta.Disabled:
                Gizmos.color = new Color(0.25f, 0.25f, 0.25f, 0.2f);
                break;
            case ConnectionMeta.OneWay:
                Gizmos.color = new Color(0f, 0f, 0.5f, 0.5f);
                break;
            case ConnectionMeta.StartLine:
                Gizmos.color = new Color(0.75f, 0.75f, 0f, 0.5f);
                break;
            default:
                Gizmos.color = new Color(0f, 0.5f, 0.5f, 0.5f);
                break;
        }

        OnDrawGizmosBoundary();

        Gizmos.color = Color.green;
        OnDrawGizmosForwardConnections();

        Gizmos.color = Color.red;
        OnDrawGizmosBackwardConnections();
    }
}
