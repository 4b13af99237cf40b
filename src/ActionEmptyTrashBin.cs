/*
 * Queued action for a janitor emptying a bin: when both exist, the bin is emptied and an event is
 * raised, and a new trash bag is spawned at the janitor and its transport job is assigned to that
 * janitor.
 */
using UnityEngine;

public class ActionEmptyTrashBin : IQueuedAction
{
	public Janitor janitor;

	public TrashBin trashBin;

	public void trigger()
	{
		if (trashBin != null && janitor != null)
		{
			trashBin.empty();
			janitor.raiseTrashBinsEmptied();
			TrashBag trashBag = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<TrashBag>(Prefabs.TrashBag);
			trashBag.transform.position = janitor.currentPosition;
			trashBag.Initialize();
			trashBag.transportJob.assignTo(janitor);
		}
		janitor = null;
		trashBin = null;
	}

	public void set(Janitor janitor, TrashBin trashBin)
	{
		this.janitor = janitor;
		this.trashBin = trashBin;
	}
}
