// Stand-in for the DotRecast navigation mesh (Detour part): one tile holding the polygons the build
// kept, linked where two polygons share an edge, with per-polygon flags. A nearest-polygon query
// finds the closest polygon the filter accepts within the search box; a path query answers with the
// straight line between its two points.
using System;
using System.Collections.Generic;
using DotRecast.Core.Numerics;

namespace DotRecast.Detour
{
    public struct DtStatus
    {
        readonly bool failure;

        internal DtStatus(bool failure)
        {
            this.failure = failure;
        }

        internal static readonly DtStatus Success = new DtStatus(false);
        internal static readonly DtStatus Failure = new DtStatus(true);

        public bool Failed() => failure;
    }

    public class DtPoly
    {
        public int index;
        public int[] verts;
        public int flags;
        public int area;
    }

    public struct DtLink
    {
        /// <summary>The neighbouring polygon (0 for none).</summary>
        public long refs;
        /// <summary>The polygon's next link, or -1.</summary>
        public int next;
    }

    public class DtMeshData
    {
        public float[] verts;
        public DtPoly[] polys;
    }

    public class DtMeshTile
    {
        public DtMeshData data;
        /// <summary>Each polygon's first link, or -1.</summary>
        public int[] polyLinks;
        public DtLink[] links;
    }

    public class DtNavMeshCreateParams
    {
        public float[] verts;
        public int vertCount;
        public int[] polys;
        public int[] polyAreas;
        public int[] polyFlags;
        public int polyCount;
        public int nvp;
        public float walkableHeight;
        public float walkableRadius;
        public float walkableClimb;
        public RcVec3f bmin;
        public RcVec3f bmax;
        public float cs;
        public float ch;
        public bool buildBvTree;
    }

    public static class DtNavMeshBuilder
    {
        /// <summary>Null when there are no polygons.</summary>
        public static DtMeshData CreateNavMeshData(DtNavMeshCreateParams option)
        {
            if (option.polyCount == 0)
                return null;
            var polys = new DtPoly[option.polyCount];
            for (int i = 0; i < polys.Length; i++)
            {
                var verts = new int[option.nvp];
                Array.Copy(option.polys, i * option.nvp, verts, 0, option.nvp);
                polys[i] = new DtPoly { index = i, verts = verts, flags = option.polyFlags[i], area = option.polyAreas[i] };
            }
            return new DtMeshData { verts = (float[])option.verts.Clone(), polys = polys };
        }
    }

    public class DtNavMesh
    {
        readonly DtMeshTile tile;

        public DtNavMesh(DtMeshData data, int maxVertsPerPoly, int flags)
        {
            var edges = new Dictionary<(int, int), List<int>>();
            foreach (DtPoly poly in data.polys)
                for (int i = 0; i < poly.verts.Length; i++)
                {
                    int a = poly.verts[i], b = poly.verts[(i + 1) % poly.verts.Length];
                    var key = (Math.Min(a, b), Math.Max(a, b));
                    if (!edges.TryGetValue(key, out List<int> owners))
                        edges.Add(key, owners = new List<int>());
                    owners.Add(poly.index);
                }
            var polyLinks = new int[data.polys.Length];
            for (int i = 0; i < polyLinks.Length; i++)
                polyLinks[i] = -1;
            var links = new List<DtLink>();
            foreach (List<int> owners in edges.Values)
                foreach (int from in owners)
                    foreach (int to in owners)
                        if (from != to)
                        {
                            links.Add(new DtLink { refs = to + 1, next = polyLinks[from] });
                            polyLinks[from] = links.Count - 1;
                        }
            tile = new DtMeshTile { data = data, polyLinks = polyLinks, links = links.ToArray() };
        }

        public int GetTileCount() => 1;

        /// <summary>
        /// Any index gives the one tile, unlike DotRecast, which looks the index up in its tile
        /// array.
        /// </summary>
        public DtMeshTile GetTile(int i) => tile;

