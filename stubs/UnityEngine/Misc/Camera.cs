// Stand-in for UnityEngine.Camera, written for the .NET build: nothing is rendered, but its matrices and
// world/viewport/screen conversions are real perspective (or orthographic) projections, as in Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    [Flags]
    public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }

    public sealed class Camera : Behaviour
    {
        float fov = 60f, near = 0.3f, far = 1000f, orthoSize = 5f, fixedAspect = -1f;
        Rect viewport = new Rect(0f, 0f, 1f, 1f);
        float[] cullDistances = new float[32];
        bool customProjection, customWorldToCamera;
        Matrix4x4 projection = Matrix4x4.identity, worldToCamera = Matrix4x4.identity;
        readonly List<KeyValuePair<CameraEvent, CommandBuffer>> commandBuffers = new List<KeyValuePair<CameraEvent, CommandBuffer>>();

        public Camera() { }

        // Set by whoever renders (nothing in this stand-in does); null otherwise.
        public static Camera current { get; internal set; }
        internal static new void ResetState() => current = null;

        public static Camera main => Live().FirstOrDefault(c => c.CompareTag("MainCamera"));
        public static Camera[] allCameras => Live().ToArray();
        public static int allCamerasCount => Live().Count();
        static IEnumerable<Camera> Live() => AllLive().OfType<Camera>().Where(c => !c.isAsset && c.isActiveAndEnabled);

        public float fieldOfView { get => fov; set => fov = value; }
        public float nearClipPlane { get => near; set => near = value; }
        public float farClipPlane { get => far; set => far = value; }
        public bool orthographic { get; set; }
        public float orthographicSize { get => orthoSize; set => orthoSize = value; }
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public int eventMask { get; set; } = -1;
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public RenderTexture targetTexture { get; set; }
        public bool layerCullSpherical { get; set; }
        public DepthTextureMode depthTextureMode { get; set; }
        public bool useOcclusionCulling { get; set; } = true;
        public bool allowHDR { get; set; } = true;
        public bool allowMSAA { get; set; } = true;
        public float[] layerCullDistances
        {
            get => cullDistances.ToArray();
            set
            {
                if (value == null || value.Length != 32) { Debug.LogError("Array needs to contain exactly 32 floats for layerCullDistances."); return; }
                cullDistances = value.ToArray();
            }
        }

        // Normalized viewport rectangle on the target (screen or targetTexture), clamped to 0..1 as Unity does.
        public Rect rect
        {
            get => viewport;
            set
            {
                float x0 = Mathf.Clamp01(value.xMin), y0 = Mathf.Clamp01(value.yMin), x1 = Mathf.Clamp01(value.xMax), y1 = Mathf.Clamp01(value.yMax);
                viewport = Rect.MinMaxRect(x0, y0, Mathf.Max(x0, x1), Mathf.Max(y0, y1));
            }
        }
        float TargetWidth => targetTexture ? targetTexture.width : Screen.width;
        float TargetHeight => targetTexture ? targetTexture.height : Screen.height;
        public Rect pixelRect
        {
            get => new Rect(viewport.x * TargetWidth, viewport.y * TargetHeight, viewport.width * TargetWidth, viewport.height * TargetHeight);
            set => rect = new Rect(value.x / TargetWidth, value.y / TargetHeight, value.width / TargetWidth, value.height / TargetHeight);
        }
        public int pixelWidth => (int)pixelRect.width;
        public int pixelHeight => (int)pixelRect.height;
        public float aspect
        {
            get
            {
                if (fixedAspect > 0f) return fixedAspect;
                var r = pixelRect;
                return r.height > 0f ? r.width / r.height : 1f;
            }
            set => fixedAspect = value;
        }
        public void ResetAspect() => fixedAspect = -1f;

        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (customProjection) return projection;
                if (orthographic)
                {
                    float h = orthoSize, w = orthoSize * aspect;
                    return Ortho(-w, w, -h, h, near, far);
                }
                return Matrix4x4.Perspective(fov, aspect, near, far);
            }
            set { projection = value; customProjection = true; }
        }
        public void ResetProjectionMatrix() => customProjection = false;

        // Unity's (OpenGL-style) orthographic projection.
        static Matrix4x4 Ortho(float left, float right, float bottom, float top, float zNear, float zFar) => new Matrix4x4
        {
            m00 = 2f / (right - left), m03 = -(right + left) / (right - left),
            m11 = 2f / (top - bottom), m13 = -(top + bottom) / (top - bottom),
            m22 = -2f / (zFar - zNear), m23 = -(zFar + zNear) / (zFar - zNear),
            m33 = 1f
        };

        // Camera space looks down -Z (OpenGL convention): the transform's inverse (scale ignored) with Z negated.
        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                if (customWorldToCamera) return worldToCamera;
                var t = transform;
                var local = t != null ? Matrix4x4.TRS(t.position, t.rotation, Vector3.one).inverse : Matrix4x4.identity;
                return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * local;
            }
            set { worldToCamera = value; customWorldToCamera = true; }
        }
        public void ResetWorldToCameraMatrix() => customWorldToCamera = false;
        public Matrix4x4 cameraToWorldMatrix => worldToCameraMatrix.inverse;

        // Viewport: (0,0) bottom-left, (1,1) top-right of the camera's rect; z is the distance in front of the camera.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 c = worldToCameraMatrix.MultiplyPoint(position);
            Vector4 clip = projectionMatrix * new Vector4(c.x, c.y, c.z, 1f);
            float w = Mathf.Abs(clip.w) < 1e-12f ? 1e-12f : clip.w;
            return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -c.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            var r = pixelRect;
            return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            CameraLine(position.x, position.y, out var nearPoint, out var farPoint);
            // the camera-space point on the line through the pixel whose distance in front of the camera is position.z
            float denom = farPoint.z - nearPoint.z;
            float s = Mathf.Abs(denom) < 1e-12f ? 0f : (-position.z - nearPoint.z) / denom;
            return cameraToWorldMatrix.MultiplyPoint(nearPoint + (farPoint - nearPoint) * s);
        }
        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));
        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            var r = pixelRect;
            return new Vector3(r.width != 0f ? (position.x - r.x) / r.width : 0f, r.height != 0f ? (position.y - r.y) / r.height : 0f, position.z);
        }
        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            var r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }
        public Ray ViewportPointToRay(Vector3 position)
        {
            CameraLine(position.x, position.y, out var nearPoint, out var farPoint);
            var toWorld = cameraToWorldMatrix;
            Vector3 a = toWorld.MultiplyPoint(nearPoint), b = toWorld.MultiplyPoint(farPoint);
            return new Ray(a, (b - a).normalized);
        }
        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));

        // The camera-space points on the near and far planes seen at a viewport position.
        void CameraLine(float vx, float vy, out Vector3 nearPoint, out Vector3 farPoint)
        {
            var inv = projectionMatrix.inverse;
            float nx = vx * 2f - 1f, ny = vy * 2f - 1f;
            nearPoint = inv.MultiplyPoint(new Vector3(nx, ny, -1f));
            farPoint = inv.MultiplyPoint(new Vector3(nx, ny, 1f));
        }

        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer) => commandBuffers.Add(new KeyValuePair<CameraEvent, CommandBuffer>(evt, buffer));
        public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer) => commandBuffers.RemoveAll(p => p.Key == evt && p.Value == buffer);
        public void RemoveCommandBuffers(CameraEvent evt) => commandBuffers.RemoveAll(p => p.Key == evt);
        public void RemoveAllCommandBuffers() => commandBuffers.Clear();
        public CommandBuffer[] GetCommandBuffers(CameraEvent evt) => commandBuffers.Where(p => p.Key == evt).Select(p => p.Value).ToArray();
        public int commandBufferCount => commandBuffers.Count;

        public void Render() { }
        public void CopyFrom(Camera other)
        {
            // Only the camera's own settings are copied, not its transform or layer. Unity's
            // CopyFrom also gives this camera the other camera's transform and layer.
            if (!other) return;
            fov = other.fov; near = other.near; far = other.far; orthoSize = other.orthoSize; fixedAspect = other.fixedAspect;
            viewport = other.viewport; cullDistances = other.cullDistances.ToArray();
            orthographic = other.orthographic; depth = other.depth; cullingMask = other.cullingMask; clearFlags = other.clearFlags;
            backgroundColor = other.backgroundColor; targetTexture = other.targetTexture; layerCullSpherical = other.layerCullSpherical;
            depthTextureMode = other.depthTextureMode; useOcclusionCulling = other.useOcclusionCulling; allowHDR = other.allowHDR; allowMSAA = other.allowMSAA;
            customProjection = other.customProjection; projection = other.projection;
        }
    }
}
