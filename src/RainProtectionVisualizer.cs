/*
 * Colours park objects by rain protection, from grey for none to green for full. Paths show
 * covered or not covered, while flat rides, track segments and tracked ride cars show a blended
 * value. Two coroutines keep the colours current: a full sweep over all serialized objects every
 * 1.5 s of real time, and a queue of tiles whose cover height changed, reported by the visibility
 * grid event. The update helpers return true only when an object already had this visualizer's
 * material. The loops yield a frame only then, so first-time setup runs in one go while
 * re-colouring spreads over frames.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

public class RainProtectionVisualizer : StatVisualizer
{
	protected override void initialize()
	{
		this.visualizerTag = "RainProtectionVis";
		// The queue consumer is started here. The periodic sweep is the update coroutine.
		base.StartCoroutine(this.updateFromQueue());
		this.legend.addEntry(this.unprotectedColor, I18N.GetString("No rain protection"), null);
		this.legend.addEntry(this.protectedColor, I18N.GetString("Rain protection"), null);
	}

	private void Awake()
	{
		this.colorID = Shader.PropertyToID("_Color");
		this.materialPropertyBlock = new MaterialPropertyBlock();
		// Subscribed for the visualizer's lifetime and removed in onDestroy.
		GameController.Instance.park.visibilityGrid.solidCoverHeightChanged += this.onSolidCoverHeightChanged;
	}

	protected override void onDestroy()
	{
		GameController.Instance.park.visibilityGrid.solidCoverHeightChanged -= this.onSolidCoverHeightChanged;
		// Removes this visualizer's material from paths, flat rides and tracked rides.
		foreach (SerializedMonoBehaviour serializedMonoBehaviour in GameController.Instance.getSerializedObjects())
		{
			if (serializedMonoBehaviour is Path || serializedMonoBehaviour is FlatRide || serializedMonoBehaviour is TrackedRide)
			{
				Utility.destroyMaterialManager(serializedMonoBehaviour.transform, this.visualizerTag, true);
			}
		}
	}

	private void Update()
	{
		this.legend.showUpdatingIndicator(GameController.Instance.park.visibilityGrid.state != VisibilityGrid.UpdateState.UpdatingGrid);
	}

	private IEnumerator updateFromQueue()
	{
		for (;;)
		{
			IntVector2 queuedTile;
			// At most one queued tile is handled per frame. Each Path block in that tile is
			// re-coloured.
			if (this.updateQueue.TryDequeue(out queuedTile))
			{
				foreach (Block block in GameController.Instance.park.blockRegistry.getObjects(queuedTile.x, queuedTile.y))
				{
					Path path = block as Path;
					if (path != null)
					{
						if (this.updateVisualizationFor(path))
						{
							yield return null;
						}
					}
				}
			}
			yield return null;
		}
	}

	public override IEnumerator update()
	{
		for (;;)
		{
			List<SerializedMonoBehaviour> allObjects = GameController.Instance.getSerializedObjects();
			for (int i = 0; i < allObjects.Count; i++)
			{
				if (allObjects[i] is Path)
				{
					Path path = allObjects[i] as Path;
					if (this.updateVisualizationFor(path))
					{
						yield return null;
					}
				}
				else
				{
					if (allObjects[i] is FlatRide)
					{
						FlatRide flatRide = allObjects[i] as FlatRide;
						if (this.updateVisualizationFor(flatRide))
						{
							yield return null;
						}
					}
					else
					{
						if (allObjects[i] is TrackedRide)
						{
							TrackedRide trackedRide = allObjects[i] as TrackedRide;
							if (this.updateVisualizationFor(trackedRide))
							{
								yield return null;
							}
						}
						else
						{
							if (allObjects[i] is TrackSegment4)
							{
								TrackSegment4 trackSegment = allObjects[i] as TrackSegment4;
								if (this.updateVisualizationFor(trackSegment))
								{
									yield return null;
								}
							}
						}
					}
				}
			}
			// Real-time wait, so the sweep keeps its pace while the game is paused or sped up.
			yield return new WaitForSecondsRealtime(1.5f);
		}
	}

	private void onSolidCoverHeightChanged(int tileX, int tileZ)
	{
		// A ConcurrentQueue holds the tiles, so the event can add to it while the coroutine takes
		// from it.
		this.updateQueue.Enqueue(new IntVector2(tileX, tileZ));
	}

	private bool updateVisualizationFor(Path path)
	{
		bool result;
		// Paths outside the park are skipped and do not cause a yield.
		if (!path.belongsToPark())
		{
			result = false;
		}
		else
		{
			bool alreadyApplied = Utility.isMaterialManagerApplied(path.transform, this.visualizerTag);
			// Paths are all-or-nothing: a 1 or 0 lerp factor gives exactly one of the two colours.
			this.materialPropertyBlock.SetColor(this.colorID, Color.Lerp(this.unprotectedColor, this.protectedColor, (float)(path.isDirectlyCovered() ? 1 : 0)));
			GameObject tile = path.tile;
			if (tile != null)
			{
				Utility.attachMaterialManager(tile.transform, this.visualizerTag, this.material, new MaterialPropertyBlock[]
				{
					this.materialPropertyBlock
				}, true);
			}
			GameObject platform = path.platform;
			if (platform != null)
			{
				Utility.attachMaterialManagerRecursive(platform.transform, this.visualizerTag, this.material, new MaterialPropertyBlock[]
				{
					this.materialPropertyBlock
				}, false);
			}
			// Reports the state from before this call, so a path coloured for the first time does
			// not make the caller yield.
			result = alreadyApplied;
		}
		return result;
	}

	private bool updateVisualizationFor(FlatRide flatRide)
	{
		bool result = Utility.isMaterialManagerApplied(flatRide.transform, this.visualizerTag);
		this.materialPropertyBlock.SetColor(this.colorID, Color.Lerp(this.unprotectedColor, this.protectedColor, flatRide.getRainProtection()));
		Utility.attachMaterialManagerRecursive(flatRide.transform, this.visualizerTag, this.material, new MaterialPropertyBlock[]
		{
			this.materialPropertyBlock
		}, true);
		return result;
	}

	private bool updateVisualizationFor(TrackSegment4 trackSegment)
	{
		bool result = Utility.isMaterialManagerApplied(trackSegment.transform, this.visualizerTag);
		this.materialPropertyBlock.SetColor(this.colorID, Color.Lerp(this.unprotectedColor, this.protectedColor, trackSegment.getRainProtection()));
		Utility.attachMaterialManagerRecursive(trackSegment.transform, this.visualizerTag, this.material, new MaterialPropertyBlock[]
		{
			this.materialPropertyBlock
		}, true);
		return result;
	}

	private bool updateVisualizationFor(TrackedRide trackedRide)
	{
		bool anyAlreadyApplied = false;
		// The whole ride gets a single protection value from its vehicle instantiator, applied to
		// every car of every train.
		float rainProtection = trackedRide.getVehicleInstantiator().rainProtection;
		this.materialPropertyBlock.SetColor(this.colorID, Color.Lerp(this.unprotectedColor, this.protectedColor, rainProtection));
		foreach (Train train in trackedRide.Track.trains)
		{
			foreach (Car car in train.cars)
			{
				// True when any car was already coloured, so a ride with a mix of coloured and new
				// cars still yields.
				anyAlreadyApplied |= Utility.isMaterialManagerApplied(car.transform, this.visualizerTag);
				Utility.attachMaterialManagerRecursive(car.transform, this.visualizerTag, this.material, new MaterialPropertyBlock[]
				{
					this.materialPropertyBlock
				}, true);
			}
		}
		return anyAlreadyApplied;
	}

	private readonly Color unprotectedColor = new Color(0.6f, 0.6f, 0.6f);

	private readonly Color protectedColor = new Color(0.2f, 0.6f, 0.2f);

	/// <summary>
	/// Tiles reported by the cover-height event, waiting for updateFromQueue.
	/// </summary>
	private readonly ConcurrentQueue<IntVector2> updateQueue = new ConcurrentQueue<IntVector2>();

	/// <summary>
	/// Reused for every object. The colour is set just before each attach call.
	/// </summary>
	private MaterialPropertyBlock materialPropertyBlock;

	private int colorID;
}
