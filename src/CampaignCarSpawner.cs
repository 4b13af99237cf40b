using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Spawns a random car from carGOs every 1 to 10 s, moves it along this transform's forward, and
/// destroys it past maxDistance. carGOs must not be empty, and each prefab needs an AudioTrigger.
/// </summary>
public class CampaignCarSpawner : MonoBehaviour {

	public GameObject[] carGOs;

	private float spawnCountdown;
	public float maxDistance;

	public void Start () {
		resetCountdown();
	}

	private void Update () {
		//update car positions and check for end of travel distance
		for (int i = carInstances.Count - 1; i >= 0; i--) {
			CarInstance carInstance = carInstances[i];
			//divide by 3, because the car objects are 3 times their original size
			//multiple by transform.localScale.x to scale the movement according to the scenario scaling
			float movement = carInstance.velocity * (1.0f/3) * Time.deltaTime * transform.localScale.x;
			carInstance.distance += movement;
			carInstance.car.transform.position += transform.forward * movement;


			if (carInstance.distance > maxDistance) {
				Destroy(carInstance.car);
				carInstances.RemoveAt(i);
			}
		}

		//countdown
		spawnCountdown -= Time.deltaTime;
		if (spawnCountdown < 0) {
			resetCountdown();

			CarInstance carInstance = new CarInstance();
			carInstance.car = Instantiate<GameObject>(carGOs[Random.Range(0, carGOs.Length)]);
			carInstance.car.transform.parent = transform;
			carInstance.car.transform.localScale = Vector3.one;
			carInstance.car.transform.position = transform.position;
			carInstance.car.transform.forward = transform.forward;
			// 80 km/h is about 22.2 m/s.
			carInstance.velocity = 80 / 3.6f;
			carInstance.car.GetComponent<AudioTrigger>().volume = 0.3f;
			carInstances.Add(carInstance);

		}
	}

	private void resetCountdown () {
		// The float overload gives any value from 1 to 10.
		spawnCountdown = Random.Range(1, 10.0f);
	}

	class CarInstance {
		public GameObject car;
		public float velocity;
		public float distance;
	}

	private List<CarInstance> carInstances = new List<CarInstance>();
}
