/*
 * Tints segments by block section with a flat _Color per segment, not the base value array, so no
 * tooltip data points are ever filled. In block-sectioned mode with at least one spawn location,
 * it walks the track from the block end found from index 0. Segments of sections whose first
 * segment does not terminate a block segment get a distinct color; all others are white. In any
 * other mode every segment is white, and the label counts spawn locations as block sections.
 */
using System;
using System.Collections;
using UnityEngine;

public class VisualizeBlocks : TrackedRideStatVisualizer
{
	public override IEnumerator update()
	{
		yield return new WaitForEndOfFrame();
		while (true)
		{
			if (this.trackedRide.Track.TrainSpawnLocations.Count > 0 && trackedRide.operationMode == TrackedRide.OperationMode.BLOCK_SECTIONED_MODE)
			{
				var currentSectionIndex = this.trackedRide.getNextBlockEndIndex(0);
				var sectionsSeenSoFar = 0;
				var trackSegmentsSeenSoFar = 0;

				// sectionItemCount is the index difference to the next block end. Each visited
				// segment advances through getNextSegmentIndex and counts toward the total, which
				// ends the walk once the track's segment count is reached.
				while (trackSegmentsSeenSoFar < this.trackedRide.Track.trackSegments.Count)
				{
					var nextSectionIndex = this.trackedRide.getNextBlockEndIndex(currentSectionIndex);
					var transitionSection = !trackedRide.Track.trackSegments[currentSectionIndex].terminatesBlockSegment();
					var sectionItemCount = nextSectionIndex - currentSectionIndex;
					for (int i = 0; i < sectionItemCount; i++)
					{
						var sector = trackedRide.Track.trackSegments[currentSectionIndex];
						var color = Color.white;
						if (transitionSection)
						{
							color = ScriptableSingleton<AssetManager>.Instance.getDistinctColor(sectionsSeenSoFar);
						}
						updateVisualization(sector, color);

						currentSectionIndex = trackedRide.Track.getNextSegmentIndex(currentSectionIndex);
						trackSegmentsSeenSoFar++;
					}
					// Only colored sections advance the distinct-color index, so consecutive
					// colored sections get successive colors.
					if (transitionSection)
					{
						sectionsSeenSoFar++;
					}

				}
				updateStatLabel();
				yield return new WaitForSecondsRealtime(1.5f);
			}
			else
			{
				foreach (var sector in this.trackedRide.Track.trackSegments)
				{
					updateVisualization(sector, Color.white);
				}
				updateStatLabel();
				yield return new WaitForSecondsRealtime(1.5f);
			}
		}
	}

	private void updateVisualization(TrackSegment4 trackSegment, Color blockColor)
	{
		var materialReplacementManager = trackSegment.trackGameObject.GetComponent<MaterialReplacementManager>();
		MaterialReplacementManager.ReplacementEntry replacementEntry = null;
		if (materialReplacementManager != null)
		{
			replacementEntry = materialReplacementManager.getReplacementEntry(visualizerTag);
		}
		else
		{
			materialReplacementManager = trackSegment.trackGameObject.AddComponent<MaterialReplacementManager>();
		}
		if (replacementEntry == null)
		{
			replacementEntry = materialReplacementManager.pushReplacementMaterial(this.material, null, visualizerTag);
		}

		if (materialReplacementManager.getActiveReplacementEntry() == replacementEntry)
		{
			materialPropertyBlock.SetColor(propertyColor, blockColor);
			trackSegment.trackGameObject.GetComponent<Renderer>().SetPropertyBlock(materialPropertyBlock);
		}
	}

	protected override void updateStatLabel()
	{
		statLabel.text.text = I18N.GetString("Blocks");

		var count = 0;
		if (this.trackedRide.operationMode == TrackedRide.OperationMode.BLOCK_SECTIONED_MODE)
		{
			count = trackedRide.Track.TrainSpawnLocations.Count;
		}
		statLabel.secondaryText.text = I18N.GetPluralString("{0} block section", "{0} block sections", count, TextUtility.formatNumber(count));
	}
	protected override float getDataPointValue(TrackSegment4 segment, TrackedRide.DataPoint dataPoint)
	{
		return 0;
	}

	protected override float getMaxValue(TrackSegment4 segment)
	{
		return 0;
	}
}
