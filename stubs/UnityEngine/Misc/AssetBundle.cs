// Stand-in for UnityEngine.AssetBundle, written for the .NET build: inert. A bundle opens only if its file exists and then
// holds no assets; every request completes at once.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundleCreateRequest(AssetBundle bundle) { assetBundle = bundle; InternalComplete(); }
        public AssetBundle assetBundle { get; }
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal AssetBundleRequest(Object asset, Object[] all) { this.asset = asset; allAssets = all; InternalComplete(); }
        public Object asset { get; }
        public Object[] allAssets { get; }
    }

    public sealed class AssetBundleManifest : Object
    {
        AssetBundleManifest() { }
        /// <summary>
        /// The manifest here names no bundles or dependencies, while Unity's lists those stored in
        /// the manifest asset.
        /// </summary>
        public string[] GetAllAssetBundles() => new string[0];
        public string[] GetAllDependencies(string assetBundleName) => new string[0];
        public string[] GetDirectDependencies(string assetBundleName) => new string[0];
    }

    public sealed class AssetBundle : Object
    {
        static readonly List<AssetBundle> loaded = new List<AssetBundle>();
        AssetBundle() { }

        public bool isStreamedSceneAssetBundle => false;

        internal static new void ResetState() => loaded.Clear();

        public static AssetBundle LoadFromFile(string path)
        {
            // Any file that exists opens, whatever it holds, and the same path can be opened again
            // into a second bundle; Unity returns null for a file that is not a bundle, or whose
            // bundle is already loaded.
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) { Debug.LogError("Unable to open archive file: " + path); return null; }
            var bundle = new AssetBundle { name = Path.GetFileName(path) };
            loaded.Add(bundle);
            return bundle;
        }
        public static AssetBundleCreateRequest LoadFromFileAsync(string path) => new AssetBundleCreateRequest(LoadFromFile(path));
        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles() => loaded.Where(b => b).ToList();
        public static void UnloadAllAssetBundles(bool unloadAllObjects) { foreach (var b in loaded.ToList()) b.Unload(unloadAllObjects); }

        public Object LoadAsset(string name) => null;
        public T LoadAsset<T>(string name) where T : Object => null;
        public AssetBundleRequest LoadAssetAsync(string name) => new AssetBundleRequest(null, new Object[0]);
        public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object => new AssetBundleRequest(null, new Object[0]);
        public AssetBundleRequest LoadAssetWithSubAssetsAsync<T>(string name) where T : Object => new AssetBundleRequest(null, new Object[0]);
        public Object[] LoadAllAssets() => new Object[0];
        public AssetBundleRequest LoadAllAssetsAsync() => new AssetBundleRequest(null, new Object[0]);
        public string[] GetAllAssetNames() => new string[0];
        public string[] GetAllScenePaths() => new string[0];
        public void Unload(bool unloadAllLoadedObjects) { loaded.Remove(this); DestroyImmediate(this); }
    }
}
