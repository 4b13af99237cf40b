/*
 * Implements a repair box that follows an attraction's condition: broken particles play while the
 * attraction is broken and stop otherwise. Through its animator it also plays a repair trigger and
 * an open/closed flag, and exposes methods that play the spark and smoke particles.
 */
using System;
using UnityEngine;

public class AttractionRepairBox : MonoBehaviour
{
    [NonSerialized] public static readonly int animationTriggerRepair = Animator.StringToHash("TriggerRepair");
    [NonSerialized] public static readonly int animationIsOpened = Animator.StringToHash("IsOpened");

    public Transform repairPosition;

    public ParticleSystem brokenParticles;
    public ParticleSystem repairParticles;
    public ParticleSystem boxOpenParticles;
    
    private Animator animator;
    private Attraction attraction;

    private void Awake()
    {
        animator = GetComponent<Animator>();
    }

    private void OnDestroy()
    {
        // Unsubscribes from the condition event so that a destroyed box is no longer called back.
        if (attraction != null)
        {
            attraction.OnConditionChanged.mainThreadEvent -= onConditionChanged;
        }
    }

    public void setAttraction(Attraction attraction)
    {
        this.attraction = attraction;
        this.attraction.OnConditionChanged.mainThreadEvent += onConditionChanged;

        // Syncs the particles with the attraction's current condition at once instead of waiting
        // for the next change.
        onConditionChanged();
    }

    public void animateRepair()
    {
        animator.SetTrigger(animationTriggerRepair);
    }

    public void OnTriggerSparks()
    {
        repairParticles.Play();
    }
    
    public void OnTriggerSmoke()
    {
        boxOpenParticles.Play();
    }

    private void onConditionChanged()
    {
        if (attraction.isBroken())
        {
            brokenParticles.Play();
        }
        else
        {
            brokenParticles.Stop();
        }
    }

    public void open()
    {
        animator.SetBool(animationIsOpened, true);
    }

    public void close()
    {
        animator.SetBool(animationIsOpened, false);
    }
}
