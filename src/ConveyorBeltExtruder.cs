/*
 * Extrudes a flat conveyor belt strip, with each call adding one cross-section of two vertices
 * shifted sideways by offsetLeft. V advances in whole steps of roughly three per unit of distance.
 * Nothing here resets a run, so every call after the first is stitched to the one before.
 */
using UnityEngine;

public class ConveyorBeltExtruder : Extruder
{
	public bool closeEnds;
    public float offsetLeft;

	private Vector3 previousMiddlePoint;
	/// <summary>
	/// This is an int because it sums rounded steps, so V stays on whole numbers.
	/// </summary>
	private int totalLength;

	private float width;

	public ConveyorBeltExtruder(float width)
	{
		setWidth(width);
	}

    public ConveyorBeltExtruder()
	{
	}

	public void setWidth(float width)
	{
		this.width = width;
	}

	public override void extrude(Vector3 middlePoint, Vector3 tangent, Vector3 normal)
	{
		extrude(middlePoint,tangent,normal,width);
	}

	public void extrude(Vector3 middlePoint, Vector3 tangent, Vector3 normal,float width)
	{
        Vector3 binormal=Vector3.Cross(normal,tangent).normalized;
        middlePoint += binormal * offsetLeft;
        Vector3 v0 = middlePoint+binormal*(width/2);
		Vector3 v1 = middlePoint-binormal*(width/2);
		vertices.Add(v0);
		vertices.Add(v1);
        normals.Add(-normal);
        normals.Add(-normal);
        if (vertices.Count > 2)
        {
            // For example, a step of 0.7 gives 2.1, which rounds to 2. A step of 0.1 gives 0,
            // which is raised to 1, so V always advances by at least one.
            int uvDistance=Mathf.RoundToInt((middlePoint - previousMiddlePoint).magnitude * 3);
            if (uvDistance < 1)
            {
                uvDistance = 1;
            }
            totalLength += uvDistance;
            uv.Add(new Vector2(0,totalLength));
            uv.Add(new Vector2(1,totalLength));            
			// These are two triangles between the previous pair (Count-4, Count-3) and the new
			// pair.
			indizes.Add(vertices.Count - 4);
			indizes.Add(vertices.Count - 2);
			indizes.Add(vertices.Count - 4+1);
			indizes.Add(vertices.Count - 2);
			indizes.Add(vertices.Count - 2+1);
			indizes.Add(vertices.Count - 4+1);
		}
		else
		{

			uv.Add(new Vector2(0,0));
			uv.Add(new Vector2(1,0));
		}
		previousMiddlePoint = middlePoint;
	}
}
