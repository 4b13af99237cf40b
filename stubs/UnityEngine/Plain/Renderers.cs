// Stand-in for the engine's renderers, mesh filters, LOD groups, projectors and lights: they keep the values they
// are given and draw nothing. Bounds are computed from the mesh and the transform.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum LightShadows { None, Hard, Soft }

    public class Renderer : Component
    {
        Material[] shared = new Material[0];
        readonly Dictionary<int, MaterialPropertyBlock> blocks = new Dictionary<int, MaterialPropertyBlock>();
        bool instanced;

        public bool enabled { get; set; } = true;
        public bool isVisible => false;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public int sortingOrder { get; set; }
        public Matrix4x4 localToWorldMatrix => transform.localToWorldMatrix;
        public Matrix4x4 worldToLocalMatrix => transform.worldToLocalMatrix;
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        public Material sharedMaterial
        {
            get => shared.Length > 0 ? shared[0] : null;
            set { if (shared.Length == 0) shared = new Material[1]; shared[0] = value; instanced = false; }
        }
        public Material[] sharedMaterials
        {
            get => (Material[])shared.Clone();
            set { shared = value == null ? new Material[0] : (Material[])value.Clone(); instanced = false; }
        }
        // The first access to material(s) gives this renderer its own copies, as the engine does.
        public Material[] materials
        {
            get
            {
                if (!instanced)
                {
                    for (int i = 0; i < shared.Length; i++) if (shared[i] != null) shared[i] = new Material(shared[i]);
                    instanced = true;
                }
                return (Material[])shared.Clone();
            }
            set { sharedMaterials = value; instanced = true; }
        }
        public Material material
        {
            get => shared.Length > 0 ? materials[0] : null;
            set { sharedMaterial = value; instanced = true; }
        }

        // Index -1 holds the block for the whole renderer, others the block for one material.
        public void SetPropertyBlock(MaterialPropertyBlock properties) => SetPropertyBlock(properties, -1);
        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex)
        {
            if (properties == null) { blocks.Remove(materialIndex); return; }
            if (!blocks.TryGetValue(materialIndex, out var b)) blocks[materialIndex] = b = new MaterialPropertyBlock();
            b.CopyFrom(properties);
        }
        public void GetPropertyBlock(MaterialPropertyBlock dest) => GetPropertyBlock(dest, -1);
        public void GetPropertyBlock(MaterialPropertyBlock dest, int materialIndex)
        {
            if (blocks.TryGetValue(materialIndex, out var b)) dest.CopyFrom(b); else dest.Clear();
        }

        internal static Bounds Transformed(Bounds b, Matrix4x4 m)
        {
            Vector3 c = m.MultiplyPoint3x4(b.center), e = b.extents, r = Vector3.zero;
            for (int i = 0; i < 3; i++)
                r[i] = Mathf.Abs(m[i, 0]) * e.x + Mathf.Abs(m[i, 1]) * e.y + Mathf.Abs(m[i, 2]) * e.z;
            return new Bounds(c, r * 2f);
        }
    }

    public class MeshRenderer : Renderer
    {
        public override Bounds bounds
        {
            get
            {
                Mesh m = GetComponent<MeshFilter>()?.sharedMesh;
                return m == null ? base.bounds : Transformed(m.bounds, transform.localToWorldMatrix);
            }
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Bounds localBounds { get; set; }
        public override Bounds bounds => Transformed(localBounds, transform.localToWorldMatrix);
    }

    public class LineRenderer : Renderer
    {
        List<Vector3> points = new List<Vector3>();

        public int positionCount
        {
            get => points.Count;
            set { while (points.Count < value) points.Add(Vector3.zero); if (value < points.Count) points.RemoveRange(value, points.Count - value); }
        }
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public float widthMultiplier { get; set; } = 1f;

        public void SetPosition(int index, Vector3 position) => points[index] = position;
        public void SetPositions(Vector3[] positions) { for (int i = 0; i < positions.Length && i < points.Count; i++) points[i] = positions[i]; }
    }

    public class TrailRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class MeshFilter : Component
    {
        Mesh shared;
        bool own;

        public Mesh sharedMesh { get => shared; set { shared = value; own = false; } }
        // The first access to mesh gives this filter its own copy unless it already has one.
        public Mesh mesh
        {
            get
            {
                if (!own)
                {
                    if (shared != null)
                    {
                        var copy = new Mesh { name = shared.name + " Instance" };
                        copy.CombineMeshesFrom(shared);
                        shared = copy;
                    }
                    else shared = new Mesh();
                    own = true;
                }
                return shared;
            }
            set { shared = value; own = true; }
        }
    }

    public struct LOD
    {
        public float screenRelativeTransitionHeight;
        public Renderer[] renderers;
        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
        {
            this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
            this.renderers = renderers;
        }
    }

    public class LODGroup : Component
    {
        LOD[] lods = new LOD[0];
        public bool enabled { get; set; } = true;
        /// <summary>
        /// No member here fills lods, so GetLODs always returns an empty array. In Unity it returns
        /// the levels the group was set up with, for example through SetLODs.
        /// </summary>
        public LOD[] GetLODs() => (LOD[])lods.Clone();
    }

    public class Projector : Behaviour
    {
        public float nearClipPlane { get; set; } = 0.1f;
        public float farClipPlane { get; set; } = 100f;
        public float fieldOfView { get; set; } = 60f;
        public float aspectRatio { get; set; } = 1f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 2f;
        public Material material { get; set; }
    }

    public class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public float shadowStrength { get; set; } = 1f;
        public LightShadows shadows { get; set; }
        public Texture cookie { get; set; }
        public float cookieSize { get; set; } = 10f;
    }
}
