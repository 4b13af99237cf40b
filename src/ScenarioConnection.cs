/*
 * Draws a path between two scenario markers as a chain of cubic Bézier curves in local space, and
 * animates its unlocking. update() samples the whole path into a cumulative arc-length table and
 * extrudes a strip mesh along it. getTForDistance inverts that table so motion can be measured in
 * world distance. Awake registers the connection with both markers and sets the shader's
 * _UnlockDistance to 0. unlock() then raises it to the full length while moving particles and the
 * camera along the path, and shows the target marker near the end. arcLengths is serialized, so
 * update must have been run before getLength or getTForDistance is used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class ScenarioConnection : MonoBehaviour {
	public ScenarioMarker connectsFrom;
	public ScenarioMarker connectsTo;
	public bool unavailableInDemo;
	[Serializable]
	public class ScenarioBezierCurve {
		public Vector3 p0;
		public Vector3 p1;
		public Vector3 p2;
		public Vector3 p3;

		/// <summary>
		/// Draws the two control handles: the start tangent in cyan and the end tangent in yellow.
		/// </summary>
		public void drawDebug(Transform transform) {
			Vector3 worldP0 = transform.TransformPoint(p0);
			Vector3 worldP1 = transform.TransformPoint(p1);
			Vector3 worldP2 = transform.TransformPoint(p2);
			Vector3 worldP3 = transform.TransformPoint(p3);
			Debug.DrawLine(worldP0, worldP1, Color.cyan);
			Debug.DrawLine(worldP2, worldP3, Color.yellow);
		}

		/// <summary>
		/// Bernstein form of a cubic Bézier; t = 0 gives p0 and t = 1 gives p3.
		/// </summary>
		public Vector3 getPoint(float t)
		{
			float u = 1f - t;
			float uu = u * u;
			float tt = t * t;
			return uu * u * p0 + 3f * uu * t * p1 + 3f * u * tt * p2 + tt * t * p3;
		}

		/// <summary>
		/// Normalized derivative 3[(1-t)²(p1-p0) + 2(1-t)t(p2-p1) + t²(p3-p2)], the direction of
		/// travel at t.
		/// </summary>
		public Vector3 getTangentPoint(float t)
		{
			Vector3 p01 = p1 - p0;
			Vector3 p12 = p2 - p1;
			Vector3 p23 = p3 - p2;
			float u = 1f - t;
			return (u * u * 3f * p01 + 2f * u * t * 3f * p12 + t * t * 3f * p23).normalized;
		}
	}

	public List<ScenarioBezierCurve> curves = new List<ScenarioBezierCurve>();
	[SerializeField, HideInInspector]
	private float[] arcLengths;

	private MaterialPropertyBlock materialPropertyBlock;

	public delegate void OnUnlockDistanceChangedHandler(float unlockDistance);
	public event OnUnlockDistanceChangedHandler OnUnlockDistanceChanged;
	public bool triggerScenarioMarkerUnlockAnimation = true;

	private void Awake() {
		connectsFrom.outgoingConnections.Add(this);
		connectsTo.incomingConnections.Add(this);

		materialPropertyBlock = new MaterialPropertyBlock();

		MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
		meshRenderer.GetPropertyBlock(materialPropertyBlock);
		materialPropertyBlock.SetFloat("_UnlockDistance", 0f);
		meshRenderer.SetPropertyBlock(materialPropertyBlock);
	}

	public void unlock() {
		StartCoroutine(animateUnlock());
	}

	public bool isUnlocking { get; private set; }

	private IEnumerator animateUnlock() {
		isUnlocking = true;

		MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
		MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();

		GameObject unlockParticles = Instantiate(ScriptableSingleton<AssetManager>.Instance.scenarioConnectionUnlockParticlesGO);

		MHandle pathSound = CampaignMapController.Instance.campaignMap.newPathSound.play2D(-1f);

		float dist = 0;
		bool hasPlayedMarkerUnlock = false;
		// The campaign map decides the step each frame; getLength is re-read each iteration.
		while (dist < getLength()) {
			dist = CampaignMapController.Instance.campaignMap.advanceScenarioConnectionUnlockPosition(dist, getLength());

			OnUnlockDistanceChanged?.Invoke(dist);

			meshRenderer.GetPropertyBlock(materialPropertyBlock);
			materialPropertyBlock.SetFloat("_UnlockDistance", dist);
			meshRenderer.SetPropertyBlock(materialPropertyBlock);

			float t = getTForDistance(dist);
			Vector3 pos = getPoint(t);
			unlockParticles.transform.position = pos;
			unlockParticles.transform.forward = getTangentPoint(t);
			CampaignMapController.Instance.campaignMap.cameraFocusScenarioConnectionUnlockPosition(pos);

			// Fires once, within 0.1 units of the end.
			if (!hasPlayedMarkerUnlock && dist > getLength() - 0.1f) {
				hasPlayedMarkerUnlock = true;

				bool startsFromCompletedMarker = false;
				// If another incoming path already starts from a completed marker, the target is
				// already showing, so its appear animation is skipped.
				foreach (ScenarioConnection incomingConnection in connectsTo.incomingConnections) {
					if (incomingConnection != this && incomingConnection.connectsFrom.isCompleted()) {
						startsFromCompletedMarker = true;
						break;
					}
				}

				if (!startsFromCompletedMarker && triggerScenarioMarkerUnlockAnimation) {
					ParticleSystem unlockParticles2 = Instantiate(ScriptableSingleton<AssetManager>.Instance.scenarioConnectionUnlockFinishedParticlesGO);
					unlockParticles2.transform.position = connectsTo.transform.position;
					Destroy(unlockParticles2.gameObject, 10f);

					connectsTo.animateUnlock();
				}
			}
			yield return null;
		}

		pathSound?.Stop(-1);

		// Shrinks the particles to nothing over 0.25 real seconds before destroying them.
		float t2 = 0f;
		while (t2 < 1f) {
			t2 = Mathf.Clamp01(t2 + Time.unscaledDeltaTime * 4);

			unlockParticles.transform.localScale = Vector3.one * Mathfx.Sinerp(1f, 0f, t2);

			yield return null;
		}
		Destroy(unlockParticles.gameObject);

		// isUnlocking stays true until the map's completion animation and setUnlocked have both
		// run.
		yield return CampaignMapController.Instance.campaignMap.animateOnScenarioConnectionUnlockComplete(connectsTo, getPoint(1));

		setUnlocked();

		isUnlocking = false;
	}

	public void setUnlocked() {
		MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
		meshRenderer.GetPropertyBlock(materialPropertyBlock);
		materialPropertyBlock.SetFloat("_UnlockDistance", getLength());
		meshRenderer.SetPropertyBlock(materialPropertyBlock);
	}

	private const int lengthCount = 100;

	public void update() {
		// 100 equal t steps; chord lengths summed between samples approximate the arc length at
		// each step.
		arcLengths = new float[lengthCount + 1];

		arcLengths[0] = 0;
		Vector3 lastPos = getPoint(0f);
		float totalLength = 0;
		for (int i = 1; i <= lengthCount; i++) {
			float t = i / (float)lengthCount;
			Vector3 p = getPoint(t);

			totalLength += (p - lastPos).magnitude;

			arcLengths[i] = totalLength;
			lastPos = p;
		}

		const float stepLength = 0.05f;

		PlaneExtruder pe = new PlaneExtruder(0.1f, false);
		pe.setUVRange(0, 1, getLength(), 1);
		pe.cleanUVRepeat = false;
		// Mesh sections every 0.05 world units, evenly spaced by distance rather than by t.
		for (float i = 0; i < getLength(); i += stepLength) {
			float t = getTForDistance(i);
			pe.extrude(getPoint(t), getTangentPoint(t), Vector3.down);
		}
		foreach(Vector2 uv in pe.uv) {
			pe.uv2.Add(uv);
		}

		MeshFilter meshFilter = GetComponent<MeshFilter>();
		// Destroys the previous generated mesh so each rebuild replaces it rather than leaving it
		// behind.
		if (meshFilter.sharedMesh != null)
			DestroyImmediate(meshFilter.sharedMesh);
		meshFilter.sharedMesh = pe.getMesh(transform.worldToLocalMatrix);
	}

	/// <summary>
	/// Binary search for the sample bracketing distance, then linear interpolation within it. With
	/// samples 0.1 apart, 0.35 gives mid 3 and t = (3 + 0.05 / 0.1) / 100 = 0.035; a distance equal
	/// to getLength gives mid 100 and t = 1.
	/// </summary>
	public float getTForDistance(float distance) {
		//binary search
		int low = 0;
		int high = lengthCount;
		int mid = 0;
		while (low < high) {
			mid = low + (high - low) / 2;
			if (arcLengths[mid] < distance) {
				low = mid + 1;
			} else {
				high = mid;
			}
		}

		// After the search, mid can sit one past the last sample not exceeding distance; stepping
		// back restores arcLengths[mid] <= distance.
		if (arcLengths[mid] > distance)
			mid--;

		if (mid < 0 || mid >= lengthCount+1)
			Debug.Log("index " + mid + " / dist " + distance);

		float arcLength = arcLengths[mid];
		if (arcLength == distance) {
			return mid / (float) lengthCount;
		} else {
			return (float)(mid + (distance - arcLength) / (arcLengths[mid + 1] - arcLength)) / lengthCount;
		}
	}

	public float getLength() {
		return arcLengths[lengthCount];
	}

	public Vector3 getPoint(float t) {
		int curveIndex = this.curveIndex(ref t);
		return transform.TransformPoint(curves[curveIndex].getPoint(t));
	}

	public Vector3 getTangentPoint(float t) {
		int curveIndex = this.curveIndex(ref t);
		return transform.TransformDirection(curves[curveIndex].getTangentPoint(t));
	}

	/// <summary>
	/// Splits the global t evenly among curves and rewrites t as local. With 3 curves, t = 0.5
	/// gives curve 1 at local 0.5; t = 1 is clamped to curve 2 at local 1.
	/// </summary>
	protected int curveIndex(ref float t) {
		float floatIndex = t;
		float step = 1f / curves.Count;
		int curveIndex = Mathf.Min((int)(floatIndex / step), curves.Count - 1);
		t = floatIndex / step - curveIndex;
		return curveIndex;
	}
}
