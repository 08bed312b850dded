// Stand-in for UnityEngine.Mesh (CPU-side mesh data: vertex attributes, submesh indices, bounds, normal/tangent recalculation), written for the .NET build.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        static readonly int[] NoInts = new int[0];
        // Arrays are replaced, never written in place, so a shallow copy of a Mesh never shares mutations.
        Vector3[] m_Vertices = new Vector3[0], m_Normals = new Vector3[0];
        Vector4[] m_Tangents = new Vector4[0];
        Color[] m_Colors = new Color[0];
        Vector4[][] m_UVs = new Vector4[8][];
        int[][] m_Indices = { NoInts };
        MeshTopology[] m_Topology = { MeshTopology.Triangles };
        Bounds m_Bounds;
        bool m_Dynamic, m_Readable = true;
        internal int version;

        public Mesh() { }

        public int vertexCount => m_Vertices.Length;
        public bool isReadable => m_Readable;
        public Bounds bounds { get => m_Bounds; set => m_Bounds = value; }

        public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set { m_Vertices = Copy(value); version++; } }
        public Vector3[] normals { get => (Vector3[])m_Normals.Clone(); set => m_Normals = Copy(value); }
        public Vector4[] tangents { get => (Vector4[])m_Tangents.Clone(); set => m_Tangents = Copy(value); }
        public Color[] colors { get => (Color[])m_Colors.Clone(); set => m_Colors = Copy(value); }
        public Color32[] colors32
        {
            get { var r = new Color32[m_Colors.Length]; for (int i = 0; i < r.Length; i++) r[i] = m_Colors[i]; return r; }
            set { var c = new Color[value?.Length ?? 0]; for (int i = 0; i < c.Length; i++) c[i] = value[i]; m_Colors = c; }
        }
        public Vector2[] uv { get => GetUV2(0); set => SetUVArray(0, value); }
        public Vector2[] uv2 { get => GetUV2(1); set => SetUVArray(1, value); }
        public Vector2[] uv3 { get => GetUV2(2); set => SetUVArray(2, value); }
        public Vector2[] uv4 { get => GetUV2(3); set => SetUVArray(3, value); }
        public Vector2[] uv5 { get => GetUV2(4); set => SetUVArray(4, value); }
        public Vector2[] uv6 { get => GetUV2(5); set => SetUVArray(5, value); }
        public Vector2[] uv7 { get => GetUV2(6); set => SetUVArray(6, value); }
        public Vector2[] uv8 { get => GetUV2(7); set => SetUVArray(7, value); }

        static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();
        static T[] Copy<T>(List<T> a) => a == null ? new T[0] : a.ToArray();

        Vector2[] GetUV2(int ch)
        {
            Vector4[] src = ch >= 0 && ch < 8 ? m_UVs[ch] : null;
            if (src == null) return new Vector2[0];
            var r = new Vector2[src.Length];
            for (int i = 0; i < r.Length; i++) r[i] = new Vector2(src[i].x, src[i].y);
            return r;
        }
        void SetUVArray(int ch, Vector2[] v)
        {
            if (v == null || v.Length == 0) { SetUVChannel(ch, null); return; }
            var r = new Vector4[v.Length];
            for (int i = 0; i < r.Length; i++) r[i] = new Vector4(v[i].x, v[i].y, 0, 0);
            SetUVChannel(ch, r);
        }
        void SetUVChannel(int ch, Vector4[] data)
        {
            if (ch < 0 || ch > 7) throw new ArgumentOutOfRangeException("channel");
            var uvs = (Vector4[][])m_UVs.Clone();
            uvs[ch] = data != null && data.Length > 0 ? data : null;
            m_UVs = uvs;
            if (ch == 0 || ch == 1) version++;
        }
        internal Vector3[] VerticesNoCopy => m_Vertices;
        internal Vector2[] UVNoCopy(int ch) => GetUV2(ch);

        public void SetVertices(List<Vector3> inVertices) => vertices = Copy(inVertices);
        public void SetVertices(Vector3[] inVertices) => vertices = inVertices;
        public void SetNormals(List<Vector3> inNormals) => m_Normals = Copy(inNormals);
        public void SetNormals(Vector3[] inNormals) => normals = inNormals;
        public void SetTangents(List<Vector4> inTangents) => m_Tangents = Copy(inTangents);
        public void SetTangents(Vector4[] inTangents) => tangents = inTangents;
        public void SetColors(List<Color> inColors) => m_Colors = Copy(inColors);
        public void SetColors(Color[] inColors) => colors = inColors;
        public void SetColors(List<Color32> inColors) => colors32 = inColors?.ToArray();
        public void SetColors(Color32[] inColors) => colors32 = inColors;
        public void SetUVs(int channel, List<Vector2> uvs) => SetUVs(channel, uvs?.ToArray());
        public void SetUVs(int channel, List<Vector3> uvs) => SetUVs(channel, uvs?.ToArray());
        public void SetUVs(int channel, List<Vector4> uvs) => SetUVChannel(channel, Copy(uvs));
        public void SetUVs(int channel, Vector2[] uvs) => SetUVArray(channel, uvs);
        public void SetUVs(int channel, Vector3[] uvs)
        {
            if (uvs == null) { SetUVChannel(channel, null); return; }
            var r = new Vector4[uvs.Length];
            for (int i = 0; i < r.Length; i++) r[i] = new Vector4(uvs[i].x, uvs[i].y, uvs[i].z, 0);
            SetUVChannel(channel, r);
        }
        public void SetUVs(int channel, Vector4[] uvs) => SetUVChannel(channel, Copy(uvs));

        public void GetVertices(List<Vector3> result) { result.Clear(); result.AddRange(m_Vertices); }
        public void GetNormals(List<Vector3> result) { result.Clear(); result.AddRange(m_Normals); }
        public void GetTangents(List<Vector4> result) { result.Clear(); result.AddRange(m_Tangents); }
        public void GetColors(List<Color> result) { result.Clear(); result.AddRange(m_Colors); }
        public void GetColors(List<Color32> result) { result.Clear(); result.AddRange(colors32); }
        public void GetUVs(int channel, List<Vector4> result) { result.Clear(); if (m_UVs[channel] != null) result.AddRange(m_UVs[channel]); }
        public void GetUVs(int channel, List<Vector2> result)
        {
            result.Clear();
            if (m_UVs[channel] != null) foreach (var v in m_UVs[channel]) result.Add(new Vector2(v.x, v.y));
        }
        public void GetUVs(int channel, List<Vector3> result)
        {
            result.Clear();
            if (m_UVs[channel] != null) foreach (var v in m_UVs[channel]) result.Add(new Vector3(v.x, v.y, v.z));
        }

        public int subMeshCount
        {
            get => m_Indices.Length;
            set
            {
                if (value < 0) throw new ArgumentOutOfRangeException(nameof(value));
                var idx = new int[value][];
                var top = new MeshTopology[value];
                for (int i = 0; i < value; i++)
                {
                    idx[i] = i < m_Indices.Length ? m_Indices[i] : NoInts;
                    top[i] = i < m_Topology.Length ? m_Topology[i] : MeshTopology.Triangles;
                }
                m_Indices = idx; m_Topology = top; version++;
            }
        }

        public int[] triangles
        {
            get
            {
                var all = new List<int>();
                for (int i = 0; i < m_Indices.Length; i++) all.AddRange(GetTriangles(i));
                return all.ToArray();
            }
            set
            {
                m_Indices = new[] { Copy(value) };
                m_Topology = new[] { MeshTopology.Triangles };
                version++;
                RecalculateBounds();
            }
        }

        void CheckSubMesh(int submesh)
        {
            if (submesh < 0 || submesh >= m_Indices.Length) throw new IndexOutOfRangeException("Failed getting/setting indices. Submesh index is out of bounds.");
        }
        public MeshTopology GetTopology(int submesh) { CheckSubMesh(submesh); return m_Topology[submesh]; }
        public uint GetIndexCount(int submesh) { CheckSubMesh(submesh); return (uint)m_Indices[submesh].Length; }
        public int[] GetIndices(int submesh) { CheckSubMesh(submesh); return (int[])m_Indices[submesh].Clone(); }
        public void GetIndices(List<int> indices, int submesh) { indices.Clear(); indices.AddRange(GetIndices(submesh)); }
        public int[] GetTriangles(int submesh)
        {
            CheckSubMesh(submesh);
            int[] idx = m_Indices[submesh];
            switch (m_Topology[submesh])
            {
                case MeshTopology.Triangles: return (int[])idx.Clone();
                case MeshTopology.Quads:
                    var r = new int[idx.Length / 4 * 6];
                    for (int q = 0, o = 0; q + 3 < idx.Length; q += 4)
                    {
                        r[o++] = idx[q]; r[o++] = idx[q + 1]; r[o++] = idx[q + 2];
                        r[o++] = idx[q]; r[o++] = idx[q + 2]; r[o++] = idx[q + 3];
                    }
                    return r;
                default: return new int[0];
            }
        }
        public void GetTriangles(List<int> triangles, int submesh) { triangles.Clear(); triangles.AddRange(GetTriangles(submesh)); }

        public void SetTriangles(int[] triangles, int submesh) => SetIndices(triangles, MeshTopology.Triangles, submesh, true, 0);
        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds) => SetIndices(triangles, MeshTopology.Triangles, submesh, calculateBounds, 0);
        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds, int baseVertex) => SetIndices(triangles, MeshTopology.Triangles, submesh, calculateBounds, baseVertex);
        public void SetTriangles(List<int> triangles, int submesh) => SetIndices(triangles?.ToArray(), MeshTopology.Triangles, submesh, true, 0);
        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds) => SetIndices(triangles?.ToArray(), MeshTopology.Triangles, submesh, calculateBounds, 0);
        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds, int baseVertex) => SetIndices(triangles?.ToArray(), MeshTopology.Triangles, submesh, calculateBounds, baseVertex);
        public void SetIndices(int[] indices, MeshTopology topology, int submesh) => SetIndices(indices, topology, submesh, true, 0);
        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds) => SetIndices(indices, topology, submesh, calculateBounds, 0);
        public void SetIndices(List<int> indices, MeshTopology topology, int submesh, bool calculateBounds = true, int baseVertex = 0) => SetIndices(indices?.ToArray(), topology, submesh, calculateBounds, baseVertex);
        /// <summary>
        /// Indices are stored without any check in this stub, while Unity rejects a triangle list
        /// whose length is not a multiple of three or whose indices point past the vertex count.
        /// </summary>
        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds, int baseVertex)
        {
            CheckSubMesh(submesh);
            int[] data = Copy(indices);
            if (baseVertex != 0) for (int i = 0; i < data.Length; i++) data[i] += baseVertex;
            var idx = (int[][])m_Indices.Clone();
            var top = (MeshTopology[])m_Topology.Clone();
            idx[submesh] = data; top[submesh] = topology;
            m_Indices = idx; m_Topology = top;
            version++;
            if (calculateBounds) RecalculateBounds();
        }

        public void Clear() => Clear(true);
        /// <summary>
        /// keepVertexLayout is ignored in this stub, while Unity uses it to decide whether the
        /// vertex attribute layout survives the clear.
        /// </summary>
        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = new Vector3[0]; m_Normals = new Vector3[0]; m_Tangents = new Vector4[0]; m_Colors = new Color[0];
            m_UVs = new Vector4[8][];
            m_Indices = new int[m_Indices.Length][];
            for (int i = 0; i < m_Indices.Length; i++) m_Indices[i] = NoInts;
            m_Bounds = new Bounds(Vector3.zero, Vector3.zero);
            version++;
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (var v in m_Vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            m_Bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            int[] t = triangles;
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                int a = t[i], b = t[i + 1], c = t[i + 2];
                if (a >= n.Length || b >= n.Length || c >= n.Length) continue;
                Vector3 f = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                n[a] += f; n[b] += f; n[c] += f;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }

        public void RecalculateTangents()
        {
            int vc = m_Vertices.Length;
            Vector4[] uv0 = m_UVs[0];
            var tan = new Vector3[vc];
            var bit = new Vector3[vc];
            int[] t = triangles;
            if (uv0 != null && uv0.Length == vc)
            {
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    int a = t[i], b = t[i + 1], c = t[i + 2];
                    if (a >= vc || b >= vc || c >= vc) continue;
                    Vector3 e1 = m_Vertices[b] - m_Vertices[a], e2 = m_Vertices[c] - m_Vertices[a];
                    float s1 = uv0[b].x - uv0[a].x, s2 = uv0[c].x - uv0[a].x, t1 = uv0[b].y - uv0[a].y, t2 = uv0[c].y - uv0[a].y;
                    float d = s1 * t2 - s2 * t1;
                    if (Mathf.Abs(d) < 1e-20f) continue;
                    float r = 1f / d;
                    Vector3 sdir = (e1 * t2 - e2 * t1) * r, tdir = (e2 * s1 - e1 * s2) * r;
                    tan[a] += sdir; tan[b] += sdir; tan[c] += sdir;
                    bit[a] += tdir; bit[b] += tdir; bit[c] += tdir;
                }
            }
            var result = new Vector4[vc];
            for (int i = 0; i < vc; i++)
            {
                Vector3 n = i < m_Normals.Length ? m_Normals[i] : Vector3.up;
                Vector3 tt = tan[i] - n * Vector3.Dot(n, tan[i]);
                if (tt.sqrMagnitude < 1e-20f) tt = Vector3.Cross(n, Mathf.Abs(n.x) < 0.9f ? Vector3.right : Vector3.up);
                tt = tt.normalized;
                float w = Vector3.Dot(Vector3.Cross(n, tt), bit[i]) < 0f ? -1f : 1f;
                result[i] = new Vector4(tt.x, tt.y, tt.z, w);
            }
            m_Tangents = result;
        }

        /// <summary>
        /// Only a flag is set here, while Unity treats this call as a hint to keep the mesh buffers
        /// suited to frequent updates.
        /// </summary>
        public void MarkDynamic() { m_Dynamic = true; }
        public void MarkModified() { version++; }
        /// <summary>
        /// Only the readable flag changes in this stub, and every getter still returns data
        /// afterwards, while Unity uploads the data to the GPU and script reads of a non-readable
        /// mesh fail.
        /// </summary>
        public void UploadMeshData(bool markNoLongerReadable) { if (markNoLongerReadable) m_Readable = false; }
        /// <summary>
        /// These three optimisation calls have empty bodies in this stub, while Unity reorders the
        /// index and vertex buffers for rendering.
        /// </summary>
        public void Optimize() { }
        public void OptimizeIndexBuffers() { }
        public void OptimizeReorderVertexBuffer() { }
    }
}
