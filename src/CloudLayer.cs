/*
 * Scatters randomly chosen cloud prefabs over a sizeX by sizeZ area under this transform, then
 * slides them along x to uncover the map. Start fills the clouds list, which both reveal
 * coroutines read, so they must run after Start; with an empty list they end after one frame.
 * animateReveal moves every cloud by moveDistance in world space. animateReveal2 moves only clouds
 * whose local start x is at most moveDistance, by half that distance while shrinking them to zero,
 * and plays a movement sound.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CloudLayer : MonoBehaviour {
	public GameObject[] cloudGOs;
	public int sizeX;
	public int sizeZ;

	private List<GameObject> clouds = new List<GameObject>();

	private void Start() {
		// Integer division: a 5 by 3 area gives 15 / 2 = 7 clouds.
		int cloudsCount = sizeX * sizeZ / 2;
		for (int i = 0; i < cloudsCount; i++) {
			GameObject cloud = Instantiate(cloudGOs[Random.Range(0, cloudGOs.Length)], transform);
			cloud.transform.forward = -Vector3.right;
			cloud.transform.localScale = Vector3.one * Random.Range(1f, 1.5f);
			// x spans 0..sizeX, height 0..0.5, and z is centred on the transform.
			cloud.transform.localPosition = new Vector3(Random.Range(0f, sizeX), Random.Range(0f, 0.5f), Random.Range(-sizeZ / 2f, sizeZ / 2f));
			clouds.Add(cloud);
		}
	}

	public IEnumerator animateReveal(float moveDistance) {
		float[] cloudMoveTimeOffset = new float[clouds.Count];
		float[] cloudMoveStartPosition = new float[clouds.Count];
		for (int i = 0; i < cloudMoveTimeOffset.Length; i++) {
			// A negative start offset delays each cloud, and Clamp01 holds it at its start until
			// the offset passes 0. Time advances at half speed, so the delay is up to 0.5 s and
			// the move itself takes 2 s.
			cloudMoveTimeOffset[i] = -Random.Range(0f, 0.25f);
			cloudMoveStartPosition[i] = clouds[i].transform.position.x;
		}

		bool finished = false;
		while (!finished) {
			finished = true;
			for (int i = 0; i < clouds.Count; i++) {
				// Unscaled time keeps the reveal running even when timeScale is 0.
				cloudMoveTimeOffset[i] += Time.unscaledDeltaTime / 2;
				Vector3 position = clouds[i].transform.position;
				position.x = Mathfx.Hermite(cloudMoveStartPosition[i], cloudMoveStartPosition[i] + moveDistance, Mathf.Clamp01(cloudMoveTimeOffset[i]));
				clouds[i].transform.position = position;
				if (cloudMoveTimeOffset[i] < 1f) {
					finished = false;
				}
			}

			yield return null;
		}
	}

	public IEnumerator animateReveal2(float moveDistance) {
		float[] cloudMoveTimeOffset = new float[clouds.Count];
		float[] cloudMoveStartPosition = new float[clouds.Count];
		Vector3[] cloudStartScale = new Vector3[clouds.Count];
		for (int i = 0; i < cloudMoveTimeOffset.Length; i++) {
			cloudMoveTimeOffset[i] = -Random.Range(0f, 0.25f);
			cloudMoveStartPosition[i] = clouds[i].transform.localPosition.x;
			cloudStartScale[i] = clouds[i].transform.localScale;
		}

		ScriptableSingleton<SoundAssetManager>.Instance.campaignCloudMovement.play2D(-1f);

		bool finished = false;
		bool movedAnyClouds = false;
		while (!finished) {
			finished = true;
			for (int i = 0; i < clouds.Count; i++) {
				// Clouds starting beyond the revealed distance never move or shrink.
				if (cloudMoveStartPosition[i] > moveDistance) {
					continue;
				}

				// Capping at 1 lets every moved cloud reach its end state so the loop can finish.
				cloudMoveTimeOffset[i] = Mathf.Min(cloudMoveTimeOffset[i] + Time.unscaledDeltaTime / 2, 1f);
				if (cloudMoveTimeOffset[i] < 0f) {
					finished = false;
					continue;
				}

				clouds[i].transform.localScale = Vector3.Lerp(cloudStartScale[i], Vector3.zero, Mathfx.Hermite(0f, 1f, cloudMoveTimeOffset[i]));

				Vector3 position = clouds[i].transform.localPosition;
				position.x = Mathfx.Hermite(cloudMoveStartPosition[i], cloudMoveStartPosition[i] + moveDistance / 2, cloudMoveTimeOffset[i]);
				clouds[i].transform.localPosition = position;
				movedAnyClouds = true;

				if (cloudMoveTimeOffset[i] < 1f) {
					finished = false;
				}
			}

			yield return null;
		}

		// If no cloud was in range, a one-second real-time pause still gives the caller a delay.
		if (!movedAnyClouds) {
			yield return new WaitForSecondsRealtime(1f);
		}
	}
}
