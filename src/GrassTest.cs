/*
 * Fills one child object with an 80 by 80 grid of grass prefab copies, spaced 0.125 units apart,
 * jittered by up to 0.1 and slightly turned, then static-batches everything under this object.
 */
using UnityEngine;

public class GrassTest : MonoBehaviour
{
	public GameObject[] grasses2GO;
	public Material grassMaterial;
	// Use this for initialization
	void Start ()
	{
		for (int k = 0; k < 1; k++)
		{
			for (int l = 0; l < 1; l++)
			{
				GameObject root = new GameObject("grass");
				root.AddComponent<MeshFilter>();
				root.AddComponent<MeshRenderer>();
				root.transform.parent = this.transform;
				root.transform.localPosition = new Vector3(k, 0, l);

				for (int i = 0; i < 80; i++)
				{
					for (int j = 0; j < 80; j++)
					{
						// With ints, Random.Range excludes its maximum, so index 1 is picked for
						// every copy.
						GameObject test = (GameObject) GameObject.Instantiate(grasses2GO[Random.Range(1, 2)]);
						test.transform.position = new Vector3(i / 8f + (Random.value / 10), 0, j / 8f + (Random.value / 10));
						test.transform.Rotate(Vector3.up, Random.Range(-5, 5));
						test.transform.parent = root.transform;
					}
				}
			}
		}

		StaticBatchingUtility.Combine(this.gameObject);
	}
}
