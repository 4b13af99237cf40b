/*
 * GetSubmesh copies the triangles of one submesh into a new standalone mesh. It walks the
 * submesh's index list once, gives each old vertex index a new index the first time it appears,
 * and copies that vertex with its attributes, so the new mesh holds only the vertices those
 * triangles use.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Helpers on meshes.
/// </summary>
public static class MeshExtension
{
    /// <summary>
    /// A new mesh made of one submesh of mesh: only the vertices its triangles use (with their
    /// normals, tangents, colours and UVs), renumbered in order of first use.
    /// </summary>
    public static Mesh GetSubmesh(this Mesh mesh, int subMeshIndex)
    {
        int[] triangles = mesh.GetTriangles(subMeshIndex);
        Vector3[] vertices = mesh.vertices;
        Vector3[] normals = mesh.normals;
        Vector4[] tangents = mesh.tangents;
        Color[] colors = mesh.colors;
        Vector2[] uv = mesh.uv;

        // Maps each old vertex index to its new one: triangles 5, 2, 5, 7 give new vertices from
        // 5, 2 and 7 and new triangles 0, 1, 0, 2.
        Dictionary<int, int> newIndices = new Dictionary<int, int>();
        List<Vector3> newVertices = new List<Vector3>();
        List<Vector3> newNormals = new List<Vector3>();
        List<Vector4> newTangents = new List<Vector4>();
        List<Color> newColors = new List<Color>();
        List<Vector2> newUV = new List<Vector2>();
        int[] newTriangles = new int[triangles.Length];
        for (int i = 0; i < triangles.Length; i++)
        {
            int index = triangles[i];
            int newIndex;
            if (!newIndices.TryGetValue(index, out newIndex))
            {
                newIndex = newVertices.Count;
                newIndices.Add(index, newIndex);
                newVertices.Add(vertices[index]);
                // An attribute is copied only when it has one entry per vertex; the lengths never
                // change in the loop, so it is copied for all new vertices or for none, and a
                // missing attribute stays empty.
                if (normals.Length == vertices.Length) newNormals.Add(normals[index]);
                if (tangents.Length == vertices.Length) newTangents.Add(tangents[index]);
                if (colors.Length == vertices.Length) newColors.Add(colors[index]);
                if (uv.Length == vertices.Length) newUV.Add(uv[index]);
            }
            newTriangles[i] = newIndex;
        }

        Mesh subMesh = new Mesh();
        subMesh.vertices = newVertices.ToArray();
        subMesh.normals = newNormals.ToArray();
        subMesh.tangents = newTangents.ToArray();
        subMesh.colors = newColors.ToArray();
        subMesh.uv = newUV.ToArray();
        subMesh.triangles = newTriangles;
        subMesh.RecalculateBounds();
        return subMesh;
    }
}
