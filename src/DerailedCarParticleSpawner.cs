/*
 * On each collision, spawns a small particle effect at every contact point. It also plays a light
 * impact sound when the relative speed is above 0.5, which is the 0.25 threshold on the squared
 * magnitude.
 */
using UnityEngine;

public class DerailedCarParticleSpawner : MonoBehaviour {
    private void OnCollisionEnter(Collision collision) {
        foreach (var contactPoint in collision.contacts) {
            Instantiate(ScriptableSingleton<AssetManager>.Instance.plopParticlesSmallGO, contactPoint.point, Quaternion.identity);
        }

        if (collision.relativeVelocity.sqrMagnitude > 0.25f) {
            ScriptableSingleton<SoundAssetManager>.Instance.rideImpactLight.playFlat(transform);
        }
    }
}
