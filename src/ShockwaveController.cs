using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Ground shockwaves from things landing (built objects, trophies, lightning). Each is a ring that
/// grows from its centre at a fixed speed and fades out over its lifetime, aged by update;
/// whatever the ring passes (grass, birds) is pushed away from the centre. Nothing is drawn.
/// </summary>
public class ShockwaveController
{
    public struct Shockwave
    {
        public Vector3 position;
        public float strength;
        public bool showRipple;
        public float age;
    }

    public const float duration = 2f;
    public const float speed = 15f;
    public const float ringWidth = 2f;

    private static ShockwaveController instance;

    public static ShockwaveController Instance => instance ?? (instance = new ShockwaveController());

    private readonly List<Shockwave> shockwaves = new List<Shockwave>();

    public void addShockwave(Vector3 position, float strength, bool showRipple = true)
    {
        shockwaves.Add(new Shockwave { position = position, strength = strength, showRipple = showRipple });
    }

    public void update(float deltaTime)
    {
        for (int i = shockwaves.Count - 1; i >= 0; i--)
        {
            Shockwave shockwave = shockwaves[i];
            shockwave.age += deltaTime;
            if (shockwave.age >= duration)
                shockwaves.RemoveAt(i);
            else
                shockwaves[i] = shockwave;
        }
    }

    /// <summary>
    /// The push of the rings passing the position right now, away from their centres and
    /// weakening as they fade; false when no ring is there.
    /// </summary>
    public bool getAccelerationVector(Vector3 position, out Vector3 accelerationVector)
    {
        accelerationVector = Vector3.zero;
        bool hit = false;
        foreach (Shockwave shockwave in shockwaves)
        {
            Vector3 offset = position - shockwave.position;
            if (Mathf.Abs(offset.magnitude - shockwave.age * speed) > ringWidth)
                continue;
            accelerationVector += offset.normalized * shockwave.strength * (1f - shockwave.age / duration);
            hit = true;
        }

        return hit;
    }
}
