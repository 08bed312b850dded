// Stand-in for Curvy Generator's built-in modules (FluffyUnderware.Curvy.Generator.Modules), written for the .NET build:
// spline path and shape inputs, shape extrusion into a volume, volume to virtual mesh, and mesh objects with colliders.
using System.Collections.Generic;
using System.Linq;
using FluffyUnderware.DevTools;
using UnityEngine;

namespace FluffyUnderware.Curvy.Generator.Modules
{
    // Rasterizes a spline when asked: each segment split into about Resolution/100 pieces per world unit (at least one),
    // so every control point is a sample.
    public abstract class SplineInputModuleBase : CGModule, IOnRequestProcessing
    {
        int mSeenVersion = -1;

        protected abstract CurvySpline InputSpline { get; }
        protected abstract bool IsShape { get; }
        public override bool IsConfigured => base.IsConfigured && InputSpline && InputSpline.ControlPointCount > 1;

        protected override bool SourceChanged()
        {
            int v = InputSpline ? InputSpline.Version : -1;
            if (v == mSeenVersion) return false;
            mSeenVersion = v;
            return true;
        }

        public CGData[] OnSlotDataRequest(CGModuleInputSlot requestedBy, CGModuleOutputSlot requestedSlot, params CGDataRequestParameter[] requests)
        {
            var spline = InputSpline;
            if (!IsConfigured || spline.Count == 0) return new CGData[0];
            int resolution = requests?.OfType<CGDataRequestRasterization>().Select(r => r.Resolution).FirstOrDefault() ?? 0;
            if (resolution <= 0) resolution = 50;
            CGShape data = IsShape ? new CGShape() : new CGPath();
            var tfs = new List<float>();
            int sc = spline.Count;
            foreach (var seg in spline.Segments)
            {
                int k = Mathf.Clamp(Mathf.CeilToInt(seg.Length * resolution / 100f), 1, 1000);
                float start = seg.TF;
                for (int j = 0; j < k; j++) tfs.Add(start + (float)j / k / sc);
            }
            tfs.Add(1f);
            int n = tfs.Count;
            data.Position = new Vector3[n]; data.Direction = new Vector3[n]; data.Normal = new Vector3[n];
            data.F = new float[n]; data.SourceF = tfs.ToArray();
            data.Length = spline.Length; data.Closed = spline.Closed;
            Transform gen = Generator ? Generator.transform : null;
            for (int i = 0; i < n; i++)
            {
                float tf = tfs[i];
                data.F[i] = data.Length > 0f ? Mathf.Clamp01(spline.TFToDistance(tf) / data.Length) : (float)i / (n - 1);
                if (IsShape)
                {
                    // A shape lies in its spline's local XY plane; the normal is square to it (up for a left-to-right line).
                    data.Position[i] = spline.Interpolate(tf, Space.Self);
                    data.Direction[i] = spline.GetTangent(tf, Space.Self);
                    data.Normal[i] = Vector3.Cross(Vector3.forward, data.Direction[i]).normalized;
                }
                else
                {
                    Vector3 p = spline.Interpolate(tf), d = spline.GetTangent(tf), u = spline.GetOrientationUpFast(tf);
                    data.Position[i] = gen ? gen.InverseTransformPoint(p) : p;
                    data.Direction[i] = gen ? gen.InverseTransformDirection(d) : d;
                    data.Normal[i] = gen ? gen.InverseTransformDirection(u) : u;
                }
            }
            return new CGData[] { data };
        }
    }

    [ModuleInfo("Input/Spline Path", ModuleName = "Input Spline Path")]
    public class InputSplinePath : SplineInputModuleBase
    {
        [HideInInspector]
        [OutputSlotInfo(typeof(CGPath))]
        public CGModuleOutputSlot OutPath = new CGModuleOutputSlot();
        [SerializeField] CurvySpline m_Spline;

        public CurvySpline Spline { get => m_Spline; set { if (m_Spline != value) { m_Spline = value; Dirty = true; } } }
        protected override CurvySpline InputSpline => m_Spline;
        protected override bool IsShape => false;
    }

