// Stand-in for the DotRecast navigation-mesh builder (Recast part): instead of voxelising, it keeps
// the near-flat triangles of the given geometry that lie inside the build bounds as the polygons of
// the mesh, welding equal vertices, and gives them the walkable area, changed where a convex volume
// covers them.
using System;
using System.Collections.Generic;
using DotRecast.Core.Numerics;
using DotRecast.Recast.Geom;
using UnityEngine;

namespace DotRecast.Core.Numerics
{
    public struct RcVec3f
    {
        public float X, Y, Z;

        public RcVec3f(float f) { X = Y = Z = f; }

        public RcVec3f(float x, float y, float z) { X = x; Y = y; Z = z; }

        public static implicit operator RcVec3f(Vector3 v) => new RcVec3f(v.x, v.y, v.z);
        public static implicit operator Vector3(RcVec3f v) => new Vector3(v.X, v.Y, v.Z);
    }
}

namespace DotRecast.Core
{
    // The game's files name this namespace in a using directive and call nothing in it.
    internal static class NamespaceHolder
    {
    }
}

namespace DotRecast.Recast.Geom
{
    /// <summary>Triangles as flat vertex coordinates (x, y, z per vertex) and three indices each.</summary>
    public class RcTriMesh
    {
        public readonly float[] vertices;
        public readonly int[] faces;

        public RcTriMesh(float[] vertices, int[] faces)
        {
            this.vertices = vertices;
            this.faces = faces;
        }
    }

    public interface IInputGeomProvider
    {
        RcVec3f GetMeshBoundsMin();
        RcVec3f GetMeshBoundsMax();
        IEnumerable<RcTriMesh> Meshes();
        IList<RcConvexVolume> ConvexVolumes();
    }
}

namespace DotRecast.Recast
{
    public enum RcPartition
    {
        MONOTONE
    }

    /// <summary>Sets the bits of an area given by the mask to the value.</summary>
    public class RcAreaModification
    {
        public readonly int Value;
        public readonly int Mask;

        public RcAreaModification(int value, int mask)
        {
            Value = value;
            Mask = mask;
        }

        public int Apply(int area) => (area & ~Mask) | (Value & Mask);
    }

    /// <summary>A prism: a polygon (x, y, z per vertex, y unused) between heights hmin and hmax.</summary>
    public class RcConvexVolume
    {
        public float[] verts;
        public float hmin;
        public float hmax;
        public RcAreaModification areaMod;

        internal bool Contains(float x, float y, float z)
        {
            if (y < hmin || y > hmax)
                return false;
            bool inside = false;
            int n = verts.Length / 3;
            for (int i = 0, j = n - 1; i < n; j = i++)
            {
                float xi = verts[i * 3], zi = verts[i * 3 + 2], xj = verts[j * 3], zj = verts[j * 3 + 2];
                if ((zi > z) != (zj > z) && x < (xj - xi) * (z - zi) / (zj - zi) + xi)
                    inside = !inside;
            }
            return inside;
        }
    }

    /// <summary>Build settings; the stand-in's build uses only the walkable area.</summary>
    public class RcConfig
    {
        public readonly RcAreaModification WalkableAreaMod;

        public RcConfig(RcPartition partition, float cellSize, float cellHeight, float agentMaxSlope, float agentHeight,
            float agentRadius, float agentMaxClimb, int regionMinSize, int regionMergeSize, float edgeMaxLen,
            float edgeMaxError, int vertsPerPoly, float detailSampleDist, float detailSampleMaxError,
            bool filterLowHangingObstacles, bool filterLedgeSpans, bool filterWalkableLowHeightSpans,
            RcAreaModification walkableAreaMod, bool buildMeshDetail)
        {
            WalkableAreaMod = walkableAreaMod;
        }
    }

    public class RcBuilderConfig
    {
        public readonly RcConfig cfg;
        public readonly RcVec3f bmin;
        public readonly RcVec3f bmax;

        public RcBuilderConfig(RcConfig cfg, RcVec3f bmin, RcVec3f bmax)
        {
            this.cfg = cfg;
            this.bmin = bmin;
            this.bmax = bmax;
        }
    }

    /// <summary>Polygons of three vertices each (nvp), indices into verts (x, y, z per vertex).</summary>
    public class RcPolyMesh
    {
        public float[] verts;
        public int nverts;
        public int[] polys;
        public int[] areas;
        public int[] flags;
        public int npolys;
        public int nvp = 3;
        public RcVec3f bmin;
        public RcVec3f bmax;
    }

    public class RcBuilderResult
    {
        readonly RcPolyMesh mesh;

        internal RcBuilderResult(RcPolyMesh mesh)
        {
            this.mesh = mesh;
        }

        public RcPolyMesh GetMesh() => mesh;
    }

    public class RcBuilder
    {
        /// <summary>Triangles steeper than this from horizontal are not kept.</summary>
        const float maxSlopeDegrees = 45f;

        public RcBuilderResult Build(IInputGeomProvider geom, RcBuilderConfig bcfg)
        {
            var verts = new List<float>();
            var polys = new List<int>();
            var areas = new List<int>();
            var weld = new Dictionary<(float, float, float), int>();
            RcVec3f lo = bcfg.bmin, hi = bcfg.bmax;
            float minNormalY = (float)Math.Cos(maxSlopeDegrees * Math.PI / 180.0);
            IList<RcConvexVolume> volumes = geom.ConvexVolumes();
            foreach (RcTriMesh mesh in geom.Meshes())
            {
                for (int t = 0; t + 2 < mesh.faces.Length; t += 3)
                {
                    Vector3 a = point(mesh, mesh.faces[t]), b = point(mesh, mesh.faces[t + 1]), c = point(mesh, mesh.faces[t + 2]);
                    Vector3 n = Vector3.Cross(b - a, c - a).normalized;
                    Vector3 centre = (a + b + c) / 3f;
                    if (Math.Abs(n.y) < minNormalY
                        || centre.x < lo.X || centre.y < lo.Y || centre.z < lo.Z
                        || centre.x > hi.X || centre.y > hi.Y || centre.z > hi.Z)
                        continue;
                    foreach (Vector3 p in new[] { a, b, c })
                    {
                        if (!weld.TryGetValue((p.x, p.y, p.z), out int index))
                        {
                            index = weld.Count;
                            weld.Add((p.x, p.y, p.z), index);
                            verts.Add(p.x);
                            verts.Add(p.y);
                            verts.Add(p.z);
                        }
                        polys.Add(index);
                    }
                    int area = bcfg.cfg.WalkableAreaMod.Apply(0);
                    if (volumes != null)
                        foreach (RcConvexVolume volume in volumes)
                            if (volume.Contains(centre.x, centre.y, centre.z))
                                area = volume.areaMod.Apply(area);
                    areas.Add(area);
                }
            }
            return new RcBuilderResult(new RcPolyMesh
            {
                verts = verts.ToArray(),
                nverts = weld.Count,
                polys = polys.ToArray(),
                areas = areas.ToArray(),
                flags = new int[areas.Count],
                npolys = areas.Count,
                bmin = lo,
                bmax = hi
            });
        }

        static Vector3 point(RcTriMesh mesh, int i) => new Vector3(mesh.vertices[i * 3], mesh.vertices[i * 3 + 1], mesh.vertices[i * 3 + 2]);
    }
}
