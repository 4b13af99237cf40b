/*
 * Base class for coloring a tracked ride's segments by one statistic. initialize creates the stat
 * label and a shared property block. The update coroutine runs every 1.5 real seconds: it gives
 * each segment this visualizer's replacement material and, while that entry is active, lets
 * updateVisualization upload shader values and fill a tooltip data point. Update shows the data
 * point nearest the mouse in a world tooltip. onDestroy removes the replacements, the tooltip and
 * the label. Subclasses supply values, ranges and label text.
 */
using UnityEngine;
using Parkitect.UI;
using System.Collections;


public abstract class TrackedRideStatVisualizer : StatVisualizer
{
	public TrackedRide trackedRide;

	protected CoasterStatLabel statLabel;
	protected Color maxColor = new Color(0.8f, 0, 0);
	protected Color minColor = new Color(0, 0, 0.8f);

	protected UnityEngine.MaterialPropertyBlock materialPropertyBlock;

	/// <summary>
	/// Segment count from the last pass. When it changes, dataPoints is reallocated with one entry
	/// per segment, so the old tooltip data is dropped.
	/// </summary>
	private int previousTrackLength;
	private DataPoint[] dataPoints;

	/// <summary>
	/// Index of the data point the tooltip shows, or -1 while none is shown.
	/// </summary>
	private int currentlyShownDataPoint = -1;
	private WorldTooltip dataPointTooltip;

	public struct DataPoint
	{
		public Vector3 worldPosition;
		public string text;
	}

	private int propertyMaxColor;
	private int propertyMinColor;
	private int propertyMaxValue;
	private int propertyMinValue;
	private int propertyNeutralValue;
	private int propertyHasValues;
	private int propertyValues;
	protected int propertyColor;

	protected override void initialize()
	{
		statLabel = (CoasterStatLabel)GameObject.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.coasterStatLabelGO);
		statLabel.rectTransform.position = trackedRide.getCameraFocusPoint();
		statLabel.rectTransform.ForceUpdateRectTransforms();

		materialPropertyBlock = new UnityEngine.MaterialPropertyBlock();

		propertyMaxColor = Shader.PropertyToID("MaxColor");
		propertyMinColor = Shader.PropertyToID("MinColor");
		propertyMaxValue = Shader.PropertyToID("MaxValue");
		propertyMinValue = Shader.PropertyToID("MinValue");
		propertyNeutralValue = Shader.PropertyToID("NeutralValue");
		propertyHasValues = Shader.PropertyToID("HasValues");
		propertyValues = Shader.PropertyToID("Values");
		propertyColor = Shader.PropertyToID("_Color");

