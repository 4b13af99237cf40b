/*
 * Cubic Bézier segment with end points p0 and p3 and handles p1 and p2; getPoint gives the
 * position at t, and getTangentPoint gives the unit direction of the derivative.
 */
using UnityEngine;

namespace Parkitect.UI
{
	internal struct Segment
	{
		public Vector3 getPoint(float t)
		{
			float inverseT = 1f - t;
			return inverseT * inverseT * inverseT * this.p0 + 3f * inverseT * inverseT * t * this.p1 + 3f * inverseT * t * t * this.p2 + t * t * t * this.p3;
		}

		public Vector3 getTangentPoint(float t)
		{
			Vector3 first = (this.p1 - this.p0) * 3f;
			Vector3 second = (this.p2 - this.p1) * 3f;
			Vector3 third = (this.p3 - this.p2) * 3f;
			float inverseT = 1f - t;
			// The derivative is a quadratic Bézier of the scaled handle differences. Unity's
			// normalized returns a zero vector when the length is near zero.
			return (inverseT * inverseT * first + 2f * inverseT * t * second + t * t * third).normalized;
		}

		public Vector3 p0;

		public Vector3 p1;

		public Vector3 p2;

		public Vector3 p3;
	}
}
