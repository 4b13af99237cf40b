/*
 * Keeps enough scream sounds playing to cover the number of riders who should be screaming. Each
 * update first drops sounds that have finished and pushes their instances onto a reuse stack,
 * subtracting their head count. Then, once a random cooldown has run out, it starts a new sound
 * while people exceeds the covered count. Four or more uncovered people get a group scream
 * counting as four; fewer get a single scream counting as one. The volume given to setVolume is
 * applied to each new sound and pushed to those already playing.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScreamController
{
	private class ScreamInstance
	{
		public int peopleCount;

		public MHandle handle;
	}

	/// <summary>
	/// Sounds whose peopleCount is currently included in screamingPeople; finished ones move to the
	/// inactive stack for reuse.
	/// </summary>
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
		// Walks backwards so RemoveAt does not skip the element that slides into the freed index.
		for (int i = screamInstances.Count - 1; i >= 0; i--)
		{
			ScreamInstance screamInstance = screamInstances[i];
			// A null handle, which playFlat can return, is treated as finished, so the instance is
			// released on the next update.
			if (screamInstance.handle == null || !screamInstance.handle.HasInstance)
			{
				screamInstances.RemoveAt(i);
				screamInstancesInactive.Push(screamInstance);
				screamingPeople -= screamInstance.peopleCount;
			}
		}
		screamCooldown -= deltaTime;
		// Example: people 10 with two group screams playing (8 covered) leaves 2 uncovered, so a
		// single scream is started.
		int uncoveredPeople = people - screamingPeople;
		if (screamCooldown < 0f && shouldBeScreaming && uncoveredPeople > 0)
		{
			ScreamInstance newScreamInstance;
			if (screamInstancesInactive.Count > 0)
			{
				newScreamInstance = screamInstancesInactive.Pop();
			}
			else
			{
				newScreamInstance = new ScreamInstance();
			}
			if (uncoveredPeople >= 4)
			{
				newScreamInstance.handle = ScriptableSingleton<SoundAssetManager>.Instance.personRideScreamGroup.playFlat(transform, false);
				newScreamInstance.peopleCount = 4;
			}
			else
			{
				newScreamInstance.handle = ScriptableSingleton<SoundAssetManager>.Instance.personRideScream.playFlat(transform, false);
				newScreamInstance.peopleCount = 1;
			}
			if (newScreamInstance.handle != null)
			{
				newScreamInstance.handle.SetVolume(volume);
			}
			screamInstances.Add(newScreamInstance);
			screamingPeople += newScreamInstance.peopleCount;
			// Staggers new screams between 0.25 and 1.5 seconds apart so they do not all start in
			// the same frame.
			screamCooldown = Random.Range(0.25f, 1.5f);
		}
	}

	public void setVolume(float volume)
	{
		// Only walks the playing sounds when the value actually changes.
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
