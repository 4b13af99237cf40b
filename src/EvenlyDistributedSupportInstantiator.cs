/*
 * Places supports at equal distances along one track segment and builds them straight away; Loop4
 * segments get none. The count starts at minimumSupports. When multiple supports are allowed it
 * rises to the segment length divided by distanceBetweenSupports, rounded. Each support position
 * gets one SupportLocation per side offset, and each is rebuilt and recorded in supportLocations.
 */
using UnityEngine;

public class EvenlyDistributedSupportInstantiator : SupportInstantiator
{
	public int minimumSupports = 1;

	public override void instantiateSupports(MeshGenerator meshGenerator, TrackSegment4 trackSegment, GameObject putMeshOnGO, SupportConfiguration supportConfiguration)
	{
		// The list is cleared before the Loop4 check, so a loop segment ends up with an empty
		// list.
		this.supportLocations.Clear();

		if (trackSegment is Loop4)
		{
			return;
		}

		int supportCount = this.minimumSupports;
		if (multipleSupportsPerSegment && trackSegment.allowMultipleSupports())
		{
			supportCount = Mathf.Max(supportCount, Mathf.RoundToInt(trackSegment.getLength() / this.distanceBetweenSupports));
		}
		// Dividing by count + 1 keeps supports off both segment ends. Length 12 with 3 supports
		// gives a spacing of 3, so supports sit at distances 3, 6 and 9.
		var extentPerSupport = trackSegment.getLength() / (supportCount + 1);
		var distanceSoFar = extentPerSupport;

		for (int i = 0; i < supportCount; i++)
		{
			var t = trackSegment.getTForDistance(distanceSoFar);
			distanceSoFar += extentPerSupport;

			if (supportConfiguration == null)
			{
				continue;
			}

			for (int j = 0; j < sideOffsets.Length; j++)
			{
				var supportLocation = GameObject.Instantiate(supportConfiguration.supportLocationGO);
				supportLocation.supportConfiguration = supportConfiguration;
				supportLocation.trackSegment = trackSegment;
				supportLocation.t = t;
				supportLocation.sideOffset = this.sideOffsets[j];
				supportLocation.rebuild();

				this.supportLocations.Add(supportLocation);
			}
		}
	}
}
