// Stand-in for Curvy's CurvySpline (FluffyUnderware.Curvy), written for the .NET build: a spline through the
// CurvySplineSegment control points on its child objects (Catmull-Rom or linear), with TF, distance, orientation and
// nearest-point queries over an arc-length table that is rebuilt whenever a control point moves.
using System.Collections.Generic;
using UnityEngine;

namespace FluffyUnderware.Curvy
{
    /// <summary>
    /// Only Linear and Catmull-Rom are offered in this stub, while Curvy itself also has Bezier and
    /// TCB interpolation.
    /// </summary>
    public enum CurvyInterpolation { Linear = 0, CatmullRom = 1 }

    public class CurvySpline : MonoBehaviour
    {
        [SerializeField] CurvyInterpolation m_Interpolation = CurvyInterpolation.CatmullRom;
        [SerializeField] bool m_Closed;

        // Cache, in the spline's local space: control points (child order), their local pose, and per segment the
        // curve sampled at an even localF step with the running distance at each sample.
        List<CurvySplineSegment> mCPs = new List<CurvySplineSegment>();
        List<Transform> mChildren = new List<Transform>();
        Vector3[] mPos = new Vector3[0];
        Quaternion[] mRot = new Quaternion[0];
        Vector3[][] mSamples = new Vector3[0][];
        float[][] mDist = new float[0][];
        float[] mSegStart = new float[0];
        float mLength;
        bool mDirty = true;
        int mVersion;

        public static CurvySpline Create() => new GameObject("Curvy Spline").AddComponent<CurvySpline>();

        public CurvyInterpolation Interpolation { get => m_Interpolation; set { if (m_Interpolation != value) { m_Interpolation = value; mDirty = true; } } }
        public bool Closed { get => m_Closed; set { if (m_Closed != value) { m_Closed = value; mDirty = true; } } }
        // The cache is built on demand, so a spline is ready as soon as it exists.
        public bool IsInitialized => true;
        public float Length { get { Validate(); return mLength; } }
        public int Count { get { Validate(); return SegCount; } }
        public int ControlPointCount { get { Validate(); return mCPs.Count; } }
        public List<CurvySplineSegment> ControlPoints { get { Validate(); return new List<CurvySplineSegment>(mCPs); } }
        public List<CurvySplineSegment> Segments { get { Validate(); return mCPs.GetRange(0, SegCount); } }
        internal int Version { get { Validate(); return mVersion; } }

        int SegCount => mCPs.Count < 2 ? 0 : m_Closed ? mCPs.Count : mCPs.Count - 1;

        // Adds control points at the given positions (spline-local) and refreshes the spline.
        public CurvySplineSegment[] Add(params Vector3[] controlPoints)
        {
            var added = new CurvySplineSegment[controlPoints.Length];
            for (int i = 0; i < controlPoints.Length; i++)
            {
                var go = new GameObject("CP" + transform.childCount.ToString("D4"));
                go.transform.SetParent(transform, false);
                go.transform.localPosition = controlPoints[i];
                added[i] = go.AddComponent<CurvySplineSegment>();
            }
            SetDirtyAll();
            Refresh();
            return added;
        }

        public void SetDirtyAll() => mDirty = true;
        /// <summary>
        /// Both flags are ignored in this stub, so any call marks the whole cache stale, while
        /// Curvy dirties only the parts the flags name.
        /// </summary>
        public void SetDirtyAll(bool dirtyCurve, bool dirtyOrientation) => mDirty = true;
        public void Refresh() => Validate();

