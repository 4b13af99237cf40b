// Stand-in for the engine's materials, shaders, property blocks and GPU buffers: they keep the values they are
// given (keyed by property id) and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    /// <summary>
    /// All members of this enum are given explicit numeric values, which callers may compare or
    /// store.
    /// </summary>
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum LightProbeUsage { Off, BlendProbes, UseProxyVolume, CustomProvided }
    public enum CameraEvent { BeforeDepthTexture, AfterDepthTexture, BeforeDepthNormalsTexture, AfterDepthNormalsTexture, BeforeGBuffer, AfterGBuffer, BeforeLighting, AfterLighting, BeforeFinalPass, AfterFinalPass, BeforeForwardOpaque, AfterForwardOpaque, BeforeImageEffectsOpaque, AfterImageEffectsOpaque, BeforeSkybox, AfterSkybox, BeforeForwardAlpha, AfterForwardAlpha, BeforeImageEffects, AfterImageEffects, AfterEverything }
    public enum BuiltinRenderTextureType { None = 0, CurrentActive = 1, CameraTarget = 2 }
    public enum GraphicsDeviceType { Null = 4, Direct3D11 = 2, OpenGLCore = 17, Metal = 16, Vulkan = 21, Direct3D12 = 18 }

    public struct RenderTargetIdentifier
    {
        public object target;
        public static implicit operator RenderTargetIdentifier(BuiltinRenderTextureType t) => new RenderTargetIdentifier { target = t };
        public static implicit operator RenderTargetIdentifier(int id) => new RenderTargetIdentifier { target = id };
        public static implicit operator RenderTargetIdentifier(string name) => new RenderTargetIdentifier { target = Shader.PropertyToID(name) };
        public static implicit operator RenderTargetIdentifier(Texture t) => new RenderTargetIdentifier { target = t };
    }

    /// <summary>
    /// Nothing is recorded or executed because every method body is empty, unlike Unity, whose
    /// CommandBuffer queues each command for a camera or Graphics.ExecuteCommandBuffer to run
    /// later.
    /// </summary>
    public class CommandBuffer : IDisposable
    {
        public string name { get; set; }
        public void Clear() { }
        public void Dispose() { }
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest) { }
        public void Blit(RenderTargetIdentifier source, RenderTargetIdentifier dest, Material mat, int pass = -1) { }
        public void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int submeshIndex = 0, int shaderPass = -1, MaterialPropertyBlock properties = null) { }
        public void DrawRenderer(Renderer renderer, Material material, int submeshIndex = 0, int shaderPass = -1) { }
        public void GetTemporaryRT(int nameID, int width, int height, int depthBuffer = 0, FilterMode filter = FilterMode.Point) { }
        public void ReleaseTemporaryRT(int nameID) { }
        public void SetRenderTarget(RenderTargetIdentifier rt) { }
        public void SetGlobalColor(int nameID, Color value) { }
        public void SetGlobalColor(string name, Color value) { }
        public void SetGlobalFloat(int nameID, float value) { }
        public void SetGlobalFloat(string name, float value) { }
        public void SetGlobalTexture(int nameID, RenderTargetIdentifier value) { }
        public void SetGlobalTexture(string name, RenderTargetIdentifier value) { }
    }
}

