// Stand-in for Curvy Generator's data classes (FluffyUnderware.Curvy.Generator), written for the .NET build: rasterized
// shapes and paths, volumes (a path extruded along a cross shape) and virtual meshes. Positions are in generator space.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace FluffyUnderware.Curvy.Generator
{
    public abstract class CGData
    {
        public virtual int Count => 0;
    }

    // Samples of a spline: F is the relative distance (0..1), SourceF the spline's TF.
    public class CGShape : CGData
    {
        public Vector3[] Position = new Vector3[0];
        public Vector3[] Direction = new Vector3[0];
        public Vector3[] Normal = new Vector3[0];
        public float[] F = new float[0];
        public float[] SourceF = new float[0];
        public float Length;
        public bool Closed;
        public override int Count => F.Length;

        // Index i of the sample piece holding f (F[i] <= f <= F[i+1]) and the fraction along it.
        public int GetFIndex(float f, out float frag)
        {
            frag = 0f;
            if (F.Length < 2) return 0;
            f = Mathf.Clamp01(f);
            int lo = 0, hi = F.Length - 1;
            while (hi - lo > 1) { int mid = (lo + hi) / 2; if (F[mid] <= f) lo = mid; else hi = mid; }
            float span = F[hi] - F[lo];
            frag = span > 0f ? Mathf.Clamp01((f - F[lo]) / span) : 0f;
            return lo;
        }

        public Vector3 InterpolatePosition(float f)
        {
            if (Count == 0) return Vector3.zero;
            int i = GetFIndex(f, out float frag);
            return Count < 2 ? Position[0] : Vector3.Lerp(Position[i], Position[i + 1], frag);
        }
    }

    public class CGPath : CGShape
    {
        public void Interpolate(float f, out Vector3 position, out Vector3 direction, out Vector3 up)
        {
            position = InterpolatePosition(f);
            if (Count < 2) { direction = Vector3.forward; up = Vector3.up; return; }
            int i = GetFIndex(f, out float frag);
            direction = Vector3.Lerp(Direction[i], Direction[i + 1], frag).normalized;
            up = Vector3.Lerp(Normal[i], Normal[i + 1], frag).normalized;
        }
    }

    // The cross shape placed at every path sample: vertex (p, c) is Vertices[p * CrossSize + c].
    public class CGVolume : CGPath
    {
        public Vector3[] Vertices;
        public Vector3[] VertexNormals;
        public float[] CrossF;
        public int CrossSize => CrossF.Length;
        public int VertexCount => Vertices.Length;

        public CGVolume(CGPath path, CGShape cross)
        {
            Position = path.Position; Direction = path.Direction; Normal = path.Normal;
            F = path.F; SourceF = path.SourceF; Length = path.Length; Closed = path.Closed;
            CrossF = (float[])cross.F.Clone();
            Vertices = new Vector3[path.Count * cross.Count];
            VertexNormals = new Vector3[Vertices.Length];
        }

        // Point at path position pathF (0..1) and cross position crossF (0..1), with the path direction and the surface normal.
        public void InterpolateVolume(float pathF, float crossF, out Vector3 position, out Vector3 direction, out Vector3 up)
        {
            int cs = CrossSize;
            if (Count < 2 || cs < 2) { Interpolate(pathF, out position, out direction, out up); return; }
            int p = GetFIndex(pathF, out float pf);
            int c = CrossIndex(crossF, out float cf);
            int a = p * cs + c, b = (p + 1) * cs + c;
            position = Vector3.Lerp(Vector3.Lerp(Vertices[a], Vertices[a + 1], cf), Vector3.Lerp(Vertices[b], Vertices[b + 1], cf), pf);
            up = Vector3.Lerp(Vector3.Lerp(VertexNormals[a], VertexNormals[a + 1], cf), Vector3.Lerp(VertexNormals[b], VertexNormals[b + 1], cf), pf).normalized;
            direction = Vector3.Lerp(Direction[p], Direction[p + 1], pf).normalized;
        }

        public Vector3 InterpolateVolumePosition(float pathF, float crossF)
        {
            InterpolateVolume(pathF, crossF, out Vector3 pos, out Vector3 _, out Vector3 _);
            return pos;
        }

        // Length of the cross section at path position pathF.
        public float GetCrossLength(float pathF)
        {
            int cs = CrossSize;
            if (Count < 2 || cs < 2) return 0f;
            int p = GetFIndex(pathF, out float pf);
            float a = 0f, b = 0f;
            for (int c = 0; c < cs - 1; c++)
            {
                a += Vector3.Distance(Vertices[p * cs + c], Vertices[p * cs + c + 1]);
                b += Vector3.Distance(Vertices[(p + 1) * cs + c], Vertices[(p + 1) * cs + c + 1]);
            }
            return Mathf.Lerp(a, b, pf);
        }

        int CrossIndex(float f, out float frag)
        {
            f = Mathf.Clamp01(f);
            int i = 0;
            while (i < CrossF.Length - 2 && CrossF[i + 1] <= f) i++;
            float span = CrossF[i + 1] - CrossF[i];
            frag = span > 0f ? Mathf.Clamp01((f - CrossF[i]) / span) : 0f;
            return i;
        }
    }

    public class CGVSubMesh : CGData
    {
        public int[] Triangles;
        public Material Material;
        public CGVSubMesh(Material material = null) : this(new int[0], material) { }
        public CGVSubMesh(int[] triangles, Material material = null) { Triangles = triangles; Material = material; }
        public override int Count => Triangles.Length;
    }

    // A mesh not yet written to a Unity Mesh. Empty UV, UV2, Normal or Tangents arrays mean "none".
    public class CGVMesh : CGData
    {
        public Vector3[] Vertex;
        public Vector2[] UV = new Vector2[0];
        public Vector2[] UV2 = new Vector2[0];
        public Vector3[] Normal = new Vector3[0];
        public Vector4[] Tangents = new Vector4[0];
        public CGVSubMesh[] SubMeshes = new CGVSubMesh[0];

        public CGVMesh() : this(0) { }
        public CGVMesh(int vertexCount, bool addUV = false, bool addUV2 = false, bool addNormals = false, bool addTangents = false)
        {
            Vertex = new Vector3[vertexCount];
            if (addUV) UV = new Vector2[vertexCount];
            if (addUV2) UV2 = new Vector2[vertexCount];
            if (addNormals) Normal = new Vector3[vertexCount];
            if (addTangents) Tangents = new Vector4[vertexCount];
        }
        public CGVMesh(CGVolume volume) : this(volume.VertexCount, true, false, true)
        {
            volume.Vertices.CopyTo(Vertex, 0);
            volume.VertexNormals.CopyTo(Normal, 0);
        }
        public CGVMesh(CGVMesh source)
        {
            Vertex = (Vector3[])source.Vertex.Clone(); UV = (Vector2[])source.UV.Clone(); UV2 = (Vector2[])source.UV2.Clone();
            Normal = (Vector3[])source.Normal.Clone(); Tangents = (Vector4[])source.Tangents.Clone();
            SubMeshes = source.SubMeshes.Select(s => new CGVSubMesh((int[])s.Triangles.Clone(), s.Material)).ToArray();
        }

        public override int Count => Vertex.Length;
        public bool HasUV => UV.Length > 0;
        public bool HasUV2 => UV2.Length > 0;
        public bool HasNormals => Normal.Length > 0;
        public bool HasTangents => Tangents.Length > 0;

        public Material[] GetMaterials() => SubMeshes.Select(s => s.Material).ToArray();

        // Appends another mesh; sub meshes with the same material are joined.
        public void MergeVMesh(CGVMesh other)
        {
            int n = Count, m = other.Count;
            Vertex = Join(Vertex, n, other.Vertex, m);
            UV = Join(UV, n, other.UV, m); UV2 = Join(UV2, n, other.UV2, m);
            Normal = Join(Normal, n, other.Normal, m); Tangents = Join(Tangents, n, other.Tangents, m);
            var subs = SubMeshes.ToList();
            foreach (var s in other.SubMeshes)
            {
                var shifted = s.Triangles.Select(t => t + n).ToArray();
                var same = subs.FirstOrDefault(x => x.Material == s.Material);
                if (same != null) same.Triangles = same.Triangles.Concat(shifted).ToArray();
                else subs.Add(new CGVSubMesh(shifted, s.Material));
            }
            SubMeshes = subs.ToArray();
        }

        static T[] Join<T>(T[] a, int na, T[] b, int nb)
        {
            if (a.Length == 0 && b.Length == 0) return a;
            var r = new T[na + nb];
            if (a.Length == na) a.CopyTo(r, 0);
            if (b.Length == nb) b.CopyTo(r, na);
            return r;
        }

        public void ToMesh(ref Mesh msh)
        {
            if (msh == null) msh = new Mesh();
            msh.Clear();
            msh.vertices = Vertex;
            if (HasUV) msh.uv = UV;
            if (HasUV2) msh.uv2 = UV2;
            if (HasNormals) msh.normals = Normal;
            if (HasTangents) msh.tangents = Tangents;
            msh.subMeshCount = SubMeshes.Length;
            for (int i = 0; i < SubMeshes.Length; i++) msh.SetTriangles(SubMeshes[i].Triangles, i);
            msh.RecalculateBounds();
        }
    }
}
