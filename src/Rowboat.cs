/*
 * Drives a rowboat's rowing animation state on the boat and on each driving passenger, and plays a
 * rowing sound when OnRow is called while the boat is visible.
 */
using ProtoBuf;
using UnityEngine;

public class Rowboat : Boat
{
    /// <summary>
    /// Hashed once, so the Animator calls below need no string lookup each time.
    /// </summary>
    private static readonly int animationParamIsDriving = Animator.StringToHash("IsDriving");
    
    public CaldavoEvent rowSound;
    private MeshRenderer meshRenderer;
    
    protected override void Awake()
    {
        base.Awake();
        meshRenderer = GetComponent<MeshRenderer>();
    }

    protected override void updateAnimationStateToDriving()
    {
        base.updateAnimationStateToDriving();
        
        updateAnimationSpeeds(1f);
        
        if (this.animator != null)
        {
            this.animator.SetBool(animationParamIsDriving, true);
        }

        // Each driving passenger's animator is switched together with the boat's, so rowers and
        // boat stay in step.
        foreach (Person passenger in drivingPeople)
        {
            passenger.animator.SetBool(Person.animationParamIsDriving, true);
        }
    }

    protected override void onReachedStation()
    {
        base.onReachedStation();
        
        if (this.animator != null)
        {
            this.animator.SetBool(animationParamIsDriving, false);
        }

        foreach (Person passenger in drivingPeople)
        {
            passenger.animator.SetBool(Person.animationParamIsDriving, false);
        }
    }

    public void OnRow()
    {
        // Skips the sound for boats that no camera renders.
        if (!meshRenderer.isVisible) return;
        
        rowSound.playFlat(transform, true);
    }
}