        public Vector3 Interpolate(float tf) => Interpolate(tf, Space.World);
        public Vector3 Interpolate(float tf, Space space)
        {
            Validate();
            if (mCPs.Count == 0) return space == Space.World ? transform.position : Vector3.zero;
            Split(tf, out int s, out float f);
            Vector3 p = LocalPoint(s, f);
            return space == Space.World ? transform.TransformPoint(p) : p;
        }
        /// <summary>
        /// In this stub the Fast variants compute the same exact curve as Interpolate and
        /// GetTangent, while Curvy's read its cached approximation.
        /// </summary>
        public Vector3 InterpolateFast(float tf) => Interpolate(tf, Space.World);
        public Vector3 InterpolateFast(float tf, Space space) => Interpolate(tf, space);

        public Vector3 GetTangent(float tf) => GetTangent(tf, Space.World);
        public Vector3 GetTangent(float tf, Space space)
        {
            Validate();
            if (SegCount == 0) return space == Space.World ? transform.forward : Vector3.forward;
            Split(tf, out int s, out float f);
            Vector3 t = LocalTangent(s, f);
            return space == Space.World ? transform.TransformDirection(t) : t;
        }
        public Vector3 GetTangentFast(float tf) => GetTangent(tf, Space.World);
        public Vector3 GetTangentFast(float tf, Space space) => GetTangent(tf, space);

        // Up: the control points' up vectors blended along the segment, made square to the tangent.
        public Vector3 GetOrientationUpFast(float tf) => GetOrientationUpFast(tf, Space.World);
        public Vector3 GetOrientationUpFast(float tf, Space space)
        {
            Validate();
            if (SegCount == 0) return space == Space.World ? transform.up : Vector3.up;
            Split(tf, out int s, out float f);
            Vector3 u = LocalUp(s, f);
            return space == Space.World ? transform.TransformDirection(u) : u;
        }
        public Quaternion GetOrientationFast(float tf) => GetOrientationFast(tf, Space.World);
        public Quaternion GetOrientationFast(float tf, Space space)
        {
            Vector3 t = GetTangent(tf, space);
            return t == Vector3.zero ? (space == Space.World ? transform.rotation : Quaternion.identity) : Quaternion.LookRotation(t, GetOrientationUpFast(tf, space));
        }

        public float TFToDistance(float tf)
        {
            Validate();
            if (SegCount == 0) return 0f;
            Split(tf, out int s, out float f);
            return mSegStart[s] + DistInSegment(s, f);
        }

        public float DistanceToTF(float distance)
        {
            Validate();
            int sc = SegCount;
            if (sc == 0 || mLength <= 0f) return 0f;
            if (m_Closed && (distance < 0f || distance > mLength)) distance = Mathf.Repeat(distance, mLength);
            distance = Mathf.Clamp(distance, 0f, mLength);
            int s = 0;
            while (s < sc - 1 && mSegStart[s + 1] <= distance) s++;
            return (s + FInSegment(s, distance - mSegStart[s])) / sc;
        }

        public CurvySplineSegment TFToSegment(float tf) => TFToSegment(tf, out float _);
        public CurvySplineSegment TFToSegment(float tf, out float localF)
        {
            Validate();
            localF = 0f;
            if (SegCount == 0) return mCPs.Count > 0 ? mCPs[0] : null;
            Split(tf, out int s, out localF);
            return mCPs[s];
        }

        public float SegmentToTF(CurvySplineSegment segment) => SegmentToTF(segment, 0f);
        public float SegmentToTF(CurvySplineSegment segment, float localF)
        {
            Validate();
            int i = mCPs.IndexOf(segment), sc = SegCount;
            if (i < 0 || sc == 0) return 0f;
            return Mathf.Min(1f, (i + Mathf.Clamp01(localF)) / sc);
        }

        public float GetNearestPointTF(Vector3 position)
        {
            Validate();
            int sc = SegCount;
            if (sc == 0) return 0f;
            Vector3 p = transform.InverseTransformPoint(position);
            int best = 0; float bestF = 0f, bestD = float.MaxValue;
            for (int s = 0; s < sc; s++)
            {
                float f = NearestInSegment(s, p, out float d);
                if (d < bestD) { bestD = d; best = s; bestF = f; }
            }
            return (best + bestF) / sc;
        }