namespace UnityEngine
{
    using UnityEngine.Rendering;

    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, ARGB2101010 = 8, DefaultHDR = 9, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15, R8 = 16 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }
    public enum ColorSpace { Uninitialized = -1, Gamma = 0, Linear = 1 }
    public enum ComputeBufferType { Default = 0, Raw = 1, Append = 2, Counter = 4, Constant = 8, Structured = 16, IndirectArguments = 256 }
    [Flags] public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }

    // Property values by id, shared by materials, property blocks and the shader globals.
    public class PropertySheet
    {
        internal readonly Dictionary<int, object> values = new Dictionary<int, object>();
        internal T Get<T>(int id, T fallback) => values.TryGetValue(id, out var v) && v is T t ? t : fallback;
        internal void Set(int id, object v) => values[id] = v;
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        internal static readonly PropertySheet globals = new PropertySheet();

        /// <summary>
        /// This is fixed at true, unlike Unity, which reports false for a shader the current GPU
        /// cannot run.
        /// </summary>
        public bool isSupported => true;

        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
                return id;
            }
        }
        /// <summary>
        /// This returns a new Shader for any name, unlike Unity, which returns null when no shader
        /// of that name exists.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
        public static void SetGlobalFloat(int id, float v) => globals.Set(id, v);
        public static void SetGlobalFloat(string name, float v) => globals.Set(PropertyToID(name), v);
        public static void SetGlobalInt(int id, int v) => globals.Set(id, (float)v);
        public static void SetGlobalInt(string name, int v) => globals.Set(PropertyToID(name), (float)v);
        public static void SetGlobalVector(int id, Vector4 v) => globals.Set(id, v);
        public static void SetGlobalVector(string name, Vector4 v) => globals.Set(PropertyToID(name), v);
        public static void SetGlobalColor(int id, Color v) => globals.Set(id, v);
        public static void SetGlobalColor(string name, Color v) => globals.Set(PropertyToID(name), v);
        public static void SetGlobalTexture(int id, Texture v) => globals.Set(id, v);
        public static void SetGlobalTexture(string name, Texture v) => globals.Set(PropertyToID(name), v);
    }

    public class Material : Object
    {
        readonly PropertySheet props = new PropertySheet();
        readonly List<string> keywords = new List<string>();
        static readonly int mainTexId = Shader.PropertyToID("_MainTex"), colorId = Shader.PropertyToID("_Color");

        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;

        public Material(Shader shader) { this.shader = shader; name = shader?.name; }
        public Material(Material source)
        {
            shader = source.shader; name = source.name; renderQueue = source.renderQueue;
            foreach (var kv in source.props.values) props.values[kv.Key] = kv.Value;
            keywords.AddRange(source.keywords);
        }

        public Color color { get => GetColor(colorId); set => SetColor(colorId, value); }
        public Texture mainTexture { get => GetTexture(mainTexId); set => SetTexture(mainTexId, value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset(mainTexId); set => SetTextureOffset(mainTexId, value); }
        public Vector2 mainTextureScale { get => props.Get(-mainTexId - 1000000, Vector2.one); set => props.Set(-mainTexId - 1000000, value); }

        /// <summary>
        /// This is true only for ids set on this material (or copied from its source), unlike
        /// Unity, which checks the properties the shader declares whether or not they were set.
        /// </summary>
        public bool HasProperty(int id) => props.values.ContainsKey(id);
        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));
        public void EnableKeyword(string k) { if (!keywords.Contains(k)) keywords.Add(k); }
        /// <summary>
        /// The default is always returned, unlike Unity, which looks the tag up in the shader's
        /// subshader tags.
        /// </summary>
        public string GetTag(string tag, bool searchFallbacks, string defaultValue = "") => defaultValue;
        /// <summary>
        /// This is fixed at true, unlike Unity, which can return false when the pass should not be
        /// rendered.
        /// </summary>
        public bool SetPass(int pass) => true;

        public void SetFloat(int id, float v) => props.Set(id, v);
        public void SetFloat(string name, float v) => SetFloat(Shader.PropertyToID(name), v);
        public float GetFloat(int id) => props.Get(id, 0f);
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public void SetInt(int id, int v) => props.Set(id, (float)v);
        public void SetInt(string name, int v) => SetInt(Shader.PropertyToID(name), v);
        public void SetColor(int id, Color v) => props.Set(id, v);
        public void SetColor(string name, Color v) => SetColor(Shader.PropertyToID(name), v);
        public Color GetColor(int id) => props.values.TryGetValue(id, out var v) ? (v is Vector4 w ? (Color)w : v is Color c ? c : default) : default;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public void SetVector(int id, Vector4 v) => props.Set(id, v);
        public void SetVector(string name, Vector4 v) => SetVector(Shader.PropertyToID(name), v);
        public Vector4 GetVector(int id) => props.values.TryGetValue(id, out var v) ? (v is Color c ? (Vector4)c : v is Vector4 w ? w : default) : default;
        public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));
        public void SetTexture(int id, Texture v) => props.Set(id, v);
        public void SetTexture(string name, Texture v) => SetTexture(Shader.PropertyToID(name), v);
        public Texture GetTexture(int id) => props.Get<Texture>(id, null);
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
        public void SetTextureOffset(int id, Vector2 v) => props.Set(-id, v);
        public void SetTextureOffset(string name, Vector2 v) => SetTextureOffset(Shader.PropertyToID(name), v);
        public Vector2 GetTextureOffset(int id) => props.Get(-id, Vector2.zero);
        public Vector2 GetTextureOffset(string name) => GetTextureOffset(Shader.PropertyToID(name));
        public void SetBuffer(int id, ComputeBuffer v) => props.Set(id, v);
        public void SetBuffer(string name, ComputeBuffer v) => SetBuffer(Shader.PropertyToID(name), v);
    }

    public class MaterialPropertyBlock
    {
        readonly PropertySheet props = new PropertySheet();

        public bool isEmpty => props.values.Count == 0;
        public void Clear() => props.values.Clear();
        internal void CopyFrom(MaterialPropertyBlock other)
        {
            props.values.Clear();
            foreach (var kv in other.props.values) props.values[kv.Key] = kv.Value;
        }

        public void SetFloat(int id, float v) => props.Set(id, v);
        public void SetFloat(string name, float v) => SetFloat(Shader.PropertyToID(name), v);
        public float GetFloat(int id) => props.Get(id, 0f);
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public void SetInt(int id, int v) => props.Set(id, (float)v);
        public void SetInt(string name, int v) => SetInt(Shader.PropertyToID(name), v);
        public void SetColor(int id, Color v) => props.Set(id, (Vector4)v);
        public void SetColor(string name, Color v) => SetColor(Shader.PropertyToID(name), v);
        public void SetVector(int id, Vector4 v) => props.Set(id, v);
        public void SetVector(string name, Vector4 v) => SetVector(Shader.PropertyToID(name), v);
        public Vector4 GetVector(int id) => props.Get(id, Vector4.zero);
        public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));
        public void SetTexture(int id, Texture v) => props.Set(id, v);
        public void SetTexture(string name, Texture v) => SetTexture(Shader.PropertyToID(name), v);
        public Texture GetTexture(int id) => props.Get<Texture>(id, null);
        public void SetBuffer(int id, ComputeBuffer v) => props.Set(id, v);
        public void SetBuffer(string name, ComputeBuffer v) => SetBuffer(Shader.PropertyToID(name), v);
        public void SetFloatArray(int id, float[] v) => props.Set(id, (float[])v.Clone());
        public void SetFloatArray(int id, List<float> v) => props.Set(id, v.ToArray());
        public void SetFloatArray(string name, float[] v) => SetFloatArray(Shader.PropertyToID(name), v);
        public void SetFloatArray(string name, List<float> v) => SetFloatArray(Shader.PropertyToID(name), v);
        public void SetVectorArray(int id, Vector4[] v) => props.Set(id, (Vector4[])v.Clone());
        public void SetVectorArray(int id, List<Vector4> v) => props.Set(id, v.ToArray());
        public void SetVectorArray(string name, Vector4[] v) => SetVectorArray(Shader.PropertyToID(name), v);
        public void SetVectorArray(string name, List<Vector4> v) => SetVectorArray(Shader.PropertyToID(name), v);
    }

    public class ComputeBuffer : IDisposable
    {
        Array data;

        public ComputeBuffer(int count, int stride, ComputeBufferType type = ComputeBufferType.Default)
        {
            // The count, stride and type arguments are ignored and no buffer space is allocated,
            // unlike Unity, which allocates count times stride bytes on the GPU.
            data = new byte[0];
        }
        public void SetData(Array d) => data = (Array)d.Clone();
        public void SetData<T>(List<T> d) => data = d.ToArray();
        public void Release() => data = null;
        public void Dispose() => Release();
    }

    public class ShaderVariantCollection : Object
    {
        public void WarmUp() { }
    }

    /// <summary>
    /// Each drawing and blit method has an empty body, so nothing reaches any target, unlike Unity;
    /// only SetRenderTarget(RenderTexture) has an effect, through RenderTexture.active.
    /// </summary>
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) { }
        public static void SetRenderTarget(RenderTexture rt) => RenderTexture.active = rt;
        public static void SetRenderTarget(RenderBuffer colorBuffer, RenderBuffer depthBuffer) { }
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer, Camera camera = null, int submeshIndex = 0, MaterialPropertyBlock properties = null, bool castShadows = true, bool receiveShadows = true) { }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera = null, int submeshIndex = 0, MaterialPropertyBlock properties = null, bool castShadows = true, bool receiveShadows = true) { }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera, int submeshIndex, MaterialPropertyBlock properties, ShadowCastingMode castShadows, bool receiveShadows = true) { }
        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix) { }
        public static void DrawMeshNow(Mesh mesh, Vector3 position, Quaternion rotation) { }
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices, int count = -1, MaterialPropertyBlock properties = null, ShadowCastingMode castShadows = ShadowCastingMode.On, bool receiveShadows = true, int layer = 0, Camera camera = null) { }
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, List<Matrix4x4> matrices, MaterialPropertyBlock properties = null, ShadowCastingMode castShadows = ShadowCastingMode.On, bool receiveShadows = true, int layer = 0, Camera camera = null) { }
        public static void DrawMeshInstancedIndirect(Mesh mesh, int submeshIndex, Material material, Bounds bounds, ComputeBuffer bufferWithArgs, int argsOffset = 0, MaterialPropertyBlock properties = null, ShadowCastingMode castShadows = ShadowCastingMode.On, bool receiveShadows = true, int layer = 0, Camera camera = null, LightProbeUsage lightProbeUsage = LightProbeUsage.BlendProbes, LightProbeProxyVolume lightProbeProxyVolume = null) { }
    }

    public class LightProbeProxyVolume : Behaviour { }

    /// <summary>
    /// Every GL call has an empty body, so immediate-mode drawing produces nothing, unlike Unity.
    /// </summary>
    public static class GL
    {
        public const int TRIANGLES = 4, QUADS = 7, LINES = 1;
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor, float depth = 1f) { }
        public static void LoadOrtho() { }
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void TexCoord(Vector3 v) { }
        public static void Vertex3(float x, float y, float z) { }
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; } = new Color(0.2f, 0.2f, 0.2f, 1f);
        public static Material skybox { get; set; }
    }

    public static class QualitySettings
    {
        static int level;
        public static string[] names { get; } = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        public static float lodBias { get; set; } = 1f;
        public static float shadowDistance { get; set; } = 150f;
        public static int vSyncCount { get; set; } = 1;
        /// <summary>
        /// This is fixed at Linear, unlike Unity, which reports the project's chosen color space.
        /// </summary>
        public static ColorSpace activeColorSpace => ColorSpace.Linear;
        /// <summary>
        /// Only the index is stored; lodBias, shadowDistance, vSyncCount and the rest keep their
        /// values, unlike Unity, which applies the chosen level's settings.
        /// </summary>
        public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) => level = index;
    }
}
