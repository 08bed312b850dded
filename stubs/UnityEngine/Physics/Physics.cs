// Stand-in for UnityEngine.Physics (scene queries, simulation step, contacts and trigger/collision messages), written for the .NET build.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool autoSimulation { get; set; } = true;
        public static bool autoSyncTransforms { get; set; }
        public static bool queriesHitTriggers { get; set; } = true;
        public static bool queriesHitBackfaces { get; set; }
        public static float defaultContactOffset { get; set; } = 0.01f;
        /// <summary>
        /// This class only stores and resets bounceThreshold, sleepThreshold and the two solver
        /// iteration counts below, and Resolve reads none of them, while Unity's solver uses them
        /// for bouncing, sleeping and iteration counts.
        /// </summary>
        public static float bounceThreshold { get; set; } = 2f;
        public static float sleepThreshold { get; set; } = 0.005f;
        public static int defaultSolverIterations { get; set; } = 6;
        public static int defaultSolverVelocityIterations { get; set; } = 1;
        /// <summary>
        /// The body is empty in this stub, while Unity pushes pending Transform changes into the
        /// physics scene.
        /// </summary>
        public static void SyncTransforms() { }

        internal static int stepCount;
        static int[] layerIgnoreMask = new int[32];
        static readonly HashSet<long> ignoredPairs = new HashSet<long>();
        static Dictionary<long, PairState> pairStates = new Dictionary<long, PairState>();

        internal static void ResetState()
        {
            Collider.registry.RemoveAll(c => c == null);
            Rigidbody.registry.RemoveAll(r => r == null);
            pairStates.Clear();
            ignoredPairs.Clear();
            layerIgnoreMask = new int[32];
            MeshShape.ClearCache();
            gravity = new Vector3(0f, -9.81f, 0f);
            autoSimulation = true; autoSyncTransforms = false;
            queriesHitTriggers = true; queriesHitBackfaces = false;
            defaultContactOffset = 0.01f; bounceThreshold = 2f; sleepThreshold = 0.005f;
            defaultSolverIterations = 6; defaultSolverVelocityIterations = 1;
            stepCount = 0;
        }

        static long PairKey(Object a, Object b)
        {
            long x = (uint)a.GetInstanceID(), y = (uint)b.GetInstanceID();
            return x < y ? (x << 32) | y : (y << 32) | x;
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2) => IgnoreCollision(collider1, collider2, true);
        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore)
        {
            if (collider1 == null || collider2 == null) return;
            if (ignore) ignoredPairs.Add(PairKey(collider1, collider2)); else ignoredPairs.Remove(PairKey(collider1, collider2));
        }
        public static bool GetIgnoreCollision(Collider collider1, Collider collider2) =>
            collider1 != null && collider2 != null && ignoredPairs.Contains(PairKey(collider1, collider2));
        public static void IgnoreLayerCollision(int layer1, int layer2) => IgnoreLayerCollision(layer1, layer2, true);
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
        {
            if (layer1 < 0 || layer1 > 31 || layer2 < 0 || layer2 > 31) throw new ArgumentException("layer numbers must be between 0 and 31");
            if (ignore) { layerIgnoreMask[layer1] |= 1 << layer2; layerIgnoreMask[layer2] |= 1 << layer1; }
            else { layerIgnoreMask[layer1] &= ~(1 << layer2); layerIgnoreMask[layer2] &= ~(1 << layer1); }
        }
        public static bool GetIgnoreLayerCollision(int layer1, int layer2) =>
            layer1 >= 0 && layer1 < 32 && layer2 >= 0 && layer2 < 32 && (layerIgnoreMask[layer1] & (1 << layer2)) != 0;

        // ---------------------------------------------------------------- queries

        static bool Accept(Collider c, int layerMask, QueryTriggerInteraction q)
        {
            if (ReferenceEquals(c, null) || !c.IsLive) return false;
            if ((layerMask & (1 << c.gameObject.layer)) == 0) return false;
            if (c.isTrigger && (q == QueryTriggerInteraction.Ignore || (q == QueryTriggerInteraction.UseGlobal && !queriesHitTriggers))) return false;
            return true;
        }

        internal static bool RaycastCollider(Collider c, Vector3 o, Vector3 d, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            if (!(maxDistance >= 0f) || d.sqrMagnitude < 1e-20f) return false;
            if (c is MeshCollider mc) return RaycastMesh(mc, o, d, maxDistance, out hit);
            if (!c.TryGetPrim(out Prim p) || !Geo.RayPrim(p, o, d, maxDistance, out float t, out Vector3 n)) return false;
            hit.m_Point = o + d * t; hit.m_Normal = n; hit.m_Distance = t; hit.m_Collider = c; hit.m_FaceID = -1;
            return true;
        }

        static bool RaycastMesh(MeshCollider mc, Vector3 o, Vector3 d, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            MeshShape ms = mc.Shape;
            if (ms == null || ms.triCount == 0) return false;
            Transform tr = mc.transform;
            Matrix4x4 l2w = tr.localToWorldMatrix, w2l = tr.worldToLocalMatrix;
            bool flip = Geo.Det3(l2w) < 0f;
            int cull = queriesHitBackfaces ? 0 : flip ? -1 : 1;
            Vector3 lo = w2l.MultiplyPoint3x4(o), ld = w2l.MultiplyVector(d);
            float maxT = float.IsInfinity(maxDistance) ? float.MaxValue : maxDistance;
            if (!ms.Raycast(lo, ld, maxT, cull, out int tri, out float t, out float u, out float v)) return false;
            int i0 = ms.t[tri * 3], i1 = ms.t[tri * 3 + 1], i2 = ms.t[tri * 3 + 2];
            Vector3 wa = l2w.MultiplyPoint3x4(ms.v[i0]), wb = l2w.MultiplyPoint3x4(ms.v[i1]), wc = l2w.MultiplyPoint3x4(ms.v[i2]);
            Vector3 n = Vector3.Cross(wb - wa, wc - wa).normalized;
            if (flip) n = -n;
            if (Vector3.Dot(n, d) > 0f && cull == 0) n = -n;
            float w0 = 1f - u - v;
            hit.m_Point = o + d * t; hit.m_Normal = n; hit.m_Distance = t; hit.m_Collider = mc;
            hit.m_FaceID = tri; hit.m_Bary = new Vector3(w0, u, v);
            if (ms.uv.Length == ms.v.Length) hit.m_UV = ms.uv[i0] * w0 + ms.uv[i1] * u + ms.uv[i2] * v;
            if (ms.uv2.Length == ms.v.Length) hit.m_UV2 = ms.uv2[i0] * w0 + ms.uv2[i1] * u + ms.uv2[i2] * v;
            else hit.m_UV2 = hit.m_UV;
            return true;
        }

        static List<RaycastHit> RaycastCore(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q, bool all)
        {
            var hits = new List<RaycastHit>();
            float len = direction.magnitude;
            if (len < 1e-20f || !(maxDistance >= 0f)) return hits;
            Vector3 d = direction / len;
            float best = maxDistance;
            float aabbMax = float.IsInfinity(maxDistance) ? float.MaxValue : maxDistance;
            foreach (Collider c in Collider.registry)
            {
                if (!Accept(c, layerMask, q) || !c.GetWorldAabb(out Vector3 min, out Vector3 max)) continue;
                if (!Geo.RayAabb(origin, d, min, max, all ? aabbMax : Mathf.Min(aabbMax, best), out _)) continue;
                if (!RaycastCollider(c, origin, d, all ? maxDistance : best, out RaycastHit h)) continue;
                if (all) hits.Add(h);
                else if (hits.Count == 0 || h.m_Distance < hits[0].m_Distance) { if (hits.Count == 0) hits.Add(h); else hits[0] = h; best = h.m_Distance; }
            }
            if (all) hits.Sort((a, b) => a.m_Distance.CompareTo(b.m_Distance));
            return hits;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => RaycastCore(origin, direction, maxDistance, layerMask, queryTriggerInteraction, false).Count > 0;
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = RaycastCore(origin, direction, maxDistance, layerMask, queryTriggerInteraction, false);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }
        public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        /// <summary>
        /// RaycastCore sorts every hit by distance before this array is built, and RaycastNonAlloc
        /// keeps the nearest hits when results is too short, while Unity makes no promise about the
        /// order of these results.
        /// </summary>
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => RaycastCore(origin, direction, maxDistance, layerMask, queryTriggerInteraction, true).ToArray();
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => CopyOut(RaycastCore(origin, direction, maxDistance, layerMask, queryTriggerInteraction, true), results);
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => RaycastNonAlloc(ray.origin, ray.direction, results, maxDistance, layerMask, queryTriggerInteraction);

        static int CopyOut<T>(List<T> found, T[] results)
        {
            int n = Math.Min(found.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = found[i];
            return n;
        }

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Linecast(start, end, out _, layerMask, queryTriggerInteraction);
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Vector3 d = end - start;
            return Raycast(start, d, out hitInfo, d.magnitude, layerMask, queryTriggerInteraction);
        }

        // Sweeps of a sphere or capsule: conservative advancement on the exact distance; shapes overlapping at the start are skipped (as in Unity).
        static List<RaycastHit> SweepCore(Vector3 p0, Vector3 p1, float radius, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction q, bool all)
        {
            var hits = new List<RaycastHit>();
            float len = direction.magnitude;
            if (len < 1e-20f || !(maxDistance >= 0f)) return hits;
            Vector3 d = direction / len;
            // An infinite maxDistance becomes a sweep length of 1e6 here, so colliders farther
            // along the sweep are never found, while Unity sweeps without that limit.
            float reach = float.IsInfinity(maxDistance) ? 1e6f : maxDistance;
            Prim start = Prim.Seg(p0, p1, radius);
            start.Aabb(out Vector3 smin, out Vector3 smax);
            Vector3 emin = Vector3.Min(smin, smin + d * reach), emax = Vector3.Max(smax, smax + d * reach);
            var tris = new List<int>();
            foreach (Collider c in Collider.registry)
            {
                if (!Accept(c, layerMask, q) || !c.GetWorldAabb(out Vector3 min, out Vector3 max) || !Geo.AabbOverlap(min, max, emin, emax, 0f)) continue;
                bool found = false;
                float bestT = reach;
                ContactInfo bestC = default;
                int bestTri = -1;
                if (c is MeshCollider mc)
                {
                    MeshShape ms = mc.Shape;
                    if (ms == null) continue;
                    Matrix4x4 l2w = mc.transform.localToWorldMatrix;
                    tris.Clear();
                    Geo.TransformAabb(mc.transform.worldToLocalMatrix, emin, emax, out Vector3 lmin, out Vector3 lmax);
                    ms.Overlap(lmin, lmax, tris);
                    foreach (int tri in tris)
                        if (Advance(start, d, bestT, WorldTri(ms, l2w, tri), out float t, out ContactInfo ci) && t <= bestT)
                        { found = true; bestT = t; bestC = ci; bestTri = tri; }
                }
                else if (c.TryGetPrim(out Prim target) && Advance(start, d, reach, target, out float t, out ContactInfo ci))
                { found = true; bestT = t; bestC = ci; }
                if (!found) continue;
                var h = new RaycastHit { m_Point = bestC.point, m_Normal = bestC.normal, m_Distance = bestT, m_Collider = c, m_FaceID = bestTri };
                hits.Add(h);
            }
            hits.Sort((a, b) => a.m_Distance.CompareTo(b.m_Distance));
            if (!all && hits.Count > 1) hits.RemoveRange(1, hits.Count - 1);
            return hits;
        }

        static bool Advance(Prim moving, Vector3 d, float maxT, Prim target, out float t, out ContactInfo ci)
        {
            t = 0f;
            if (!Geo.Contact(moving, target, out ci) || ci.depth >= 0f) return false;
            for (int i = 0; i < 100; i++)
            {
                float sep = -ci.depth;
                if (sep < 1e-4f) return true;
                t += sep;
                if (t > maxT) return false;
                Prim m = moving;
                m.a += d * t; m.b += d * t;
                if (!Geo.Contact(m, target, out ci)) return false;
            }
            return -ci.depth < 1e-3f;
        }

        internal static Prim WorldTri(MeshShape ms, Matrix4x4 l2w, int tri)
        {
            ms.Triangle(tri, out Vector3 a, out Vector3 b, out Vector3 c);
            return Prim.Tri(l2w.MultiplyPoint3x4(a), l2w.MultiplyPoint3x4(b), l2w.MultiplyPoint3x4(c));
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = SweepCore(origin, origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction, false);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }
        public static bool SphereCast(Ray ray, float radius, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => SphereCast(ray.origin, radius, ray.direction, out _, maxDistance, layerMask, queryTriggerInteraction);
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        /// <summary>
        /// Colliders that already overlap the sphere at the start are left out, because Advance
        /// rejects a starting depth of zero or more, while Unity's SphereCastAll returns them with
        /// distance zero and a zero point.
        /// </summary>
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => SweepCore(origin, origin, radius, direction, maxDistance, layerMask, queryTriggerInteraction, true).ToArray();
        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => SphereCastAll(ray.origin, radius, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => CapsuleCast(point1, point2, radius, direction, out _, maxDistance, layerMask, queryTriggerInteraction);
        public static bool CapsuleCast(Vector3 point1, Vector3 point2, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = SweepCore(point1, point2, radius, direction, maxDistance, layerMask, queryTriggerInteraction, false);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }

        // Overlap tests of a query primitive against colliders.
        static bool PrimOverlapsCollider(in Prim query, Collider c, List<int> scratch)
        {
            if (c is MeshCollider mc)
            {
                MeshShape ms = mc.Shape;
                if (ms == null || ms.triCount == 0) return false;
                Transform tr = mc.transform;
                Matrix4x4 l2w = tr.localToWorldMatrix, w2l = tr.worldToLocalMatrix;
                if (mc.convex && ms.Inside(w2l.MultiplyPoint3x4(query.Center), out _, out _)) return true;
                query.Aabb(out Vector3 min, out Vector3 max);
                Geo.TransformAabb(w2l, min, max, out Vector3 lmin, out Vector3 lmax);
                scratch.Clear();
                ms.Overlap(lmin, lmax, scratch);
                foreach (int tri in scratch)
                    if (Geo.Contact(query, WorldTri(ms, l2w, tri), out ContactInfo ci) && ci.depth >= 0f) return true;
                return false;
            }
            return c.TryGetPrim(out Prim p) && Geo.Contact(query, p, out ContactInfo ci2) && ci2.depth >= 0f;
        }

        static List<Collider> OverlapCore(Prim query, int layerMask, QueryTriggerInteraction q)
        {
            var result = new List<Collider>();
            var scratch = new List<int>();
            query.Aabb(out Vector3 qmin, out Vector3 qmax);
            foreach (Collider c in Collider.registry)
            {
                if (!Accept(c, layerMask, q) || !c.GetWorldAabb(out Vector3 min, out Vector3 max) || !Geo.AabbOverlap(min, max, qmin, qmax, 0f)) continue;
                if (PrimOverlapsCollider(query, c, scratch)) result.Add(c);
            }
            return result;
        }

        static Prim BoxQuery(Vector3 center, Vector3 halfExtents, Quaternion orientation) =>
            Prim.Box(center, orientation * Vector3.right, orientation * Vector3.up, orientation * Vector3.forward,
                new Vector3(Mathf.Abs(halfExtents.x), Mathf.Abs(halfExtents.y), Mathf.Abs(halfExtents.z)));

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => OverlapCore(Prim.Seg(position, position, radius), layerMask, queryTriggerInteraction).ToArray();
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => CopyOut(OverlapCore(Prim.Seg(position, position, radius), layerMask, queryTriggerInteraction), results);
        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => OverlapCore(Prim.Seg(position, position, radius), layerMask, queryTriggerInteraction).Count > 0;
        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => OverlapCore(Prim.Seg(point0, point1, radius), layerMask, queryTriggerInteraction).ToArray();
        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => OverlapCore(Prim.Seg(start, end, radius), layerMask, queryTriggerInteraction).Count > 0;
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents) => OverlapBox(center, halfExtents, Quaternion.identity, AllLayers, QueryTriggerInteraction.UseGlobal);
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => OverlapCore(BoxQuery(center, halfExtents, orientation), layerMask, queryTriggerInteraction).ToArray();
        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results) => OverlapBoxNonAlloc(center, halfExtents, results, Quaternion.identity, AllLayers, QueryTriggerInteraction.UseGlobal);
        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation, int mask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => CopyOut(OverlapCore(BoxQuery(center, halfExtents, orientation), mask, queryTriggerInteraction), results);
        public static bool CheckBox(Vector3 center, Vector3 halfExtents) => CheckBox(center, halfExtents, Quaternion.identity, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layermask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => OverlapCore(BoxQuery(center, halfExtents, orientation), layermask, queryTriggerInteraction).Count > 0;

        internal static Vector3 ClosestPointOnCollider(Collider c, Vector3 p)
        {
            if (c == null || c.gameObject == null) return p;
            if (c.TryGetPrim(out Prim prim)) return prim.Closest(p);
            if (c is MeshCollider mc && mc.Shape is MeshShape ms && ms.triCount > 0)
            {
                Transform tr = mc.transform;
                Matrix4x4 l2w = tr.localToWorldMatrix;
                if (mc.convex && ms.Inside(tr.worldToLocalMatrix.MultiplyPoint3x4(p), out _, out _)) return p;
                Vector3 best = p;
                float bestD = float.PositiveInfinity;
                for (int tri = 0; tri < ms.triCount; tri++)
                {
                    int i0 = ms.t[tri * 3], i1 = ms.t[tri * 3 + 1], i2 = ms.t[tri * 3 + 2];
                    if (i0 < 0 || i1 < 0 || i2 < 0 || i0 >= ms.v.Length || i1 >= ms.v.Length || i2 >= ms.v.Length) continue;
                    Prim w = WorldTri(ms, l2w, tri);
                    Vector3 q = Geo.ClosestOnTriangle(p, w.a, w.b, w.c);
                    float dd = (q - p).sqrMagnitude;
                    if (dd < bestD) { bestD = dd; best = q; }
                }
                return best;
            }
            return p;
        }

        // ---------------------------------------------------------------- simulation

        sealed class PairState
        {
            public Collider a, b;
            public bool trigger;
            public ContactPoint[] contacts;   // as seen from a
            public Vector3 impulse, relVel;   // as seen from a
        }

        struct Part
        {
            public Collider c;
            public Rigidbody rb;
            public Vector3 min, max;
        }

        public static void Simulate(float step)
        {
            if (!(step > 0f)) return;
            stepCount++;
            Collider.registry.RemoveAll(c => c == null);
            Rigidbody.registry.RemoveAll(r => r == null);
            foreach (Rigidbody rb in Rigidbody.registry.ToArray())
                if (rb != null && rb.IsLive) rb.Integrate(step);
            var current = FindContacts(step);
            SendMessages(current);
        }

        static Dictionary<long, PairState> FindContacts(float dt)
        {
            var bodies = new List<Part>();
            var statics = new List<Part>();
            foreach (Collider c in Collider.registry)
            {
                if (!c.IsLive) continue;
                Rigidbody rb = c.attachedRigidbody;
                if (rb != null && (!rb.IsLive || !rb.detectCollisions)) continue;
                if (!c.GetWorldAabb(out Vector3 min, out Vector3 max)) continue;
                var part = new Part { c = c, rb = rb, min = min, max = max };
                (rb != null ? bodies : statics).Add(part);
            }
            var current = new Dictionary<long, PairState>();
            var scratch = new List<int>();
            var contacts = new List<ContactInfo>();
            for (int i = 0; i < bodies.Count; i++)
            {
                for (int j = i + 1; j < bodies.Count; j++) TestPair(bodies[i], bodies[j], dt, current, scratch, contacts);
                foreach (Part s in statics) TestPair(bodies[i], s, dt, current, scratch, contacts);
            }
            return current;
        }

        static void TestPair(Part A, Part B, float dt, Dictionary<long, PairState> current, List<int> scratch, List<ContactInfo> contacts)
        {
            if (A.rb == B.rb) return;
            float margin = Mathf.Max(A.c.contactOffset, 0f) + Mathf.Max(B.c.contactOffset, 0f);
            if (!Geo.AabbOverlap(A.min, A.max, B.min, B.max, margin)) return;
            if ((layerIgnoreMask[A.c.gameObject.layer] & (1 << B.c.gameObject.layer)) != 0) return;
            long key = PairKey(A.c, B.c);
            if (ignoredPairs.Contains(key)) return;
            bool trigger = A.c.isTrigger || B.c.isTrigger;
            bool dynA = A.rb != null && A.rb.IsDynamic, dynB = B.rb != null && B.rb.IsDynamic;
            if (!trigger && !dynA && !dynB) return;
            contacts.Clear();
            ComputeContacts(A.c, B.c, trigger ? 0f : margin, contacts, scratch, trigger);
            if (contacts.Count == 0) return;
            var st = new PairState { a = A.c, b = B.c, trigger = trigger };
            if (!trigger) Resolve(A, B, dynA, dynB, dt, contacts, st);
            current[key] = st;
        }

        // Contacts between two colliders (normals from b towards a). Triggers only need one overlapping contact.
        static void ComputeContacts(Collider a, Collider b, float margin, List<ContactInfo> result, List<int> scratch, bool firstOnly)
        {
            var ma = a as MeshCollider;
            var mb = b as MeshCollider;
            Prim pa = default, pb = default;
            bool hasA = ma == null ? a.TryGetPrim(out pa) : false, hasB = mb == null ? b.TryGetPrim(out pb) : false;
            if (ma != null && mb != null)
            {
                if (mb.convex && mb.TryGetBoxPrim(out pb)) { hasB = true; mb = null; }
                else if (ma.convex && ma.TryGetBoxPrim(out pa)) { hasA = true; ma = null; }
                else return;
            }
            if (ma == null && mb == null)
            {
                if (hasA && hasB && Geo.Contact(pa, pb, out ContactInfo ci) && (firstOnly ? ci.depth >= 0f : ci.depth > -margin)) result.Add(ci);
                return;
            }
            bool meshIsA = ma != null;
            MeshCollider mesh = meshIsA ? ma : mb;
            Prim other = meshIsA ? pb : pa;
            if (!(meshIsA ? hasB : hasA)) return;
            MeshShape ms = mesh.Shape;
            if (ms == null || ms.triCount == 0) return;
            Transform tr = mesh.transform;
            Matrix4x4 l2w = tr.localToWorldMatrix, w2l = tr.worldToLocalMatrix;
            other.Aabb(out Vector3 min, out Vector3 max);
            var pad = new Vector3(margin, margin, margin);
            Geo.TransformAabb(w2l, min - pad, max + pad, out Vector3 lmin, out Vector3 lmax);
            scratch.Clear();
            ms.Overlap(lmin, lmax, scratch);
            foreach (int tri in scratch)
            {
                if (!Geo.Contact(other, WorldTri(ms, l2w, tri), out ContactInfo ci)) continue;
                if (firstOnly ? ci.depth < 0f : ci.depth <= -margin) continue;
                if (meshIsA) ci.normal = -ci.normal;
                result.Add(ci);
                if (firstOnly) return;
            }
            if (result.Count == 0 && mesh.convex && ms.Inside(w2l.MultiplyPoint3x4(other.Center), out int near, out float dist))
            {
                Prim wt = WorldTri(ms, l2w, near);
                Vector3 n = Vector3.Cross(wt.b - wt.a, wt.c - wt.a).normalized;
                if (Geo.Det3(l2w) < 0f) n = -n;
                var ci = new ContactInfo { normal = meshIsA ? -n : n, point = other.Center, depth = Vector3.Dot(wt.a - other.Center, n) + (other.kind == Prim.SegKind ? other.r : 0f) };
                result.Add(ci);
            }
        }

        // Plain resolution: push dynamic bodies apart along the contact normals, then cancel approaching normal velocity.
        static void Resolve(Part A, Part B, bool dynA, bool dynB, float dt, List<ContactInfo> contacts, PairState st)
        {
            // Only positions and linear velocities change here, with no friction, restitution or
            // angular response, all of which Unity's solver applies.
            float invA = dynA ? 1f / A.rb.mass : 0f, invB = dynB ? 1f / B.rb.mass : 0f, sum = invA + invB;
            Vector3 vA = A.rb != null ? A.rb.velocity : Vector3.zero, vB = B.rb != null ? B.rb.velocity : Vector3.zero;
            st.relVel = vB - vA;
            contacts.Sort((x, y) => y.depth.CompareTo(x.depth));
            Vector3 push = Vector3.zero;
            foreach (ContactInfo c in contacts)
            {
                float rem = c.depth - Vector3.Dot(push, c.normal);
                if (rem > 0f) push += c.normal * rem;
            }
            if (push.sqrMagnitude > 0f && sum > 0f)
            {
                if (dynA) A.rb.transform.position += A.rb.FreezeLinear(push * (invA / sum));
                if (dynB) B.rb.transform.position -= B.rb.FreezeLinear(push * (invB / sum));
            }
            Vector3 impulse = Vector3.zero;
            if (sum > 0f)
            {
                foreach (ContactInfo c in contacts)
                {
                    float allowed = c.depth < 0f ? c.depth / dt : 0f;   // speculative: may still close the gap this step
                    float vn = Vector3.Dot(vA - vB, c.normal);
                    if (vn >= allowed) continue;
                    float j = (allowed - vn) / sum;
                    vA += c.normal * (j * invA);
                    vB -= c.normal * (j * invB);
                    impulse += c.normal * j;
                }
                if (dynA) A.rb.SetVelocityInternal(vA);
                if (dynB) B.rb.SetVelocityInternal(vB);
            }
            st.impulse = impulse;
            var cps = new ContactPoint[contacts.Count];
            // Each contact point gets an equal share of the pair's total impulse in this stub,
            // rather than the per-point impulse Unity's solver reports.
            for (int i = 0; i < cps.Length; i++)
                cps[i] = new ContactPoint { m_Point = contacts[i].point, m_Normal = contacts[i].normal, m_Separation = -contacts[i].depth, m_This = A.c, m_Other = B.c, m_Impulse = impulse / cps.Length };
            st.contacts = cps;
        }

        static void SendMessages(Dictionary<long, PairState> current)
        {
            var previous = pairStates;
            pairStates = current;
            var exits = new List<PairState>();
            foreach (var kv in previous)
                if (!current.TryGetValue(kv.Key, out PairState now) || now.trigger != kv.Value.trigger) exits.Add(kv.Value);
            var events = new List<KeyValuePair<PairState, bool>>();
            foreach (var kv in current)
                events.Add(new KeyValuePair<PairState, bool>(kv.Value, previous.TryGetValue(kv.Key, out PairState was) && was.trigger == kv.Value.trigger));
            foreach (var e in events)
            {
                PairState s = e.Key;
                if (s.trigger) SendTrigger(s, e.Value ? "OnTriggerStay" : "OnTriggerEnter");
                else SendCollision(s, e.Value ? "OnCollisionStay" : "OnCollisionEnter", false);
            }
            foreach (PairState s in exits)
            {
                // As in Unity, a collider that was destroyed, disabled or deactivated sends no exit
                if (!s.a.IsLive || !s.b.IsLive) continue;
                if (s.trigger) SendTrigger(s, "OnTriggerExit");
                else SendCollision(s, "OnCollisionExit", true);
            }
        }

        static void SendTrigger(PairState s, string message)
        {
            Deliver(s.a, message, s.b);
            Deliver(s.b, message, s.a);
        }

        static void SendCollision(PairState s, string message, bool exit)
        {
            Deliver(s.a, message, MakeCollision(s, s.a, s.b, exit, false));
            Deliver(s.b, message, MakeCollision(s, s.b, s.a, exit, true));
        }

        static Collision MakeCollision(PairState s, Collider self, Collider other, bool exit, bool mirrored)
        {
            var col = new Collision { m_Collider = other, m_Body = other != null ? other.attachedRigidbody : null };
            if (exit || s.contacts == null) return col;
            col.m_RelativeVelocity = mirrored ? -s.relVel : s.relVel;
            col.m_Impulse = mirrored ? -s.impulse : s.impulse;
            var cps = new ContactPoint[s.contacts.Length];
            for (int i = 0; i < cps.Length; i++)
            {
                ContactPoint c = s.contacts[i];
                if (mirrored) { c.m_Normal = -c.m_Normal; c.m_Impulse = -c.m_Impulse; }
                c.m_This = self; c.m_Other = other;
                cps[i] = c;
            }
            col.m_Contacts = cps;
            return col;
        }

        // Messages go to the collider's GameObject and, when different, to its rigidbody's GameObject.
        static void Deliver(Collider self, string message, object arg)
        {
            if (self == null) return;
            GameObject go = self.gameObject;
            if (go == null) return;
            Rigidbody rb = self.attachedRigidbody;
            GameObject rbGo = rb != null ? rb.gameObject : null;
            if (go.activeInHierarchy) go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            if (rbGo != null && rbGo != go && rbGo.activeInHierarchy) rbGo.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
        }
    }
}
