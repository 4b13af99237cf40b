// Stand-in for the engine's Mesh: keeps its vertex and index arrays; bounds and normals are computed for real.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16, UInt32 }
}

namespace UnityEngine
{
    public struct CombineInstance
    {
        public Mesh mesh;
        public int subMeshIndex;
        public Matrix4x4 transform;
    }

    public class Mesh : Object
    {
        List<Vector3> verts = new List<Vector3>(), norms = new List<Vector3>();
        List<Vector4> tangs = new List<Vector4>();
        List<Color> cols = new List<Color>();
        List<Vector4>[] uvs = new List<Vector4>[8];
        List<List<int>> subs = new List<List<int>> { new List<int>() };

        public Bounds bounds { get; set; }
        /// <summary>
        /// Only stored: UInt16 puts no limit on the vertex count here, unlike Unity's 65535.
        /// </summary>
        public Rendering.IndexFormat indexFormat { get; set; }
        public bool isReadable => true;
        public int vertexCount => verts.Count;

        public int subMeshCount
        {
            get => subs.Count;
            set
            {
                while (subs.Count < value) subs.Add(new List<int>());
                if (value < subs.Count) subs.RemoveRange(value, subs.Count - value);
            }
        }

        public Vector3[] vertices { get => verts.ToArray(); set => verts = new List<Vector3>(value ?? new Vector3[0]); }
        public Vector3[] normals { get => norms.ToArray(); set => norms = new List<Vector3>(value ?? new Vector3[0]); }
        public Vector4[] tangents { get => tangs.ToArray(); set => tangs = new List<Vector4>(value ?? new Vector4[0]); }
        public Color[] colors { get => cols.ToArray(); set => cols = new List<Color>(value ?? new Color[0]); }
        public Vector2[] uv
        {
            get { var r = new List<Vector2>(); GetUVs(0, r); return r.ToArray(); }
            set => SetUVs(0, new List<Vector2>(value ?? new Vector2[0]));
        }
        public int[] triangles
        {
            get { var r = new List<int>(); foreach (var s in subs) r.AddRange(s); return r.ToArray(); }
            set { subs = new List<List<int>> { new List<int>(value ?? new int[0]) }; }
        }

        public void Clear()
        {
            verts.Clear(); norms.Clear(); tangs.Clear(); cols.Clear();
            uvs = new List<Vector4>[8];
            subs = new List<List<int>> { new List<int>() };
        }

        public void MarkDynamic() { }

        public void SetVertices(List<Vector3> v) => verts = new List<Vector3>(v);
        public void SetVertices(Vector3[] v) => verts = new List<Vector3>(v);
        public void GetVertices(List<Vector3> r) { r.Clear(); r.AddRange(verts); }
        public void SetNormals(List<Vector3> v) => norms = new List<Vector3>(v);
        public void SetNormals(Vector3[] v) => norms = new List<Vector3>(v);
        public void GetNormals(List<Vector3> r) { r.Clear(); r.AddRange(norms); }
        public void SetTangents(List<Vector4> v) => tangs = new List<Vector4>(v);
        public void SetColors(List<Color> v) => cols = new List<Color>(v);
        public void SetColors(Color[] v) => cols = new List<Color>(v);
        public void GetColors(List<Color> r) { r.Clear(); r.AddRange(cols); }

        public void SetUVs(int channel, List<Vector2> v) => uvs[channel] = v.ConvertAll(a => new Vector4(a.x, a.y, 0f, 0f));
        public void SetUVs(int channel, List<Vector3> v) => uvs[channel] = v.ConvertAll(a => new Vector4(a.x, a.y, a.z, 0f));
        public void SetUVs(int channel, List<Vector4> v) => uvs[channel] = new List<Vector4>(v);
        public void GetUVs(int channel, List<Vector2> r) { r.Clear(); if (uvs[channel] != null) foreach (var a in uvs[channel]) r.Add(new Vector2(a.x, a.y)); }
        public void GetUVs(int channel, List<Vector3> r) { r.Clear(); if (uvs[channel] != null) foreach (var a in uvs[channel]) r.Add(new Vector3(a.x, a.y, a.z)); }
        public void GetUVs(int channel, List<Vector4> r) { r.Clear(); if (uvs[channel] != null) r.AddRange(uvs[channel]); }

