/*
 * Holds a launch visualizer's options: which particle systems to rescale, recolour or stop, and
 * whether to hide its renderers when the top is reached. FireworksLaunch calls setLifetime and
 * setColor1 after creating it and calls onTopReached when the path ends.
 */
using System.Collections.Generic;
using UnityEngine;

public class FireworksLaunchVisualizer : ReferenceableMonoBehaviour, IExtractString {
	public bool selectableAsVisualizer = true;

	[SerializeField]
	private string displayName;

	public bool stopVFX;
	public ParticleSystem[] particlesToStopOnReachedTop;
	
	public bool disableRenderers;

	public bool requiresLifetimeParameter;
	public ParticleSystem[] changeLifetimeParticleSystems;
	
	public bool canChangeColor1;
	public ParticleSystem[] changeColorParticleSystems;
	public ParticleSystem particlesMain;

	public string getUnlocalizedName() {
		return displayName;
	}

	public string getName() {
		return I18N.GetParticularString("Fireworks", this.getUnlocalizedName());
	}

	/// <summary>
	/// Multiplies each system's start lifetime range instead of replacing it, so a range of 1 to 2
	/// with lifetime 3 becomes 3 to 6, and a second call scales it again.
	/// </summary>
	public void setLifetime(float lifetime) {
		if (requiresLifetimeParameter) {
			foreach (var particleSystem in changeLifetimeParticleSystems) {
				var main = particleSystem.main;
				var startLifeTime = main.startLifetime;
				startLifeTime.constantMin *= lifetime;
				startLifeTime.constantMax *= lifetime;
				main.startLifetime = startLifeTime;
			}
		}
	}

	public void setColor1(Color color) {
		if (canChangeColor1) {
			foreach (var particleSystem in changeColorParticleSystems) {
				var main = particleSystem.main;
				// Alpha is set to 1, so the chosen colour is always opaque.
				color.a = 1f;
				main.startColor = color;
			}
		}
	}

	public void onTopReached() {
		if (stopVFX) {
			foreach (var particleSystem in particlesToStopOnReachedTop) {
				particleSystem.Stop();
			}
		}
		
		if (disableRenderers) {
			foreach (var renderer in GetComponentsInChildren<Renderer>()) {
				renderer.enabled = false;
			}
		}
	}

	public IEnumerable<object> extractString() {
		yield return new[] {"Fireworks", displayName};
	}
}
