/*
 * Test component that starts and stops its particle system from two buttons and also,
 * independently each frame, with a 1 in 100 chance for each.
 */
using UnityEngine;

public class TestParticleTrigger : MonoBehaviour
{
	private ParticleSystem particles;

	private void Start()
	{
		particles = GetComponent<ParticleSystem>();
	}

	private void OnGUI()
	{
		if (GUILayout.Button("ON"))
		{
			particles.Play();
		}
		else if (GUILayout.Button("OFF"))
		{
			particles.Stop();
		}
	}

	private void Update()
	{
		if (Random.Range(0, 100) == 0)
		{
			particles.Play();
		}
		if (Random.Range(0, 100) == 0)
		{
			particles.Stop();
		}
	}
}
