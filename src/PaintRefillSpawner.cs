/*
 * On enable, gathers the extrusion volume of each active track-surface mesh under this object,
 * fills a child container with a fixed pool of refill boxes cloned from a VolumeController prefab,
 * and scatters the boxes onto random volumes. OnDisable destroys the pool and clears the volume
 * list, so toggling the component rebuilds everything. placePaintRefillBoxes can be called again
 * to rescatter the existing pool.
 */
using System.Collections.Generic;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Controllers;
using FluffyUnderware.Curvy.Generator.Modules;
using FluffyUnderware.Curvy.Generator;
using UnityEngine;

[DisallowMultipleComponent]
public class PaintRefillSpawner : MonoBehaviour
{
    /// <summary>
    /// Compared against an int counter, so a fractional value rounds up: 2.5 makes boxes 0, 1 and
    /// 2.
    /// </summary>
    public float maxNumOfPaintRefillsInCache;
    public VolumeController paintRefillPrefab;
    public List<VolumeController> paintRefillBoxes;
    public List<CGDataReference> trackSurfaceVolumes;

    void Reset()
    {
        maxNumOfPaintRefillsInCache = 50;
    }

    void OnEnable()
    {
        if (!paintRefillPrefab)
        {
            Debug.LogError("Cannot spawn paint refill box - no paintRefill prefab has been set inside the PaintRefillSpawner component", gameObject);
            return;
        }

        // Find all the track surface volumes in the scene, for spawning paint refills on.
        trackSurfaceVolumes = new List<CGDataReference>();
        // Only active children are searched.
        CreateMesh[] createMeshes = transform.GetComponentsInChildren<CreateMesh>();
        for (int i = 0; i < createMeshes.Length; i++)
        {
            MeshRenderer meshRenderer = createMeshes[i].GetComponentInChildren<MeshRenderer>();
            if (!meshRenderer)
            {
                Debug.LogError("TrackSurface mesh doesn't have a MeshRenderer component: " + createMeshes[i].gameObject.name, createMeshes[i].gameObject);
                continue;
            }

            // Meshes on other layers are skipped without an error.
            if (meshRenderer.gameObject.layer != LayerMask.NameToLayer("TrackSurface"))
                continue;

            CurvyGenerator curvyGenerator = TrackSurfaceUtility.getCurvyGeneratorFromTrackSurface(meshRenderer);
            // Each track-surface generator must hold at least one BuildShapeExtrusion; the first
            // one's "Volume" output is used.
            List<BuildShapeExtrusion> modules = curvyGenerator.FindModules<BuildShapeExtrusion>(false);
            trackSurfaceVolumes.Add(new CGDataReference(modules[0], "Volume"));
        }

        if (trackSurfaceVolumes.Count <= 0)
        {
            Debug.LogError("Cannot paint refill box - no track surface volumes found in the scene.", gameObject);
            return;
        }

        // Check or create our gameobject container for the spawned paint refill boxes
        Transform container = transform.Find("PaintRefillContainer");
        if (!container)
        {
            container = new GameObject("PaintRefillContainer").transform;
            container.parent = transform;
        }

        // Instatiate our refill boxes
        paintRefillBoxes = new List<VolumeController>();
        for (int i = 0; i < maxNumOfPaintRefillsInCache; i++)
        {
            GameObject newRefillObj = Instantiate(paintRefillPrefab.gameObject);
            newRefillObj.name = paintRefillPrefab.name + " " + i;
            newRefillObj.transform.parent = container;
            VolumeController newRefill = newRefillObj.GetComponent<VolumeController>();
            paintRefillBoxes.Add(newRefill);
        }

        // Needs both lists filled, so it runs only after the checks above pass.
        placePaintRefillBoxes();
    }

    void OnDisable()
    {
        if (paintRefillBoxes != null)
        {
            for (int i = 0; i < paintRefillBoxes.Count; i++)
            {
                // Entries already destroyed elsewhere compare as null and are skipped.
                if (paintRefillBoxes[i])
                    Destroy(paintRefillBoxes[i].gameObject);
            }
            paintRefillBoxes.Clear();
        }
        trackSurfaceVolumes.Clear();
    }

    public void placePaintRefillBoxes()
    {
        // Each box picks a volume and positions independently, so several boxes may land on the
        // same volume or overlap.
        for (int i = 0; i < paintRefillBoxes.Count; i++)
        {
            CGDataReference randomVolumeRef = trackSurfaceVolumes[Random.Range(0, trackSurfaceVolumes.Count)];
            paintRefillBoxes[i].Volume = randomVolumeRef;
            paintRefillBoxes[i].InitialPosition = Random.Range(0.0f, 1.0f);
            paintRefillBoxes[i].CrossInitialPosition = paintRefillBoxes[i].CrossPosition = Random.Range(0.05f, 0.95f);
        }
    }
}
