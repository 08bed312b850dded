using FluffyUnderware.Curvy.Generator;
using UnityEngine;

namespace Calnelia.Trails
{
    /// <summary>
    /// A generated track-surface object: a mesh resource whose object also carries the paintable hex section.
    /// </summary>
    [RequireComponent(typeof(TrackSurfaceHexSection))]
    public class CGTrackSurfaceResource : CGMeshResource
    {
        public TrackSurfaceHexSection TrackSurface
        {
            get { return GetComponent<TrackSurfaceHexSection>(); }
        }
    }
}
