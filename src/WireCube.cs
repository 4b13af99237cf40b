/*
 * Builds a wireframe box mesh for the attached MeshFilter out of twelve solid bars, one per cube
 * edge, each lineWidth thick. setSize rebuilds the vertex, normal and index lists from scratch and
 * uploads them to the mesh created in Awake, so Awake must run before setSize. Each bar is an
 * axis-aligned box of six quads, each quad with its own four vertices and flat normals.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class WireCube : MonoBehaviour {

	private MeshFilter meshFilter;

	private Mesh mesh;

	/// <summary>
	/// Read on each setSize call, so a change takes effect only on the next rebuild.
	/// </summary>
	public float lineWidth = 0.05f;

	private List<Vector3> vertices = new List<Vector3>();

	private List<Vector3> normals = new List<Vector3>();

	private List<int> indizes = new List<int>();

	void Awake() {
		meshFilter = GetComponent<MeshFilter>();
		mesh = new Mesh();
		meshFilter.sharedMesh = mesh;
	}

	public void setSize(Vector3 size) {
		setSize(size.x, size.y, size.z);
	}

	public void setSize(float sizeX, float sizeY, float sizeZ) {
		vertices.Clear();
		normals.Clear();
		indizes.Clear();

		// Bar centres sit lineWidth/2 inside each face, so the bars' outer faces line up with the
		// requested size; with sizeX 1 and lineWidth 0.05 the left bars centre at x = -0.475 and
		// span -0.5 to -0.45. These four are the top edges.
		extrudeBox(Vector3.up * (sizeY-this.lineWidth)/2 + Vector3.left * (sizeX-this.lineWidth)/2, this.lineWidth, this.lineWidth, sizeZ);
		extrudeBox(Vector3.up * (sizeY-this.lineWidth)/2 + Vector3.forward * (sizeZ-this.lineWidth)/2, sizeX, this.lineWidth, this.lineWidth);
		extrudeBox(Vector3.up * (sizeY-this.lineWidth)/2 + Vector3.right * (sizeX-this.lineWidth)/2, this.lineWidth, this.lineWidth, sizeZ);
		extrudeBox(Vector3.up * (sizeY-this.lineWidth)/2 + Vector3.back * (sizeZ-this.lineWidth)/2, sizeX, this.lineWidth, this.lineWidth);

		// The same four edges on the bottom face.
		extrudeBox(Vector3.down * (sizeY-this.lineWidth)/2 + Vector3.left * (sizeX-this.lineWidth)/2, this.lineWidth, this.lineWidth, sizeZ);
		extrudeBox(Vector3.down * (sizeY-this.lineWidth)/2 + Vector3.forward * (sizeZ-this.lineWidth)/2, sizeX, this.lineWidth, this.lineWidth);
		extrudeBox(Vector3.down * (sizeY-this.lineWidth)/2 + Vector3.right * (sizeX-this.lineWidth)/2, this.lineWidth, this.lineWidth, sizeZ);
		extrudeBox(Vector3.down * (sizeY-this.lineWidth)/2 + Vector3.back * (sizeZ-this.lineWidth)/2, sizeX, this.lineWidth, this.lineWidth);

		// Vertical edges span the full height, so they overlap the horizontal bars at the corners.
		extrudeBox(Vector3.back * (sizeZ-this.lineWidth)/2 + Vector3.left * (sizeX-this.lineWidth)/2, this.lineWidth, sizeY, this.lineWidth);
		extrudeBox(Vector3.back * (sizeZ-this.lineWidth)/2 + Vector3.right * (sizeX-this.lineWidth)/2, this.lineWidth, sizeY, this.lineWidth);
		extrudeBox(Vector3.forward * (sizeZ-this.lineWidth)/2 + Vector3.left * (sizeX-this.lineWidth)/2, this.lineWidth, sizeY, this.lineWidth);
		extrudeBox(Vector3.forward * (sizeZ-this.lineWidth)/2 + Vector3.right * (sizeX-this.lineWidth)/2, this.lineWidth, sizeY, this.lineWidth);

		// Every rebuild yields 12 × 24 = 288 vertices and 12 × 36 = 432 indices; vertices are set
		// before triangles so the indices are checked against the new vertex count.
		mesh.SetVertices(vertices);
		mesh.SetNormals(normals);
		mesh.SetTriangles(indizes, 0);
	}

	private void extrudeBox(Vector3 position, float sizeX, float sizeY, float sizeZ) {

		// This bar's indices start after the vertices added by earlier bars.
		int offset = vertices.Count;

		// A to D are the bottom corners and E to H the top ones; A, B, E and F lie at +z, while C,
		// D, G and H lie at -z.
		Vector3 A = position + new Vector3(-sizeX/2, -sizeY/2, sizeZ/2);
		Vector3 B = position + new Vector3(sizeX/2, -sizeY/2, sizeZ/2);
		Vector3 C = position + new Vector3(sizeX/2, -sizeY/2, -sizeZ/2);
		Vector3 D = position + new Vector3(-sizeX/2, -sizeY/2, -sizeZ/2);
		Vector3 E = position + new Vector3(-sizeX/2, sizeY/2, sizeZ/2);
		Vector3 F = position + new Vector3(sizeX/2, sizeY/2, sizeZ/2);
		Vector3 G = position + new Vector3(sizeX/2, sizeY/2, -sizeZ/2);
		Vector3 H = position + new Vector3(-sizeX/2, sizeY/2, -sizeZ/2);

		// bottom
		vertices.Add(A);
		vertices.Add(B);
		vertices.Add(C);
		vertices.Add(D);
		// front
		vertices.Add(H);
		vertices.Add(E);
		vertices.Add(A);
		vertices.Add(D);
		// right
		vertices.Add(E);
		vertices.Add(F);
		vertices.Add(B);
		vertices.Add(A);
		// back
		vertices.Add(G);
		vertices.Add(H);
		vertices.Add(D);
		vertices.Add(C);
		// left
		vertices.Add(F);
		vertices.Add(G);
		vertices.Add(C);
		vertices.Add(B);
		// top
		vertices.Add(H);
		vertices.Add(G);
		vertices.Add(F);
		vertices.Add(E);

		// bottom
		normals.Add(Vector3.down);
		normals.Add(Vector3.down);
		normals.Add(Vector3.down);
		normals.Add(Vector3.down);
		// front
		normals.Add(Vector3.left);
		normals.Add(Vector3.left);
		normals.Add(Vector3.left);
		normals.Add(Vector3.left);
		// right
		normals.Add(Vector3.forward);
		normals.Add(Vector3.forward);
		normals.Add(Vector3.forward);
		normals.Add(Vector3.forward);
		// back
		normals.Add(Vector3.back);
		normals.Add(Vector3.back);
		normals.Add(Vector3.back);
		normals.Add(Vector3.back);
		// left
		normals.Add(Vector3.right);
		normals.Add(Vector3.right);
		normals.Add(Vector3.right);
		normals.Add(Vector3.right);
		// top
		normals.Add(Vector3.up);
		normals.Add(Vector3.up);
		normals.Add(Vector3.up);
		normals.Add(Vector3.up);

		// Quad q uses vertices offset+4q to offset+4q+3 as triangles (3,1,0) and (3,2,1); the
		// bottom quad gives D,B,A and D,C,B.
		indizes.Add(offset+3);
		indizes.Add(offset+1);
		indizes.Add(offset+0);
		indizes.Add(offset+3);
		indizes.Add(offset+2);
		indizes.Add(offset+1);

		indizes.Add(offset+3+4);
		indizes.Add(offset+1+4);
		indizes.Add(offset+0+4);
		indizes.Add(offset+3+4);
		indizes.Add(offset+2+4);
		indizes.Add(offset+1+4);

		indizes.Add(offset+3+8);
		indizes.Add(offset+1+8);
		indizes.Add(offset+0+8);
		indizes.Add(offset+3+8);
		indizes.Add(offset+2+8);
		indizes.Add(offset+1+8);

		indizes.Add(offset+3+12);
		indizes.Add(offset+1+12);
		indizes.Add(offset+0+12);
		indizes.Add(offset+3+12);
		indizes.Add(offset+2+12);
		indizes.Add(offset+1+12);

		indizes.Add(offset+3+16);
		indizes.Add(offset+1+16);
		indizes.Add(offset+0+16);
		indizes.Add(offset+3+16);
		indizes.Add(offset+2+16);
		indizes.Add(offset+1+16);

		indizes.Add(offset+3+20);
		indizes.Add(offset+1+20);
		indizes.Add(offset+0+20);
		indizes.Add(offset+3+20);
		indizes.Add(offset+2+20);
		indizes.Add(offset+1+20);
	}

	/// <summary>
	/// The mesh was created by this component, so it is destroyed along with it.
	/// </summary>
	private void OnDestroy() {
		Destroy(mesh);
	}
}
