using UnityEngine;

/** Extrudes a shape along the point path.

If the first and last points of the shape are identical, 
you should set connectLastVertexToFirst=false, or face smoothing would overallocate an edge.

Without faceSmoothing every shape corner gets two vertices, so the edges stay hard.

The start and end of the sampled path are closed with a cap,
if closeEnds is set to true.
*/
public class ShapeExtruder : Extruder {
	public bool connectLastVertexToFirst = true; // Whether the shapes first and last vertex are supposed to connect
	public bool cleanUVRepeat = false; // Whether the uv-coords are supposed to connect at the end when they overlap
	public bool closeEnds = false; // Whether the start and the end of the sampled path should be smooth or patched

	private bool ended = true;
	private Vector3 previousMiddlePoint;
	private Vector3 previousTangent;
	private Vector3 previousNormal;
	private float totalLength = 0;
	private int extrusions = 0; // count of extrusions

	// shape related
	private Vector3[] shape = null;
	private bool faceSmoothing = false;

	// uv-related
	private Vector2[] uvCoords = null;
	private float uvRepeatDistance = 0;
	private float uvRepeatCount = 0;

	/* Sets the shape to the extruder */
	public void setShape(Vector3[] shape) {
		this.shape = shape;
	}

	/* Sets the shape to the extruder */
	public void setShape(Vector3[] shape, bool faceSmoothing) {
		this.setShape(shape);
		this.faceSmoothing = faceSmoothing;
	}

	/* Sets uvCoords for shape */
	public void setUVCoords(Vector2[] uvCoords) {
		if (uvCoords.Length != shape.Length) {
			Debug.LogError("UV array length must equal shape array length.");
			return;
		}
		this.uvCoords = uvCoords;
	}

	/* Takes a UV and a float that represents the count of uv repeats until from start to end of the path finishes.
	If the path length is 4.3528 and the uv action should stop at x=0, 
	then uvRepeatDistance=4.3528 and uvRepeatCount=2.5 (instead of 2.5263 = 4.3528/(1/2.5)) so it finishes at the end with x=0.
	*/
	public void setUVRepeat(float uvRepeatDistance, float uvRepeatCount) {
		this.cleanUVRepeat = true;
		this.uvRepeatDistance = uvRepeatDistance;
		this.uvRepeatCount = uvRepeatCount;
	}

	public override void extrude(Vector3 middlePoint, Vector3 tangent, Vector3 normal) {
		// Calculating the total path length for uv-mapping
		if (extrusions > 0) {
			this.totalLength += (middlePoint - this.previousMiddlePoint).magnitude;
		}

		// A new path starts here, so the length gathered above for the jump from the last path is
		// thrown away; after end(), the next call restarts the UV length at zero.
		if (ended) {
			this.totalLength = 0;
			this.extrusions = 0;
		}

		// Creating a cap at the path-start/end if demanded.
		if (ended && this.closeEnds) {
			// The start cap gets its own smoothed ring (one vertex per corner), so the cap faces
			// never share vertices or normals with the side faces.
			this.addVertices(middlePoint, tangent, normal, true);

			for (int i = 0; i < shape.Length; i++) {
				normals.Add(-tangent);
			}

			// Fan from the ring's first vertex: a shape with n corners gives n-2 triangles. The
			// winding is the reverse of the end cap in end(), so the two caps face opposite ways.
			for (int i = 0; i < shape.Length-1; i++) {
				indizes.Add(vertices.Count-shape.Length);
				indizes.Add(vertices.Count-shape.Length+i);
				indizes.Add(vertices.Count-shape.Length+i+1);
			}
		}

		// Providing the first vertices
		this.addVertices(middlePoint, tangent, normal, this.faceSmoothing);

		// Calculating the normals for the just added shape vertices.
		int step = 1;
		if (!this.faceSmoothing) {
			step = 2;
		}

		int vertCount = vertices.Count; // The total amount of vertices, hereby including the ones just added.
		// Example: 8 corners without smoothing gives step 2, so the latest ring starts 16 vertices
		// before the end.
		int beginOfThisShape = vertCount-step*shape.Length; // The start index of the latest added ring/shape.
		int shapeLength = shape.Length*step;

		for (int c = 0; c < shapeLength; c+=step) {
			int c2 = (c+1)%shapeLength;
			Vector3 startShapePoint =vertices[beginOfThisShape+c];
			Vector3 endShapePoint =vertices[beginOfThisShape+c2];
			// The edge normal lies perpendicular to both the edge and the path tangent. Its sign
			// depends on the shape being wound in a fixed order.
			Vector3 newNormalOfShapeEdge = -Vector3.Cross(endShapePoint-startShapePoint, tangent).normalized;

			// First vertix of this mesh extrusion part segment
			if (!this.faceSmoothing) {
				normals.Add(newNormalOfShapeEdge);
				normals.Add(newNormalOfShapeEdge);
			} 
			else if (!this.connectLastVertexToFirst && c == 0) {
				normals.Add(newNormalOfShapeEdge);
			} 
			else if (!this.connectLastVertexToFirst && c == shapeLength-1) {
				Vector3 shapePointBefore = vertices[beginOfThisShape+this.makeValidVerticeIndex(c-1)];
				Vector3 normalOfPreviousShapeEdge = -Vector3.Cross(startShapePoint-shapePointBefore, tangent).normalized;
				normals.Add(normalOfPreviousShapeEdge);
			} else {
				Vector3 shapePointBefore = vertices[beginOfThisShape+this.makeValidVerticeIndex(c-1)];
				Vector3 normalOfPreviousShapeEdge = -Vector3.Cross(startShapePoint-shapePointBefore, tangent).normalized;
				// Each neighbouring edge normal is weighted by its edge length, so a long edge
				// tilts the shared corner normal more than a short chamfer does.
				normals.Add((newNormalOfShapeEdge*(endShapePoint-startShapePoint).magnitude + normalOfPreviousShapeEdge*(startShapePoint-shapePointBefore).magnitude).normalized);
			}
		}

		// Linking this ring to the previous one, if the path has not just started.
		if (!this.ended) {
			// Linking the faces
			int lastCIdent = 0; // Whether the last face has to be skipped. When connectLastVertexToFirst==false.
			if (!this.connectLastVertexToFirst) {
				lastCIdent = -1;
			}
			// The loop steps over the first vertex of each corner pair. Without smoothing, that
			// vertex and the next one (c+1) bound a single edge, which keeps the hard edge. With
			// connectLastVertexToFirst off, the closing edge is skipped.
			for (int c = 0; c < (shape.Length+lastCIdent)*step; c+= step) {
				int c2 = (c+1)%(shape.Length*step); // Index of c+1, but if c is at the end, then c2 would be zero.
				indizes.Add(vertCount-step*shape.Length+c);
				indizes.Add(vertCount-step*shape.Length+c2);
				// Two triangles per edge join the current ring to the previous one, which sits one
				// ring length (step*shape.Length) further back.
				indizes.Add(vertCount-2*step*shape.Length+c2);
				indizes.Add(vertCount-2*step*shape.Length+c2);
				indizes.Add(vertCount-2*step*shape.Length+c);
				indizes.Add(vertCount-step*shape.Length+c);
			}
		}
		
		// Saving values for outer link
		this.previousMiddlePoint = middlePoint;
		this.previousTangent = tangent;
		this.previousNormal = normal;

		this.extrusions++;
		this.ended = false;
	}

