/*
 * Base for components that tint an object's materials with slot colors. It registers with
 * ObjectEventManager on Awake. On the start event, or after loading, it pushes getColors() through
 * CustomColorsUtility to everything under applyToTransform. Subclasses supply the colors and the
 * save format. deserialize marks the component as loaded before delegating, then reapplies the
 * colors.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class CustomColorsAbstract : MonoBehaviour, IObjectCustomization, IStartEvent, IEventedObject
{
    public Transform applyToTransform;
    public bool forceApplyToAllMaterials;
    public bool applyToParticleSystems;
    public bool canPickColor = true;
    public bool canDrawColor = true;

    [Tooltip("Shift all slot indices, e.g. with a value of 1 color slot 0 gets applied as slot 1 etc"), Range(0, 3)]
    public int slotIndexOffset;

    /// <summary>
    /// Set when saved data arrives, so subclasses can skip start-time defaults.
    /// </summary>
    protected bool isDeserialized;

    public abstract Color[] getColors();

    void Awake()
    {
        ObjectEventManager.add( this );
    }

    void OnDestroy()
    {
        if (ObjectEventManager.Exists)
        {
            ObjectEventManager.remove( this );
        }
    }
        
    public virtual void eventStart()
    {
        apply();
    }

    public void apply()
    {
        // Falls back to this component's own transform, and keeps it for later calls.
        if (applyToTransform == null)
            applyToTransform = transform;
            
        recursiveApply(applyToTransform);
    }

    void recursiveApply(Transform toTransform)
    {
        Color[] colors = getColors();
        // A subclass with no colors leaves the materials untouched.
        if (colors == null)
            return;
        
        CustomColorsUtility.recursiveApply(
            colors,
            toTransform,
            forceApplyToAllMaterials,
            applyToParticleSystems,
            slotIndexOffset
        );
    }

    public object serialize()
    {
        return doSerialize();
    }

    public void deserialize( SerializationContext context, object data )
    {
        List<System.Object> values = (List<System.Object>) data;
        // Null data returns before isDeserialized is set, so the start-time defaults still apply.
        if (values == null)
            return;
        isDeserialized = true;
        doDeserialize(context, values);
        apply();
    }

    public abstract object doSerialize();
    public abstract void doDeserialize(SerializationContext context, List<object> values);
}
