using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class TrackSurfaceProperties : MonoBehaviour {
    public TrackSurfaceType trackSurfaceType; // Only to be set, never to be read directly. Read from the collider.
    public List<TrackProgressSegment> linkedProgressSegments;

    void Awake() {
    }
}
