/*
 * Smooths raycast normals on mesh colliders by blending the hit triangle's vertex normals with
 * barycentric weights. Each collider's mesh arrays are copied once into a static list kept sorted
 * by collider instance ID; lookups binary-search that list, and a miss builds an entry and inserts
 * it at the returned position. Entries stay until ClearCachedMeshData runs, so a collider whose
 * sharedMesh changes keeps its old arrays until then.
 */
using UnityEngine;
using System.Collections.Generic;

internal static class PhysicsExtensions
{
    public struct CachedMeshData
    {
        public MeshCollider collider;
        public int instanceId;
        public Mesh mesh;

        public Vector3[] normals;
        public int[] triangles;
        public int[][] subMeshTriangles;
    }

    public static List<CachedMeshData> CachedMeshDatabase =
        new List<CachedMeshData>();

    public static void ClearCachedMeshData()
    {
        CachedMeshDatabase.Clear();
    }

    public static CachedMeshData GetCachedMeshData(MeshCollider collider)
    {
        // First search for a cached version.
        int index = binarySearchCache(collider);
        if (index < 0)
        {
            return makeCacheData(collider);
        }
        else
        {
            return CachedMeshDatabase[index];
        }
    }

    private static CachedMeshData makeCacheData(MeshCollider collider)
    {
        var result = new CachedMeshData();
        result.collider = collider;
        result.instanceId = collider.GetInstanceID();

        // Access and cache the properties of the mesh.
        result.mesh = collider.sharedMesh;
        result.normals = result.mesh.normals;
        result.triangles = result.mesh.triangles;
        result.subMeshTriangles = new int[result.mesh.subMeshCount][];
        for (int i = 0; i < result.mesh.subMeshCount; ++i)
        {
            result.subMeshTriangles[i] = result.mesh.GetTriangles(i);
        }

        // Searches again for the insertion point; complementing the result undoes
        // binarySearchCache's encoding and keeps the list sorted.
        int index = binarySearchCache(collider);
        CachedMeshDatabase.Insert(~index, result);

        return result;
    }

    /// <summary>
    /// Returns the matching index, or else the complement of where the ID belongs: with IDs 3, 7, 9
    /// and a search for 8, searchL ends at 2 and ~2 (-3) is returned.
    /// </summary>
    private static int binarySearchCache(MeshCollider collider)
    {
        int searchCollider = collider.GetInstanceID();

        int searchL = 0;
        int searchR = CachedMeshDatabase.Count - 1;
        while (searchL <= searchR)
        {
            int searchM = (searchL + searchR) / 2;
            int compare = CachedMeshDatabase[searchM].instanceId;
            if (compare < searchCollider)
            {
                searchL = searchM + 1;
            }
            else if (compare > searchCollider)
            {
                searchR = searchM - 1;
            }
            else
            {
                return searchM;
            }
        }

        return ~searchL;
    }

    public static Vector3 interpolatedNormal(this RaycastHit hit)
    {
        MeshCollider meshCollider = hit.collider as MeshCollider;
        // Colliders that are not MeshColliders, or that have no shared mesh, fall back to the
        // physics normal.
        bool isMesh = !(meshCollider == null || meshCollider.sharedMesh == null);
        if (!isMesh)
        {
            return hit.normal;
        }

        var data = GetCachedMeshData(meshCollider);

        var normals = data.normals;
        var triangles = data.triangles;

        // Each triangle takes three consecutive entries in triangles, so triangle k uses entries
        // 3k to 3k+2.
        Vector3 n0 = normals[triangles[hit.triangleIndex * 3 + 0]];
        Vector3 n1 = normals[triangles[hit.triangleIndex * 3 + 1]];
        Vector3 n2 = normals[triangles[hit.triangleIndex * 3 + 2]];

        Vector3 retN = hit.normal;
        // The face normal is moved into the collider's local space so it can be compared with the
        // mesh normals, which are local.
        Vector3 localN = hit.collider.transform.InverseTransformDirection(retN);

        // HACK: Retain faceted normals on edges which have both shared normals facing away from the faceted normal. Removes smoothing across those edges (a.k.a walls(usually))
        bool isPlanarEdge = Vector3.Dot(localN, n0) < 0 || Vector3.Dot(localN, n1) < 0 || Vector3.Dot(localN, n2) < 0;

        if (!isPlanarEdge)
        {
            // Interpolate normal.
            Vector3 baryCenter = hit.barycentricCoordinate;
            // Weights are the barycentric coordinates: (0.5, 0.25, 0.25) takes half of n0 and a
            // quarter each of n1 and n2, then renormalises.
            Vector3 interpolatedNormal = n0 * baryCenter.x + n1 * baryCenter.y + n2 * baryCenter.z;
            interpolatedNormal = interpolatedNormal.normalized;

            // Transform normal from local to world space.
            Transform hitTransform = hit.collider.transform;
            retN = hitTransform.TransformDirection(interpolatedNormal);
        }

        return retN;
    }
}