    [ModuleInfo("Input/Spline Shape", ModuleName = "Input Spline Shape")]
    public class InputSplineShape : SplineInputModuleBase
    {
        [HideInInspector]
        [OutputSlotInfo(typeof(CGShape))]
        public CGModuleOutputSlot OutShape = new CGModuleOutputSlot();
        [SerializeField] CurvySpline m_Shape;

        public CurvySpline Shape { get => m_Shape; set { if (m_Shape != value) { m_Shape = value; Dirty = true; } } }
        protected override CurvySpline InputSpline => m_Shape;
        protected override bool IsShape => true;
    }

    // Places the cross shape at every path sample: shape X along the path's right, shape Y along its up.
    [ModuleInfo("Build/Shape Extrusion", ModuleName = "Shape Extrusion")]
    public class BuildShapeExtrusion : CGModule
    {
        [HideInInspector]
        [InputSlotInfo(typeof(CGPath), Name = "Path")]
        public CGModuleInputSlot InPath = new CGModuleInputSlot();
        [HideInInspector]
        [InputSlotInfo(typeof(CGShape), Name = "Cross")]
        public CGModuleInputSlot InCross = new CGModuleInputSlot();
        [HideInInspector]
        [OutputSlotInfo(typeof(CGVolume))]
        public CGModuleOutputSlot OutVolume = new CGModuleOutputSlot();

        /// <summary>
        /// Only the two sampling resolutions can be set in this stub; Curvy's Shape Extrusion also
        /// offers range, scale and cross shift options.
        /// </summary>
        [SerializeField, Range(1, 100)] int m_Resolution = 50;
        [SerializeField, Range(1, 100)] int m_CrossResolution = 50;

        public int Resolution { get => m_Resolution; set { m_Resolution = Mathf.Clamp(value, 1, 100); Dirty = true; } }
        public int CrossResolution { get => m_CrossResolution; set { m_CrossResolution = Mathf.Clamp(value, 1, 100); Dirty = true; } }

        public override void Refresh()
        {
            base.Refresh();
            var path = InPath.GetData<CGPath>(new CGDataRequestRasterization(m_Resolution));
            var cross = InCross.GetData<CGShape>(new CGDataRequestRasterization(m_CrossResolution));
            if (path == null || cross == null || path.Count < 2 || cross.Count < 2) { OutVolume.ClearData(); return; }
            var vol = new CGVolume(path, cross);
            int cs = cross.Count;
            for (int p = 0; p < path.Count; p++)
            {
                Quaternion r = path.Direction[p] == Vector3.zero ? Quaternion.identity : Quaternion.LookRotation(path.Direction[p], path.Normal[p]);
                for (int c = 0; c < cs; c++)
                {
                    vol.Vertices[p * cs + c] = path.Position[p] + r * cross.Position[c];
                    vol.VertexNormals[p * cs + c] = r * cross.Normal[c];
                }
            }
            OutVolume.SetData(vol);
        }
    }

    // A grid mesh over the volume: UV is (cross F, path F); triangles face along the vertex normals.
    [ModuleInfo("Build/Volume Mesh", ModuleName = "Volume Mesh")]
    public class BuildVolumeMesh : CGModule
    {
        [HideInInspector]
        [InputSlotInfo(typeof(CGVolume))]
        public CGModuleInputSlot InVolume = new CGModuleInputSlot();
        [HideInInspector]
        [OutputSlotInfo(typeof(CGVMesh))]
        public CGModuleOutputSlot OutVMesh = new CGModuleOutputSlot();

        [SerializeField] List<Material> m_Material = new List<Material>();

        public Material GetMaterial(int index) => index >= 0 && index < m_Material.Count ? m_Material[index] : null;
        public void SetMaterial(int index, Material mat)
        {
            while (m_Material.Count <= index) m_Material.Add(null);
            m_Material[index] = mat;
            Dirty = true;
        }

