using UnityEngine;

public class SteepleCar : Car {
	[SerializeField] private Transform leader;
	[SerializeField] private Transform leaderAxis;

	private float leaderLength;
	private float leaderAxisOffsetY;

	protected override void Awake() {
		base.Awake();

		// Straight-line distance from the car origin to the leader axis, computed once and used as
		// the track distance ahead of the front axis.
		leaderLength = Mathf.Abs(leaderAxis.localPosition.z + leader.localPosition.z);
		leaderAxisOffsetY = leader.localPosition.y;
	}

	/// <summary>
	/// Only the leader's orientation is recomputed here, and only while the car mesh is visible.
	/// </summary>
	protected override void onRepositionAxis(float deltaTime, float frontAxisPosition, float backAxisPosition) {
		base.onRepositionAxis(deltaTime, frontAxisPosition, backAxisPosition);
		if (!meshRenderer.isVisible)
			return;
		
		// find track position of leader axis
		float leaderTrackPosition = track.getTForDistance(frontAxisPosition, leaderLength);
		
		// get leader position
		Vector3 leaderPosition =
			track.getPoint(
				leaderTrackPosition, 0);
		
		// get leader axis position: take the track pivot there and subtract the leader axis offset along the normal
		Vector3 trackNormal = track.getNormalPoint(leaderTrackPosition);
		Vector3 trackPivot = track.TrackedRide.meshGenerator.getTrackPivot(leaderPosition, trackNormal);
		Vector3 leaderNormal = track.getNormalPoint(frontAxisPosition);
		Vector3 leaderAxisPosition =  (trackPivot) - leaderAxisOffsetY * leaderNormal;
		
		// look at
		leader.LookAt(leaderAxisPosition, -leaderNormal);
	}

	/// <summary>
	/// Seat 0 is filled first, then any free seat.
	/// </summary>
	public override Seat getFreeSeat() {
		if (!seats[0].isOccupied) {
			return seats[0];
		}

		return seats.getFreeSeat();
	}
}
