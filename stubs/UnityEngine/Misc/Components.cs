// Stand-in for UnityEngine's built-in rendering components (Renderer, MeshRenderer, MeshFilter, Light, ReflectionProbe,
// Terrain, Canvas, CanvasGroup), written for the .NET build. They draw nothing and keep every value set on them.
using System;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3, Disc = 4 }
    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }
    public enum RenderMode { ScreenSpaceOverlay = 0, ScreenSpaceCamera = 1, WorldSpace = 2 }

    public class Renderer : Component
    {
        Material[] shared = new Material[0];
        int[] instancedBy = new int[0];

        protected Renderer() { }

        public bool enabled { get; set; } = true;
        /// <summary>
        /// True whenever the renderer is enabled and its object is active in the hierarchy, with no
        /// camera involved. Unity's isVisible is true only while some camera renders the object.
        /// </summary>
        public bool isVisible => enabled && gameObject != null && gameObject.activeInHierarchy;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
        public Transform probeAnchor { get; set; }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int lightmapIndex { get; set; } = -1;

        public Material sharedMaterial
        {
            get => shared.Length > 0 ? shared[0] : null;
            set { if (shared.Length == 0) sharedMaterials = new[] { value }; else { shared[0] = value; instancedBy[0] = 0; } }
        }
        public Material[] sharedMaterials
        {
            get => shared.ToArray();
            set { shared = value?.ToArray() ?? new Material[0]; instancedBy = new int[shared.Length]; }
        }

        // As in Unity, reading material(s) gives this renderer its own copies (made once, remembered by this renderer's id so that
        // a clone makes its own); a renderer with no material gets a default one.
        public Material material
        {
            get
            {
                if (shared.Length == 0) sharedMaterials = new Material[1];
                return Instance(0);
            }
            set => sharedMaterial = value;
        }
        public Material[] materials
        {
            get { for (int i = 0; i < shared.Length; i++) Instance(i); return shared.ToArray(); }
            set => sharedMaterials = value;
        }

        // The renderer's own property values, drawn over its materials' values.
        MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();
        public void GetPropertyBlock(MaterialPropertyBlock properties) => properties.CopyFrom(propertyBlock);
        public void SetPropertyBlock(MaterialPropertyBlock properties) => propertyBlock.CopyFrom(properties);

        Material Instance(int i)
        {
            if (instancedBy[i] == GetInstanceID() && shared[i]) return shared[i];
            var source = shared[i];
            var copy = source ? new Material(source) : new Material(Shader.Find("Standard")) { name = "Default-Material" };
            copy.name = (source ? source.name : copy.name) + " (Instance)";
            shared[i] = copy;
            instancedBy[i] = GetInstanceID();
            return copy;
        }

        // The world-space box around the mesh of the MeshFilter beside it, or an empty box at the position.
        public Bounds bounds
        {
            get
            {
                var t = transform;
                var filter = gameObject != null ? gameObject.GetComponent<MeshFilter>() : null;
                var mesh = filter ? filter.sharedMesh : null;
                if (!mesh || t == null) return new Bounds(t != null ? t.position : Vector3.zero, Vector3.zero);
                return TransformBounds(mesh.bounds, t.localToWorldMatrix);
            }
        }

        internal static Bounds TransformBounds(Bounds local, Matrix4x4 m)
        {
            Vector3 c = m.MultiplyPoint3x4(local.center), e = local.extents;
            var ext = new Vector3(
                Mathf.Abs(m.m00) * e.x + Mathf.Abs(m.m01) * e.y + Mathf.Abs(m.m02) * e.z,
                Mathf.Abs(m.m10) * e.x + Mathf.Abs(m.m11) * e.y + Mathf.Abs(m.m12) * e.z,
                Mathf.Abs(m.m20) * e.x + Mathf.Abs(m.m21) * e.y + Mathf.Abs(m.m22) * e.z);
            return new Bounds(c, ext * 2f);
        }
    }

    public class MeshRenderer : Renderer
    {
        public MeshRenderer() { }
        public Mesh additionalVertexStreams { get; set; }
    }

    public sealed class MeshFilter : Component
    {
        Mesh shared;
        int instancedBy;

        public MeshFilter() { }
        public Mesh sharedMesh { get => shared; set { shared = value; instancedBy = 0; } }
        // Unity's rule: reading mesh gives this filter its own copy of an asset mesh, or a new mesh when there is none.
        public Mesh mesh
        {
            get
            {
                if (!shared) { shared = new Mesh(); instancedBy = GetInstanceID(); }
                else if (instancedBy != GetInstanceID() && shared.isAsset) { var name = shared.name; shared = Instantiate(shared); shared.name = name + " Instance"; instancedBy = GetInstanceID(); }
                return shared;
            }
            set => sharedMesh = value;
        }
    }

    public class Light : Behaviour
    {
        public Light() { }
        public LightType type { get; set; } = LightType.Point;
        public float intensity { get; set; } = 1f;
        public Color color { get; set; } = Color.white;
        public float range { get; set; } = 10f;
        public float spotAngle { get; set; } = 30f;
        public LightShadows shadows { get; set; } = LightShadows.None;
        public float shadowStrength { get; set; } = 1f;
        public float bounceIntensity { get; set; } = 1f;
        public int cullingMask { get; set; } = -1;
    }

    public sealed class ReflectionProbe : Behaviour
    {
        public ReflectionProbe() { }
        public Vector3 size { get; set; } = new Vector3(10f, 10f, 10f);
        public Vector3 center { get; set; }
        public float intensity { get; set; } = 1f;
        public int importance { get; set; } = 1;
        public bool boxProjection { get; set; }
        public Texture texture => bakedTexture;
        public Texture bakedTexture { get; set; }
        public Bounds bounds => new Bounds((transform != null ? transform.position : Vector3.zero) + center, size);
    }

    public sealed class Terrain : Behaviour
    {
        public Terrain() { }
        public bool drawTreesAndFoliage { get; set; } = true;
        public float detailObjectDistance { get; set; } = 80f;
        public float detailObjectDensity { get; set; } = 1f;
        public float treeDistance { get; set; } = 5000f;
        public float treeBillboardDistance { get; set; } = 50f;
        public float treeCrossFadeLength { get; set; } = 5f;
        public int treeMaximumFullLODCount { get; set; } = 50;
        public float basemapDistance { get; set; } = 1000f;
        public float heightmapPixelError { get; set; } = 5f;
        public bool drawHeightmap { get; set; } = true;
    }

    public sealed class Canvas : Behaviour
    {
        public Canvas() { }
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public bool overrideSorting { get; set; }
        public bool pixelPerfect { get; set; }
        public float planeDistance { get; set; } = 100f;
        public float scaleFactor { get; set; } = 1f;
        public bool isRootCanvas => transform == null || transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (var t = transform?.parent; t != null; t = t.parent) { var c = t.GetComponent<Canvas>(); if (c) root = c; }
                return root;
            }
        }
        /// <summary>
        /// Does nothing here; Unity's version makes every canvas update its content.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public CanvasGroup() { }
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }
}