        /// <summary>
        /// Refs here are the polygon's index plus one, so 0 means none. DotRecast packs salt, tile
        /// and polygon index into a ref.
        /// </summary>
        internal DtPoly Poly(long polyRef) => polyRef > 0 && polyRef <= tile.data.polys.Length ? tile.data.polys[polyRef - 1] : null;

        public void GetTileAndPolyByRefUnsafe(long polyRef, out DtMeshTile tile, out DtPoly poly)
        {
            tile = this.tile;
            poly = this.tile.data.polys[polyRef - 1];
        }

        public DtStatus GetPolyFlags(long polyRef, out int resultFlags)
        {
            DtPoly poly = Poly(polyRef);
            resultFlags = poly?.flags ?? 0;
            return poly == null ? DtStatus.Failure : DtStatus.Success;
        }

        public DtStatus SetPolyFlags(long polyRef, int flags)
        {
            DtPoly poly = Poly(polyRef);
            if (poly == null)
                return DtStatus.Failure;
            poly.flags = flags;
            return DtStatus.Success;
        }
    }

    public class DtQueryDefaultFilter
    {
        readonly int includeFlags;
        readonly int excludeFlags;
        readonly float[] areaCost;

        public DtQueryDefaultFilter(int includeFlags, int excludeFlags, float[] areaCost)
        {
            this.includeFlags = includeFlags;
            this.excludeFlags = excludeFlags;
            this.areaCost = areaCost;
        }

        internal bool PassFilter(DtPoly poly) => (poly.flags & includeFlags) != 0 && (poly.flags & excludeFlags) == 0;
    }

    public static class DtFindPathOptions
    {
        public const int DT_FINDPATH_ANY_ANGLE = 0x02;
    }

    public struct DtFindPathOption
    {
        public readonly int options;
        public readonly float raycastLimit;

        public DtFindPathOption(int options, float raycastLimit)
        {
            this.options = options;
            this.raycastLimit = raycastLimit;
        }
    }

    public struct DtStraightPath
    {
        public RcVec3f pos;
        public int flags;
        public long refs;

        public DtStraightPath(RcVec3f pos, int flags, long refs)
        {
            this.pos = pos;
            this.flags = flags;
            this.refs = refs;
        }
    }

    public class DtNavMeshQuery
    {
        const float epsilon = 1e-4f;

        readonly DtNavMesh navMesh;

        public DtNavMeshQuery(DtNavMesh navMesh)
        {
            this.navMesh = navMesh;
        }

        /// <summary>
        /// The polygon, among those the filter accepts whose bounds meet the box around center, with
        /// the point nearest to center; isOverPoly tells whether center lies above or below it. Fails
        /// when there is none.
        /// </summary>
        public DtStatus FindNearestPoly(RcVec3f center, RcVec3f halfExtents, DtQueryDefaultFilter filter,
            out long nearestRef, out RcVec3f nearestPt, out bool isOverPoly)
        {
            nearestRef = 0;
            nearestPt = center;
            isOverPoly = false;
            float best = float.MaxValue;
            DtMeshTile tile = navMesh.GetTile(0);
            float[] v = tile.data.verts;
            foreach (DtPoly poly in tile.data.polys)
            {
                if (!filter.PassFilter(poly))
                    continue;
                // Only the first three vertices are tested, so a polygon with more is treated as
                // that triangle. DotRecast measures against the whole polygon.
                int a = poly.verts[0] * 3, b = poly.verts[1] * 3, c = poly.verts[2] * 3;
                if (Math.Min(v[a], Math.Min(v[b], v[c])) > center.X + halfExtents.X + epsilon
                    || Math.Max(v[a], Math.Max(v[b], v[c])) < center.X - halfExtents.X - epsilon
                    || Math.Min(v[a + 1], Math.Min(v[b + 1], v[c + 1])) > center.Y + halfExtents.Y + epsilon
                    || Math.Max(v[a + 1], Math.Max(v[b + 1], v[c + 1])) < center.Y - halfExtents.Y - epsilon
                    || Math.Min(v[a + 2], Math.Min(v[b + 2], v[c + 2])) > center.Z + halfExtents.Z + epsilon
                    || Math.Max(v[a + 2], Math.Max(v[b + 2], v[c + 2])) < center.Z - halfExtents.Z - epsilon)
                    continue;
                bool over = closestPoint(center, v, a, b, c, out RcVec3f pt);
                float dx = pt.X - center.X, dy = pt.Y - center.Y, dz = pt.Z - center.Z;
                float d = dx * dx + dy * dy + dz * dz;
                if (d < best)
                {
                    best = d;
                    nearestRef = poly.index + 1;
                    nearestPt = pt;
                    isOverPoly = over;
                }
            }
            return nearestRef == 0 ? DtStatus.Failure : DtStatus.Success;
        }

