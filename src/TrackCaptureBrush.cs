/*
 * Holds the data a track painter reads from a brush: team, capture type, radius, positions,
 * texcoord, target surface and bounds. Subclasses and PaintGate clear dirty each time they write
 * new data.
 */
using Calnelia;
using UnityEngine;

[AddComponentMenu("")]
public class TrackCaptureBrush : MonoBehaviour
{
    public bool dirty {get; set;}
    [System.NonSerialized]public TrackCaptureType type;
    [System.NonSerialized]public int team;
    [System.NonSerialized]public float radius;

    public virtual bool isValidBrush() { return true; }

    /// <summary>
    /// Static maps to -1 and Wildcard to the race mode's numOfTeams; every other type returns the
    /// brush's own team.
    /// </summary>
    public int calculateBrushTeamValue() {
        switch(type) {
            case TrackCaptureType.Static:
                return -1;
            case TrackCaptureType.Wildcard:
                return RaceController.instance.state.raceMode.numOfTeams;
            default:
                return team;
        }
    }

    public Bounds bounds {get; set;}
    public Vector3 currPaintingPosition {get; set;}
    public Vector3 prevPaintingPosition {get; set;}
    public Vector2 texcoord {get; set;}
    public MeshRenderer cachedSurfaceMesh{get; set;}
    public bool reset {get; set; }
}
