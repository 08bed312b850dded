/*
 * Keeps one lazily created shared set of three projector lists, one per decal mode, each held in
 * ascending instance-id order. Register and Unregister pick a list from the projector's
 * registeredMode, then use a binary search over ids to find where to insert or which slot to
 * remove. The lists stay sorted only if every change goes through these methods.
 */
using System.Collections.Generic;
using UnityEngine;


public class DecalService
{
    private static DecalService instance;

    public DecalService()
    {
        decals = new List<DecalProjector>();
        diffuse = new List<DecalProjector>();
        normals = new List<DecalProjector>();
    }

    public static DecalService Instance
    {
        get
        {
            if (instance == null)
                instance = new DecalService();
            return instance;
        }
    }

    public List<DecalProjector> decals { get; private set; }
    public List<DecalProjector> diffuse { get; private set; }
    public List<DecalProjector> normals { get; private set; }

    /// <summary>
    /// Example: for ids [3, 7, 9], searching for 8 ends with low 2 and returns ~2 = -3, while a
    /// found id returns its index.
    /// </summary>
    static int binarySearchDecal(List<DecalProjector> cache, int instanceId)
    {
        var low = 0;
        var high = cache.Count - 1;

        while (low <= high)
        {
            var mid = (low + high) / 2;
            var midId = cache[mid].GetInstanceID();

            if (midId < instanceId)
                low = mid + 1;
            else if (midId > instanceId)
                high = mid - 1;
            else
                return mid; // key found
        }

        // Returns bitwise complement of the index of the next element that is larger or, if there is no larger element, the bitwise complement of Count.
        return ~low; // key not found
    }

    public void Register(DecalProjector d)
    {
        switch (d.registeredMode)
        {
            case DecalMode.Diffuse:
                Register(d, diffuse);
                break;
            case DecalMode.Normals:
                Register(d, normals);
                break;
            case DecalMode.Default:
            default:
                Register(d, decals);
                break;
        }
    }

    void Register(DecalProjector d, List<DecalProjector> cache)
    {
        // perform a binary search to insert element at right location
        var index = binarySearchDecal(cache, d.GetInstanceID());
        // A new id gives a negative index whose complement is its sorted slot; registering the
        // same projector twice gives a non-negative index, so ~index is negative and Insert
        // throws.
        cache.Insert(~index, d);
    }

    public void Unregister(DecalProjector d)
    {
        switch (d.registeredMode)
        {
            case DecalMode.Diffuse:
                Unregister(d, diffuse);
                break;
            case DecalMode.Normals:
                Unregister(d, normals);
                break;
            case DecalMode.Default:
            default:
                Unregister(d, decals);
                break;
        }
    }

    void Unregister(DecalProjector d, List<DecalProjector> cache)
    {
        // perform a binary search to remove element at right location
        var index = binarySearchDecal(cache, d.GetInstanceID());
        // The projector's registeredMode must still match the list it was added to; an id not in
        // that list gives a negative index, and RemoveAt throws.
        cache.RemoveAt(index);
    }
}
