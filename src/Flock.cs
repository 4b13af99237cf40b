/*
 * Holds the state that a group of Bird objects share: the target they steer toward, whether they
 * are flying or landing, and a pending despawn. despawn only redirects the target and sets a flag.
 * The birds are destroyed and OnDespawned is raised the next time generateNewTarget runs.
 */
using System;
using UnityEngine;

public class Flock
{
	public delegate void OnDespawnedHandler(Flock flock);

	public enum State
	{
		FLYING,
		LANDING,
	}

	public State state;
	public Vector3 target;
	public Bird[] birds;
	public const float minFlightHeight = 10f;
	public const float maxFlightHeight = 15f;

	public event OnDespawnedHandler OnDespawned;
	
	private bool shouldDespawn = false;

	public void generateNewTarget()
	{
		if (shouldDespawn)
		{
			foreach (Bird bird in birds)
				GameObject.Destroy(bird.gameObject);

			if (OnDespawned != null)
				OnDespawned(this);
			return;
		}
		
		// Jitters the target by up to ±4 horizontally and ±2 vertically, then keeps it 10 to 15
		// units above the highest point of the terrain under it.
		target += new Vector3(UnityEngine.Random.Range(-4f, 4f), UnityEngine.Random.Range(-2f, 2f), UnityEngine.Random.Range(-4f, 4f));

		target = GameController.Instance.park.clampToValidPosition(target);

		LandPatch landPatch = GameController.Instance.park.getTerrain(target);
		if (landPatch != null)
		{
			float terrainHeight = landPatch.getHighestHeight();
			target.y = Mathf.Clamp(target.y,terrainHeight+minFlightHeight,terrainHeight+maxFlightHeight);
		}
	}

	public void despawn(Vector3 despawnPosition)
	{
		target = despawnPosition;
		shouldDespawn = true;
	}
}
