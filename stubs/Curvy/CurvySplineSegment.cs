// Stand-in for Curvy's control point, connection and scene components (FluffyUnderware.Curvy), written for the .NET build:
// a control point is a child object of its spline and answers segment queries in localF (0..1 along its segment).
using System.Collections.Generic;
using UnityEngine;

namespace FluffyUnderware.Curvy
{
    public enum ConnectionHeadingEnum { Minus = -1, Sharp = 0, Plus = 1, Auto = 2 }

    public class CurvySplineSegment : MonoBehaviour
    {
        [SerializeField] CurvyConnection m_Connection;
        [SerializeField] CurvySplineSegment m_FollowUp;
        [SerializeField] ConnectionHeadingEnum m_FollowUpHeading = ConnectionHeadingEnum.Auto;

        public CurvySpline Spline => transform.parent ? transform.parent.GetComponent<CurvySpline>() : null;
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public CurvyConnection Connection { get => m_Connection; set => m_Connection = value; }
        public CurvySplineSegment FollowUp { get => m_FollowUp; set => m_FollowUp = value; }
        public ConnectionHeadingEnum FollowUpHeading { get => m_FollowUpHeading; set => m_FollowUpHeading = value; }

        int Index(out CurvySpline spline) { spline = Spline; return spline ? spline.IndexOf(this) : -1; }

        public float TF { get { int i = Index(out var s); return i < 0 ? 0f : s.SegmentTF(i); } }
        public float Distance { get { int i = Index(out var s); return i < 0 ? 0f : s.SegmentDistance(i); } }
        public float Length { get { int i = Index(out var s); return i < 0 ? 0f : s.SegmentLength(i); } }
        public CurvySplineSegment NextControlPoint { get { int i = Index(out var s); return i < 0 ? null : s.CPAt(s.NextIndex(i)); } }
        public CurvySplineSegment PreviousControlPoint { get { int i = Index(out var s); return i < 0 ? null : s.CPAt(s.PrevIndex(i)); } }

        float ToTF(float localF, out CurvySpline spline) { int i = Index(out spline); return i < 0 ? 0f : spline.LocalToTF(i, localF); }

        public Vector3 InterpolateFast(float localF) { float tf = ToTF(localF, out var s); return s ? s.Interpolate(tf) : transform.position; }
        public Vector3 GetTangentFast(float localF) { float tf = ToTF(localF, out var s); return s ? s.GetTangent(tf) : transform.forward; }
        public Vector3 GetOrientationUpFast(float localF) { float tf = ToTF(localF, out var s); return s ? s.GetOrientationUpFast(tf) : transform.up; }
        public float GetNearestPointF(Vector3 position) { int i = Index(out var s); return i < 0 ? 0f : s.SegmentNearestF(i, position); }

        void OnEnable() { var s = Spline; if (s) s.SetDirtyAll(); }
        void OnDestroy() { var s = Spline; if (s) s.SetDirtyAll(); }
    }

    // Joins control points of one or more splines at a junction.
    public class CurvyConnection : MonoBehaviour
    {
        [SerializeField] List<CurvySplineSegment> m_ControlPoints = new List<CurvySplineSegment>();
        public List<CurvySplineSegment> ControlPoints => m_ControlPoints;

        public static CurvyConnection Create(params CurvySplineSegment[] controlPoints)
        {
            var con = new GameObject("Connection").AddComponent<CurvyConnection>();
            con.AddControlPoints(controlPoints);
            return con;
        }

        public void AddControlPoints(params CurvySplineSegment[] controlPoints)
        {
            foreach (var cp in controlPoints)
                if (cp && !m_ControlPoints.Contains(cp)) { m_ControlPoints.Add(cp); cp.Connection = this; }
        }
    }

    /// <summary>
    /// An empty component in this stub, while Curvy's global manager holds the plugin's global
    /// settings.
    /// </summary>
    public class CurvyGlobalManager : MonoBehaviour { }

    // Generator options stored on a control point; the stand-in keeps none.
    public class MetaCGOptions : MonoBehaviour { }
}
