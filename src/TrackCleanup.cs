/*
 * Static helpers that turn a generated track hierarchy into plain objects for export.
 * RemoveCurvyComponentsUnderTransform first rescues the output of mesh and game-object modules
 * into new sibling containers. It then deletes the generator modules, the generator, splines,
 * controllers and pools, and every CurvyGlobalManager in the scene. The other helpers delete
 * generator marker components, all children, empty leaf objects or inactive objects beneath a
 * container. All deletions use DestroyImmediate, so their effects are visible to code that runs
 * right after each call.
 */
using UnityEngine;
using System.Collections.Generic;

using FluffyUnderware.Curvy;
using FluffyUnderware.Curvy.Generator;
using FluffyUnderware.Curvy.Generator.Modules;
using FluffyUnderware.Curvy.Controllers;
using FluffyUnderware.DevTools;

public class TrackCleanup : MonoBehaviour
{
    public static void RemoveCurvyComponentsUnderTransform(Transform container)
    {
        // A null container is ignored.
        if (container == null)
            return;

        Debug.Log("Removing all nested Curvy components under "+
            container.gameObject.name, container.gameObject);

        // If we're exporting the actual generated track, and not the path spline (e.g. from .PathClone prefab)
        if(container.GetComponent<CurvyGenerator>() != null)
        {
            // Holds the transforms of every CreateMesh and CreateGameObject module beneath the
            // generator; their children are the generated output to keep.
            List<Transform> generatorContainerTransforms = new List<Transform>();
            // 1st pass: Find all container path transforms attached to it's genrator children,
            // we want to isolate them so we don't lose the generated meshes and prefabs
            // for each generator container we find, add it's transform reference to the list
            // we will stitch them back onto a new gameobject for export

            // Find meshes
            foreach (var item in container.GetComponentsInChildren<CreateMesh>())
            {
                generatorContainerTransforms.Add(item.transform);
            }

            // Find gameobjects
            foreach (var item in container.GetComponentsInChildren<CreateGameObject>())
            {
                generatorContainerTransforms.Add(item.transform);
            }

            // 2nd pass: Move all of the found generator containers to a new, temp object
            foreach (var item in generatorContainerTransforms)
            {
                // Create a temp object under the parent of the container object
                var tempContainer = new GameObject(container.gameObject.name + "_" + item.gameObject.name + "_Exported");
                // Each module's output gets its own container beside the original, named from both
                // objects, so Track and Mesh give Track_Mesh_Exported.
                tempContainer.transform.SetParent(container.parent);

                // move all children (meshes) from container to a member list,
                // then add them to the new object
                Transform[] children = item.GetComponentsInChildren<Transform>();
                // The children array is a snapshot, so reparenting during the loop doesn't disturb
                // it; only direct children move, and they take their own descendants with them.
                foreach (Transform child in children)
                {
                    // Don't reparent the root
                    if ((child != item) && (child.parent == item))
                    {
                        CGMeshResource res = child.GetComponent<CGMeshResource>();
                        if (res)
                        {
                            // Remove generator component from mesh, so it's not affected by any incidental updates
                            GameObject.DestroyImmediate(res);
                        }
                        child.SetParent(tempContainer.transform);
                    }
                }
            }



            // destroy each geneator module child object we attached to
            foreach (var item in container.GetComponentsInChildren<CGModule>())
            {
                // This runs after the outputs were moved away; destroying a module's object
                // earlier would destroy the generated meshes under it.
                GameObject.DestroyImmediate(item.gameObject);
            }

            // 2nd pass - destroy any components we can't save after all exportable objects are isolated and moved to a new parent
            GameObject.DestroyImmediate(container.GetComponent<CurvyGenerator>());
        }

        // Remove any broken MetaCG refernences
        foreach (MetaCGOptions item in container.GetComponentsInChildren<MetaCGOptions>())
        {
            // These removals run for any container, generator or not; GetComponentsInChildren
            // without arguments skips inactive objects, so components on those stay.
            GameObject.DestroyImmediate(item);
        }

        // Grab all CurvySplineSegment components in the container's heirarchy
        foreach (CurvySplineSegment item in container.GetComponentsInChildren<CurvySplineSegment>())
        {
            GameObject.DestroyImmediate(item);
        }

        // Remove CurvySpline components from the container's heirarchy
        foreach (CurvySpline item in container.GetComponentsInChildren<CurvySpline>())
        {
            GameObject.DestroyImmediate(item);
        }

        // Remove SplineControllers similarly
        foreach (SplineController item in container.GetComponentsInChildren<SplineController>())
        {
            GameObject.DestroyImmediate(item);
        }
        // Remove any custom controllers similarly
        foreach (VolumeController item in container.GetComponentsInChildren<VolumeController>())
        {
            GameObject.DestroyImmediate(item);
        }

        // Remove any PoolManagers found under our container transform heirarchy
        foreach (PoolManager item in container.GetComponentsInChildren<PoolManager>())
        {
            GameObject.DestroyImmediate(item);
        }

        // Remove any ComponentPools found under our container transform heirarchy
        foreach (ComponentPool item in container.GetComponentsInChildren<ComponentPool>())
        {
            GameObject.DestroyImmediate(item);
        }

        // Remove all CurvyGlobalManagers in the scene
        CurvyGlobalManager[] managers = GameObject.FindObjectsOfType<CurvyGlobalManager>();
        // Scans the whole scene, not just the container, and destroys each manager's object along
        // with its children.
        foreach (CurvyGlobalManager manager in managers)
        {
            GameObject.DestroyImmediate(manager.gameObject);
        }
    }

