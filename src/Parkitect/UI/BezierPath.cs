/*
 * Builds a flat ribbon mesh along a smoothed curve through points added by callers, and can place
 * arrow sprites along it. Callers add or clear points, then call draw(), which rebuilds the mesh
 * and arrows from scratch. Each interior span is a cubic Segment whose handles come from the
 * neighbouring points, and the first and last spans are quadratic curves. Awake must run before
 * draw, because it creates the renderer, the filter and the material copy that draw uses.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Parkitect.UI
{
	public class BezierPath : MonoBehaviour
	{
		public Material materialInstance { get; private set; }

		/// <summary>
		/// The material is cloned so that draw can set its color without changing the shared asset
		/// in `material`.
		/// </summary>
		private void Awake()
		{
			this.meshRenderer = this.gameObject.AddComponent<MeshRenderer>();
			this.meshFilter = this.gameObject.AddComponent<MeshFilter>();
			this.materialInstance = UnityEngine.Object.Instantiate<Material>(this.material);
		}

		public void addPoint(Vector3 point)
		{
			this.points.Add(point);
		}

		public void clear()
		{
			this.points.Clear();
		}

		/// <summary>
		/// Old arrows are destroyed first; with fewer than two points it returns after that, and
		/// the previous mesh is left in place.
		/// </summary>
		public void draw()
		{
			this.materialInstance.color = this.color;
			for (int i = this.arrows.Count - 1; i >= 0; i--)
			{
				UnityEngine.Object.Destroy(this.arrows[i]);
			}
			this.arrows.Clear();
			if (this.points.Count < 2)
			{
				return;
			}
			PlaneExtruder planeExtruder = new PlaneExtruder(this.lineWidth, false);
			planeExtruder.setUVRange(0f, 1f, 1f, 1f);
			// With exactly two points the ribbon is a straight strip, and both ends face along the
			// one segment direction.
			if (this.points.Count <= 2)
			{
				planeExtruder.extrude(this.points[0], this.points[1] - this.points[0], Vector3.down);
				planeExtruder.extrude(this.points[1], this.points[1] - this.points[0], Vector3.down);
				this.addArrow(this.points[0], this.points[1] - this.points[0], Vector3.down);
				this.addArrow(this.points[1], this.points[1] - this.points[0], Vector3.down);
			}
			else
			{
				List<Vector3> controlPoints = new List<Vector3>();
				// Each interior point gets two handles along the direction from its next neighbour
				// to its previous one, with `smoothing` split in proportion to the two
				// neighbouring distances; e.g. smoothing 0.5 with distances 1 and 3 gives
				// factorBefore 0.125 and factorAfter 0.375. The handles are stored in pairs: index
				// 2j is the before handle of points[j+1] and index 2j+1 is its after handle.
				for (int j = 0; j < this.points.Count - 2; j++)
				{
					float distanceBefore = Vector3.Distance(this.points[j], this.points[j + 1]);
					float distanceAfter = Vector3.Distance(this.points[j + 1], this.points[j + 2]);
					float factorBefore = this.smoothing * distanceBefore / (distanceBefore + distanceAfter);
					float factorAfter = this.smoothing - factorBefore;
					controlPoints.Add(this.points[j + 1] + factorBefore * (this.points[j] - this.points[j + 2]));
					controlPoints.Add(this.points[j + 1] - factorAfter * (this.points[j] - this.points[j + 2]));
				}
				List<Segment> segments = new List<Segment>();
				// Segment k runs from points[k] to points[k+1], using the after handle of
				// points[k] (index 2k-1) and the before handle of points[k+1] (index 2k); with
				// three points there are no cubic segments.
				for (int k = 1; k < this.points.Count - 2; k++)
				{
					Segment newSegment = default(Segment);
					newSegment.p0 = this.points[k];
					newSegment.p1 = controlPoints[2 * k - 1];
					newSegment.p2 = controlPoints[2 * k];
					newSegment.p3 = this.points[k + 1];
					segments.Add(newSegment);
				}
				// The first span is quadratic through controlPoints[0], the before handle of
				// points[1]. It is sampled only up to t = 0.9, because the next span supplies the
				// point at t = 1.
				for (int l = 0; l < 10; l++)
				{
					float t = (float)l / 10f;
					float inverseT = 1f - t;
					Vector3 start = this.points[0];
					Vector3 handle = controlPoints[0];
					Vector3 end = this.points[1];
					Vector3 curvePoint = inverseT * inverseT * start + 2f * inverseT * t * handle + t * t * end;
					Vector3 curveTangent = 2f * inverseT * (handle - start) + 2f * t * (end - handle);
					planeExtruder.extrude(curvePoint, curveTangent, Vector3.down);
					if (l == 0)
					{
						this.addArrow(curvePoint, curveTangent, Vector3.down);
					}
				}
				// Each cubic segment is sampled at t from 0 to 0.9 in the same way, with one arrow
				// at the start of each segment.
				foreach (Segment segment in segments)
				{
					for (int m = 0; m < 10; m++)
					{
						float t2 = (float)m / 10f;
						Vector3 point = segment.getPoint(t2);
						Vector3 tangentPoint = segment.getTangentPoint(t2);
						planeExtruder.extrude(point, tangentPoint, Vector3.down);
						if (m == 0)
						{
							this.addArrow(point, tangentPoint, Vector3.down);
						}
					}
				}
				// The last span is quadratic through the after handle of points[n-2]. It is
				// sampled up to and including t = 1, so the ribbon reaches the final point, and it
				// gets arrows at both ends.
				for (int n = 0; n <= 10; n++)
				{
					float t3 = (float)n / 10f;
					float inverseT3 = 1f - t3;
					Vector3 lastStart = this.points[this.points.Count - 2];
					Vector3 lastHandle = controlPoints[controlPoints.Count - 1];
					Vector3 lastEnd = this.points[this.points.Count - 1];
					Vector3 lastCurvePoint = inverseT3 * inverseT3 * lastStart + 2f * inverseT3 * t3 * lastHandle + t3 * t3 * lastEnd;
					Vector3 tangent = 2f * inverseT3 * (lastHandle - lastStart) + 2f * t3 * (lastEnd - lastHandle);
					planeExtruder.extrude(lastCurvePoint, tangent, Vector3.down);
					if (n == 0 || n == 10)
					{
						this.addArrow(lastCurvePoint, tangent, Vector3.down);
					}
				}
			}
			this.meshRenderer.sharedMaterial = this.materialInstance;
			// The extrusion used world-space points, and the transform's world-to-local matrix is
			// passed along when the mesh is built.
			this.meshFilter.mesh = planeExtruder.getMesh(base.transform.worldToLocalMatrix);
		}

		/// <summary>
		/// Does nothing when no sprite prefab is set. The arrow is parented to this object, faces
		/// along the tangent with down as its up vector, and takes the path color. It is tracked so
		/// that the next draw destroys it.
		/// </summary>
		private void addArrow(Vector3 position, Vector3 tangent, Vector3 normal)
		{
			if (this.arrowSpriteGO == null)
			{
				return;
			}
			GameObject arrow = UnityEngine.Object.Instantiate<GameObject>(this.arrowSpriteGO);
			arrow.transform.parent = base.transform;
			arrow.transform.position = position;
			arrow.transform.rotation = Quaternion.LookRotation(tangent, normal);
			arrow.GetComponentInChildren<SpriteRenderer>().color = this.color;
			this.arrows.Add(arrow);
		}

		/// <summary>
		/// Sets the total handle length as a fraction of the distance between a point's two
		/// neighbours; the two handles share it.
		/// </summary>
		public float smoothing = 0.5f;

		public float lineWidth = 0.1f;

		public GameObject arrowSpriteGO;

		/// <summary>
		/// Holds world-space points. clear() empties this list, but the mesh changes only on the
		/// next draw.
		/// </summary>
		private List<Vector3> points = new List<Vector3>();

		private List<GameObject> arrows = new List<GameObject>();

		public Material material;

		public Color color;

		private MeshFilter meshFilter;

		private MeshRenderer meshRenderer;
	}
}
