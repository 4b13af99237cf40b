/*
 * Builds one cubic Bezier that bends the track from the previous segment's slope to deltaHeight,
 * optionally turning by deltaDirectionAngle. Slopes beyond ±4 are clamped to 4 and get a purely
 * vertical half-step handle. The segment's length in tiles grows with the slope difference.
 * initiateFromSettings copies both fields from the build settings that initiate reads.
 */
using UnityEngine;

public class ChangeHeight4: TrackSegment4 {
	const float maxHeightSubdivisionsPerUnit = 0.125f;

	[System.NonSerialized]
	[Serialized]
	public float deltaHeight;
	[System.NonSerialized]
	[Serialized]
	public float deltaDirectionAngle;

	protected override void initiate(TrackSegment4 previousSegment) {
		CubicBezier cubicBezier = new CubicBezier();
		previousSegment.getDirection();
		Vector3 horizontalDirection = previousSegment.getHorizontalDirection(deltaDirectionAngle);
		float previousHeight = previousSegment.getDeltaHeight();
		previousSegment.getLengthMultiplicator();
		float lengthMultiplicatorHorizontal = previousSegment.getLengthMultiplicatorHorizontal();
		cubicBezier.p0 = previousSegment.getEndpoint().RoundToValidTracksegmentEndpointPosition();
		float distanceCorrectedHeight = deltaHeight;
		if (Mathf.Abs(deltaHeight) > 4f) {
			distanceCorrectedHeight = 4f * Mathf.Sign(deltaHeight);
		}

		float distanceCorrectedPreviousHeight = previousHeight;
		if (Mathf.Abs(previousHeight) > 4f) {
			distanceCorrectedPreviousHeight = 4f * Mathf.Sign(previousHeight);
		}

		int numSubtiles = Mathf.Max(1, Mathf.RoundToInt(Mathf.Abs(distanceCorrectedHeight - distanceCorrectedPreviousHeight) / track.TrackedRide.maxDeltaHeightPerUnit));
		// Reversing slope sign, e.g. from +1 to -1, needs at least two subtiles; slopes within 0.1
		// of zero do not trigger this.
		if (Mathf.Sign(distanceCorrectedPreviousHeight) != Mathf.Sign(distanceCorrectedHeight) && Mathf.Abs(distanceCorrectedPreviousHeight) > 0.1f && Mathf.Abs(distanceCorrectedHeight) > 0.1f) {
			numSubtiles = Mathf.Max(2, numSubtiles);
		}

		int numTiles = Mathf.Max(1, Mathf.RoundToInt(Mathf.Abs(distanceCorrectedHeight - distanceCorrectedPreviousHeight) / 2f));
		// Example: size 1, clamped slopes 0 and 4, four subtiles: numTiles = 2, tilesCount = 1 + 3
		// + 1 = 5 and resultingHeightScaleMod = 2.5.
		float tilesCount = size + (numSubtiles - 1) + numTiles - 1;
		float resultingHeightScaleMod = tilesCount / numTiles;
		Debug.Log(numSubtiles.ToString() + " / tilesCount " + tilesCount.ToString() + " / minTiles " + numTiles.ToString() + " / sizeMult " + resultingHeightScaleMod.ToString());
		Debug.Log("prevHeight " + previousHeight.ToString() + " / height " + deltaHeight.ToString());
		Vector3 prevHeightHalf = horizontalDirection * (lengthMultiplicatorHorizontal / 2f) + Vector3.up * distanceCorrectedPreviousHeight / 2f;
		Vector3 heightHalf = -(horizontalDirection * (lengthMultiplicatorHorizontal / 2f) + Vector3.up * distanceCorrectedHeight / 2f);
		// A clamped slope keeps only the vertical half step, and each clamped end shortens the
		// horizontal span by half a tile.
		if (Mathf.Abs(deltaHeight) > 4f) {
			heightHalf = -Vector3.up * (distanceCorrectedHeight / 2f);
			tilesCount -= 0.5f;
		}

		if (Mathf.Abs(previousHeight) > 4f) {
			prevHeightHalf = Vector3.up * (distanceCorrectedPreviousHeight / 2f);
			tilesCount -= 0.5f;
		}

		// sign is +1 when the new slope is steeper than the previous one; the steeper slope is
		// weighted by half a tile and the flatter one by numTiles - 0.5. Continuing the example,
		// p3 rises (0 * 1.5 + 4 / 2) * 2.5 = 5 over 5 horizontal lengths.
		int sign = System.Math.Sign(Mathf.Abs(distanceCorrectedHeight) - Mathf.Abs(distanceCorrectedPreviousHeight));
		if (sign > 0) {
			cubicBezier.p3 = cubicBezier.p0 + horizontalDirection * (lengthMultiplicatorHorizontal * tilesCount) + Vector3.up * ((distanceCorrectedPreviousHeight * (numTiles - 0.5f) + distanceCorrectedHeight / 2f) * resultingHeightScaleMod);
		}
		else if (sign < 0) {
			cubicBezier.p3 = cubicBezier.p0 + horizontalDirection * (lengthMultiplicatorHorizontal * tilesCount) + Vector3.up * ((distanceCorrectedPreviousHeight / 2f + distanceCorrectedHeight * (numTiles - 0.5f)) * resultingHeightScaleMod);
		}
		else {
			cubicBezier.p3 = cubicBezier.p0 + horizontalDirection * (lengthMultiplicatorHorizontal * tilesCount) + Vector3.up * ((distanceCorrectedPreviousHeight / 2f + distanceCorrectedHeight / 2f) * resultingHeightScaleMod);
		}

		Vector3 prevControlVector = prevHeightHalf * resultingHeightScaleMod;
		Vector3 controlVector = heightHalf * resultingHeightScaleMod;
		// The handle on the flatter side shrinks to 10% of the horizontal span along its half-step
		// direction; equal slopes shrink the end handle only when numTiles is 1.
		if (sign > 0) {
			prevControlVector = prevHeightHalf.normalized * (0.1f * lengthMultiplicatorHorizontal * tilesCount);
		}
		else if (sign < 0 || (sign == 0 && numTiles <= 1f)) {
			controlVector = heightHalf.normalized * (0.1f * lengthMultiplicatorHorizontal * tilesCount);
		}

		// p3 is snapped before p2 is placed, so the end tangent survives the rounding.
		cubicBezier.p3 = cubicBezier.p3.RoundToValidTracksegmentEndpointPosition();
		cubicBezier.p1 = cubicBezier.p0 + prevControlVector;
		cubicBezier.p2 = cubicBezier.p3 + controlVector;
		Debug.Log(cubicBezier.p3.ToString("R"));
		addCurve(cubicBezier);
	}

	public override void initiateFromSettings(TrackedRideBuildSegmentCommand.TrackSettings settings, bool isPreview) {
		base.initiateFromSettings(settings, isPreview);
		deltaHeight = settings.deltaHeight;
		deltaDirectionAngle = settings.deltaDirectionAngle;
	}
}
