/*
 * Base for a station-side display that the StationController ticks each frame and polls through
 * isReady while in WAITING_FOR_STATE_DISPLAY. Initialize binds every child bounding volume to the
 * station's attraction and registers it.
 */
using UnityEngine;

public abstract class StationStateDisplay : MonoBehaviour
{
	public StationController stationController;

	protected bool isDeserialized { get; private set; }

	public virtual void Initialize()
	{
		BoundingVolume[] componentsInChildren = GetComponentsInChildren<BoundingVolume>();
		foreach (BoundingVolume obj in componentsInChildren)
		{
			obj.setSerializedMonoBehaviour(stationController.getAttraction());
			obj.registerBoundingVolume();
		}
	}

	public virtual void tick()
	{
	}

	public abstract bool isReady();
}
