/*
 * Keeps bird flocks alive over the park. Start spawns a random number of flocks (none on the moon)
 * and subscribes to month changes. When the month change swaps the bird set, every flock is sent
 * toward z -50. As each flock is destroyed in Flock.generateNewTarget, onFlockDespawned replaces
 * it with a flock of the current types that enters from z -50 and heads to a random point in the
 * park.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class BirdFlockSpawner : MonoBehaviour
{
	[Serializable]
	public struct BirdType
	{
		public Bird birdGO;
		[Range(0f,1f)]
		public float spawnProbability;
	}

	public int minBirdsPerFlock = 2;
	public int maxBirdsPerFlock = 6;
	public BirdType[] summerBirds;
	public BirdType[] winterBirds;

	private BirdType[] currentBirdTypes;

	private Park park;

	private List<Flock> flocks = new List<Flock>();

	private void Awake()
	{
		currentBirdTypes = getCurrentBirdTypes();
	}

	private void Start()
	{
		this.park = GameController.Instance.park;

		// prevent moon from loading birds
		if (!park.isMoon)
		{
			spawnFlocks();
			EventManager.Instance.OnMonthChanged += onMonthChanged;
		}
	}

	public void spawnFlocks()
	{
		// flocks are already spawned
		if (flocks.Count > 0)
			return;
		
		// max number of total flocks
		int maxFlocks = Mathf.Min(50,Mathf.Max(1,Mathf.RoundToInt(Mathf.Sqrt(park.xSize*park.zSize))/100*5));
		// The int overload excludes the maximum, so this picks maxFlocks/4 to maxFlocks-1; a
		// maxFlocks of 1 spawns no flocks.
		int adjustedFlockCount = UnityEngine.Random.Range(maxFlocks/4, maxFlocks);

		for (int i = 0; i < adjustedFlockCount; i++)
		{
			Vector3 flockPosition = new Vector3(Random.Range(0,park.xSize),15,Random.Range(0,park.zSize));

			spawnFlock(currentBirdTypes,flockPosition);
		}
	}

	public void despawnFlocks()
	{
		foreach (Flock flock in flocks)
		{
			// Unsubscribing first keeps the flock from being replaced. With the despawn flag set,
			// generateNewTarget then destroys the birds at once.
			flock.OnDespawned -= onFlockDespawned;
			flock.despawn(Vector3.zero);
			flock.generateNewTarget();
		}
		flocks.Clear();
	}

	private void OnDestroy()
	{
		if (GameController.Instance.isQuittingGame)
			return;
		
		EventManager.Instance.OnMonthChanged -= onMonthChanged;
	}

	private void onMonthChanged()
	{
		var birdTypes = getCurrentBirdTypes();
		// Compares array references, so only a switch between the summer and winter arrays
		// triggers a migration.
		if (birdTypes != currentBirdTypes)
		{
			currentBirdTypes = birdTypes;
			
			foreach (Flock flock in flocks)
			{
				flock.despawn(new Vector3(Random.Range(0,park.xSize),15,-50));
			}
		}
	}

	private void onFlockDespawned(Flock flock)
	{
		// Only flocks still tracked are replaced, one for one.
		if (flocks.Remove(flock))
		{
			Vector3 spawnPosition = new Vector3(Random.Range(0,park.xSize),15,-50);

			Flock newFlock = spawnFlock(currentBirdTypes,spawnPosition);
			newFlock.target = new Vector3(Random.Range(0,park.xSize),15,Random.Range(0,park.zSize));
		}
	}

	private BirdType[] getCurrentBirdTypes()
	{
		if (DateTime.Now.Month == 10 && DateTime.Now.Day == 31)
			return winterBirds;
		
		Calendar.Season season = Calendar.getSeason();

		if (season == Calendar.Season.AUTUMN || season == Calendar.Season.WINTER)
			return winterBirds;
		
		return summerBirds;
	}

	private Flock spawnFlock(BirdType[] birdTypes, Vector3 flockOrigin)
	{
		// Weighted pick: weights 0.5 and 0.3 give a total of 0.8, and a rand of 0.6 passes the
		// first cumulative 0.5 and stops at 0.8 on the second type.
		float totalProbability = 0f;
		foreach (BirdType birdType in birdTypes)
			totalProbability += birdType.spawnProbability;

		Flock flock = new Flock();

		flock.target = flockOrigin;

		int birdsToSpawn = UnityEngine.Random.Range(minBirdsPerFlock,maxBirdsPerFlock+1);
		flock.birds = new Bird[birdsToSpawn];

		for (int i = 0; i < birdsToSpawn; i++)
		{
			Bird bird = null;

			// randomly pick a birb
			float rand = Random.Range(0f,totalProbability);
				
			float cumulative = 0f;
				
			foreach (BirdType type in birdTypes)
			{
				cumulative += type.spawnProbability;
				if (cumulative >= rand)
				{
					bird = type.birdGO;
					break;
				}
			}
				
			Bird birdGO = GameObject.Instantiate(bird);
			birdGO.flock = flock;
			birdGO.transform.position = flockOrigin;

			flock.birds[i] = birdGO;
		}

		flock.OnDespawned += onFlockDespawned;

		flocks.Add(flock);

		return flock;
	}
}
