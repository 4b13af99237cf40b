/*
 * Holds the four control points of a cubic Bezier curve in local space and evaluates points and
 * unit tangents on it; drawDebug maps everything through the given transform and draws the control
 * arms plus a polyline sampled every 0.05 of t.
 */
using System;
using UnityEngine;

[Serializable]
public class BezierCurve
{
	public Vector3 p0;
	public Vector3 p1;
	public Vector3 p2;
	public Vector3 p3;

	public void drawDebug(Transform transform)
	{
		Debug.DrawLine(transform.TransformPoint(p0), transform.TransformPoint(p1), Color.cyan);
		Debug.DrawLine(transform.TransformPoint(p2), transform.TransformPoint(p3), Color.yellow);

		const float numberStep = 0.05f;

		Vector3 lastPoint = getPoint(0f);
		for (float f = numberStep; f < 1f; f += numberStep)
		{
			Vector3 point = getPoint(f);
			Debug.DrawLine(transform.TransformPoint(lastPoint), transform.TransformPoint(point), Color.white);
			lastPoint = point;
		}
	}

	/// <summary>
	/// returns p(t); t in [0,1]
	/// </summary>
	public Vector3 getPoint(float t)
	{
		float tGap = 1f-t;

		float t2 = t*t;
		float tGap2 = tGap*tGap;
		
		Vector3 p = tGap2*tGap * p0;
		p += 3f*tGap2*t * p1;
		p += 3f*tGap*t2 * p2;
		p += t2*t * p3;

		return p;
	}

	public Vector3 getTangentPoint(float t)
	{
		// Derivative of Bezier
		Vector3 aux1 = p1 - p0;
		Vector3 aux2 = p2 - p1;
		Vector3 aux3 = p3 - p2;

		float tGap = 1f - t;

		// Uses the derivative 3(1-t)²(p1-p0) + 6(1-t)t(p2-p1) + 3t²(p3-p2); normalizing keeps only
		// the direction, and a zero derivative gives Vector3.zero.
		Vector3 p = tGap*tGap * 3f*aux1;
		p += 2f*tGap*t * 3f*aux2;
		p += t*t * 3f*aux3;

		return p.normalized;
	}
}