		materialPropertyBlock.SetColor(propertyMaxColor, maxColor);
		materialPropertyBlock.SetColor(propertyMinColor, minColor);
	}

	public override IEnumerator update()
	{
		yield return new WaitForEndOfFrame();
		while (true)
		{
			if (this.previousTrackLength != trackedRide.Track.trackSegments.Count)
			{
				this.dataPoints = new DataPoint[trackedRide.Track.trackSegments.Count];
			}
			this.previousTrackLength = trackedRide.Track.trackSegments.Count;

			// The list predecessor, whose last value starts this segment's samples; the first
			// segment has none.
			TrackSegment4 previousSegment = null;
			for (int i = 0; i < trackedRide.Track.trackSegments.Count; i++)
			{
				var segment = trackedRide.Track.trackSegments[i];
				var materialReplacementManager = segment.trackGameObject.GetComponent<MaterialReplacementManager>();
				MaterialReplacementManager.ReplacementEntry replacementEntry = null;
				if (materialReplacementManager != null)
				{
					replacementEntry = materialReplacementManager.getReplacementEntry(visualizerTag);
				}
				else
				{
					materialReplacementManager = segment.trackGameObject.AddComponent<MaterialReplacementManager>();
				}
				// The replacement material is pushed once per segment under visualizerTag, and
				// later passes find and reuse that entry.
				if (replacementEntry == null)
				{
					replacementEntry = materialReplacementManager.pushReplacementMaterial(this.material, null, this.visualizerTag);
				}

				// Values are written only while this visualizer's entry is active. Otherwise the
				// segment's look and its data point stay unchanged.
				if (materialReplacementManager.getActiveReplacementEntry() == replacementEntry)
				{
					updateVisualization(segment, previousSegment, ref this.dataPoints[i]);
				}

				previousSegment = segment;
			}
			updateStatLabel();
			yield return new WaitForSecondsRealtime(1.5f);
		}
	}

	protected override void onDestroy()
	{
		if (trackedRide != null && trackedRide.Track != null)
		{
			foreach (var segment in trackedRide.Track.trackSegments)
			{
				if(segment == null)
                {
					continue;
                }
				Utility.destroyMaterialManager(segment.trackGameObject.transform, this.visualizerTag, false);
			}
		}
		if (dataPointTooltip != null)
		{
			dataPointTooltip.kill();
		}
		GameObject.Destroy(statLabel.gameObject);
	}

	void Update()
	{
		if (this.dataPoints == null || this.dataPoints.Length == 0)
		{
			return;
		}

		// Distances are compared squared. The nearest point is dropped when it is more than 25
		// pixels away or the mouse is over a UI element.
		var closestIndex = 0;
		float closestScreenDist = float.MaxValue;
		for (int i = 0; i < this.dataPoints.Length; i++)
		{
			DataPoint dataPoint = this.dataPoints[i];
			Vector2 screenPoint = Camera.main.WorldToScreenPoint(dataPoint.worldPosition);
			var dist = (Input.mousePosition - (Vector3)screenPoint).sqrMagnitude;
			if (dist < closestScreenDist)
			{
				closestIndex = i;
				closestScreenDist = dist;
			}
		}

		if (closestScreenDist > 25 * 25 || UIUtility.isMouseOverUIElement())
		{
			closestIndex = -1;
		}

		// The tooltip is replaced only when the hovered index changes; a change to -1 just removes
		// it.
		if (closestIndex != currentlyShownDataPoint)
		{
			currentlyShownDataPoint = closestIndex;
			if (dataPointTooltip != null)
			{
				dataPointTooltip.kill();
			}
			if (closestIndex >= 0)
			{
				var dataPoint = this.dataPoints[closestIndex];
				dataPointTooltip = (WorldTooltip)GameObject.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.worldTooltipGO);
				dataPointTooltip.setData(dataPoint.worldPosition, dataPoint.text);
				dataPointTooltip.show();
			}
		}
	}

	protected abstract void updateStatLabel();

	/// <summary>
	/// Segments without stats data points get no property block update and keep whatever they
	/// showed before.
	/// </summary>
	protected virtual void updateVisualization(TrackSegment4 segment, TrackSegment4 previousSegment, ref DataPoint dataPoint)
	{
		if (segment.statsDataPoints.Count <= 0)
		{
			return;
		}

		materialPropertyBlock.SetFloat(propertyMaxValue, getMaxValue(segment));
		materialPropertyBlock.SetFloat(propertyMinValue, getMinValue(segment));
		materialPropertyBlock.SetFloat(propertyNeutralValue, getNeutralValue(segment));
		materialPropertyBlock.SetFloat(propertyHasValues, 1);

		int prevIndex = 0;
		float prevTValue = 0;
		float prevValue = getDataPointValue(segment, segment.statsDataPoints[0]);
		if (previousSegment != null && previousSegment.statsDataPoints.Count > 0)
		{
			prevValue = getDataPointValue(previousSegment, previousSegment.statsDataPoints[previousSegment.statsDataPoints.Count - 1]);
		}

		// The 11 samples cover t 0, 0.1 … 1 of the segment. Sample 0 takes the previous segment's
		// last value, so colors blend across the joint.
		var values = new float[11];
		values[0] = prevValue;
		for (int i = 0; i < segment.statsDataPoints.Count; i++)
		{
			var statsDataPoint = segment.statsDataPoints[i];
			// The fractional t is scaled to 0..10, and the samples since the previous point are
			// lerped. Take a previous value of 0 and points at t 0.25 (value 2) and t 0.55 (value
			// 5). The first point fills samples 1 and 2 with 0.8 and 1.6. The second fills samples
			// 3 to 5 with 2.5, 3.5 and 4.5.
			var tValue = (statsDataPoint.t - Mathf.FloorToInt(statsDataPoint.t)) * (values.Length - 1);
			var valueIndex = Mathf.FloorToInt(tValue);
			for (int j = prevIndex + 1; j <= valueIndex; j++)
			{
				values[j] = Mathf.Lerp(prevValue, getDataPointValue(segment, statsDataPoint), Mathf.InverseLerp(prevTValue, tValue, j));
			}

			prevIndex = valueIndex;
			prevTValue = tValue;
			prevValue = getDataPointValue(segment, statsDataPoint);
		}

		// Samples after the last data point repeat its value; in the example above, samples 6 to
		// 10 become 5.
		for (int i = prevIndex + 1; i < values.Length; i++)
		{
			values[i] = getDataPointValue(segment, segment.statsDataPoints[segment.statsDataPoints.Count - 1]);
		}
		materialPropertyBlock.SetFloatArray(propertyValues, values);
		segment.trackGameObject.GetComponent<Renderer>().SetPropertyBlock(materialPropertyBlock);

	}

	protected abstract float getDataPointValue(TrackSegment4 segment, TrackedRide.DataPoint dataPoint);
	protected abstract float getMaxValue(TrackSegment4 segment);

	/// <summary>
	/// Without an override the shader gets the same value for MinValue and MaxValue, as in
	/// VisualizeVelocity.
	/// </summary>
	protected virtual float getMinValue(TrackSegment4 segment)
	{
		return getMaxValue(segment);
	}

	protected virtual float getNeutralValue(TrackSegment4 segment)
	{
		return 0;
	}

}
