// Stand-in for UnityEngine.Rendering (command buffers and rendering enums), written for the .NET build. Command buffers record nothing.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum GraphicsTier { Tier1 = 0, Tier2 = 1, Tier3 = 2 }
    public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
    public enum LightProbeUsage { Off = 0, BlendProbes = 1, UseProxyVolume = 2, CustomProvided = 4 }
    public enum ReflectionProbeUsage { Off = 0, BlendProbes = 1, BlendProbesAndSkybox = 2, Simple = 3 }
    public enum CameraEvent
    {
        BeforeDepthTexture = 0, AfterDepthTexture = 1, BeforeDepthNormalsTexture = 2, AfterDepthNormalsTexture = 3,
        BeforeGBuffer = 4, AfterGBuffer = 5, BeforeLighting = 6, AfterLighting = 7, BeforeFinalPass = 8, AfterFinalPass = 9,
        BeforeForwardOpaque = 10, AfterForwardOpaque = 11, BeforeImageEffectsOpaque = 12, AfterImageEffectsOpaque = 13,
        BeforeSkybox = 14, AfterSkybox = 15, BeforeForwardAlpha = 16, AfterForwardAlpha = 17,
        BeforeImageEffects = 18, AfterImageEffects = 19, AfterEverything = 20, BeforeReflections = 21, AfterReflections = 22
    }
    public enum BuiltinRenderTextureType
    {
        PropertyName = -4, BufferPtr = -3, RenderTexture = -2, BindableTexture = -1, None = 0, CurrentActive = 1, CameraTarget = 2,
        Depth = 3, DepthNormals = 4, ResolvedDepth = 5, PrepassNormalsSpec = 7, PrepassLight = 8, PrepassLightSpec = 9,
        GBuffer0 = 10, GBuffer1 = 11, GBuffer2 = 12, GBuffer3 = 13, Reflections = 14, MotionVectors = 15
    }

    public struct RenderTargetIdentifier
    {
        readonly BuiltinRenderTextureType type;
        readonly int nameID;
        readonly Texture texture;

        public RenderTargetIdentifier(BuiltinRenderTextureType type) { this.type = type; nameID = -1; texture = null; }
        public RenderTargetIdentifier(int nameID) { type = BuiltinRenderTextureType.PropertyName; this.nameID = nameID; texture = null; }
        public RenderTargetIdentifier(string name) : this(Shader.PropertyToID(name)) { }
        public RenderTargetIdentifier(Texture tex) { type = BuiltinRenderTextureType.RenderTexture; nameID = -1; texture = tex; }

        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType type) => new RenderTargetIdentifier(type);
        public static implicit operator RenderTargetIdentifier(int nameID) => new RenderTargetIdentifier(nameID);
        public static implicit operator RenderTargetIdentifier(string name) => new RenderTargetIdentifier(name);
        public static implicit operator RenderTargetIdentifier(Texture tex) => new RenderTargetIdentifier(tex);
        public override string ToString() => type == BuiltinRenderTextureType.PropertyName ? "PropertyName " + nameID : type == BuiltinRenderTextureType.RenderTexture ? "Texture " + (texture ? texture.name : "null") : type.ToString();
    }

    /// <summary>
    /// Unlike Unity, where a command buffer records real rendering commands for later execution,
    /// this stub's methods only append the method's name to a private list of strings and ignore
    /// every argument.
    /// </summary>
    public class CommandBuffer
    {
        readonly List<string> commands = new List<string>();
        public string name { get; set; } = "";
        /// <summary>
        /// Unity reports the buffer's actual size in bytes, but this stub returns the number of
        /// recorded names times 16.
        /// </summary>
        public int sizeInBytes => commands.Count * 16;

        public void Clear() => commands.Clear();
        /// <summary>
        /// Unity's Release frees the buffer's resources, but this stub only empties the list, the
        /// same as Clear.
        /// </summary>
        public void Release() => commands.Clear();
        public void GetTemporaryRT(int nameID, int width, int height) => commands.Add("GetTemporaryRT");
        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer) => commands.Add("GetTemporaryRT");
        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer, FilterMode filter) => commands.Add("GetTemporaryRT");
        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer, FilterMode filter, RenderTextureFormat format) => commands.Add("GetTemporaryRT");
        public void ReleaseTemporaryRT(int nameID) => commands.Add("ReleaseTemporaryRT");
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest) => commands.Add("Blit");
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat) => commands.Add("Blit");
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat, int pass) => commands.Add("Blit");
        public void Blit(Texture source, RenderTargetIdentifier dest) => commands.Add("Blit");
        public void Blit(Texture source, RenderTargetIdentifier dest, Material mat) => commands.Add("Blit");
        public void SetRenderTarget(RenderTargetIdentifier rt) => commands.Add("SetRenderTarget");
        public void SetRenderTarget(RenderTargetIdentifier color, RenderTargetIdentifier depth) => commands.Add("SetRenderTarget");
        public void SetRenderTarget(RenderTargetIdentifier[] colors, RenderTargetIdentifier depth) => commands.Add("SetRenderTarget");
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material) => commands.Add("DrawMesh");
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex) => commands.Add("DrawMesh");
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex, int shaderPass) => commands.Add("DrawMesh");
        public void SetGlobalTexture(int nameID, RenderTargetIdentifier value) => commands.Add("SetGlobalTexture");
        public void SetGlobalTexture(string name, RenderTargetIdentifier value) => commands.Add("SetGlobalTexture");
    }
}
