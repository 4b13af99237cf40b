/*
 * Replays the attached particle system over and over, after random delays drawn from
 * UnityEngine.Random.
 */
using System;
using UnityEngine;

public class RandomParticleEmitter : MonoBehaviour
{
    private void Awake()
    {
        this.particles = base.GetComponent<ParticleSystem>();
        this.updateEmitCountdown();
    }

    private void Update()
    {
        this.emitCountdown -= Time.deltaTime;
        if (this.emitCountdown <= 0f)
        {
            this.updateEmitCountdown();
            this.particles.Play();
        }
    }

    private void updateEmitCountdown()
    {
        // With min 1 and max 3 the added span is 0 to 2, so each delay falls between 1 and 3
        // seconds.
        this.emitCountdown = this.minDelayTime + UnityEngine.Random.Range(0f, this.maxDelayTime - this.minDelayTime);
    }

    public float minDelayTime;
    public float maxDelayTime;
    private ParticleSystem particles;
    private float emitCountdown;
}
