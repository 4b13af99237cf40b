/*
 * Tutorial step that spawns a one-tile junior coaster with a single station segment at a given
 * tile. It then waits for the track builder window to open. The step subscribes to window-opened
 * events in onStart and unsubscribes in onFinish. The spawned coaster stays in place after the
 * step ends.
 */
using Parkitect.UI;
using UnityEngine;

namespace Parkitect.Tutorial;

public class StepBuildCoaster : TutorialStep
{
	private Vector3 position;

	/// <summary>
	/// Vector3.left gives the station's heading. With Unity's LookRotation, local x then maps to
	/// world +z.
	/// </summary>
	private Vector3 forward = Vector3.left;

	private bool hasOpenedTrackBuilderWindow;

	public StepBuildCoaster(int x, float y, int z)
	{
		position = new Vector3(x, y, z);
	}

	public override void onStart()
	{
		base.onStart();
		InternalEventManager.Instance.OnWindowOpened += onWindowOpened;
		// The stored position is a tile corner. The half-tile offset centers the ride and the
		// station on that tile.
		Vector3 tileCenter = position + new Vector3(0.5f, 0f, 0.5f);
		TrackedRide trackedRide = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<TrackedRide>(Prefabs.JuniorCoaster);
		trackedRide.transform.position = tileCenter;
		Track4 track = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<Track4>(Prefabs.Track);
		// The ride gets its track before either Initialize call.
		trackedRide.Track = track;
		trackedRide.Initialize();
		track.Initialize();
		// The segment receives its curve and is added to the track at index 0 before its own
		// Initialize runs.
		TrackSegment4 segment = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<TrackSegment4>(Prefabs.Station);
		CubicBezier cubicBezier = new CubicBezier();
		// The four control points sit evenly on one line, at -0.5, -0.25, 0.25 and 0.5 along the
		// rotated x axis, which makes a straight one-tile curve. For example, position (10, 3, 20)
		// gives a center of (10.5, 3, 20.5), p0 = (10.5, 3, 20) and p3 = (10.5, 3, 21).
		cubicBezier.p0 = tileCenter + Quaternion.LookRotation(forward) * new Vector3(-0.5f, 0f, 0f);
		cubicBezier.p1 = tileCenter + Quaternion.LookRotation(forward) * new Vector3(-0.25f, 0f, 0f);
		cubicBezier.p2 = tileCenter + Quaternion.LookRotation(forward) * new Vector3(0.25f, 0f, 0f);
		cubicBezier.p3 = tileCenter + Quaternion.LookRotation(forward) * new Vector3(0.5f, 0f, 0f);
		segment.addCurve(cubicBezier);
		track.addSegment(segment, 0);
		segment.Initialize();
	}

	public override void onFinish()
	{
		base.onFinish();
		InternalEventManager.Instance.OnWindowOpened -= onWindowOpened;
	}

	private void onWindowOpened(UIWindowFrame windowFrame)
	{
		Debug.Log(windowFrame.windowSettings.uniqueTagString);
		// Only an exact tag match counts. The flag is never reset, so once the window has opened
		// while the step is active, it stays satisfied.
		if (windowFrame.windowSettings.uniqueTagString == "TrackBuilder")
		{
			hasOpenedTrackBuilderWindow = true;
		}
	}

	public override bool isFinished()
	{
		return base.isFinished() && hasOpenedTrackBuilderWindow;
	}
}
