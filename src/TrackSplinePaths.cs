/*
 * Holds candidate routes, each a list of sectors with a summed cost, ordered cheapest first.
 */
using System;
using UnityEngine;

[Serializable]
public class TrackSplinePaths
{
    [SerializeField]
    public TrackSplinePath[] paths;

    public TrackSplinePaths(TrackSplinePath[] paths)
    {
        this.paths = paths;
        // Array.Sort reorders the passed array in place. For example, costs 12, 5 and 9 become 5,
        // 9 and 12, so index 0 is shortestRoute.
        Array.Sort(this.paths, (x, y) => x.cost.CompareTo(y.cost));
    }

    public int noofPaths
    {
        get
        {
            return paths.Length;
        }
    }

    public TrackSplinePath this[int i]
    {
        get
        {
            return paths[i];
        }
    }

    public TrackSplinePath shortestRoute
    {
        get
        {
            // Both route properties return null for an empty set.
            return paths.Length > 0 ? paths[0] : null;
        }
    }

    public TrackSplinePath longestRoute
    {
        get
        {
            return paths.Length > 0 ? paths[paths.Length - 1] : null;
        }
    }
}

[Serializable]
public class TrackSplinePath
{
    [SerializeField]
    public float cost;

    [SerializeField]
    public TrackSplineSector[] sectors;

    public TrackSplinePath(int size)
    {
        // Slots start null and are filled by the path builder, which also accumulates cost from
        // zero.
        sectors = new TrackSplineSector[size];
        cost = 0;
    }
}
