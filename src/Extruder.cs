/*
 * Base class for extruders that build geometry incrementally. Subclasses append vertices, normals,
 * UVs and triangle indices to the shared public lists on each extrude call. getMesh then turns the
 * accumulated lists into a Unity Mesh. It calls end first and writes transformed copies of
 * vertices and normals, so the stored lists stay in their original space. The inverted flag
 * negates normals and tangents and reverses the index order, which flips the triangle winding.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class Extruder
{
	public List<Vector3> vertices=new List<Vector3>();
	public List<Vector3> normals = new List<Vector3>();
	public List<Vector4> tangents = new List<Vector4>();
	public List<Vector2> uv = new List<Vector2>();
	public List<Vector2> uv2 = new List<Vector2>();
	public List<Vector2> uv3 = new List<Vector2>();
	public List<int> indizes = new List<int>();

	protected Vector2 uvCoord;
	protected bool inverted;
	protected bool useTangents;

    private List<Vector3> transformedVertices=new List<Vector3>();
    private List<Vector3> transformedNormals = new List<Vector3>();

	public abstract void extrude(Vector3 middlePoint, Vector3 tangent, Vector3 normal);

    public virtual void setUV(int gridX, int gridY)
	{
		// Maps a cell on a 16×16 texture grid to its centre, with Y measured from the top. For
		// example, (0,2) gives (0.03125, 0.84375).
		uvCoord=new Vector2(0.0625f*(gridX+0.5f),1f-0.0625f*(gridY+0.5f));
	}

	public virtual void end()
	{
		
	}

	/// <summary>
	/// Unlike getMesh, this rewrites the stored lists in place.
	/// </summary>
	public void transform(Matrix4x4 transform)
	{		
		for (int i = 0; i < vertices.Count; i++)
		{
            vertices[i] = transform.MultiplyPoint3x4(vertices[i]);
		}
		for (int i = 0; i < normals.Count; i++)
		{
            normals[i] = transform.MultiplyVector(normals[i]);
		}
	}

	public void clear()
	{		
		vertices.Clear();
		normals.Clear();
		tangents.Clear();
		uv.Clear();
		uv2.Clear();
		uv3.Clear();
		indizes.Clear();
	}

	public Mesh getMesh(Matrix4x4 transform)
	{
		Mesh mesh = new Mesh();
		mesh.name = "ExtruderMesh";
		return getMesh(mesh,transform);
	}

	public virtual Mesh getMesh(Mesh mesh,Matrix4x4 transform)
	{
		// end runs first so that an extruder can finish its pending geometry before the lists are
		// read.
		end();

		// These scratch lists are reused on every call and never handed out.
		transformedVertices.Clear();
		for (int i = 0; i < vertices.Count; i++)
		{
			transformedVertices.Add(transform.MultiplyPoint3x4(vertices[i]));
		}
		transformedNormals.Clear();
		for (int i = 0; i < normals.Count; i++)
		{
			// Inversion negates each normal before it is transformed.
			transformedNormals.Add(transform.MultiplyVector(inverted ? -normals[i] : normals[i]));
		}

        mesh.Clear();
        mesh.SetVertices(transformedVertices);
        mesh.SetNormals(transformedNormals);
		if(useTangents)
			mesh.SetTangents(getTangents());
        mesh.SetTriangles(getIndizes(), 0);
        mesh.SetUVs(0, uv);
		// Extra UV channels are written only when they have exactly one entry per vertex;
		// otherwise they are skipped.
		if (uv2.Count > 0 && uv2.Count == vertices.Count)
		{
			mesh.SetUVs(1, uv2);
        }
		if (uv3.Count > 0 && uv3.Count == vertices.Count)
		{
			mesh.SetUVs(2, uv3);
		}
		return mesh;

	}
		
	public List<Vector3> getNormals()
	{
		// When not inverted this returns the live list, and when inverted it returns a negated
		// copy.
		return inverted?normals.Select(n => -n).ToList():normals;
	}

	public List<Vector4> getTangents()
	{
		return inverted ? tangents.Select(n => -n).ToList():tangents;
	}

	public List<Vector3> getVertices()
	{
		return vertices;
	}

	public List<int> getIndizes()
	{
		if (!inverted)
		{
			return indizes;
		}

		// Reversing the whole list also reverses each triangle. For example, (a,b,c,d,e,f) becomes
		// (f,e,d,c,b,a), which flips the winding.
		List<int> invertedIndex = new List<int>(indizes);
		invertedIndex.Reverse();
		return invertedIndex;
	}

	public void setInverted(bool inverted)
	{
		this.inverted = inverted;
	}

	public void setUseTangents(bool useTangents)
	{
		this.useTangents = useTangents;
	}
}
