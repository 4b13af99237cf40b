/*
 * Bumper variant of the boat that sometimes steers toward other driving bumper boats and, when
 * bumped, plays a sound and a squash-and-spring animation on the bumper. pickRandomPosition feeds
 * the base class's destination choice, while onBump hooks into the base collision response and
 * drives playBumpAnimation and its coroutine.
 */
using System.Collections;
using UnityEngine;

public class BumperBoat : Boat
{
    public CaldavoEvent bumpSound;
    public Transform bumper;

    private Coroutine bumpAnimationCoroutine;
    private float playingBumpStrength;
    private float lastBumpTime;
    
    protected override Vector3 pickRandomPosition()
    {
        // One time in four the boat tries to chase another boat instead of wandering.
        if (RandomGenerator.Instance().Range(0, 4) == 0)
        {
            // pick a boat to crash into!
            int startIndex = RandomGenerator.Instance().Range(0, boatRide.boats.Count);
            for (int i = 0; i < boatRide.boats.Count; i++)
            {
                int index = (i + startIndex) % boatRide.boats.Count;
                BumperBoat boatToCrashInto = boatRide.boats[index] as BumperBoat;

                if (ReferenceEquals(boatToCrashInto, this)) continue;
                if (!boatToCrashInto.isDriving()) continue;

                if (Vector3.Distance(boatToCrashInto.currentPosition, currentPosition) < 2.0f)
                {
                    // as the boat is really close, head simply head in that direction.
                    return boatToCrashInto.currentPosition + boatToCrashInto.currentVelocity * 2.0f;
                }
                else
                {
                    return boatToCrashInto.getDestination();
                }
            }
        }

        return base.pickRandomPosition();
    }

    protected override void onBump(float bumpStrength)
    {
        base.onBump(bumpStrength);
        playBumpAnimation(bumpStrength / 3.0f);
    }

    public void playBumpAnimation(float strength)
    {
        if (meshRenderer.isVisible)
        {
            // Bumps within 0.5 s of the last one are ignored, which also throttles the sound.
            if (lastBumpTime + 0.5f > Time.time) return;
            lastBumpTime = Time.time;

            if (strength > 0.05f)
            {
                bumpSound.playFlat(transform, true);
            }

            // A weaker bump never interrupts a stronger animation; the stored strength resets when
            // the animation ends.
            if (strength > playingBumpStrength)
            {
                if (bumpAnimationCoroutine != null)
                {
                    StopCoroutine(bumpAnimationCoroutine);
                }

                playingBumpStrength = strength;
                bumpAnimationCoroutine = StartCoroutine(bumpAnimation(strength));
            }
        }
    }

    IEnumerator bumpAnimation(float strength)
    {
        // Bumper starts squashed on the horizontal axes by the strength (0.2 gives 0.8) and
        // springs back to full size within a tenth of a second.
        Vector3 startScale = new Vector3(1.0f - strength, 1.0f, 1.0f - strength);
        float t = 0;
        while (t < 1.0f)
        {
            t = Mathf.Clamp01(t + Time.deltaTime * 10);
            bumper.localScale = Mathfx.Berp(startScale, Vector3.one, t);
            yield return null;
        }

        playingBumpStrength = 0.0f;
    }
}
