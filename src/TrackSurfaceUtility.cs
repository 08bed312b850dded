/*
 * Static lookups linking a track surface MeshRenderer to its Curvy generator, path spline,
 * cross-section shape and volume data. In play mode each lookup lazily creates its own static
 * dictionary and memoises results; in edit mode nothing is cached and every call searches again.
 * Entries are never evicted one by one, so they persist until clearTrackSurfaceCaches runs.
 * Lookups chain: spline-to-surface scans the generator cache first, and the volume data and
 * cross-section lookups build on those.
 */
using System.Collections.Generic;
using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Generator;
using FluffyUnderware.Curvy.Generator.Modules;
using Calnelia;
using UnityEngine;

public class TrackSurfaceUtility : MonoBehaviour
{
    static Dictionary<MeshRenderer, CurvySpline> splineCache;
    static Dictionary<MeshRenderer, CGVolume> volumeCache;
    static Dictionary<CurvySpline, CGDataReference> volumeDataCache;
    static Dictionary<CurvySpline, MeshRenderer> meshRendererCache;
    static Dictionary<MeshRenderer, CurvyGenerator> curvyGeneratorCache;
    static Dictionary<MeshRenderer, CurvySpline> crossSectionCache;

    /// <summary>
    /// Dictionaries are created lazily, so any still null are skipped; cleared ones stay allocated
    /// for reuse.
    /// </summary>
    public static void clearTrackSurfaceCaches()
    {
        if (splineCache != null)
        {
            splineCache.Clear();
        }

        if (volumeCache != null)
        {
            volumeCache.Clear();
        }

        if (volumeDataCache != null)
        {
            volumeDataCache.Clear();
        }

        if (meshRendererCache != null)
        {
            meshRendererCache.Clear();
        }

        if (curvyGeneratorCache != null)
        {
            curvyGeneratorCache.Clear();
        }

        if (crossSectionCache != null)
        {
            crossSectionCache.Clear();
        }
    }

    /// <summary>
    /// Uses the first InputSplinePath found anywhere under the surface's parent generator.
    /// </summary>
    public static CurvySpline getTrackSplineFromTrackSurface(MeshRenderer trackSurface)
    {
        if (Application.isPlaying)
        {
            if (splineCache == null)
                splineCache = new Dictionary<MeshRenderer, CurvySpline>();

            if (splineCache.ContainsKey(trackSurface))
                return splineCache[trackSurface];
        }

        CurvyGenerator curvyGenerator = trackSurface.GetComponentInParent<CurvyGenerator>();
        InputSplinePath inputPath = curvyGenerator.transform.GetComponentInChildren<InputSplinePath>();

        if (Application.isPlaying)
            splineCache.Add(trackSurface, inputPath.Spline);

        return inputPath.Spline;
    }

    /// <summary>
    /// Returns null when there is no parent generator or no BuildVolumeMesh module; those nulls are
    /// not cached, so later calls search again.
    /// </summary>
    public static CGVolume getTrackVolumeFromTrackSurface(MeshRenderer trackSurface)
    {
        if (Application.isPlaying)
        {
            if (volumeCache == null)
                volumeCache = new Dictionary<MeshRenderer, CGVolume>();

            if (volumeCache.ContainsKey(trackSurface))
                return volumeCache[trackSurface];
        }

        CurvyGenerator curvyGenerator = trackSurface.GetComponentInParent<CurvyGenerator>();
        if (!curvyGenerator)
            return null;

        List<BuildVolumeMesh> buildVolumeMeshes = curvyGenerator.FindModules<BuildVolumeMesh>(false);
        if (buildVolumeMeshes == null || buildVolumeMeshes.Count == 0)
            return null;

        // Reads the CGVolume currently on the first BuildVolumeMesh's input slot.
        CGVolume volume = buildVolumeMeshes[0].InVolume.GetData<CGVolume>();

        if (Application.isPlaying)
            volumeCache.Add(trackSurface, volume);

        return volume;
    }

    /// <summary>
    /// Walks spline to surface to generator, finds the InputSplinePath using this spline, and
    /// references the "Volume" output of a BuildShapeExtrusion under that path's parent. Null
    /// results are not cached.
    /// </summary>
    public static CGDataReference getTrackVolumeDataFromSpline(CurvySpline trackSpline)
    {
        if (Application.isPlaying)
        {
            if (volumeDataCache == null)
                volumeDataCache = new Dictionary<CurvySpline, CGDataReference>();

            if (volumeDataCache.ContainsKey(trackSpline))
                return volumeDataCache[trackSpline];
        }

        MeshRenderer meshRenderer = getTrackSurfaceFromTrackSpline(trackSpline);
        if (meshRenderer == null)
            return null;
        CurvyGenerator curvyGenerator = getCurvyGeneratorFromTrackSurface(meshRenderer);
        if (!curvyGenerator)
            return null;

        InputSplinePath[] inputPaths = curvyGenerator.transform.GetComponentsInChildren<InputSplinePath>();
        if (inputPaths == null)
            return null;

        for (int i = 0; i < inputPaths.Length; i++)
        {
            if (inputPaths[i].Spline == trackSpline)
            {
                // The extrusion module must sit under the same parent as the matching input path.
                BuildShapeExtrusion buildShapeExtrusion = inputPaths[i].transform.parent.GetComponentInChildren<BuildShapeExtrusion>();

                CGDataReference volumeData = new CGDataReference(buildShapeExtrusion, "Volume");

                if (Application.isPlaying)
                    volumeDataCache.Add(trackSpline, volumeData);

                return volumeData;
            }
        }
        return null;
    }