        // ---- used by CurvySplineSegment (localF on one segment) ----
        internal int IndexOf(CurvySplineSegment cp) { Validate(); return mCPs.IndexOf(cp); }
        internal bool IsSegment(int i) => i >= 0 && i < SegCount;
        internal CurvySplineSegment CPAt(int i) => i >= 0 && i < mCPs.Count ? mCPs[i] : null;
        internal float SegmentLength(int i) => IsSegment(i) ? mDist[i][mDist[i].Length - 1] : 0f;
        internal float SegmentDistance(int i) => IsSegment(i) ? mSegStart[i] : mLength;
        internal float SegmentTF(int i) => SegCount == 0 ? 0f : Mathf.Min(1f, (float)i / SegCount);
        internal float SegmentNearestF(int i, Vector3 world) => IsSegment(i) ? NearestInSegment(i, transform.InverseTransformPoint(world), out float _) : 0f;
        internal int NextIndex(int i) => mCPs.Count == 0 ? -1 : i + 1 < mCPs.Count ? i + 1 : m_Closed && mCPs.Count > 1 ? 0 : -1;
        internal int PrevIndex(int i) => mCPs.Count == 0 ? -1 : i > 0 ? i - 1 : m_Closed && mCPs.Count > 1 ? mCPs.Count - 1 : -1;
        // tf of a localF on segment i (the last control point of an open spline stands for the spline's end).
        internal float LocalToTF(int i, float localF) => IsSegment(i) ? (i + Mathf.Clamp01(localF)) / SegCount : 1f;

        // ---- cache ----
        void Validate()
        {
            if (!mDirty && !Moved()) return;
            mDirty = false;
            mVersion++;
            mChildren.Clear(); mCPs.Clear();
            foreach (Transform child in transform)
            {
                mChildren.Add(child);
                var cp = child.GetComponent<CurvySplineSegment>();
                if (cp) mCPs.Add(cp);
            }
            int n = mCPs.Count, sc = SegCount;
            mPos = new Vector3[n]; mRot = new Quaternion[n];
            for (int i = 0; i < n; i++) { mPos[i] = mCPs[i].transform.localPosition; mRot[i] = mCPs[i].transform.localRotation; }
            mSamples = new Vector3[sc][]; mDist = new float[sc][]; mSegStart = new float[sc];
            mLength = 0f;
            for (int s = 0; s < sc; s++)
            {
                float chord = Vector3.Distance(mPos[s], mPos[NextIndex(s)]);
                // The sample count is fixed here at one per half unit of chord, kept within 8 to
                // 200 (one for Linear), while Curvy takes it from the spline's cache density
                // setting.
                int k = m_Interpolation == CurvyInterpolation.Linear ? 1 : Mathf.Clamp(Mathf.CeilToInt(chord / 0.5f), 8, 200);
                var pts = new Vector3[k + 1]; var dist = new float[k + 1];
                for (int j = 0; j <= k; j++)
                {
                    pts[j] = LocalPoint(s, (float)j / k);
                    if (j > 0) dist[j] = dist[j - 1] + Vector3.Distance(pts[j - 1], pts[j]);
                }
                mSamples[s] = pts; mDist[s] = dist; mSegStart[s] = mLength;
                mLength += dist[k];
            }
        }

        // A child added, removed, reordered or moved makes the cache stale.
        bool Moved()
        {
            if (transform.childCount != mChildren.Count) return true;
            for (int i = 0; i < mChildren.Count; i++) if (transform.GetChild(i) != mChildren[i]) return true;
            for (int i = 0; i < mCPs.Count; i++)
            {
                if (!mCPs[i]) return true;
                var t = mCPs[i].transform;
                if (t.localPosition != mPos[i] || t.localRotation != mRot[i]) return true;
            }
            return false;
        }

