/*
 * Recycles a particle effect's game object, or its parent when destroyParent is set, on the first
 * frame its ParticleSystem is missing or no longer alive.
 */
using UnityEngine;

public class ParticleSystemEntity : Entity
{
    public bool destroyParent;
    
    private ParticleSystem particleSystemInstance;

    private void Awake()
    {
        this.particleSystemInstance = this.GetComponent<ParticleSystem>();
    }

    private void Update()
    {
        if (this.particleSystemInstance == null || !this.particleSystemInstance.IsAlive())
        {
            GameObject objectToRecycle = this.gameObject;
            
            if (this.destroyParent)
            {
                // This needs a parent transform whenever destroyParent is set.
                objectToRecycle = this.transform.parent.gameObject;
            }
            
            objectToRecycle.Recycle();
        }
    }
}