        public override void Refresh()
        {
            base.Refresh();
            var vol = InVolume.GetData<CGVolume>();
            if (vol == null || vol.Count < 2 || vol.CrossSize < 2) { OutVMesh.ClearData(); return; }
            int ps = vol.Count, cs = vol.CrossSize;
            var vm = new CGVMesh(vol);
            for (int p = 0; p < ps; p++)
                for (int c = 0; c < cs; c++) vm.UV[p * cs + c] = new Vector2(vol.CrossF[c], vol.F[p]);
            var tris = new int[(ps - 1) * (cs - 1) * 6];
            int t = 0;
            for (int p = 0; p < ps - 1; p++)
                for (int c = 0; c < cs - 1; c++)
                {
                    int v00 = p * cs + c, v01 = v00 + 1, v10 = v00 + cs, v11 = v10 + 1;
                    tris[t++] = v00; tris[t++] = v10; tris[t++] = v01;
                    tris[t++] = v01; tris[t++] = v10; tris[t++] = v11;
                }
            vm.SubMeshes = new[] { new CGVSubMesh(tris, GetMaterial(0)) };
            OutVMesh.SetData(vm);
        }
    }

    // Writes each incoming virtual mesh to a managed mesh object (child of this module) with the chosen layer and collider.
    [ModuleInfo("Create/Mesh", ModuleName = "Create Mesh")]
    public class CreateMesh : CGModule
    {
        [HideInInspector]
        [InputSlotInfo(typeof(CGVMesh), Array = true, Name = "VMesh")]
        public CGModuleInputSlot InVMeshArray = new CGModuleInputSlot();

        [SerializeField, Layer] int m_Layer;
        [SerializeField] CGColliderEnum m_Collider = CGColliderEnum.Mesh;
        [SerializeField] bool m_Convex;
        [SerializeField] PhysicMaterial m_Material;
        [SerializeField, CGResourceCollectionManager("Mesh", ShowCount = true)]
        CGMeshResourceCollection m_MeshResources = new CGMeshResourceCollection();

        public int Layer { get => m_Layer; set { m_Layer = Mathf.Clamp(value, 0, 31); Dirty = true; } }
        public CGColliderEnum Collider { get => m_Collider; set { m_Collider = value; Dirty = true; } }
        public bool Convex { get => m_Convex; set { m_Convex = value; Dirty = true; } }
        public PhysicMaterial Material { get => m_Material; set { m_Material = value; Dirty = true; } }

        public override void Refresh()
        {
            base.Refresh();
            var vmeshes = InVMeshArray.GetAllData<CGVMesh>();
            var items = m_MeshResources.Items;
            for (int i = 0; i < vmeshes.Count; i++)
            {
                if (i >= items.Count) items.Add(null);
                if (!items[i]) items[i] = (CGMeshResource)AddManagedResource("Mesh", "", i);
                var res = items[i];
                var mesh = res.Prepare();
                vmeshes[i].ToMesh(ref mesh);
                if (!vmeshes[i].HasNormals) mesh.RecalculateNormals();
                res.gameObject.layer = m_Layer;
                res.transform.localPosition = Vector3.zero;
                res.transform.localRotation = Quaternion.identity;
                res.transform.localScale = Vector3.one;
                res.Renderer.sharedMaterials = vmeshes[i].GetMaterials();
                if (!res.UpdateCollider(m_Collider, m_Convex, m_Material)) UIMessages.Add("Error setting collider!");
            }
            RemoveFrom(vmeshes.Count);
        }

        public void Clear() => RemoveFrom(0);

        public override void OnStateChange()
        {
            base.OnStateChange();
            if (!IsConfigured) Clear();
        }

        void RemoveFrom(int count)
        {
            var items = m_MeshResources.Items;
            for (int i = count; i < items.Count; i++) DeleteManagedResource("Mesh", items[i]);
            if (count < items.Count) items.RemoveRange(count, items.Count - count);
        }
    }

    // Creates game objects along a path in Curvy; the stand-in's version has no inputs and makes nothing.
    [ModuleInfo("Create/GameObject", ModuleName = "Create GameObject")]
    public class CreateGameObject : CGModule { }
}
