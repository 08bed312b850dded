// Stand-in for Curvy Generator's resources (FluffyUnderware.Curvy.Generator), written for the .NET build: generated mesh
// objects (MeshFilter, MeshRenderer, optional collider), their collections, and loaders found by [ResourceLoader] name.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace FluffyUnderware.Curvy.Generator
{
    public enum CGYesNoAuto { Yes = 0, No = 1, Auto = 2 }
    public enum CGColliderEnum { None = 0, Mesh = 1, Box = 2, Sphere = 3 }

    // Marks a field holding an ICGResourceCollection of generated objects (GetManagedResources lists them).
    [AttributeUsage(AttributeTargets.Field)]
    public class CGResourceCollectionManagerAttribute : PropertyAttribute
    {
        public readonly string ResourceName;
        public bool ShowCount;
        public CGResourceCollectionManagerAttribute(string resourceName) { ResourceName = resourceName; }
    }

    public interface ICGResourceCollection
    {
        int Count { get; }
        Component[] ItemsArray { get; }
    }

    // Makes and removes the objects of one resource name; a class marked [ResourceLoader("Name")] is found by that name.
    public interface ICGResourceLoader
    {
        Component Create(CGModule cgModule, string context);
        void Destroy(CGModule cgModule, Component obj, string context, bool kill);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ResourceLoaderAttribute : Attribute
    {
        public readonly string ResourceName;
        public ResourceLoaderAttribute(string resName) { ResourceName = resName; }
    }

    public static class CGResourceHandler
    {
        static readonly Dictionary<string, ICGResourceLoader> loaders = new Dictionary<string, ICGResourceLoader>();

        public static Component CreateResource(CGModule module, string resName, string context) => Loader(resName)?.Create(module, context);
        public static void DestroyResource(CGModule module, string resName, Component obj, string context, bool kill) => Loader(resName)?.Destroy(module, obj, context, kill);

        static ICGResourceLoader Loader(string resName)
        {
            if (!loaders.ContainsKey(resName))
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] types;
                    try { types = asm.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                    foreach (var t in types)
                        foreach (ResourceLoaderAttribute a in t.GetCustomAttributes(typeof(ResourceLoaderAttribute), false))
                            if (!loaders.ContainsKey(a.ResourceName) && typeof(ICGResourceLoader).IsAssignableFrom(t) && !t.IsAbstract)
                                loaders[a.ResourceName] = (ICGResourceLoader)Activator.CreateInstance(t);
                }
            if (loaders.TryGetValue(resName, out var loader)) return loader;
            Debug.LogError("Curvy: no resource loader for '" + resName + "'");
            return null;
        }
    }

    [ResourceLoader("Mesh")]
    public class CGMeshResourceLoader : ICGResourceLoader
    {
        /// <summary>
        /// Each call builds a new object here, whereas Curvy's loader takes one from the
        /// generator's component pool.
        /// </summary>
        public Component Create(CGModule cgModule, string context) => new GameObject("Mesh").AddComponent<CGMeshResource>();
        /// <summary>
        /// The kill flag is ignored here and the object is always destroyed at once, while Curvy's
        /// loader returns it to the pool unless kill is set.
        /// </summary>
        public void Destroy(CGModule cgModule, Component obj, string context, bool kill) { if (obj) UnityEngine.Object.DestroyImmediate(obj.gameObject); }
    }

    [RequireComponent(typeof(MeshFilter))]
    [RequireComponent(typeof(MeshRenderer))]
    public class CGMeshResource : MonoBehaviour
    {
        public MeshFilter Filter => GetComponent<MeshFilter>();
        public MeshRenderer Renderer => GetComponent<MeshRenderer>();
        public Collider Collider => GetComponent<Collider>();

        // The filter's mesh, emptied (or made) for new data.
        public Mesh Prepare()
        {
            var filter = Filter;
            var mesh = filter.sharedMesh;
            if (!mesh) { mesh = new Mesh { name = name }; filter.sharedMesh = mesh; }
            else mesh.Clear();
            return mesh;
        }

        public bool ColliderMatches(CGColliderEnum type)
        {
            var c = Collider;
            switch (type)
            {
                case CGColliderEnum.Mesh: return c is MeshCollider;
                case CGColliderEnum.Box: return c is BoxCollider;
                case CGColliderEnum.Sphere: return c is SphereCollider;
                default: return !c;
            }
        }

        public void RemoveCollider() { var c = Collider; if (c) DestroyImmediate(c); }

        public bool UpdateCollider(CGColliderEnum mode, bool convex, PhysicMaterial material)
        {
            if (!ColliderMatches(mode)) RemoveCollider();
            var mesh = Filter.sharedMesh;
            switch (mode)
            {
                case CGColliderEnum.None: return true;
                case CGColliderEnum.Mesh:
                    var mc = GetComponent<MeshCollider>() ?? gameObject.AddComponent<MeshCollider>();
                    mc.sharedMesh = null;
                    mc.sharedMesh = mesh;
                    mc.convex = convex;
                    mc.sharedMaterial = material;
                    return mesh;
                case CGColliderEnum.Box:
                    var bc = GetComponent<BoxCollider>() ?? gameObject.AddComponent<BoxCollider>();
                    if (mesh) { bc.center = mesh.bounds.center; bc.size = mesh.bounds.size; }
                    bc.sharedMaterial = material;
                    return mesh;
                default:
                    var sc = GetComponent<SphereCollider>() ?? gameObject.AddComponent<SphereCollider>();
                    if (mesh) { sc.center = mesh.bounds.center; sc.radius = mesh.bounds.extents.magnitude; }
                    sc.sharedMaterial = material;
                    return mesh;
            }
        }

        // Removes this resource component (the object and its mesh stay).
        public void Destroy() => DestroyImmediate(this);
    }

    [Serializable]
    public class CGMeshResourceCollection : ICGResourceCollection
    {
        public List<CGMeshResource> Items = new List<CGMeshResource>();
        public int Count => Items.Count;
        public Component[] ItemsArray => Items.ToArray();
    }

    public static class CGUtility
    {
        // A second UV set: the first one scaled into 0..1.
        public static Vector2[] CalculateUV2(Vector2[] uv)
        {
            var res = new Vector2[uv.Length];
            if (uv.Length == 0) return res;
            Vector2 min = uv[0], max = uv[0];
            foreach (var v in uv) { min = Vector2.Min(min, v); max = Vector2.Max(max, v); }
            Vector2 size = max - min;
            for (int i = 0; i < uv.Length; i++)
                res[i] = new Vector2(size.x > 0f ? (uv[i].x - min.x) / size.x : 0f, size.y > 0f ? (uv[i].y - min.y) / size.y : 0f);
            return res;
        }
    }
}