        /// <summary>
        /// An index past the last submesh grows subMeshCount here; Unity reports it as out of
        /// bounds.
        /// </summary>
        public void SetTriangles(List<int> t, int submesh) { subMeshCount = System.Math.Max(subMeshCount, submesh + 1); subs[submesh] = new List<int>(t); }
        public void SetTriangles(int[] t, int submesh) => SetTriangles(new List<int>(t), submesh);
        public void GetTriangles(List<int> r, int submesh) { r.Clear(); r.AddRange(subs[submesh]); }
        public int[] GetTriangles(int submesh) => subs[submesh].ToArray();
        public uint GetIndexCount(int submesh) => (uint)subs[submesh].Count;
        public uint GetIndexStart(int submesh)
        {
            int n = 0;
            for (int i = 0; i < submesh; i++) n += subs[i].Count;
            return (uint)n;
        }
        /// <summary>
        /// Always 0, because indices are stored as absolute vertex positions; Unity returns the
        /// base vertex set for the submesh.
        /// </summary>
        public uint GetBaseVertex(int submesh) => 0;

        public void RecalculateBounds()
        {
            if (verts.Count == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            Vector3 min = verts[0], max = verts[0];
            foreach (var v in verts) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        public void RecalculateNormals()
        {
            var n = new Vector3[verts.Count];
            foreach (var s in subs)
            {
                for (int i = 0; i + 2 < s.Count; i += 3)
                {
                    Vector3 a = verts[s[i]], b = verts[s[i + 1]], c = verts[s[i + 2]];
                    Vector3 f = Vector3.Cross(b - a, c - a);
                    n[s[i]] += f; n[s[i + 1]] += f; n[s[i + 2]] += f;
                }
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            norms = new List<Vector3>(n);
        }

        internal void CombineMeshesFrom(Mesh source)
        {
            verts = new List<Vector3>(source.verts); norms = new List<Vector3>(source.norms);
            tangs = new List<Vector4>(source.tangs); cols = new List<Color>(source.cols);
            for (int c = 0; c < uvs.Length; c++) uvs[c] = source.uvs[c] == null ? null : new List<Vector4>(source.uvs[c]);
            subs = source.subs.ConvertAll(l => new List<int>(l));
            bounds = source.bounds;
            indexFormat = source.indexFormat;
        }

        /// <summary>
        /// Tangents are not combined and come out empty, where Unity carries them over.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            Clear();
            subs.Clear();
            if (mergeSubMeshes) subs.Add(new List<int>());
            foreach (var ci in combine)
            {
                Mesh m = ci.mesh;
                if (m == null) continue;
                int offset = verts.Count;
                Matrix4x4 t = useMatrices ? ci.transform : Matrix4x4.identity;
                foreach (var v in m.verts) verts.Add(t.MultiplyPoint3x4(v));
                foreach (var v in m.norms) norms.Add(t.MultiplyVector(v).normalized);
                cols.AddRange(m.cols);
                for (int c = 0; c < uvs.Length; c++)
                {
                    if (m.uvs[c] == null) continue;
                    if (uvs[c] == null) uvs[c] = new List<Vector4>();
                    uvs[c].AddRange(m.uvs[c]);
                }
                List<int> target = mergeSubMeshes ? subs[0] : new List<int>();
                if (!mergeSubMeshes) subs.Add(target);
                if (ci.subMeshIndex < m.subs.Count)
                    foreach (int i in m.subs[ci.subMeshIndex]) target.Add(i + offset);
            }
            if (subs.Count == 0) subs.Add(new List<int>());
            RecalculateBounds();
        }
    }
}