    /// <summary>
    /// Two-phase search: first the generators already cached by getCurvyGeneratorFromTrackSurface,
    /// then every CurvyGenerator in the scene. Only the first InputSplinePath of each generator is
    /// compared, and only the scene scan requires a CreateMesh renderer on the TrackSurface layer.
    /// </summary>
    public static MeshRenderer getTrackSurfaceFromTrackSpline(CurvySpline trackSpline)
    {
        if (Application.isPlaying)
        {
            if (meshRendererCache == null)
                meshRendererCache = new Dictionary<CurvySpline, MeshRenderer>();

            if (meshRendererCache.ContainsKey(trackSpline))
                return meshRendererCache[trackSpline];
        }

        CurvyGenerator generator = null;

        // Check the generator cache first
        if (curvyGeneratorCache != null)
        {
            foreach (KeyValuePair<MeshRenderer, CurvyGenerator> kvp in curvyGeneratorCache)
            {
                // Skips null entries and destroyed generators, which compare as null.
                if (kvp.Value == null)
                    continue;

                InputSplinePath inputPath = kvp.Value.GetComponentInChildren<InputSplinePath>();
                if (!inputPath)
                    continue;

                if (inputPath.Spline == trackSpline)
                {
                    generator = kvp.Value;
                    break;
                }
            }
        }

        if (!generator)
        {
            // Not already in the cache, look through all those in the scene
            CurvyGenerator[] generators = FindObjectsOfType(typeof(CurvyGenerator)) as CurvyGenerator[];
            for (int i = 0; i < generators.Length; i++)
            {
                InputSplinePath inputPath = generators[i].GetComponentInChildren<InputSplinePath>();
                if (!inputPath)
                    continue;

                CreateMesh curvyMesh = generators[i].GetComponentInChildren<CreateMesh>();
                if (!curvyMesh)
                    continue;

                MeshRenderer meshRenderer = curvyMesh.GetComponentInChildren<MeshRenderer>();
                if (!meshRenderer)
                    continue;

                if (meshRenderer.gameObject.layer != LayerMask.NameToLayer("TrackSurface"))
                    continue;

                if (inputPath.Spline == trackSpline)
                {
                    generator = generators[i];
                    break;
                }
            }
        }

        if (generator == null)
            return null;

        // Returns the renderer under the generator's first CreateMesh.
        CreateMesh _curvyMesh = generator.GetComponentInChildren<CreateMesh>();
        MeshRenderer _meshRenderer = _curvyMesh.GetComponentInChildren<MeshRenderer>();

        // A null result returns early above and is never cached.
        if (Application.isPlaying)
            meshRendererCache.Add(trackSpline, _meshRenderer);

        return _meshRenderer;
    }

    public static CurvyGenerator getCurvyGeneratorFromTrackSurface(MeshRenderer trackSurface)
    {
        if (Application.isPlaying)
        {
            if (curvyGeneratorCache == null)
                curvyGeneratorCache = new Dictionary<MeshRenderer, CurvyGenerator>();

            if (curvyGeneratorCache.ContainsKey(trackSurface))
                return curvyGeneratorCache[trackSurface];
        }

        CurvyGenerator curvyGenerator = trackSurface.GetComponentInParent<CurvyGenerator>();

        // A missing generator is cached as null too, so later calls return null without searching.
        if (Application.isPlaying)
            curvyGeneratorCache.Add(trackSurface, curvyGenerator);

        return curvyGenerator;
    }

    public static CurvySpline getCrossSectionFromTrackSurface(MeshRenderer trackSurface)
    {
        if (Application.isPlaying)
        {
            if (crossSectionCache == null)
                crossSectionCache = new Dictionary<MeshRenderer, CurvySpline>();

            if (crossSectionCache.ContainsKey(trackSurface))
                return crossSectionCache[trackSurface];
        }

        // Goes through the generator cache, then takes the Shape of the first InputSplineShape
        // module; a null result is not cached.
        CurvyGenerator curvyGenerator = getCurvyGeneratorFromTrackSurface(trackSurface);
        if (curvyGenerator)
        {
            List<InputSplineShape> inputShapes = curvyGenerator.FindModules<InputSplineShape>(true);
            InputSplineShape inputShape = (inputShapes != null && inputShapes.Count > 0) ? inputShapes[0] : null;
            if (!inputShape)
                return null;

            if (Application.isPlaying)
                crossSectionCache.Add(trackSurface, inputShape.Shape);

            return inputShape.Shape;
        }

        return null;
    }

    /// <summary>
    /// Has no cache of its own; it relies on the surface and cross-section caches.
    /// </summary>
    public static CurvySpline getCrossSectionFromTrackSpline(CurvySpline trackSpline)
    {
        MeshRenderer meshRenderer = getTrackSurfaceFromTrackSpline(trackSpline);
        if (meshRenderer == null)
            return null;

        return getCrossSectionFromTrackSurface(meshRenderer);
    }
}
