/*
 * Switches a boat's particle effects when it stops or starts: the drop particles play while it is
 * at rest and the splash particles play while it moves.
 */
using UnityEngine;

/// <summary>
/// Model boat for Boat Transport ride
/// </summary>
public class BoatTransportCar : Car
{
    public ParticleSystem dropParticles;
    public ParticleSystem splashParticles;
    
    /// <summary>
    /// Starts true, so the effects first switch when the boat first exceeds the 0.05 velocity
    /// threshold.
    /// </summary>
    private bool stopped = true;

    private void Update()
    {
        var shouldStop = train.velocity < 0.05f;

        // Respond to stopping/leaving velocity 
        if (shouldStop != stopped) {
            stopped = shouldStop;

            if (stopped) {
                dropParticles.Play();
                splashParticles.Stop();
            }
            else {
                dropParticles.Stop();
                splashParticles.Play();
            }
        }
    }
}
