/*
 * A track attachment that forms a bump to raise vehicles passing over it. getDistance measures how
 * far a world point lies along the bump's local z axis, or returns MaxValue when the point is off
 * the bump. getHeightOffset turns that distance into a raised-cosine lift.
 */
using System;
using UnityEngine;

public class JeepRideBump : TrackAttachment {
	public float bumpWidth = 0.18f;
	public float bumpHeight = 0.04f;

	private Vector3 calculateCollisionPoint(float t, float sideOffset) {
		Vector3 normalProjection = this.trackSegment.getNormalPoint(t);
		// The cross product of the normalized normal and the tangent gives the direction across
		// the track, which sideOffset moves along.
		normalProjection = Vector3.Cross(normalProjection.normalized, this.trackSegment.getTangentPoint(t));
		
		Vector3 normal = normalProjection.normalized;

		return this.trackSegment.getPoint(t) + Vector3.up * trackSegment.track.TrackedRide.meshGenerator.trackOffsetY() +
		       normal * sideOffset;
	}

	public float getDistance(Vector3 worldPosition) {
		Vector3 positionRelativeToSelf = transform.InverseTransformPoint(worldPosition);

		// Points with negative local x, or more than 0.4 away in x or y, are treated as not over
		// the bump. Mathf.Sign(0) returns 1, so x = 0 passes.
		if (Mathf.Sign(positionRelativeToSelf.x) < 0 || Mathf.Abs(positionRelativeToSelf.x) > (0.4f) ||
		    Mathf.Abs(positionRelativeToSelf.y) > 0.4f) {
			return Single.MaxValue;
		}

		return Mathf.Abs(positionRelativeToSelf.z);
	}

	public float getHeightOffset(float distance) {
		distance = Mathf.Abs(distance);

		// InverseLerp clamps to 0..1, so the lift falls from bumpHeight at distance 0 to 0 at
		// bumpWidth/2 and stays 0 beyond that. For example, with width 0.18, height 0.04 and
		// distance 0.045: InverseLerp gives 0.5, cos(pi/2) = 0, and (0+1)/2 * 0.04 = 0.02.
		float offset = ((Mathf.Cos(Mathf.PI * Mathf.InverseLerp(0f, this.bumpWidth / 2, distance)) + 1) / 2) *
		               this.bumpHeight;

		return offset;
	}

	public override Builder instantiateBuilder() {
		TrackAttachmentBuilder tmpBuilder =
			Instantiate(ScriptableSingleton<AssetManager>.Instance.trackAttachmentBuilderGO);
		tmpBuilder.setBuiltObject(this);

		return tmpBuilder;
	}
}
