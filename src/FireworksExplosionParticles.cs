/*
 * Particle systems an explosion tints and resizes, grouped by color channel.
 */
using UnityEngine;

public class FireworksExplosionParticles : MonoBehaviour {
  [Header("Effect settings")]
  [Tooltip("Particles (Color 1)")]
  public ParticleSystem[] color1;
  [Tooltip("Particles (Color 2)")]
  public ParticleSystem[] color2;
}
