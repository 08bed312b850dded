#if UNITY_EDITOR
using UnityEditor;
#endif
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

[ExecuteInEditMode]
[AddComponentMenu("")]
public class TrackProgressSector : MonoBehaviour
{
    [Header("Cached Connectivity Data")]
    [ReadOnly]
    public TrackProgressSegment startSegment;
    [ReadOnly]
    public TrackProgressSegment endSegment;
    [ReadOnly]
    public int index;
    [ReadOnly]
    public TrackProgressSector[] backwards;
    [ReadOnly]
    public TrackProgressSector[] forwards;

    [Header("Cached Progress Data")]
    [ReadOnly]
    public float sectorLength;
    [ReadOnly]
    public float progressStart;
    [ReadOnly]
    public float progressEnd;

    void OnDrawGizmosSelected()
    {
        DrawGizmosForwardConnections();
        DrawGizmosSegments();
        DrawGizmosBackwardConnections();
    }

    void DrawGizmosSegments()
    {
        Gizmos.color = Color.yellow;
        TrackProgressSegment currentSegment = startSegment;
        while (currentSegment != endSegment)
        {
            // draw a line
            TrackProgressSegment[] forwards = currentSegment.primaryForwards;
            if (forwards == null)
                break;
            if (forwards.Length < 1)
                break;
            TrackProgressSegment nextSegment = forwards[0];
            Gizmos.DrawLine(currentSegment.position, nextSegment.position);

            currentSegment = nextSegment;
        }
    }

    void DrawGizmosForwardConnections()
    {
        if (forwards != null)
        {
            Gizmos.color = Color.green;
            for (int i = 0; i < forwards.Length; i++)
            {
                TrackProgressSector connection = forwards[i];
                Gizmos.DrawLine(endSegment.position, connection.startSegment.position + (connection.startSegment.rotation * Vector3.left));
            }
        }
    }

    void DrawGizmosBackwardConnections()
    {
        if (backwards != null)
        {
            Gizmos.color = Color.red;
            for (int i = 0; i < backwards.Length; i++)
            {
                TrackProgressSector connection = backwards[i];
                Gizmos.DrawLine(startSegment.position, connection.endSegment.position + (connection.endSegment.rotation * Vector3.right));
            }
        }
    }

    internal PathCheckResult forwardPathExists(TrackProgressSector startingSector)
    {
        List<TrackProgressSector> doneList = new List<TrackProgressSector>();
        List<TrackProgressSector> searchList = new List<TrackProgressSector>();
        searchList.Add(this);

        do
        {
            TrackProgressSector checkingSector = searchList[0];
            searchList.RemoveAt(0);

            if (checkingSector == startingSector)
                return PathCheckResult.HasPath;
            if (checkingSector.forwards != null)
            {
                for (int i = 0; i < checkingSector.forwards.Length; i++)
                {
                    TrackProgressSector nextSector = checkingSector.forwards[i];
                    if (nextSector == this)
                        return PathCheckResult.NoPathLoop;
                    if (searchList.Contains(nextSector))
                        continue;
                    if (doneList.Contains(nextSector))
                        continue;
                    searchList.Add(nextSector);
                }
            }

            doneList.Add(checkingSector);
        }
        while (searchList.Count > 0);

        return PathCheckResult.NoPath;
    }

    internal PathCheckResult backwardPathExists(TrackProgressSector startingSector)
    {
        List<TrackProgressSector> doneList = new List<TrackProgressSector>();
        List<TrackProgressSector> searchList = new List<TrackProgressSector>();
        searchList.Add(this);

        do
        {
            TrackProgressSector checkingSector = searchList[0];
            searchList.RemoveAt(0);

            if (checkingSector == startingSector)
                return PathCheckResult.HasPath;
            if (checkingSector.backwards != null)
            {
                for (int i = 0; i < checkingSector.backwards.Length; i++)
                {
                    TrackProgressSector nextSector = checkingSector.backwards[i];
                    if (nextSector == this)
                        return PathCheckResult.NoPathLoop;
                    if (searchList.Contains(nextSector))
                        continue;
                    if (doneList.Contains(nextSector))
                        continue;
                    searchList.Add(nextSector);
                }
            }

            doneList.Add(checkingSector);
        }
        while (searchList.Count > 0);

        return PathCheckResult.NoPath;
    }

    internal float calculateForwardsLength()
    {
        float distance = startSegment.forwardsLength;
        TrackProgressSegment currentSegment = startSegment;
        if (currentSegment != endSegment)
        {
            do
            {
                TrackProgressSegment[] forwards = currentSegment.primaryForwards;
                if (forwards == null)
                    break;
                if (forwards.Length < 1)
                    break;
                currentSegment = forwards[0];

                distance += currentSegment.forwardsLength;
            }
            while (currentSegment != endSegment);
        }

        return distance;
    }
}