	/**
	Without faceSmoothing the shape index units are in steps of two. This method wraps the index
	into the range [ 0; step*shape.Length ), adding step*shape.Length if it is negative.
	*/
	private int makeValidVerticeIndex(int i) {
		int step = 1;
		if (!this.faceSmoothing) {
			// verts added before and after the edge point
			step = 2;
		}

		// Works for negative input: with 8 corners and step 2, -1 becomes 15.
		i = i%(shape.Length*step);
		if (i < 0) {
			i+= shape.Length*step;
		}

		return i;
	}

	/**
	Adds vertices for a ring/shape to the vertices array.
	If faceSmoothing is set to false, it does add two vertices per ring/shape corner.
	Even though this can result in two vertices at the same position, 
	it also allows hard egdes.
	**/
	private void addVertices(Vector3 middlePoint, Vector3 tangent, Vector3 normal, bool faceSmoothing) {
		// The shape's z axis follows the tangent and its y axis follows -normal. The shape's y
		// direction is therefore flipped against the track normal.
		Quaternion rotation = Quaternion.LookRotation(tangent,-normal );
		float totalLength = this.totalLength;
		if (this.cleanUVRepeat) {
			// The path length is rescaled so the total V length becomes a whole number. Example:
			// distance 4.3528 and count 2.5 give round(10.882)=11, so V runs 0..11 across the
			// path.
			totalLength = (this.totalLength/uvRepeatDistance) * (Mathf.RoundToInt(uvRepeatDistance*uvRepeatCount));
		}

		// own uv
		Vector2 uv = uvCoord;

		for (int b = 0; b < shape.Length; b++) {
			vertices.Add(rotation*shape[b]+middlePoint);
			if (uvCoords != null) {
				// V grows with the path length and U comes from the shape. Without uvCoords, every
				// vertex uses the single uvCoord.
				uv = uvCoords[b] + Vector2.up*totalLength;
			}
			this.uv.Add(uv);
			
			// The duplicate takes the next corner's position, so every edge owns two separate
			// vertices for its own flat normal.
			if (!faceSmoothing) {
				int b2 = (b+1)%shape.Length;
				vertices.Add(rotation*shape[b2]+middlePoint);
				this.uv.Add(uv);
			}
		}
	}

	public override void end() {
		if (ended) { return; }

		// Adding end frontage
		if (this.closeEnds) {
			// The end cap reuses the last sampled frame, because end() receives no point of its
			// own.
			this.addVertices(previousMiddlePoint, previousTangent, previousNormal, true);

			for (int i = 0; i < shape.Length; i++) {
				normals.Add(previousTangent);
			}

			for (int i = 0; i < shape.Length-1; i++) {
				indizes.Add(vertices.Count-shape.Length+i+1);
				indizes.Add(vertices.Count-shape.Length+i);
				indizes.Add(vertices.Count-shape.Length);
			}
		}

		ended = true;
	}
}
