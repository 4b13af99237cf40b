using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Starts scream sounds for riders while shouldBeScreaming is set, each sound standing for one or
/// four people, until all of people are covered.
/// </summary>
public class ScreamController
{
	private class ScreamInstance
	{
		public int peopleCount;

		public MHandle handle;
	}

	private List<ScreamInstance> screamInstances = new List<ScreamInstance>();

	private Stack<ScreamInstance> screamInstancesInactive = new Stack<ScreamInstance>();

	private float volume = 1f;

	public int people;

	public bool shouldBeScreaming;

	public Transform transform;

	private int screamingPeople;

	private float screamCooldown;

	public void update(float deltaTime)
	{
		// Walks backwards so RemoveAt does not skip entries; finished sounds go back to the pool
		// and free their people.
		for (int num = screamInstances.Count - 1; num >= 0; num--)
		{
			ScreamInstance screamInstance = screamInstances[num];
			if (screamInstance.handle == null || !screamInstance.handle.HasInstance)
			{
				screamInstances.RemoveAt(num);
				screamInstancesInactive.Push(screamInstance);
				screamingPeople -= screamInstance.peopleCount;
			}
		}
		screamCooldown -= deltaTime;
		// Riders not yet covered by a playing sound; stays at zero or below while enough sounds
		// play.
		int num2 = people - screamingPeople;
		if (screamCooldown < 0f && shouldBeScreaming && num2 > 0)
		{
			ScreamInstance screamInstance2;
			if (screamInstancesInactive.Count > 0)
			{
				screamInstance2 = screamInstancesInactive.Pop();
			}
			else
			{
				screamInstance2 = new ScreamInstance();
			}
			// Four or more uncovered riders get one group scream counted as four, so a full car of
			// 8 needs only two sounds.
			if (num2 >= 4)
			{
				screamInstance2.handle = ScriptableSingleton<SoundAssetManager>.Instance.personRideScreamGroup.playFlat(transform, false);
				screamInstance2.peopleCount = 4;
			}
			else
			{
				screamInstance2.handle = ScriptableSingleton<SoundAssetManager>.Instance.personRideScream.playFlat(transform, false);
				screamInstance2.peopleCount = 1;
			}
			if (screamInstance2.handle != null)
			{
				screamInstance2.handle.SetVolume(volume);
			}
			screamInstances.Add(screamInstance2);
			screamingPeople += screamInstance2.peopleCount;
			// Random gap between new screams so they do not all start in the same tick.
			screamCooldown = Random.Range(0.25f, 1.5f);
		}
	}

	public void setVolume(float volume)
	{
		// Only touches the playing handles when the volume actually changes.
		if (this.volume != volume)
		{
			this.volume = volume;
			for (int i = 0; i < screamInstances.Count; i++)
			{
				if (screamInstances[i].handle != null)
				{
					screamInstances[i].handle.SetVolume(volume);
				}
			}
		}
	}
}
