/*
 * Samples the track surface across one cross-section and also runs in edit mode. validateStart
 * drops a ray onto the TrackSurface layer to get a start point one unit above the surface and its
 * normal. performLateralSampling walks left and right from that point in fixed steps, labelling
 * each sample Drivable, Empty or Barrier. It stores both walks as one array ordered from the far
 * left to the far right. Each walk stays on the probe's forward plane and within radius of the
 * transform, and both together share the maxSamples cap. The static performSampling overload runs
 * the same kind of walk from any origin and stops at a target plane instead.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class TrackNavigationProbe : MonoBehaviour
{
    [Header("Filter")]
    public TrackSurfaceType surfaceFilter;
    public int channel;
    public TrackProbeChannelOption channelOption;
    [Header("Overrides")]
    [Range(0,32)]public byte routeOverride;
    public TrackSurfaceType surfaceOverride;
    [Header("Detection")]
    public TrackNavigationProbe[] collisions;
    public TrackNavigationProbe[] connections;
    public TrackProbeSample[] samples;
    public TrackNavigationPortal[] portals;
    public bool startValid;
    public Vector3 startPoint;
    public Vector3 startUp;
    [Header("Progress")]
    public TrackProgressSegment progressObj;
    [Header("Properties")]
    [Range(1,10)]public float floor = 10;
    /// <summary>
    /// Used both as the length of validateStart's ground ray and as the distance from the transform
    /// at which lateral sampling stops.
    /// </summary>
    [Range(1,100)]public float radius = 100;
    public float angleFilter = 90;
    /// <summary>
    /// vertIncrement sets the ground ray length (plus 10%) and the drop after an empty sample.
    /// horzIncrement sets the lateral step and the barrier ray length (plus 10%).
    /// </summary>
    public float vertIncrement = 2;
    public float horzIncrement = 2;
    public int maxSamples = 1000;
    public bool allowAutoClamp = true;
    public bool allowAutoRotation = true;
    public const string c_trackSurfaceString = "TrackSurface";
    public const string c_trackBarrierString = "TrackBarrier";

    /// <summary>
    /// Starts as a 1-unit box around startPoint and grows to include the startPoint of every
    /// non-null probe in collisions.
    /// </summary>
    public Bounds bounds {
        get { 
            Bounds dimensions = new Bounds(startPoint, Vector3.one);
            if(collisions != null) {
                for(int i = 0; i < collisions.Length; i += 1) {
                    TrackNavigationProbe other = collisions[i];
                    if(!other) {
                        continue;
                    }
                    dimensions.Encapsulate(other.startPoint);
                }
            }
            return dimensions;
        }
    }

    /// <summary>
    /// A plane through startPoint whose normal is the probe's forward axis; the lateral walk
    /// projects every sample onto it.
    /// </summary>
    public Plane plane {
        get { 
            return new Plane(transform.forward, startPoint);
        }
    }

    public bool calculateStartingPosition(int layerSurface, ref Vector3 outPositon) {
        // layerSurface is a single layer index, not a mask; 1 << layerSurface turns it into a
        // one-layer mask. The ray goes down along the probe's local axis for at most floor units.
        if(Physics.Raycast(transform.position,transform.rotation * Vector3.down, out RaycastHit hitSurface, floor, 1 << layerSurface)) {
            outPositon = hitSurface.point;
            return true;
        }
        return false;
    }

    /// <summary>
    /// On a hit, startPoint is lifted one unit along the probe's local up from the hit point, and
    /// startUp becomes the hit's interpolated normal. On a miss, both keep the raw transform values
    /// and startValid is false.
    /// </summary>
    public void validateStart() {
        startPoint = transform.position;
        startUp = transform.rotation * Vector3.up;
        int layerSurface = LayerMask.NameToLayer(c_trackSurfaceString);
        if(!Physics.Raycast(startPoint, -startUp, out RaycastHit hitSurface, radius, 1<<layerSurface)) {
            startValid = false; 
            return;
        }
        startPoint = hitSurface.point + transform.rotation * Vector3.up;
        startUp = hitSurface.interpolatedNormal();
        startValid = true;
    }
    public void performLateralSampling() {
        int layerSurface = LayerMask.NameToLayer(c_trackSurfaceString);
        int layerBarrier = LayerMask.NameToLayer(c_trackBarrierString);
        Plane sampleTarget = plane;
        // The left walk may use all of maxSamples and the right walk gets the remainder. For
        // example, 1000 with 700 on the left leaves 300 for the right, or none if the left used
        // all 1000.
        List<TrackProbeSample> samplesLeft = performSampling(transform.rotation * Vector3.left, sampleTarget, maxSamples, layerSurface, layerBarrier);
        int lenLeft = samplesLeft.Count;
        List<TrackProbeSample> samplesRight = performSampling(transform.rotation * Vector3.right, sampleTarget, maxSamples - lenLeft, layerSurface, layerBarrier);
        int lenRight = samplesRight.Count;
        samples = new TrackProbeSample[lenLeft+lenRight];
        // Left samples are copied in reverse, so the array runs from the far left to the start and
        // then out to the right. With three left and two right samples the order is L3 L2 L1 R1
        // R2.
        for(int i = 0; i < lenLeft; i += 1) {
            samples[i] = samplesLeft[lenLeft - (i+1)];
        }
        for(int i = 0; i < lenRight; i += 1) {
            samples[lenLeft + i] = samplesRight[i];
        }
    }
    /// <summary>
    /// Works like the instance overload, with these differences: it starts from a caller-supplied
    /// origin and up, uses one increment for the ground ray, barrier ray and step, and moves along
    /// sampleDirection without rotating for slope. It also stops once a sample reaches the positive
    /// side of targetPlane rather than on a radius.
    /// </summary>
    public static List<TrackProbeSample> performSampling(Vector3 sampleOrigin, Vector3 sampleUp, float sampleIncrements, Vector3 sampleDirection, Plane samplePlane, Plane targetPlane, int sampleLimit, int layerSurface, int layerBarrier) {
        List<TrackProbeSample> samples = new List<TrackProbeSample>();
        if(sampleLimit <= 0) {
            return samples;
        }
        if(targetPlane.GetSide(sampleOrigin)) {
            return samples; // If our initial sample doesn't pass the target sample plane, we can skip sampling since we'll have zero points.
        }
        TrackProbeSample sample = new TrackProbeSample();
        sample.position = sampleOrigin;
        sample.up = sampleUp;
        do {
            // Sample ground seeking layer for interaction with surface.
            if(Physics.Raycast(sample.position,-sample.up, out RaycastHit surfaceHit, sampleIncrements + (sampleIncrements * 0.1f), 1 << layerSurface)) {
                Collider c_ground = surfaceHit.collider;
                // Without a cached mesh contact for the collider the surface is Unknown; otherwise
                // it takes the collider's cached surface type.
                MeshRenderer c_surface = RaceCarGroundPlane.GetCachedMeshContact(c_ground);
                if(c_surface == null) {
                    sample.surface = TrackSurfaceType.Unknown;
                }
                else{
                    sample.surface = TrackSurfaceHexSection.GetCachedColliderTrackSurfaceType(c_ground);
                }
                sample.up = surfaceHit.interpolatedNormal();
                // The next sample starts one unit above the hit along the surface normal.
                sample.position = surfaceHit.point + sample.up;
                // If we encounter a hit with a barrier mask we must terminate our seek.
                if(Physics.Raycast(sample.position,sampleDirection, out surfaceHit, sampleIncrements + (sampleIncrements * 0.1f), 1 << layerBarrier)) {
                    sample.type = TrackProbeType.Barrier;
                    samples.Add(sample);
                    break; 
                }
                // If we find a drivable surface, we record it and continue to the next.
                sample.type = TrackProbeType.Drivable;
                samples.Add(sample);
                sample.position += (sampleDirection * sampleIncrements);
            } else {
                sample.surface = TrackSurfaceType.Unknown;
                sample.type = TrackProbeType.Empty;
                samples.Add(sample);
                // An empty sample drops the next position one increment along the original up, so
                // the walk can find lower ground beyond an edge; each empty sample still counts
                // toward the limit.
                sample.position -= (sampleUp * sampleIncrements);
            }
            // Project the sample to the plane, so we don't drift when following a sloped surface.
            float planeDistance = samplePlane.GetDistanceToPoint(sample.position);
            // Subtracting the normal times the signed distance puts the point exactly on the
            // plane.
            sample.position -= samplePlane.normal * planeDistance;
            // If the current drivable iteration has passed the plane, we terminate.
            if(targetPlane.GetSide(sample.position)) {
                break; 
            }
        }while(samples.Count < sampleLimit);
        return samples;
    }
    public  List<TrackProbeSample> performSampling(Vector3 sampleDirection, Plane samplePlane, int sampleLimit, int layerSurface, int layerBarrier) {
        List<TrackProbeSample> samples = new List<TrackProbeSample>();
        if(sampleLimit <= 0) {
            return samples;
        }
        // Starts from startPoint and startUp as last set by validateStart or serialized, and does
        // not read startValid.
        TrackProbeSample sample = new TrackProbeSample();
        sample.position = startPoint;
        sample.up = startUp;
        do {
            // Sample ground seeking layer for interaction with surface.
            if(Physics.Raycast(sample.position,-sample.up, out RaycastHit surfaceHit, vertIncrement + (vertIncrement * 0.1f), 1 << layerSurface)) {
                Collider c_ground = surfaceHit.collider;
                MeshRenderer c_surface = RaceCarGroundPlane.GetCachedMeshContact(c_ground);
                if(c_surface == null) {
                    sample.surface = TrackSurfaceType.Unknown;
                }
                else{
                    sample.surface = TrackSurfaceHexSection.GetCachedColliderTrackSurfaceType(c_ground);
                }
                sample.up = surfaceHit.interpolatedNormal();
                sample.position = surfaceHit.point + sample.up;
                // If we encounter a hit with a barrier mask we must terminate our seek.
                if(Physics.Raycast(sample.position,sampleDirection, out surfaceHit, horzIncrement + (horzIncrement * 0.1f), 1 << layerBarrier)) {
                    sample.type = TrackProbeType.Barrier;
                    samples.Add(sample);
                    break; 
                }
                // If we find a drivable surface, we record it and continue to the next.
                sample.type = TrackProbeType.Drivable;
                samples.Add(sample);
                // The step direction is rotated from the start normal to the current normal so it
                // follows the slope; on ground parallel to the start the rotation is identity.
                Quaternion surfaceRotation = Quaternion.FromToRotation(startUp, sample.up);
                sample.position += (surfaceRotation * sampleDirection * horzIncrement);
            } else {
                sample.surface = TrackSurfaceType.Unknown;
                sample.type = TrackProbeType.Empty;
                samples.Add(sample);
                // Empty samples drop along startUp rather than the last surface normal.
                sample.position -= (startUp * vertIncrement);
            }
            // Project the sample to the plane, so we don't drift when following a sloped surface.
            float planeDistance = samplePlane.GetDistanceToPoint(sample.position);
            sample.position -= samplePlane.normal * planeDistance;
            // If the current sample exceeds the probes circle constraint, we terminate.
            float proboLength = Vector3.Distance(sample.position, this.transform.position);
            if(proboLength > radius) {
                break; 
            }
        }while(samples.Count < sampleLimit);
        return samples;
    }
}
