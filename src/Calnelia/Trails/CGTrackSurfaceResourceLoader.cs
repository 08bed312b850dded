using FluffyUnderware.Curvy.Generator;
using UnityEngine;

namespace Calnelia.Trails
{
    /// <summary>
    /// Makes and removes the "TrackSurface" resources that CreateTrack asks its generator for.
    /// </summary>
    [ResourceLoader("TrackSurface")]
    public class CGTrackSurfaceResourceLoader : ICGResourceLoader
    {
        public Component Create(CGModule cgModule, string context)
        {
            CGTrackSurfaceResource surface = new GameObject("TrackSurface").AddComponent<CGTrackSurfaceResource>();
            // The section shows its paint on the surface's own renderer
            surface.TrackSurface.meshRenderer = surface.Renderer;
            return surface;
        }

        public void Destroy(CGModule cgModule, Component obj, string context, bool kill)
        {
            if (obj != null)
                Object.DestroyImmediate(obj.gameObject);
        }
    }
}