        /// <summary>
        /// The point of the triangle under or above p when p lies over it (true), else the nearest point
        /// of its edges seen from above, at the triangle's height there.
        /// </summary>
        static bool closestPoint(RcVec3f p, float[] v, int a, int b, int c, out RcVec3f pt)
        {
            float ax = v[a], az = v[a + 2], bx = v[b], bz = v[b + 2], cx = v[c], cz = v[c + 2];
            float det = (bz - cz) * (ax - cx) + (cx - bx) * (az - cz);
            float u, w;
            if (Math.Abs(det) > 1e-12f)
            {
                u = ((bz - cz) * (p.X - cx) + (cx - bx) * (p.Z - cz)) / det;
                w = ((cz - az) * (p.X - cx) + (ax - cx) * (p.Z - cz)) / det;
                if (u >= -epsilon && w >= -epsilon && u + w <= 1f + epsilon)
                {
                    pt = new RcVec3f(p.X, u * v[a + 1] + w * v[b + 1] + (1f - u - w) * v[c + 1], p.Z);
                    return true;
                }
            }
            pt = p;
            float best = float.MaxValue;
            int[] corners = { a, b, c };
            for (int i = 0; i < 3; i++)
            {
                int s = corners[i], e = corners[(i + 1) % 3];
                float ex = v[e] - v[s], ez = v[e + 2] - v[s + 2];
                float len = ex * ex + ez * ez;
                float t = len > 0f ? Math.Clamp(((p.X - v[s]) * ex + (p.Z - v[s + 2]) * ez) / len, 0f, 1f) : 0f;
                var q = new RcVec3f(v[s] + ex * t, v[s + 1] + (v[e + 1] - v[s + 1]) * t, v[s + 2] + ez * t);
                float d = (q.X - p.X) * (q.X - p.X) + (q.Z - p.Z) * (q.Z - p.Z);
                if (d < best)
                {
                    best = d;
                    pt = q;
                }
            }
            return false;
        }

        /// <summary>The corridor from the start polygon straight to the end polygon.</summary>
        public DtStatus FindPath(long startRef, long endRef, RcVec3f startPos, RcVec3f endPos, DtQueryDefaultFilter filter,
            out List<long> path, DtFindPathOption fpo)
        {
            // There is no search here. The corridor is just the start and end polygons, whether or
            // not they touch, and the filter is ignored. DotRecast searches the links for a
            // connected path.
            path = new List<long>();
            if (navMesh.Poly(startRef) == null || navMesh.Poly(endRef) == null)
                return DtStatus.Failure;
            path.Add(startRef);
            if (endRef != startRef)
                path.Add(endRef);
            return DtStatus.Success;
        }

        /// <summary>The straight line from startPos to endPos along the corridor.</summary>
        public DtStatus FindStraightPath(RcVec3f startPos, RcVec3f endPos, List<long> path,
            out List<DtStraightPath> straightPath, int maxStraightPath, int options)
        {
            straightPath = new List<DtStraightPath>();
            if (path == null || path.Count == 0 || maxStraightPath < 1)
                return DtStatus.Failure;
            // Only the two end points are given. DotRecast also adds a corner wherever the
            // corridor turns.
            straightPath.Add(new DtStraightPath(startPos, 1, path[0]));
            if (maxStraightPath > 1)
                straightPath.Add(new DtStraightPath(endPos, 2, 0));
            return DtStatus.Success;
        }
    }
}
