/*
 * Renders many sparks as one dynamic mesh of ribbons. Recreate preallocates maxSparks ribbons of
 * numBars two-vertex bars. Each emitted spark overwrites the next ribbon in a ring, storing start
 * position, velocity, acceleration, spawn time, lifetime and size in vertex channels. Vertices are
 * written only at emission, so any motion must come from the material's shader. OnLoaded must run
 * before emitting, since it fetches the components and builds the buffers.
 */
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class SparkEmitter : MonoBehaviour, ILoadingEvents
{
    private MeshRenderer meshRenderer;
    private MeshFilter meshFilter;
    private Material material;
    private Mesh mesh;


    public void OnLoaded()
    {
        meshRenderer = GetComponent<MeshRenderer>();
        meshFilter = GetComponent<MeshFilter>();
        //when recreating for a restart, reset the mesh draw head:
        writeIdx = 0;

        Recreate();
    }

    public void OnUnload()
    {

    }

    List<int> indices = new List<int>();
    List<Color> colors = new List<Color>();
    List<Vector3> positions = new List<Vector3>();
    List<Vector4> uvs = new List<Vector4>();
    List<Vector3> accelerations = new List<Vector3>();
    List<Vector3> initialVelocities = new List<Vector3>();
    List<Vector4> props = new List<Vector4>();

    void Recreate()
    {
        numBars = TrailsSettings.sparks.numBars;
        maxSparks = TrailsSettings.sparks.maxSparksPerMesh;

        // Destroys the previous pair so repeated loads do not pile up hidden objects.
        // HideAndDontSave keeps the new ones out of saved scenes, which matters under
        // ExecuteInEditMode.
        if (material != null) DestroyImmediate(material);
        if (mesh != null) DestroyImmediate(mesh);
        material = new Material(Shader.Find("Calnelia/sparks"));
        material.hideFlags = HideFlags.HideAndDontSave;
        meshRenderer.sharedMaterial = material;
        material.mainTexture = TrailsSettings.sparks.defaultTexture;
        mesh = new Mesh();
        mesh.MarkDynamic();
        mesh.hideFlags = HideFlags.HideAndDontSave;
        meshFilter.mesh = mesh;

        indices.Clear();
        colors.Clear();
        positions.Clear();
        uvs.Clear();
        accelerations.Clear();
        initialVelocities.Clear();
        props.Clear();

        // Each spark gets 2 * numBars vertices and numBars - 1 quads; with numBars 4 that is 8
        // vertices and 18 indices. UV x runs from 0 to 1 along the ribbon, while y and z mark its
        // two sides.
        for (int i = 0; i < maxSparks; i++)
        {

            int startvertexIdx = positions.Count;

            //first bar is special since it has a triangle strip on both sides. then the rest of the bars just push two vertices
            //we just go in order:
            //first vertex
            positions.Add(Vector3.zero);
            positions.Add(Vector3.zero);
            colors.Add(Color.clear);
            colors.Add(Color.clear);
            initialVelocities.Add(Vector3.zero);
            initialVelocities.Add(Vector3.zero);
            accelerations.Add(Vector3.zero);
            accelerations.Add(Vector3.zero);
            uvs.Add(new Vector4(0, 0, -0.5f, 0));
            uvs.Add(new Vector4(0, 1, 0.5f, 0));
            props.Add(Vector4.zero); //used to store life time and other things
            props.Add(Vector4.zero);

            for (int j = 1; j < numBars; j++)
            {
                float percent = (float)j / (float)(numBars - 1);
                positions.Add(Vector3.zero); positions.Add(Vector3.zero);
                colors.Add(Color.clear); colors.Add(Color.clear);
                initialVelocities.Add(Vector3.zero); initialVelocities.Add(Vector3.zero);
                accelerations.Add(Vector3.zero); accelerations.Add(Vector3.zero);
                uvs.Add(new Vector4(percent, 0, -0.5f, 0)); uvs.Add(new Vector4(percent, 1, 0.5f, 0));
                props.Add(Vector4.zero); props.Add(Vector4.zero);


                // Two triangles join this bar's vertex pair to the next pair, and advancing the
                // start by 2 slides the quad along the strip.
                indices.Add(startvertexIdx + 0);
                indices.Add(startvertexIdx + 1);
                indices.Add(startvertexIdx + 2);
                indices.Add(startvertexIdx + 1);
                indices.Add(startvertexIdx + 2);
                indices.Add(startvertexIdx + 3);
                startvertexIdx += 2;
            }
         }

        //upload to mesh for the first time:
        mesh.SetVertices(positions);
        mesh.SetUVs(0, uvs);
        mesh.SetUVs(1, initialVelocities);
        mesh.SetUVs(2, accelerations);
        mesh.SetUVs(3, props);
        mesh.SetColors(colors);
        mesh.SetIndices(indices.ToArray(), MeshTopology.Triangles, 0);
        mesh.UploadMeshData(false);




    }


    //true if mesh needs reuploading
    bool dirty;
    Vector3 localExtents;
    int numBars;
    int maxSparks;

    void Update()
    {
        // Merges any number of CreateSpark calls in a frame into a single upload.
        if(dirty)
        {
            mesh.SetVertices(positions);
            mesh.SetUVs(0, uvs);
            mesh.SetUVs(1, initialVelocities);
            mesh.SetUVs(2, accelerations);
            mesh.SetUVs(3, props);
            mesh.SetColors(colors);
            // A box centred on the local origin, sized from the extents CreateSpark has grown, so
            // that culling covers every emission point.
            mesh.bounds = new Bounds(Vector3.zero, localExtents * 2);
            mesh.UploadMeshData(false);
            dirty = false;
        }
    }

    float DistributeFunc()
    {
        //returns a value in the range 0, 1, usually clustered around 0.5
        float val = Random.value;
        // The fifth power pulls values toward 0: 0.75 becomes 0.5, then 0.03125, then 0.515625.
        val = val * 2 - 1;
        val = val * val * val * val * val;
        val = (val + 1) * 0.5f;
        return val;
    }
    float DistributeFunc(float min, float max)
    {
        return Mathf.Lerp(min, max, DistributeFunc());
    }
    int writeIdx = 0;
    void CreateSpark(Vector3 localPos, Vector3 localVel, Vector3 localAccel, float age, float tscale, float size)
    {
        // Extents only ever grow, padded by one unit beyond each emission point.
        localExtents.x = Mathf.Max(localExtents.x, Mathf.Abs(localPos.x) + 1);
        localExtents.y = Mathf.Max(localExtents.y, Mathf.Abs(localPos.y) + 1);
        localExtents.z = Mathf.Max(localExtents.z, Mathf.Abs(localPos.z) + 1);

        // Ring buffer: spark slots are 2 * numBars vertices apart and wrap back to the oldest.
        // With 3 slots of 8 vertices, writeIdx 3 maps to 24 % 24 = 0.
        int idx = (writeIdx * numBars * 2) % positions.Count;
        writeIdx++;
        // Each later bar stores the previous value times tscale, so with 0.9 the bars get 1, 0.9,
        // 0.81 and so on in props.w.
        float accumulator = 1;
        for (int i = 0; i < numBars; i++)
        {
            // x is the spawn time, y the lifetime and z the size; colors and UVs keep the values
            // Recreate gave them.
            Vector4 prop = new Vector4(Time.timeSinceLevelLoad, age, size, accumulator);
            for(int j = 0; j < 2; j++)
            {
                positions[idx] = localPos;
                initialVelocities[idx] = localVel;
                accelerations[idx] = localAccel;
                props[idx] = prop;
                idx++;
            }
            accumulator *= tscale;
        }
        dirty = true;
    }

    public void EmitFromLocalPoint(Vector3 localPos, Vector3 localVelocity)
    {
        // Gravity points down in world space and is rotated into local space, because all spark
        // data is stored in local space.
        Vector3 localAccel = transform.InverseTransformDirection(Vector3.up * - TrailsSettings.sparks.defaultGravity);
        //lifetime:
        float lifeTime = TrailsSettings.sparks.lifeTimeBase * Mathf.Max(1.0f + DistributeFunc(-TrailsSettings.sparks.lifeTimeDistribution, TrailsSettings.sparks.lifeTimeDistribution), 0);
        //tscale:
        float tscale = TrailsSettings.sparks.defaultTScale;
        //size:
        float size = TrailsSettings.sparks.defaultSize * Random.Range(0.9f, 1.1f);
        // Lifetime is lifeTimeBase times 1 plus a value within ±lifeTimeDistribution clustered at
        // 0, clamped at zero. With base 2 and distribution 0.5 it lies between 1 and 3, mostly
        // near 2. Size varies by ±10%.
        CreateSpark(localPos, localVelocity, localAccel, lifeTime, tscale, size);
    }

    public void EmitFromWorldPoint(Vector3 worldPos, Vector3 worldVelocity)
    {
        Vector3 localPos = transform.InverseTransformPoint(worldPos);
        // InverseTransformVector also undoes scale, unlike the direction call used for gravity.
        Vector3 localVel = transform.InverseTransformVector(worldVelocity);
        EmitFromLocalPoint(localPos, localVel);
    }
}
