/*
 * Extrudes a flat strip subdivided across its width. Each call adds one row of 2+subdivisions
 * vertices, evenly spaced from the left rim to the right, with U interpolated from uvLeft to
 * uvRight. Rows are stitched to the previous row with two triangles per column. After end, the
 * next call starts a new run with distance and counter reset. V follows travelled distance,
 * optionally snapped so the texture repeats a whole number of times per uvRepeatDistance.
 */
using UnityEngine;

public class GridExtruder : Extruder
{

	private float width;
	private int subdivisions;
	private Vector3 previousMiddlePoint;
	private float totalLength;
	private int extrusions;

    public bool cleanUVRepeat=true;

	private bool ended=true;

	private float uvLeft;
	private float uvRight;
	private float uvRepeatDistance;
	private float uvRepeatCount;

	public GridExtruder(float width, int subdivisions)
	{
		setWidth(width);
		this.subdivisions = subdivisions;
	}	
	public GridExtruder()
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
		// Distance is added before the ended check, so any gap between runs is discarded by the
		// reset below.
		if (extrusions > 0)
		{
			totalLength = totalLength + (middlePoint - previousMiddlePoint).magnitude;
		}
		if (ended)
		{
			totalLength = 0;
			extrusions = 0;
		}

        Vector3 binormal = Vector3.Cross(normal, tangent).normalized;
        Vector3 rimLeft = middlePoint + binormal * width / 2;
		// The face normal is the negated cross product of (right rim − left rim) and the tangent.
		Vector3 faceNormal =
			-Vector3.Cross(middlePoint - binormal * width / 2 - rimLeft, tangent).normalized;				

		int verticesPerRow = 2 + subdivisions;
		for (int subVert=0;subVert<verticesPerRow;subVert++)
		{
			// With subdivisions 1 there are 3 vertices, and alpha takes the values 0, 0.5 and 1.
			float alpha = (float) subVert/(verticesPerRow-1);
			vertices.Add(rimLeft - binormal*(width*alpha));
            normals.Add(faceNormal);
			if(useTangents)
				tangents.Add(tangent);
            if (!ended)
            {
                float uvHeight=totalLength;
				if (cleanUVRepeat)
				{
					// For example, with uvRepeatDistance 2 and count 1.3, round(2.6) = 3, so V =
					// totalLength·1.5 and reaches 3 after 2 units.
					uvHeight = totalLength / uvRepeatDistance * Mathf.RoundToInt(uvRepeatDistance * uvRepeatCount);
				}
                uv.Add(new Vector2(Mathf.Lerp(uvLeft, uvRight, alpha), uvHeight));
            }
			else
			{
                uv.Add(new Vector2(Mathf.Lerp(uvLeft, uvRight, alpha), 0));
            }			
		}

		if (!ended)
		{
			// At this point index is one past the new row. The new row starts at
			// index-verticesPerRow and the previous row at index-2·verticesPerRow.
			int index = vertices.Count;
			for (int subVert = 0; subVert < verticesPerRow-1; subVert++)
			{
				int subVertNext = (subVert+1) % verticesPerRow;
				// Each column forms a quad from two triangles spanning the current and previous
				// rows.
				indizes.Add(index - verticesPerRow+subVert);
				indizes.Add(index - verticesPerRow+subVertNext);
				indizes.Add(index - 2*verticesPerRow + subVertNext);
				indizes.Add(index - 2 * verticesPerRow + subVertNext);
				indizes.Add(index - 2 * verticesPerRow + subVert);
				indizes.Add(index - verticesPerRow+subVert);
			}
		}
		
		previousMiddlePoint = middlePoint;
		extrusions++;
		ended = false;
	}

	public override void end()
	{
		ended = true;
	}
}
