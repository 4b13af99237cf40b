/*
 * Start lights for a go-kart station. It counts up through the lights while the station waits on
 * the display and reports ready once the count passes the last two lights. In the running state,
 * after 7 seconds it resets the lights to the waiting pattern as soon as any train has done the
 * required laps. The counters live in the station's serialized display state, so they persist with
 * the station. It also follows ride state changes, switching all lights off when the ride is
 * closed.
 */
using UnityEngine;

public class StationStateDisplayGoKarts : StationStateDisplay
{
	private TrackedRide trackedRide;

	[SerializeField]
	private MeshRenderer[] lights;

	private MaterialPropertyBlock materialPropertyBlock;

	private int lightDimmingID;

	private StationStateDisplayStateGoKarts stationState;

	public override void Initialize()
	{
		base.Initialize();
		trackedRide = stationController.getAttraction() as TrackedRide;
		trackedRide.OnStateChanged.mainThreadEvent += onRideStateChanged;
		materialPropertyBlock = new MaterialPropertyBlock();
		lightDimmingID = Shader.PropertyToID("_LightDimming");
		// Restores the pattern for the current state: while running, the first lights are off and
		// the last two are on; otherwise the first lights are on and the rest off.
		if (stationController.getState() == StationController.State.ACTIVE)
		{
			setLightsOn(0, 3, isOn: false);
			setLightsOn(lights.Length - 2, lights.Length, isOn: true);
		}
		else
		{
			setLightsOn(0, 2, isOn: true);
			setLightsOn(3, lights.Length, isOn: false);
		}
		// Reuses a display state restored with the station, creating one only when none exists.
		if (stationController.stationStateDisplayState == null)
		{
			stationController.stationStateDisplayState = new StationStateDisplayStateGoKarts();
		}
		stationState = (StationStateDisplayStateGoKarts)stationController.stationStateDisplayState;
	}

	private void OnDestroy()
	{
		if (!GameController.Instance.isQuittingGame && trackedRide != null)
		{
			trackedRide.OnStateChanged.mainThreadEvent -= onRideStateChanged;
		}
	}

	private void onRideStateChanged(Attraction.State previousState)
	{
		if (trackedRide.state == Attraction.State.CLOSED)
		{
			setLightsOn(0, lights.Length, isOn: false);
			return;
		}
		setLightsOn(0, 2, isOn: true);
		setLightsOn(3, lights.Length, isOn: false);
	}

	public override bool isReady()
	{
		// Example: 5 lights make the display ready once countdown exceeds 3 seconds.
		return stationState.countdown > (float)(lights.Length - 2);
	}

	public override void tick()
	{
		if (stationController.getState() == StationController.State.WAITING_FOR_STATE_DISPLAY)
		{
			stationState.countdown += Time.deltaTime;
			stationState.runningSince = 0f;
			// Example with 5 lights and countdown 1.4: lights 0 and 1 are on and lights 2 to 4 are
			// off.
			if (stationState.countdown < (float)(lights.Length - 2))
			{
				setLightsOn(0, (int)stationState.countdown, isOn: true);
				setLightsOn((int)(stationState.countdown + 1f), lights.Length, isOn: false);
			}
			else
			{
				setLightsOn(0, 3, isOn: false);
				setLightsOn(lights.Length - 2, lights.Length, isOn: true);
			}
		}
		else if (stationController.getState() == StationController.State.ACTIVE)
		{
			stationState.countdown = 0f;
			stationState.runningSince += Time.deltaTime;
			// Waits 7 seconds before checking, so lap counts left from the start are not mistaken
			// for a finish.
			if (stationState.runningSince > 7f)
			{
				for (int i = 0; i < trackedRide.Track.trains.Count; i++)
				{
					if (trackedRide.Track.trains[i].lap >= trackedRide.laps)
					{
						setLightsOn(0, 2, isOn: true);
						setLightsOn(3, lights.Length, isOn: false);
						break;
					}
				}
			}
		}
	}

	private void setLightsOn(int startIndex, int endIndex, bool isOn)
	{
		// The end index is inclusive and is clipped to the array length.
		for (int i = startIndex; i <= endIndex && i < lights.Length; i++)
		{
			setBrightness(lights[i], isOn ? 1f : 0f);
		}
	}

	private void setBrightness(MeshRenderer light, float brightness)
	{
		light.GetPropertyBlock(materialPropertyBlock);
		// The shader property dims a light, so full brightness writes 0.
		materialPropertyBlock.SetFloat(lightDimmingID, 1f - brightness);
		light.SetPropertyBlock(materialPropertyBlock);
	}
}
