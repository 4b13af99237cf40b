/*
 * Randomizes its ParticleSystem's start delay and emission rate once on Awake and again on each
 * start() before playing. A maximum of zero or less leaves that setting as authored.
 */
using UnityEngine;

public class WaterParticleEffect : MonoBehaviour {
    public ParticleSystem particleSystemInstance { get; private set; }

    public float maxStartDelay;
    public float maxEmissionRate;

    private void Awake() {
        particleSystemInstance = GetComponent<ParticleSystem>();
        randomize();
    }

    public void start() {
        randomize();
        particleSystemInstance.Play();
    }

    private void randomize() {
        if (maxStartDelay > 0f) {
            var main = particleSystemInstance.main;
            // Picks a random delay from 0 up to maxStartDelay.
            main.startDelay = Random.Range(0f, maxStartDelay);
        }

        if (maxEmissionRate > 0f) {
            var emission = particleSystemInstance.emission;
            // rateOverTime is a MinMaxCurve value type, so the edited copy is written back to the
            // emission module below.
            var rateOverTime = emission.rateOverTime;
            rateOverTime.constantMax = Random.Range(0f, maxEmissionRate);
            emission.rateOverTime = rateOverTime;
        }
    }
}
