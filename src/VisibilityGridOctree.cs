using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The visibility grid's spatial index of object cells: each entry is a point (a voxel cell of an
/// object) with the object it belongs to, found again by its id. Points are kept in cubes of the
/// node size, so a query only looks at the cubes its sphere touches. Safe to use from several
/// threads.
/// </summary>
public class VisibilityGridOctree
{
    private readonly float nodeSize;
    private readonly Dictionary<IntVector3, List<Entry>> nodes = new Dictionary<IntVector3, List<Entry>>();
    private readonly Dictionary<ulong, IntVector3> nodeOfId = new Dictionary<ulong, IntVector3>();

    private struct Entry
    {
        public VisibilityGridOctreeNodeData data;
        public Vector3 position;
    }

    /// <param name="size">Edge length of the whole indexed cube around center.</param>
    /// <param name="minNodeSize">Smallest cube edge; cubes are at least 4 units.</param>
    public VisibilityGridOctree(float size, Vector3 center, float minNodeSize)
    {
        nodeSize = Mathf.Max(minNodeSize, 4f);
    }

    private IntVector3 getNode(Vector3 position)
    {
        return new IntVector3(position / nodeSize);
    }

    public void Add(VisibilityGridOctreeNodeData data, Vector3 position)
    {
        lock (nodes)
        {
            Remove(data.objectIdAndCellIndex);
            IntVector3 node = getNode(position);
            List<Entry> entries;
            if (!nodes.TryGetValue(node, out entries))
            {
                entries = new List<Entry>();
                nodes.Add(node, entries);
            }
            entries.Add(new Entry { data = data, position = position });
            nodeOfId[data.objectIdAndCellIndex] = node;
        }
    }

    public bool Remove(ulong objectIdAndCellIndex)
    {
        lock (nodes)
        {
            IntVector3 node;
            if (!nodeOfId.TryGetValue(objectIdAndCellIndex, out node))
            {
                return false;
            }
            nodeOfId.Remove(objectIdAndCellIndex);
            List<Entry> entries = nodes[node];
            entries.RemoveAll(entry => entry.data.objectIdAndCellIndex == objectIdAndCellIndex);
            if (entries.Count == 0)
            {
                nodes.Remove(node);
            }
            return true;
        }
    }

    /// <summary>
    /// Adds to result the objects that have a point within radius of position.
    /// </summary>
    public void GetColliding(ICollection<IVisibilityGridEntry> result, Vector3 position, float radius)
    {
        IntVector3 from = getNode(position - Vector3.one * radius);
        IntVector3 to = getNode(position + Vector3.one * radius);
        float sqrRadius = radius * radius;
        lock (nodes)
        {
            for (int x = from.x; x <= to.x; x++)
            {
                for (int y = from.y; y <= to.y; y++)
                {
                    for (int z = from.z; z <= to.z; z++)
                    {
                        List<Entry> entries;
                        if (!nodes.TryGetValue(new IntVector3(x, y, z), out entries))
                        {
                            continue;
                        }
                        foreach (Entry entry in entries)
                        {
                            if ((entry.position - position).sqrMagnitude <= sqrRadius && !result.Contains(entry.data.visibilityGridEntry))
                            {
                                result.Add(entry.data.visibilityGridEntry);
                            }
                        }
                    }
                }
            }
        }
    }
}
