using UnityEngine;

// Holds the lap-progress sectors of a track's gameplay scene; each race car starts its lap at the starting sector's first segment.
[DisallowMultipleComponent]
public class TrackProgressAnalyser : MonoBehaviour
{
    public static TrackProgressAnalyser instance { get; private set; }

    [ReadOnly]
    public TrackProgressSector startingSector;

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }
}
