/*
 * Extrudes a flat strip two vertices wide. When double-sided, each cross-section adds a second
 * pair in reversed order with opposite normals, so the back face also renders. extrude computes
 * the rims and normal and passes the vertex, index and UV work to addVerts. The ended flag, set
 * initially and by end, makes the next cross-section start a new run with no triangles to the
 * previous one and V reset to zero. V follows travelled distance, optionally snapped to whole
 * texture repeats.
 */
using UnityEngine;

public class PlaneExtruder : Extruder
{
	private bool doubleSided;
	private float width;
	private Vector3 previousMiddlePoint;
	private float totalLength;
	private int extrusions;

    public bool cleanUVRepeat = true;

    private bool ended = true;

	private float uvLeft;
	private float uvRight;
	private float uvRepeatDistance;
	private float uvRepeatCount;

	public PlaneExtruder(float width,bool doubleSided=false)
	{
		setWidth(width);
		this.doubleSided = doubleSided;
	}	
	public PlaneExtruder()
	{		
	}

	public void setWidth(float width)
	{	
		this.width = width;
	}

	public void setUVRange(float uvLeft, float uvRight, float uvRepeatDistance, float uvRepeatCount)
	{		
		this.uvLeft = uvLeft;
		this.uvRight = uvRight;
		this.uvRepeatDistance = uvRepeatDistance;
		this.uvRepeatCount = uvRepeatCount;
	}

	public override void extrude(Vector3 middlePoint, Vector3 tangent, Vector3 normal)
	{
		extrude(middlePoint,tangent,normal,width);
	}

	public void extrude(Vector3 middlePoint, Vector3 tangent, Vector3 normal,float width)
	{
		if (extrusions > 0)
		{
			totalLength = totalLength + (middlePoint - previousMiddlePoint).magnitude;
		}
		// Distance is accumulated first and then discarded here when a new run begins.
		if (ended)
		{
			totalLength = 0;
			extrusions = 0;
		}

		Vector3 binormal=Vector3.Cross(normal,tangent).normalized;
		Vector3 rimLeft = middlePoint + binormal * width / 2;
		Vector3 rimRight = middlePoint - binormal * width / 2;		
		// The face normal is the negated cross product of (right rim − left rim) and the tangent,
		// and it is shared by both vertices.
		Vector3 faceNormal=-Vector3.Cross(rimRight - rimLeft, tangent).normalized;
		addVerts(rimLeft,rimRight);
        normals.Add(faceNormal);
        normals.Add(faceNormal);
        // Normals are appended in the same order addVerts uses: front pair first, then back pair.
        if (doubleSided)
        {
            normals.Add(-faceNormal);
            normals.Add(-faceNormal);
        }
		if (useTangents)
		{
			tangents.Add(tangent);
			tangents.Add(tangent);
			if (doubleSided)
			{
				tangents.Add(tangent);
				tangents.Add(tangent);
			}
		}

		previousMiddlePoint = middlePoint;
		extrusions++;
		ended = false;
	}

	private void addVerts(Vector3 v0, Vector3 v1)
	{
		// multiplier is the number of vertices per cross-section. For example, when double-sided
		// and Count is 8, the triangles are 0,4,1 / 4,5,1 on the front and 2,6,3 / 6,7,3 on the
		// back.
		int multiplier = doubleSided ? 4 : 2;
		vertices.Add(v0);
		vertices.Add(v1);
		if (doubleSided)
		{
			vertices.Add(v1);
			vertices.Add(v0);
		}
		// ended still holds its value from before this call, because extrude clears it only after
		// addVerts returns.
		if (!ended)
		{
			indizes.Add(vertices.Count - multiplier*2);
			indizes.Add(vertices.Count - multiplier);
			indizes.Add(vertices.Count - multiplier*2 + 1);
			indizes.Add(vertices.Count - multiplier);
			indizes.Add(vertices.Count - multiplier + 1);
			indizes.Add(vertices.Count - multiplier*2 + 1);
			if (doubleSided)
			{
				indizes.Add(vertices.Count - multiplier * 2 + 2);
				indizes.Add(vertices.Count - multiplier + 2);
				indizes.Add(vertices.Count - multiplier * 2 + 3);
				indizes.Add(vertices.Count - multiplier + 2);
				indizes.Add(vertices.Count - multiplier + 3);
				indizes.Add(vertices.Count - multiplier * 2 + 3);
			}

			// totalLength was already updated by extrude for this cross-section.
			float uvHeight = totalLength;

			if (cleanUVRepeat)
			{
				// For example, with uvRepeatDistance 1 and count 2.4, round(2.4) = 2, so V =
				// 2·totalLength.
				uvHeight = totalLength / uvRepeatDistance * Mathf.RoundToInt(uvRepeatDistance*uvRepeatCount);
			}

			uv.Add(new Vector2(uvLeft, uvHeight));
			uv.Add(new Vector2(uvRight, uvHeight));
			if (doubleSided)
			{
				uv.Add(new Vector2(uvRight, uvHeight));
				uv.Add(new Vector2(uvLeft, uvHeight));
			}

        }
        else
        {
            uv.Add(new Vector2(uvLeft, 0f));
            uv.Add(new Vector2(uvRight, 0f));
            if (doubleSided)
            {
                uv.Add(new Vector2(uvRight, 0f));
                uv.Add(new Vector2(uvLeft, 0f));
            }
        }
	}

	public override void end()
	{
		ended = true;
	}
}
