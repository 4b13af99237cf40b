/*
 * Switches a submarine between its surfaced and submerged looks. While visible, each tick checks
 * whether the water at the first car's back axis is more than 0.4 above it. On a change it plays
 * the dive or surface sound and toggles the lights, trails and particle emission. submergedFade
 * eases toward 1 or 0 and drives the running-loop sound parameter.
 */
using UnityEngine;

public class SubmarineRideTrain : Train {
	public CaldavoEvent surfaceSound;
	public CaldavoEvent submergeSound;
	private bool submerged;
	private float submergedFade;
	private LightController lightController;
	private TrailRenderer[] trailRenderers;
	private ParticleSystem[] particleSystems;
	
	public override void Initialize() {
		base.Initialize();

		lightController = GetComponentInChildren<LightController>();
		trailRenderers = GetComponentsInChildren<TrailRenderer>();
		particleSystems = GetComponentsInChildren<ParticleSystem>();
		
		// The child components are gathered first, so updateSubmergedState has them when it
		// applies the starting state.
		updateSubmergedState();
	}

	public override void tick(float deltaTime) {
		base.tick(deltaTime);
		
		if (isVisible) { //only calculate stuff when the submarine can actually be seen
			bool newSubmerged = false;
			Transform backAxisMarker = cars[0].backAxisMarker;
			Vector3 position = backAxisMarker.position;
			LandPatch terrain = gameController.park.getTerrain(position);
			if (terrain != null) {
				// With no terrain under the boat, it counts as surfaced.
				newSubmerged = terrain.WaterHeight > position.y + 0.4f;
			}

			if (submerged != newSubmerged) {
				submerged = newSubmerged;
				if (submerged) {
					submergeSound.playFlat(backAxisMarker, false);
				} else {
					surfaceSound.playFlat(backAxisMarker, false);
				}
				updateSubmergedState();
			}
		}

		float target = submerged ? 1 : 0;
		// A lerp by deltaTime eases the fade gradually rather than over a fixed time, and it keeps
		// running while the submarine is off screen.
		submergedFade = Mathf.Lerp(submergedFade, target, deltaTime);
	}

	private void updateSubmergedState() {
		lightController.setForceEnabled(submerged);
		
		foreach (TrailRenderer trailRenderer in trailRenderers) {
			trailRenderer.enabled = submerged;
		}

		foreach (ParticleSystem particleSystem in particleSystems) {
			ParticleSystem.EmissionModule emission = particleSystem.emission;
			emission.enabled = submerged;
		}
	}

	protected override void updateRunloopSounds() {
		if (runloopSound != null) {
			runloopSound.SetInputParameter(submergedFade);
		}
	}
}
