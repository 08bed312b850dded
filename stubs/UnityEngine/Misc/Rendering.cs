// Stand-in for UnityEngine's rendering assets (Shader, Material, MaterialPropertyBlock, textures, Sprite, TextAsset, AnimationClip) and the inert
// drawing APIs (Gizmos, GL, Graphics), written for the .NET build. Nothing is drawn; every value set is kept.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, RGBAHalf = 17, RGBAFloat = 20 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, ARGB2101010 = 8, DefaultHDR = 9, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15, R8 = 16 }
    public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }

    // Deterministic name hashes (CRC-32 of the UTF-8 bytes), shared by Animator.StringToHash and Shader.PropertyToID.
    internal static class NameHash
    {
        static readonly uint[] table = Enumerable.Range(0, 256).Select(n =>
        {
            uint c = (uint)n;
            for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
            return c;
        }).ToArray();

        internal static int Crc32(string s)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(s ?? "")) crc = table[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return unchecked((int)(crc ^ 0xFFFFFFFFu));
        }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        static readonly Dictionary<int, object> globals = new Dictionary<int, object>();
        static readonly HashSet<string> globalKeywords = new HashSet<string>();

        Shader() { }

        public int maximumLOD { get; set; } = int.MaxValue;
        public int renderQueue { get; set; } = 2000;
        /// <summary>
        /// Fixed at true here. Unity reports whether the shader can run on the current graphics
        /// hardware.
        /// </summary>
        public bool isSupported => true;
        public static int globalMaximumLOD { get; set; } = int.MaxValue;

        // Any name is found: a stand-in shader of that name (the same object for the same name).
        public static Shader Find(string name)
        {
            // Unity returns null for a name that matches no shader in the build, so code that
            // checks for null never meets that case here.
            name ??= "";
            if (found.TryGetValue(name, out var s) && s) return s;
            s = new Shader { name = name, isAsset = true };
            return found[name] = s;
        }
        /// <summary>
        /// This is a CRC-32, the same on every run, and two different names can collide. Unity
        /// hands out IDs per session that are distinct for each name and can differ between runs.
        /// </summary>
        public static int PropertyToID(string name) => NameHash.Crc32(name);

        internal static new void ResetState() { found.Clear(); globals.Clear(); globalKeywords.Clear(); globalMaximumLOD = int.MaxValue; }

        static T Get<T>(int id) => globals.TryGetValue(id, out var v) && v is T t ? t : default;
        public static void SetGlobalFloat(string name, float value) => globals[PropertyToID(name)] = value;
        public static void SetGlobalFloat(int nameID, float value) => globals[nameID] = value;
        public static void SetGlobalInt(string name, int value) => globals[PropertyToID(name)] = (float)value;
        public static void SetGlobalInt(int nameID, int value) => globals[nameID] = (float)value;
        public static void SetGlobalVector(string name, Vector4 value) => globals[PropertyToID(name)] = value;
        public static void SetGlobalVector(int nameID, Vector4 value) => globals[nameID] = value;
        public static void SetGlobalColor(string name, Color value) => globals[PropertyToID(name)] = value;
        public static void SetGlobalColor(int nameID, Color value) => globals[nameID] = value;
        public static void SetGlobalMatrix(string name, Matrix4x4 value) => globals[PropertyToID(name)] = value;
        public static void SetGlobalMatrix(int nameID, Matrix4x4 value) => globals[nameID] = value;
        public static void SetGlobalTexture(string name, Texture value) => globals[PropertyToID(name)] = value;
        public static void SetGlobalTexture(int nameID, Texture value) => globals[nameID] = value;
        public static void SetGlobalFloatArray(string name, float[] values) => globals[PropertyToID(name)] = values?.ToArray();
        public static void SetGlobalFloatArray(string name, List<float> values) => globals[PropertyToID(name)] = values?.ToArray();
        public static void SetGlobalVectorArray(string name, Vector4[] values) => globals[PropertyToID(name)] = values?.ToArray();
        public static void SetGlobalVectorArray(string name, List<Vector4> values) => globals[PropertyToID(name)] = values?.ToArray();
        public static void SetGlobalMatrixArray(string name, Matrix4x4[] values) => globals[PropertyToID(name)] = values?.ToArray();
        public static void SetGlobalMatrixArray(string name, List<Matrix4x4> values) => globals[PropertyToID(name)] = values?.ToArray();
        public static float GetGlobalFloat(string name) => Get<float>(PropertyToID(name));
        public static int GetGlobalInt(string name) => (int)Get<float>(PropertyToID(name));
        public static Vector4 GetGlobalVector(string name) => Get<Vector4>(PropertyToID(name));
        public static Color GetGlobalColor(string name) => Get<Color>(PropertyToID(name));
        public static Matrix4x4 GetGlobalMatrix(string name) => Get<Matrix4x4>(PropertyToID(name));
        public static Texture GetGlobalTexture(string name) => Get<Texture>(PropertyToID(name));
        public static Vector4[] GetGlobalVectorArray(string name) => Get<Vector4[]>(PropertyToID(name));
        public static Matrix4x4[] GetGlobalMatrixArray(string name) => Get<Matrix4x4[]>(PropertyToID(name));
        public static float[] GetGlobalFloatArray(string name) => Get<float[]>(PropertyToID(name));
        public static void EnableKeyword(string keyword) => globalKeywords.Add(keyword);
        public static void DisableKeyword(string keyword) => globalKeywords.Remove(keyword);
        public static bool IsKeywordEnabled(string keyword) => globalKeywords.Contains(keyword);
    }

    public sealed class MaterialPropertyBlock
    {
        readonly Dictionary<int, object> values = new Dictionary<int, object>();

        public void SetColor(string name, Color value) => values[Shader.PropertyToID(name)] = value;
        public void SetFloat(string name, float value) => values[Shader.PropertyToID(name)] = value;
        public Color GetColor(string name) => values.TryGetValue(Shader.PropertyToID(name), out var v) && v is Color c ? c : default;
        internal void CopyFrom(MaterialPropertyBlock other)
        {
            values.Clear();
            foreach (var pair in other.values) values[pair.Key] = pair.Value;
        }
    }

    public class Material : Object
    {
        static readonly int colorId = Shader.PropertyToID("_Color"), mainTexId = Shader.PropertyToID("_MainTex");
        Shader materialShader;
        Dictionary<int, object> values = new Dictionary<int, object>();
        HashSet<string> keywords = new HashSet<string>();
        int queue = -1;

        Material() { }
        public Material(Shader shader) { materialShader = shader; name = shader ? shader.name : ""; }
        public Material(Material source)
        {
            if (IsNull(source)) return;
            materialShader = source.materialShader;
            values = new Dictionary<int, object>(source.values);
            keywords = new HashSet<string>(source.keywords);
            queue = source.queue;
            name = source.name;
        }

        // Never null, as in Unity: a material without a shader shows the error shader.
        public Shader shader { get => materialShader ? materialShader : Shader.Find("Hidden/InternalErrorShader"); set => materialShader = value; }
        public Color color { get => HasProperty(colorId) ? GetColor(colorId) : Color.white; set => SetColor(colorId, value); }
        public Texture mainTexture { get => GetTexture(mainTexId); set => SetTexture(mainTexId, value); }
        public int renderQueue { get => queue >= 0 ? queue : shader.renderQueue; set => queue = value; }
        public string[] shaderKeywords { get => keywords.ToArray(); set => keywords = new HashSet<string>(value ?? new string[0]); }
        public bool enableInstancing { get; set; }
        /// <summary>
        /// Fixed at 1 here. Unity gives the number of passes in the material's shader.
        /// </summary>
        public int passCount => 1;

        T Get<T>(int id) => values.TryGetValue(id, out var v) && v is T t ? t : default;
        public bool HasProperty(string name) => values.ContainsKey(Shader.PropertyToID(name));
        public bool HasProperty(int nameID) => values.ContainsKey(nameID);

        public void SetFloat(string name, float value) => values[Shader.PropertyToID(name)] = value;
        public void SetFloat(int nameID, float value) => values[nameID] = value;
        public void SetInt(string name, int value) => values[Shader.PropertyToID(name)] = (float)value;
        public void SetInt(int nameID, int value) => values[nameID] = (float)value;
        public void SetColor(string name, Color value) => values[Shader.PropertyToID(name)] = value;
        public void SetColor(int nameID, Color value) => values[nameID] = value;
        public void SetVector(string name, Vector4 value) => values[Shader.PropertyToID(name)] = value;
        public void SetVector(int nameID, Vector4 value) => values[nameID] = value;
        public void SetMatrix(string name, Matrix4x4 value) => values[Shader.PropertyToID(name)] = value;
        public void SetMatrix(int nameID, Matrix4x4 value) => values[nameID] = value;
        public void SetTexture(string name, Texture value) => values[Shader.PropertyToID(name)] = value;
        public void SetTexture(int nameID, Texture value) => values[nameID] = value;
        public void SetFloatArray(string name, float[] values) => this.values[Shader.PropertyToID(name)] = values?.ToArray();
        public void SetFloatArray(string name, List<float> values) => this.values[Shader.PropertyToID(name)] = values?.ToArray();
        public void SetVectorArray(string name, Vector4[] values) => this.values[Shader.PropertyToID(name)] = values?.ToArray();
        public void SetVectorArray(string name, List<Vector4> values) => this.values[Shader.PropertyToID(name)] = values?.ToArray();
        public void SetMatrixArray(string name, Matrix4x4[] values) => this.values[Shader.PropertyToID(name)] = values?.ToArray();
        public void SetMatrixArray(string name, List<Matrix4x4> values) => this.values[Shader.PropertyToID(name)] = values?.ToArray();

        public float GetFloat(string name) => Get<float>(Shader.PropertyToID(name));
        public float GetFloat(int nameID) => Get<float>(nameID);
        public int GetInt(string name) => (int)Get<float>(Shader.PropertyToID(name));
        public int GetInt(int nameID) => (int)Get<float>(nameID);
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => values.TryGetValue(nameID, out var v) ? v is Color c ? c : v is Vector4 w ? (Color)w : default : default;
        public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));
        public Vector4 GetVector(int nameID) => values.TryGetValue(nameID, out var v) ? v is Vector4 w ? w : v is Color c ? (Vector4)c : default : default;
        public Matrix4x4 GetMatrix(string name) => Get<Matrix4x4>(Shader.PropertyToID(name));
        public Matrix4x4 GetMatrix(int nameID) => Get<Matrix4x4>(nameID);
        public Texture GetTexture(string name) => Get<Texture>(Shader.PropertyToID(name));
        public Texture GetTexture(int nameID) => Get<Texture>(nameID);
        public float[] GetFloatArray(string name) => Get<float[]>(Shader.PropertyToID(name));
        public Vector4[] GetVectorArray(string name) => Get<Vector4[]>(Shader.PropertyToID(name));
        public Matrix4x4[] GetMatrixArray(string name) => Get<Matrix4x4[]>(Shader.PropertyToID(name));

        // Texture scale and offset live in the "<name>_ST" vector (scale in xy, offset in zw), as in Unity's shaders.
        Vector4 ST(string name) => values.TryGetValue(Shader.PropertyToID(name + "_ST"), out var v) && v is Vector4 st ? st : new Vector4(1f, 1f, 0f, 0f);
        public void SetTextureScale(string name, Vector2 value) { var st = ST(name); values[Shader.PropertyToID(name + "_ST")] = new Vector4(value.x, value.y, st.z, st.w); }
        public void SetTextureOffset(string name, Vector2 value) { var st = ST(name); values[Shader.PropertyToID(name + "_ST")] = new Vector4(st.x, st.y, value.x, value.y); }
        public Vector2 GetTextureScale(string name) { var st = ST(name); return new Vector2(st.x, st.y); }
        public Vector2 GetTextureOffset(string name) { var st = ST(name); return new Vector2(st.z, st.w); }

        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
        /// <summary>
        /// This does nothing and reports success here. Unity activates the pass for the
        /// immediate-mode drawing that follows, and a false result there means nothing should be
        /// rendered.
        /// </summary>
        public bool SetPass(int pass) => true;
        public void CopyPropertiesFromMaterial(Material mat) { if (!IsNull(mat)) foreach (var p in mat.values) values[p.Key] = p.Value; }
    }

    public class Texture : Object
    {
        internal int texWidth = 1, texHeight = 1;
        protected Texture() { }
        public virtual int width { get => texWidth; set => texWidth = value; }
        public virtual int height { get => texHeight; set => texHeight = value; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        Color[] pixels;

        Texture2D() : this(1, 1) { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            texWidth = Math.Max(1, width); texHeight = Math.Max(1, height);
            format = textureFormat;
            pixels = Enumerable.Repeat(Color.white, texWidth * texHeight).ToArray();
        }

        public TextureFormat format { get; private set; }
        public override int width { get => texWidth; set { texWidth = Math.Max(1, value); pixels = null; } }
        public override int height { get => texHeight; set { texHeight = Math.Max(1, value); pixels = null; } }

        Color[] Pixels => pixels ??= Enumerable.Repeat(Color.white, texWidth * texHeight).ToArray();
        int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Repeat) { x = ((x % texWidth) + texWidth) % texWidth; y = ((y % texHeight) + texHeight) % texHeight; }
            else { x = Math.Max(0, Math.Min(x, texWidth - 1)); y = Math.Max(0, Math.Min(y, texHeight - 1)); }
            return y * texWidth + x;
        }
        public void SetPixel(int x, int y, Color color) => Pixels[Index(x, y)] = color;
        public Color GetPixel(int x, int y) => Pixels[Index(x, y)];
        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != texWidth * texHeight) throw new ArgumentException("Array size must be at least width*height");
            pixels = colors.ToArray();
        }
        public Color[] GetPixels() => Pixels.ToArray();
        /// <summary>
        /// The Apply overloads do nothing here, since pixels only live in memory. Unity uploads
        /// changes made by SetPixel or SetPixels to the GPU, and they must be uploaded before
        /// rendering shows them.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        public bool Resize(int width, int height)
        {
            texWidth = Math.Max(1, width); texHeight = Math.Max(1, height); pixels = null;
            return true;
        }
    }

    public sealed class Cubemap : Texture
    {
        Cubemap() { }
        public Cubemap(int width, TextureFormat textureFormat, bool mipChain) { texWidth = texHeight = Math.Max(1, width); format = textureFormat; }
        public TextureFormat format { get; private set; } = TextureFormat.RGBA32;
    }

    public class RenderTexture : Texture
    {
        static readonly List<RenderTexture> pool = new List<RenderTexture>();
        static RenderTexture activeTexture;
        bool created, temporary;

        RenderTexture() { }
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default, RenderTextureReadWrite.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth, format, RenderTextureReadWrite.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            texWidth = width; texHeight = height; this.depth = depth; this.format = format;
            sRGB = readWrite == RenderTextureReadWrite.sRGB;
        }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; } = RenderTextureFormat.Default;
        public int antiAliasing { get; set; } = 1;
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; } = true;
        public bool enableRandomWrite { get; set; }
        public bool sRGB { get; private set; }

        public static RenderTexture active { get => activeTexture ? activeTexture : null; set => activeTexture = value; }

        /// <summary>
        /// In this stub, Create only sets the flag and Release only clears it. Unity allocates and
        /// frees the GPU resource.
        /// </summary>
        public bool Create() { created = true; return true; }
        public void Release() => created = false;
        public bool IsCreated() => created;
        public void DiscardContents() { }
        public void DiscardContents(bool discardColor, bool discardDepth) { }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default,
            RenderTextureReadWrite readWrite = RenderTextureReadWrite.Default, int antiAliasing = 1)
        {
            pool.RemoveAll(t => !t);
            var rt = pool.FirstOrDefault(t => t.texWidth == width && t.texHeight == height && t.depth == depthBuffer && t.format == format && t.antiAliasing == antiAliasing);
            if (rt != null) pool.Remove(rt);
            else rt = new RenderTexture(width, height, depthBuffer, format, readWrite) { antiAliasing = antiAliasing, temporary = true };
            rt.created = true;
            return rt;
        }
        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (!temp || !temp.temporary || pool.Contains(temp)) return;
            pool.Add(temp);
        }

        internal static new void ResetState() { pool.Clear(); activeTexture = null; }
    }

    public sealed class Sprite : Object
    {
        Sprite() { }
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            if (IsNull(texture)) return null;
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, name = texture.name };
        }
    }

    public class TextAsset : Object
    {
        byte[] data;
        public TextAsset() : this("") { }
        public TextAsset(string text) { this.text = text ?? ""; }
        public string text { get; private set; }
        public byte[] bytes { get => data ?? Encoding.UTF8.GetBytes(text ?? ""); private set => data = value; }
        public override string ToString() => text;
    }

    public class Motion : Object
    {
        protected Motion() { }
    }

    public sealed class AnimationClip : Motion
    {
        public AnimationClip() { }
        // Seconds; settable by the stand-in (Unity derives it from the curves).
        public float length { get; set; } = 1f;
        public float frameRate { get; set; } = 60f;
        public bool isLooping { get; set; }
        public bool legacy { get; set; }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        internal static void ResetState() { color = Color.white; matrix = Matrix4x4.identity; }
        /// <summary>
        /// All Gizmos draw calls do nothing here. Unity draws them in the Scene view, and in the
        /// Game view when gizmos are on, during OnDrawGizmos or OnDrawGizmosSelected.
        /// </summary>
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawRay(Ray r) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public static class GL
    {
        public const int TRIANGLES = 4, TRIANGLE_STRIP = 5, QUADS = 7, LINES = 1, LINE_STRIP = 2;
        /// <summary>
        /// GL calls do nothing here. Unity issues them as immediate-mode drawing commands to the
        /// current render target.
        /// </summary>
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth) { }
        public static void PushMatrix() { }
        public static void PopMatrix() { }
    }

    public static class Graphics
    {
        /// <summary>
        /// Starts at Tier3 here. Unity sets it from the capabilities of the device's graphics
        /// hardware.
        /// </summary>
        public static GraphicsTier activeTier { get; set; } = GraphicsTier.Tier3;
        internal static void ResetState() => activeTier = GraphicsTier.Tier3;

        /// <summary>
        /// This only makes dest the active render texture and copies no pixels. Unity renders
        /// source into dest, through the material when one is given, and also leaves dest active.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) => RenderTexture.active = dest;
        public static void Blit(Texture source, RenderTexture dest, Material mat) => RenderTexture.active = dest;
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) => RenderTexture.active = dest;
        public static void Blit(Texture source, Material mat) => RenderTexture.active = null;
        public static void SetRenderTarget(RenderTexture rt) => RenderTexture.active = rt;
        /// <summary>
        /// The DrawMeshNow overloads do nothing here. Unity draws the mesh at once with the pass
        /// set by Material.SetPass.
        /// </summary>
        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix) { }
        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix, int materialIndex) { }
        public static void DrawMeshNow(Mesh mesh, Vector3 position, Quaternion rotation) { }
    }
}
