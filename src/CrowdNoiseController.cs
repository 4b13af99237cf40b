/*
 * Throttles crowd sounds: callers queue a person and a sound at any time, and update plays them
 * while fewer than maxNoiseCount started sounds are still alive.
 */
using System.Collections.Generic;

public class CrowdNoiseController
{
    private List<MHandle> noiseInstances = new List<MHandle>(10);

    private Queue<NoiseRequest> noiseRequests = new Queue<NoiseRequest>(10);

    /// <summary>
    /// Maximum number of simultaneously playing crowd noises.
    /// </summary>
    private int maxNoiseCount = 3;

    public CrowdNoiseController(int maxNoiseCount)
    {
        this.maxNoiseCount = maxNoiseCount;
    }

    public void addNoiseRequest(Person person, CaldavoEvent sound)
    {
        var noiseRequest = new NoiseRequest {
                                                person = person,
                                                sound = sound
                                            };
        noiseRequests.Enqueue(noiseRequest);
    }

    public void update(float deltaTime)
    {
        // remove instance handles that no longer point to a valid instance
        for (int i = noiseInstances.Count-1; i >= 0; i--) {
            MHandle noiseInstance = noiseInstances[i];
            // A null handle, or one whose sound instance has ended, frees its slot for new
            // requests.
            if (noiseInstance == null || !noiseInstance.HasInstance) {
                noiseInstances.RemoveAt(i);
            }
        }


        // The whole queue is drained on each call; a request that can't play now, because the cap
        // is reached, the person is gone or not visible, or the sound is underground, is dropped
        // rather than kept for later.
        while (noiseRequests.Count > 0) {
            NoiseRequest noiseRequest = noiseRequests.Dequeue();
            if (noiseInstances.Count < maxNoiseCount && noiseRequest.person != null && noiseRequest.person.isVisible
                && !noiseRequest.sound.isUnderground(noiseRequest.person.transform) 
                ) {
                noiseInstances.Add(noiseRequest.sound.playFlat(noiseRequest.person.transform, true));
            }
        }
    }

    private struct NoiseRequest
    {
        public Person person;

        public CaldavoEvent sound;
    }
}