    public static void RemoveGeneratorsUnderTransform(Transform container)
    {
        // Find generators for barriers
        foreach (BarrierGenerator item in container.GetComponentsInChildren<BarrierGenerator>())
        {
            // Only the generator components are removed; their game objects and children stay in
            // place.
            GameObject.DestroyImmediate(item);
        }

        // Find generators for decorations
        foreach (TrackDecorationGenerator item in container.GetComponentsInChildren<TrackDecorationGenerator>())
        {
            GameObject.DestroyImmediate(item);
        }

        // Find generators for custom prefabs
        foreach (PrefabGenerator item in container.GetComponentsInChildren<PrefabGenerator>())
        {
            GameObject.DestroyImmediate(item);
        }
    }

    public static void RemoveAllChildren(Transform container)
    {
        // Remove ALL derivative child objects (Track Collider, Track Mesh, etc)
        foreach (Transform item in container.GetComponentsInChildren<Transform>())
        {
            // Skip our parent reference; Don't try to delete our base GO!
            if (item == null || item == container)
                continue;

            GameObject.DestroyImmediate(item.gameObject);
        }
    }

    public static void RemoveEmptyTransforms(Transform container)
    {
        // Remove any empty child transforms under our parent container
        foreach (Transform transform in container.GetComponentsInChildren<Transform>())
        {
            if (transform == null)
                continue;

            if (transform == container)
                continue;

            // An object counts as empty when it has no children and no component besides its
            // Transform, such as a bare grouping object left after its contents were moved.
            if ((transform.childCount <= 0) && (transform.GetComponents<Component>().Length <= 1))
            {
                GameObject.DestroyImmediate(transform.gameObject);
            }
        }
    }

    public static void RemoveInactiveObjects(Transform container)
    {
        // Parameter true: Include inactive components (both self and children)
        foreach (Transform transform in container.GetComponentsInChildren<Transform>(true))
        {
            // Destroying an inactive parent also destroys its descendants still listed in the
            // snapshot, and the null check skips those.
            if (transform == null)
                continue;
            // activeSelf is checked, so an object that is itself active but sits under an inactive
            // parent is removed only along with that parent.
            if (transform.gameObject.activeSelf == false)
            {
                GameObject.DestroyImmediate(transform.gameObject);
            }
        }
    }
}
