// Stand-in for Curvy's controllers (CurvyController in FluffyUnderware.Curvy, the others in .Controllers), written for the .NET build: a controller places
// its transform at a relative position (0..1) on its source once the source has data, and again whenever a position is set.
using FluffyUnderware.Curvy.Generator;
using UnityEngine;

namespace FluffyUnderware.Curvy
{
    public abstract class CurvyController : MonoBehaviour
    {
        [SerializeField, Range(0, 1)] float m_InitialPosition;
        float mPosition;
        bool mInitialized;

        public bool IsInitialized => mInitialized;
        // Setting it on an initialized controller moves the controller there.
        public float InitialPosition { get => m_InitialPosition; set { m_InitialPosition = Mathf.Clamp01(value); if (mInitialized) Position = m_InitialPosition; } }
        public float Position { get => mPosition; set { mPosition = Mathf.Clamp01(value); if (mInitialized) Apply(); } }

        protected abstract bool IsReady { get; }
        protected abstract void Apply();
        protected virtual void OnInitialize() { }

        protected virtual void Awake() => mInitialized = false;
        protected virtual void OnEnable() => TryInitialize();
        protected virtual void Update() { if (!mInitialized) TryInitialize(); }

        void TryInitialize()
        {
            if (mInitialized || !IsReady) return;
            mInitialized = true;
            mPosition = m_InitialPosition;
            OnInitialize();
            Apply();
        }
    }

}

namespace FluffyUnderware.Curvy.Controllers
{
    public class SplineController : CurvyController
    {
        [SerializeField] CurvySpline m_Spline;
        public CurvySpline Spline { get => m_Spline; set { m_Spline = value; if (IsInitialized && IsReady) Apply(); } }

        protected override bool IsReady => m_Spline && m_Spline.Count > 0;
        protected override void Apply()
        {
            if (!IsReady) return;
            float tf = m_Spline.DistanceToTF(Position * m_Spline.Length);
            transform.SetPositionAndRotation(m_Spline.Interpolate(tf), m_Spline.GetOrientationFast(tf));
        }
    }

    // Rides on a generator volume: Position along the path, CrossPosition (0..1) across the cross shape; faces along the
    // path with the surface normal as up.
    public class VolumeController : CurvyController
    {
        [SerializeField] CGDataReference m_Volume = new CGDataReference();
        [SerializeField, Range(0, 1)] float m_CrossInitialPosition = 0.5f;
        float mCrossPosition;

        public CGDataReference Volume { get => m_Volume; set { m_Volume = value; if (IsInitialized) Apply(); } }
        public float CrossInitialPosition { get => m_CrossInitialPosition; set => m_CrossInitialPosition = Mathf.Clamp01(value); }
        public float CrossPosition { get => mCrossPosition; set { mCrossPosition = Mathf.Clamp01(value); if (IsInitialized) Apply(); } }

        CGVolume Data => m_Volume != null ? m_Volume.GetData<CGVolume>() : null;
        protected override bool IsReady { get { var v = Data; return v != null && v.Count > 1; } }
        protected override void OnInitialize() => mCrossPosition = m_CrossInitialPosition;

        protected override void Apply()
        {
            var vol = Data;
            if (vol == null || vol.Count < 2) return;
            vol.InterpolateVolume(Position, mCrossPosition, out Vector3 pos, out Vector3 dir, out Vector3 up);
            var gen = m_Volume.Module ? m_Volume.Module.Generator : null;
            if (gen) { pos = gen.transform.TransformPoint(pos); dir = gen.transform.TransformDirection(dir); up = gen.transform.TransformDirection(up); }
            transform.SetPositionAndRotation(pos, dir == Vector3.zero ? transform.rotation : Quaternion.LookRotation(dir, up));
        }
    }
}
