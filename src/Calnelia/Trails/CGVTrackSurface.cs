using FluffyUnderware.Curvy.Generator;

namespace Calnelia.Trails
{
    /// <summary>
    /// A virtual track surface: the mesh data of one track section, not yet written to a mesh. CreateTrack turns these
    /// into track-surface objects.
    /// </summary>
    public class CGVTrackSurface : CGVMesh
    {
        public CGVTrackSurface(CGVMesh source) : base(source)
        {
        }
    }
}
