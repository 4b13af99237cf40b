/*
 * Represents a 3D segment by its endpoints and cached delta, mapping parameters to points and
 * points back to line parameters.
 */
using UnityEngine;

namespace BoatNavMesh
{
	public struct Edge3
	{
		public readonly Vector3 A;
		public readonly Vector3 B;
		public readonly Vector3 Delta;

		public Edge3(Vector3 a, Vector3 b)
		{
			A = a;
			B = b;
			Delta = b - a;
		}

		public Vector3 PointAt(float t) => A + t * Delta;

		public float LengthSquared => Delta.sqrMagnitude;

		public float Project(Vector3 p) => Vector3.Dot(p - A, Delta) / LengthSquared;
	}
}
