/*
 * Builds a chain lift strip made of two parts. One is a flat ribbon two vertices wide whose V
 * coordinate grows with travelled distance. The other is a box connector running along the middle,
 * offset height/2 along the normal. Each extrude call adds one cross-section to both parts, and
 * getMesh merges them into a single mesh. The ended flag decides whether a new cross-section is
 * stitched to the previous one or starts a fresh run with V reset to zero.
 */
using UnityEngine;

public class ChainLiftExtruder : Extruder
{

	private BoxExtruder connectorExtruder;
	private Vector3 previousMiddlePoint;
	private float totalLength;
	private float segmentLength;
	private float offsetLeft;
	private float width;
	private float height;

	public ChainLiftExtruder(float width, float height, float segmentLength) : this(width, height,segmentLength,0)
	{
		
	}

	/// <summary>
	/// Starts true so that the very first extrude begins a new run instead of stitching to nothing.
	/// </summary>
	private bool ended=true;
	public ChainLiftExtruder(float width, float height, float segmentLength, float offsetLeft)
	{
		this.width = width;
		this.height = height;
		this.segmentLength = segmentLength;
		this.offsetLeft = offsetLeft;
		connectorExtruder = new BoxExtruder(width, height);
		connectorExtruder.setUV(15,14);
	}

	public ChainLiftExtruder()
	{

	}

	public override void extrude(Vector3 middlePoint, Vector3 tangent, Vector3 normal)
	{
		Vector3 binormal=Vector3.Cross(normal,tangent).normalized;
		if (offsetLeft != 0)
		{
			middlePoint += binormal * offsetLeft;
		}

		// The ribbon is pushed 0.003 along -normal, and its normals face -normal.
		Vector3 v0 = middlePoint+binormal*width/2-normal*0.003f;
		Vector3 v1 = middlePoint-binormal*width/2-normal*0.003f;
		vertices.Add(v0);
		vertices.Add(v1);
		normals.Add(-normal);
		normals.Add(-normal);
		// A cross-section is stitched only when a previous pair exists and the run was not ended
		// in between.
		if (vertices.Count > 2 && !ended)
		{
			totalLength = totalLength + (middlePoint - previousMiddlePoint).magnitude;
			// V equals distance/segmentLength times a whole number of repeats. For example, with
			// segmentLength 0.5, round(4) = 4, so V reaches 4 after 0.5 units of travel.
			uv.Add(new Vector2(0,totalLength/segmentLength*Mathf.RoundToInt(segmentLength*8)));
			uv.Add(new Vector2(1,totalLength/segmentLength*Mathf.RoundToInt(segmentLength*8)));			
			// These are two triangles joining the previous pair (Count-4, Count-3) to the new pair
			// (Count-2, Count-1).
			indizes.Add(vertices.Count - 4);
			indizes.Add(vertices.Count - 2);
			indizes.Add(vertices.Count - 3);
			indizes.Add(vertices.Count - 2);
			indizes.Add(vertices.Count - 1);
			indizes.Add(vertices.Count - 3);
		}
		else
		{
			// A fresh run restarts the distance so that its V begins at 0.
			totalLength = 0;
			uv.Add(new Vector2(0,0));
			uv.Add(new Vector2(1,0));
		}
		previousMiddlePoint = middlePoint;

		ended=false;

		connectorExtruder.extrude(middlePoint+normal*(height/2),tangent,normal);
	}

	public override void end()
	{
		connectorExtruder.end();
		// The connector is ended on every call. The ribbon is only flagged, which makes the next
		// extrude start a new run.
		if (ended)
		{
			return;
		}
		ended = true;
	}

	public override void setUV(int gridX, int gridY)
	{
		base.setUV(gridX, gridY);

		connectorExtruder.setUV(gridX,gridY);
	}

	public override Mesh getMesh(Mesh mesh, Matrix4x4 transform)
	{
		// The connector's geometry goes into the same output mesh as the ribbon.
		return MeshCombiner.start().add(this).add(connectorExtruder).end(mesh,transform);

	}

}
