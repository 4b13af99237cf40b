/*
 * Runs a timed walk-through. It counts active tick time and lets guests out after runDuration
 * seconds. At random intervals it starts two coroutines: one plays a short burst of screams and
 * the other flickers the renderer's last two materials. startCycle resets the timer and draws the
 * first countdown.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Assertions;
using Random = UnityEngine.Random;
using ScriptableObjectArchitecture;

public class HauntedHouse : FlatRide
{
    public float runDuration = 90f;

    public float minTimeBetweenScreams = 5f;
    public float maxTimeBetweenScreams = 20f;
    
    public CaldavoEvent screamSound;

    [Serialized][DontSerializeIn(SerializationContext.Context.Blueprint)]
    private float runningForSeconds;

    /// <summary>
    /// Not serialized. It is set by startCycle and redrawn each time it expires.
    /// </summary>
    private float screamCountdown;

    private Material[] windowMaterials;

    private int colorProperty;
    private int emissionProperty;

    protected override void Awake()
    {
        base.Awake();
        
        colorProperty = Shader.PropertyToID("_Color");
        emissionProperty = Shader.PropertyToID("_EmissionColor");

        // Renderer.materials gives per-renderer material instances, so the flicker does not change
        // shared materials. The renderer needs at least two materials.
        Material[] materials = GetComponent<Renderer>().materials;
        windowMaterials = new Material[]
        {
            materials[materials.Length - 1],
            materials[materials.Length - 2]
        };
    }

    protected override bool startCycle()
    {
        runningForSeconds = 0;
        screamCountdown = Random.Range(minTimeBetweenScreams, maxTimeBetweenScreams);
        return true;
    }

    public override void tick(StationController stationController)
    {
        // A null controller counts as active, so the ride then ticks normally.
        if (stationController != null && stationController.getState() != StationController.State.ACTIVE)
        {
            return;
        }

        screamCountdown -= Time.deltaTime;
        if (screamCountdown < 0)
        {
            // The countdown is redrawn in the range 5–20 s and both effects start together.
            screamCountdown = Random.Range(minTimeBetweenScreams, maxTimeBetweenScreams);
            StartCoroutine(scream());
            StartCoroutine(flickerWindows());
        }

        runningForSeconds += Time.deltaTime;
    }

    public override bool shouldLetGuestsOut(StationController stationController)
    {
        return runningForSeconds >= runDuration;
    }

    private IEnumerator scream()
    {
        // The integer Random.Range excludes its maximum, so a burst is 1–4 screams with gaps of
        // 0.25–1 s.
        int screamsCount = Random.Range(1, 5);
        int screamedScreams = 0;
        while (screamedScreams < screamsCount)
        {
            screamSound.playFlat(transform);
            screamedScreams++;
            yield return new WaitForSeconds(Random.Range(0.25f, 1f));
        }
    }

    private IEnumerator flickerWindows()
    {
        int windowFlickerOffset = Random.Range(0, windowMaterials.Length);
        // Picks a random starting window and 1 to Length windows, flickered 2–4 times.
        int windowFlickerWindowsCount = Random.Range(1, windowMaterials.Length + 1);

        int windowFlickerCount = Random.Range(2, 5);
        for (int windowFlickers = 0; windowFlickers < windowFlickerCount; windowFlickers++)
        {
            float duration = Random.Range(0.05f, 0.25f);

            float t = 0;
            // t goes from 0 to 1 over duration seconds, and sin(t·π) rises from 0 to 1 and back.
            // For example, a duration of 0.1 at 50 fps takes about 5 frames. An overshoot past 1
            // gives a small negative f, which Color.Lerp clamps to black.
            while (t < 1)
            {
                t += Time.deltaTime * 1 / duration;
                float f = Mathf.Sin(t * Mathf.PI);

                for (int i = 0; i < windowFlickerWindowsCount; i++)
                {
                    // The modulo wraps the index. With two windows, offset 1 and count 2, the
                    // order is 1 then 0.
                    int windowIndex = (i + windowFlickerOffset) % windowMaterials.Length;
                    windowMaterials[windowIndex].SetColor(colorProperty, Color.Lerp(Color.black, Color.yellow, f));
                    windowMaterials[windowIndex].SetColor(emissionProperty, Color.Lerp(Color.black, Color.yellow * 3.4f, f));
                }

                yield return null;
            }
        }
    }
}