        void Split(float tf, out int s, out float f)
        {
            int sc = SegCount;
            if (sc == 0) { s = 0; f = 0f; return; }
            if (m_Closed && (tf < 0f || tf > 1f)) tf = Mathf.Repeat(tf, 1f);
            float x = Mathf.Clamp01(tf) * sc;
            s = Mathf.Min(Mathf.FloorToInt(x), sc - 1);
            f = Mathf.Clamp01(x - s);
        }

        void Points(int s, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3)
        {
            int i2 = NextIndex(s), i0 = PrevIndex(s), i3 = NextIndex(i2);
            p1 = mPos[s]; p2 = mPos[i2];
            p0 = i0 >= 0 ? mPos[i0] : p1;
            p3 = i3 >= 0 ? mPos[i3] : p2;
        }

        Vector3 LocalPoint(int s, float f)
        {
            if (SegCount == 0) return mPos.Length > 0 ? mPos[0] : Vector3.zero;
            Points(s, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3);
            if (m_Interpolation == CurvyInterpolation.Linear) return Vector3.LerpUnclamped(p1, p2, f);
            float f2 = f * f, f3 = f2 * f;
            return 0.5f * (2f * p1 + (p2 - p0) * f + (2f * p0 - 5f * p1 + 4f * p2 - p3) * f2 + (3f * p1 - p0 - 3f * p2 + p3) * f3);
        }

        Vector3 LocalTangent(int s, float f)
        {
            Points(s, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3);
            Vector3 d = p2 - p1;
            if (m_Interpolation == CurvyInterpolation.CatmullRom)
            {
                Vector3 cr = 0.5f * ((p2 - p0) + 2f * (2f * p0 - 5f * p1 + 4f * p2 - p3) * f + 3f * (3f * p1 - p0 - 3f * p2 + p3) * f * f);
                if (cr.sqrMagnitude > 1e-10f) d = cr;
            }
            return d.normalized;
        }

        Vector3 LocalUp(int s, float f)
        {
            Vector3 up = Vector3.Lerp(mRot[s] * Vector3.up, mRot[NextIndex(s)] * Vector3.up, f);
            Vector3 t = LocalTangent(s, f);
            Vector3 sq = up - Vector3.Dot(up, t) * t;
            return sq.sqrMagnitude > 1e-8f ? sq.normalized : Vector3.Cross(t, Vector3.right).normalized;
        }

        float DistInSegment(int s, float f)
        {
            float[] d = mDist[s];
            int k = d.Length - 1;
            float x = f * k;
            int j = Mathf.Min(Mathf.FloorToInt(x), k - 1);
            return Mathf.Lerp(d[j], d[j + 1], x - j);
        }

        float FInSegment(int s, float dist)
        {
            float[] d = mDist[s];
            int k = d.Length - 1, lo = 0, hi = k;
            while (hi - lo > 1) { int mid = (lo + hi) / 2; if (d[mid] <= dist) lo = mid; else hi = mid; }
            float span = d[hi] - d[lo];
            return Mathf.Clamp01((lo + (span > 0f ? Mathf.Clamp01((dist - d[lo]) / span) : 0f)) / k);
        }

        // Nearest point on the sampled segment (projection onto each piece between samples); returns localF.
        float NearestInSegment(int s, Vector3 p, out float sqrDist)
        {
            Vector3[] pts = mSamples[s];
            int k = pts.Length - 1;
            sqrDist = float.MaxValue;
            float best = 0f;
            for (int j = 0; j < k; j++)
            {
                Vector3 a = pts[j], ab = pts[j + 1] - a;
                float len2 = ab.sqrMagnitude;
                float t = len2 > 0f ? Mathf.Clamp01(Vector3.Dot(p - a, ab) / len2) : 0f;
                float d = (a + ab * t - p).sqrMagnitude;
                if (d < sqrDist) { sqrDist = d; best = (j + t) / k; }
            }
            return best;
        }
    }
}
