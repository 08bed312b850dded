// Stand-in for UnityEngine's colliders (Collider, BoxCollider, SphereCollider, CapsuleCollider, MeshCollider), written for the .NET build.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        internal static readonly List<Collider> registry = new List<Collider>();
        bool m_Enabled = true;

        public Collider() { registry.Add(this); }

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get; set; }
        public float contactOffset { get; set; } = 0.01f;
        public PhysicMaterial sharedMaterial { get; set; }
        public PhysicMaterial material
        {
            // Unity's material getter gives this collider its own copy of the shared material, but
            // this stub returns sharedMaterial itself and copies nothing. When sharedMaterial is
            // null, it creates a new material and stores it in sharedMaterial, so a later
            // sharedMaterial read returns that object.
            get { if (sharedMaterial == null) sharedMaterial = new PhysicMaterial("Default (Instance)"); return sharedMaterial; }
            set => sharedMaterial = value;
        }

        public Rigidbody attachedRigidbody
        {
            get
            {
                if (gameObject == null) return null;
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody rb = t.GetComponent<Rigidbody>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        public Bounds bounds
        {
            get
            {
                if (gameObject == null || !GetWorldAabb(out Vector3 min, out Vector3 max)) return new Bounds(Vector3.zero, Vector3.zero);
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }

        public Vector3 ClosestPoint(Vector3 position) => Physics.ClosestPointOnCollider(this, position);
        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            Bounds b = bounds;
            return Vector3.Max(b.min, Vector3.Min(b.max, position));
        }
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            if (!IsLive) return false;
            return Physics.RaycastCollider(this, ray.origin, ray.direction.normalized, maxDistance, out hitInfo);
        }

        internal bool IsLive
        {
            get
            {
                if (!m_Enabled || this == null || isAsset) return false;
                GameObject go = gameObject;
                return go != null && !go.isAsset && go.activeInHierarchy;
            }
        }

        // Shape hooks: convex colliders give a world-space primitive; mesh colliders override the mesh members.
        internal virtual bool TryGetPrim(out Prim prim) { prim = default; return false; }
        internal virtual bool GetWorldAabb(out Vector3 min, out Vector3 max)
        {
            if (TryGetPrim(out Prim p)) { p.Aabb(out min, out max); return true; }
            min = max = transform.position;
            return false;
        }

        // AABB in a body frame given by its position and inverse rotation (used for mass properties).
        internal bool GetFrameAabb(Vector3 pos, Quaternion inv, out Vector3 min, out Vector3 max)
        {
            if (TryGetPrim(out Prim p))
            {
                p.a = inv * (p.a - pos); p.b = inv * (p.b - pos);
                p.ax = inv * p.ax; p.ay = inv * p.ay; p.az = inv * p.az;
                p.Aabb(out min, out max);
                return true;
            }
            min = max = Vector3.zero;
            MeshShape ms = (this as MeshCollider)?.Shape;
            if (ms == null || ms.triCount == 0) return false;
            Matrix4x4 m = transform.localToWorldMatrix;
            for (int i = 0; i < 8; i++)
            {
                var corner = new Vector3((i & 1) == 0 ? ms.min.x : ms.max.x, (i & 2) == 0 ? ms.min.y : ms.max.y, (i & 4) == 0 ? ms.min.z : ms.max.z);
                Vector3 q = inv * (m.MultiplyPoint3x4(corner) - pos);
                if (i == 0) min = max = q; else { min = Vector3.Min(min, q); max = Vector3.Max(max, q); }
            }
            return true;
        }

        internal static void ScaledAxes(Transform t, out Matrix4x4 m, out Vector3 x, out Vector3 y, out Vector3 z, out Vector3 s)
        {
            m = t.localToWorldMatrix;
            x = m.MultiplyVector(Vector3.right); y = m.MultiplyVector(Vector3.up); z = m.MultiplyVector(Vector3.forward);
            s = new Vector3(x.magnitude, y.magnitude, z.magnitude);
            x = s.x > 1e-12f ? x / s.x : Vector3.right;
            y = s.y > 1e-12f ? y / s.y : Vector3.up;
            z = s.z > 1e-12f ? z / s.z : Vector3.forward;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override bool TryGetPrim(out Prim prim)
        {
            ScaledAxes(transform, out Matrix4x4 m, out Vector3 x, out Vector3 y, out Vector3 z, out Vector3 s);
            Vector3 sz = size;
            prim = Prim.Box(m.MultiplyPoint3x4(center), x, y, z,
                new Vector3(Mathf.Abs(sz.x) * s.x, Mathf.Abs(sz.y) * s.y, Mathf.Abs(sz.z) * s.z) * 0.5f);
            return true;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal override bool TryGetPrim(out Prim prim)
        {
            ScaledAxes(transform, out Matrix4x4 m, out _, out _, out _, out Vector3 s);
            Vector3 c = m.MultiplyPoint3x4(center);
            prim = Prim.Seg(c, c, Mathf.Abs(radius) * Mathf.Max(s.x, Mathf.Max(s.y, s.z)));
            return true;
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;

        internal override bool TryGetPrim(out Prim prim)
        {
            ScaledAxes(transform, out Matrix4x4 m, out Vector3 x, out Vector3 y, out Vector3 z, out Vector3 s);
            int dir = Mathf.Clamp(direction, 0, 2);
            Vector3 axis = dir == 0 ? x : dir == 1 ? y : z;
            float along = dir == 0 ? s.x : dir == 1 ? s.y : s.z;
            float across = dir == 0 ? Mathf.Max(s.y, s.z) : dir == 1 ? Mathf.Max(s.x, s.z) : Mathf.Max(s.x, s.y);
            float r = Mathf.Abs(radius) * across;
            float half = Mathf.Max(0f, Mathf.Abs(height) * along * 0.5f - r);
            Vector3 c = m.MultiplyPoint3x4(center);
            prim = Prim.Seg(c - axis * half, c + axis * half, r);
            return true;
        }
    }

    public class MeshCollider : Collider
    {
        Mesh m_Mesh;
        bool m_MeshSet;

        // Unity fills sharedMesh from the MeshFilter when the collider is added; here it is picked up on first use.
        public Mesh sharedMesh
        {
            get
            {
                if (!m_MeshSet && gameObject != null)
                {
                    MeshFilter mf = GetComponent<MeshFilter>();
                    if (mf != null && mf.sharedMesh != null) { m_Mesh = mf.sharedMesh; m_MeshSet = true; }
                }
                return m_Mesh;
            }
            set { m_Mesh = value; m_MeshSet = true; }
        }
        public bool convex { get; set; }
        public bool inflateMesh { get; set; }
        public float skinWidth { get; set; } = 0.01f;

        internal MeshShape Shape => MeshShape.Get(sharedMesh);

        internal override bool GetWorldAabb(out Vector3 min, out Vector3 max)
        {
            MeshShape ms = Shape;
            if (ms == null || ms.triCount == 0) { min = max = transform.position; return false; }
            Geo.TransformAabb(transform.localToWorldMatrix, ms.min, ms.max, out min, out max);
            return true;
        }

        // A convex mesh stands in as the oriented box of its local bounds when tested against another mesh.
        internal bool TryGetBoxPrim(out Prim prim)
        {
            prim = default;
            MeshShape ms = Shape;
            if (ms == null || ms.triCount == 0) return false;
            ScaledAxes(transform, out Matrix4x4 m, out Vector3 x, out Vector3 y, out Vector3 z, out Vector3 s);
            Vector3 e = (ms.max - ms.min) * 0.5f;
            prim = Prim.Box(m.MultiplyPoint3x4((ms.min + ms.max) * 0.5f), x, y, z, new Vector3(e.x * s.x, e.y * s.y, e.z * s.z));
            return true;
        }
    }
}
