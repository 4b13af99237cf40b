/*
 * Runs a ghost preview of a tracked ride's train. The train is flagged as an unsaved preview with
 * its own random state and drawn in the ghost material. It is restarted from the starting position
 * on derailing or on a second change of travel direction, and sent back out whenever it reaches a
 * station. While the game is paused it steps the train physics itself from unscaled time, and it
 * can show a live time and velocity tooltip plus a stats label when the ride's stats change.
 */
using System;
using Parkitect.UI;
using UnityEngine;

public class GhostTrainControl : MonoBehaviour
{
	private const int allowedDirectionChanges = 1;

	public Material ghostMaterial;

	private Train train;

	private int directionChanges;

	private float previousVelocity;

	private global::Parkitect.UI.WorldTooltip statsTooltip;

	private float accumulatedTime;

	private float totalTime;

	private Vector3 beforeLastResetWorldPosition;

	private void Awake()
	{
		train = GetComponent<Train>();
		train.dontSerialize = true;
		train.isPreview = true;
		train.setRandomGenerator(new RandomState());
		train.OnDerailed += onDerail;
		train.OnReachedStation += onReachedStation;
		TrackedRide trackedRide = train.track.TrackedRide;
		trackedRide.OnStatsForUIChanged.mainThreadEvent += showStatsLabel;
		global::Parkitect.UI.TrackedRideStatsLabel.reset();
	}

	private void showStatsLabel()
	{
		if (!global::Parkitect.UI.TrackedRideStatsLabel.openTrackedRideStatsLabelExists)
		{
			// Open tracks place the label where the train was at its last reset, closed tracks at
			// the train's current position.
			Vector3 position = beforeLastResetWorldPosition;
			if (train.track.isClosedTrack)
			{
				position = ((Component)train).transform.position;
			}
			global::Parkitect.UI.TrackedRideStatsLabel trackedRideStatsLabel = UnityEngine.Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.trackedRideStatsLabelGO);
			trackedRideStatsLabel.worldPosition = position;
			trackedRideStatsLabel.setTrackedRide(train.track.TrackedRide);
			trackedRideStatsLabel.floatAwaySlow();
		}
	}

	private void Start()
	{
		reset();
	}

	private void Update()
	{
		// Mathf.Sign returns 1 for zero, so stopping alone is not a change; the first reversal is
		// tolerated and the second resets the run. River rapids trains are never counted.
		if (Mathf.Sign(train.velocity) != Mathf.Sign(previousVelocity) && !(train is RiverRapidsTrain))
		{
			directionChanges++;
			if (directionChanges > allowedDirectionChanges)
			{
				reset();
			}
		}
		previousVelocity = train.velocity;
		if (statsTooltip != null && train.statsTracker != null)
		{
			string statsText = I18N.GetString("Time: {0}", TextUtility.formatTime(Mathf.FloorToInt(train.statsTracker.time)));
			statsText = statsText + "\n" + I18N.GetString("Velocity: {0}", TextUtility.formatVelocity(train.velocity, 2));
			statsTooltip.setData(train.cars[0].renderedWorldPosition + ((Component)train.cars[0]).transform.up * 0.5f, statsText);
		}
		// Only runs while time is frozen: unscaled time is split into fixed ticks. With a 0.02
		// fixed step and an interval of 2, each tick is 0.04, so 0.1 accumulated runs two ticks
		// and keeps 0.02.
		if (Time.timeScale == 0f)
		{
			accumulatedTime += Time.unscaledDeltaTime;
			totalTime += Time.unscaledDeltaTime;
			train.track.setTime(totalTime);
			float tickDuration = Time.fixedDeltaTime * train.track.TrackedRide.physicsFixedUpdateTicksInterval;
			while (accumulatedTime >= tickDuration)
			{
				accumulatedTime -= tickDuration;
				train.track.setLastPhysicsTickTime(totalTime);
				train.tick(tickDuration);
			}
		}
	}

	private void OnDestroy()
	{
		removeStatsTooltip();
		TrackedRide trackedRide = train.track.TrackedRide;
		trackedRide.OnStatsForUIChanged.mainThreadEvent -= showStatsLabel;
	}

	private void removeStatsTooltip()
	{
		if (statsTooltip != null)
		{
			UnityEngine.Object.Destroy(((Component)statsTooltip).gameObject);
		}
	}

	public void showStats(bool enabled)
	{
		removeStatsTooltip();
		if (enabled)
		{
			statsTooltip = UnityEngine.Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.worldTooltipGO);
			statsTooltip.showInstantly();
		}
	}

	protected int getTrainLength()
	{
		return Mathf.Min(train.track.TrackedRide.trainLength, train.track.calculateMaxTrainLength());
	}

	protected void onDerail()
	{
		reset();
	}

	protected void onReachedStation(Station station)
	{
		updateTrainLength();
		train.velocity = 0f;
		train.leaveStation(station.stationController);
	}

	private void reset()
	{
		// Captured before the train is moved back to the start, so the stats label can appear
		// where the previous run ended.
		beforeLastResetWorldPosition = train.cars[0].currentFrontWorldPosition;
		updateTrainLength();
		train.track.setTrainToStartingPosition(train);
		train.resetVelocity();
		directionChanges = 0;
		previousVelocity = 0f;
		train.setRestraintsClosed();
	}

	private void updateTrainLength()
	{
		// Runs after setTrainLength so the cars now on the train are all marked unsaved, stripped
		// of custom colors and given the ghost material.
		train.setTrainLength(getTrainLength());
		foreach (Car car in train.cars)
		{
			car.dontSerialize = true;
			UnityEngine.Object.Destroy(((Component)car).GetComponent<CustomColors>());
		}
		Utility.turnIntoMaterial(((Component)this).transform, ghostMaterial);
	}
}
