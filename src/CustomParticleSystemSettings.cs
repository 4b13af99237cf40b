/*
 * Scales the start speed, lifetime and size of listed particle systems by one multiplier, clamped
 * between multiplierMin and multiplierMax, and saves that multiplier as a double. Base curves are
 * captured from the particle systems the first time an object with a given reference name needs
 * them. They are kept in a static dictionary shared by every instance, so each scaling starts from
 * the base values instead of compounding. setValue stores the value and raises OnSizeChanged,
 * while setValueVolatile only changes the particles.
 */
using System.Collections.Generic;
using UnityEngine;


public class CustomParticleSystemSettings : MonoBehaviour, IObjectCustomization
{
    public delegate void OnSizeChangedHandler();

    public event OnSizeChangedHandler OnSizeChanged;

    /// <summary>
    /// Order matters: entry i is paired with cached base curve i.
    /// </summary>
    [SerializeField]
    private List<ParticleSystemSettings> particleSystems = new List<ParticleSystemSettings>();
    public float multiplierMin = 1;
    public float multiplierMax = 1;
    [SerializeField]
    private float multiplier = 1;

    private BuildableObject _buildableObject;
    
    /// <summary>
    /// Looks up the BuildableObject on first use and caches it.
    /// </summary>
    private BuildableObject buildableObject
    {
        get
        {
            if (_buildableObject == null)
            {
                _buildableObject = GetComponent<BuildableObject>();
            }

            return _buildableObject;
        }
    }

    /// <summary>
    /// Keyed by reference name, so all objects sharing a name use the curves captured from
    /// whichever was asked first.
    /// </summary>
    private static Dictionary<string, InitialParticleCurves> initialParticleCurves = new Dictionary<string, InitialParticleCurves>();
    
    private struct InitialParticleCurves
    {
        public ParticleSystem.MinMaxCurve[] initialStartSpeeds;
        public ParticleSystem.MinMaxCurve[] initialStartLifetimes;
        public ParticleSystem.MinMaxCurve[] initialStartSizes;
    }

    /// <summary>
    /// Reads from the first CustomParticleSystemSettings in the object's hierarchy, not necessarily
    /// this one. MinMaxCurve is a struct, so the stored copies keep their constants after the
    /// modules are reassigned.
    /// </summary>
    private static InitialParticleCurves getInitialParticleCurves(BuildableObject buildableObject)
    {
        var customParticleSystemSettings = buildableObject.GetComponentInChildren<CustomParticleSystemSettings>();
        InitialParticleCurves initialParticleCurves;
        if (CustomParticleSystemSettings.initialParticleCurves.TryGetValue(buildableObject.getReferenceName(), out initialParticleCurves))
        {
            return initialParticleCurves;   
        }
        int numParticleSystems = customParticleSystemSettings.particleSystems.Count;
        var initialStartSpeeds = new ParticleSystem.MinMaxCurve[numParticleSystems];
        var initialStartLifetimes = new ParticleSystem.MinMaxCurve[numParticleSystems];
        var initialStartSizes = new ParticleSystem.MinMaxCurve[numParticleSystems];
        for (int i = 0; i < numParticleSystems; i++)
        {
            initialStartSpeeds[i] = customParticleSystemSettings.particleSystems[i].particleSystem.main.startSpeed;
            initialStartLifetimes[i] = customParticleSystemSettings.particleSystems[i].particleSystem.main.startLifetime;
            initialStartSizes[i] = customParticleSystemSettings.particleSystems[i].particleSystem.main.startSize;
        }
        initialParticleCurves = new InitialParticleCurves()
        {
            initialStartSpeeds = initialStartSpeeds,
            initialStartLifetimes = initialStartLifetimes,
            initialStartSizes = initialStartSizes
        };
        CustomParticleSystemSettings.initialParticleCurves[buildableObject.getReferenceName()] = initialParticleCurves;
        return initialParticleCurves;
    }
    
    /// <summary>
    /// Clamps first, then returns without touching particles or the event if the value is
    /// unchanged. For example, with min 0.5 and max 2, setValue(3) becomes 2, and does nothing if
    /// the multiplier is already 2.
    /// </summary>
    public void setValue(float value)
    {
        value = Mathf.Clamp(value, multiplierMin, multiplierMax);
        if (value == this.multiplier)
        {
            return;
        }
        
        this.multiplier = value;
        setValueVolatile(multiplier);
        if( OnSizeChanged != null )
            OnSizeChanged();
    }
    
    /// <summary>
    /// Neither stores nor announces the multiplier; it clamps on its own, so callers may pass any
    /// value.
    /// </summary>
    public void setValueVolatile(float multiplier)
    {
        multiplier = Mathf.Clamp(multiplier, multiplierMin, multiplierMax);

        var initialParticles = getInitialParticleCurves(buildableObject);

        for(int i = 0; i < particleSystems.Count; i++)
        {
            var particleSystmSettings = particleSystems[i];
            var main = particleSystmSettings.particleSystem.main;
            if (particleSystmSettings.modifyVelocity)
            {
                // Both the curve multiplier and the constants are set, so any curve mode scales.
                // Copying the cached struct leaves the cache intact. For example, base constants
                // 1..3 with multiplier 2 give 2..6.
                var minMaxCurve = initialParticles.initialStartSpeeds[i];
                minMaxCurve.curveMultiplier = multiplier;
                minMaxCurve.constantMin *= multiplier;
                minMaxCurve.constantMax *= multiplier;
                // Assigning through the main module struct writes the new curve into the particle
                // system.
                main.startSpeed = minMaxCurve;
            }
            if (particleSystmSettings.modifyLifetime)
            {
                var minMaxCurve = initialParticles.initialStartLifetimes[i];
                minMaxCurve.curveMultiplier = multiplier;
                minMaxCurve.constantMin *= multiplier;
                minMaxCurve.constantMax *= multiplier;
                main.startLifetime = minMaxCurve;
            }
            if (particleSystmSettings.modifyScale)
            {
                var minMaxCurve = initialParticles.initialStartSizes[i];
                minMaxCurve.curveMultiplier = multiplier;
                minMaxCurve.constantMin *= multiplier;
                minMaxCurve.constantMax *= multiplier;
                main.startSize = minMaxCurve;
            }
        }
    }

    public float getValue()
    {
        return multiplier;
    }

    public void addParticleSystem(ParticleSystemSettings particleSystemSettings)
    {
        this.particleSystems.Add(particleSystemSettings);
    }

    public object serialize()
    {
        return (double)multiplier;
    }

    public void deserialize(SerializationContext context, object data)
    {
        // Loading goes through setValue, so the saved value is clamped and raises the event only
        // when it differs from the current multiplier.
        setValue((float) (double) data);
    }

    [System.Serializable]
    public class ParticleSystemSettings
    {
        public ParticleSystem particleSystem;
        public bool modifyVelocity;
        public bool modifyLifetime; 
        /// <summary>
        /// By default only particle size follows the multiplier.
        /// </summary>
        public bool modifyScale = true;
    }
}
