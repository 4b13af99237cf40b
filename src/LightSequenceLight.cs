using System;
using UnityEngine;

/// <summary>
/// One light of a sequence; index selects its slot in the instancing data array, so it must stay
/// unique and in range.
/// </summary>
[Serializable]
public class LightSequenceLight
{
    public int index { get; private set; }

    public LightSequenceParent lightSequenceParent { get; private set; }

    [NonSerialized]
    public float randomValue;
	
    [HideInInspector]
	public Matrix4x4 transform; // parent-relative transformation matrix of the centerpoint of the light surface
    public Vector3 normal;      // unit normal vector of light surface

    public Transform parent;
    
    [NonSerialized]
    public int lastUpdateFrame;


    public void initialize(int index, LightSequenceParent lightSequenceParent){
        this.index = index;
        this.lightSequenceParent = lightSequenceParent;
        // Random per-light phase, drawn once so twinkling lights stay out of step with each other
        // across frames.
        randomValue = UnityEngine.Random.value;
    }

    public Vector3 getWorldPosition(){
        // Column 3 of the matrix holds the translation, so this is the local centre point taken to
        // world space.
        return parent.TransformPoint(new Vector3(transform[0, 3], transform[1, 3], transform[2, 3]));
    }

    public void setPosition(Transform parent, Vector3 position, Vector3 normal)
    {
        // Normalized first so the stored normal is unit length even when the caller passes a
        // longer vector.
        normal.Normalize();
        this.parent = parent;

        // Transform into the local space of our parent
        // Rotate up vector and normal in tandem to ensure it's roll is unaffected.
        transform = parent.worldToLocalMatrix * Matrix4x4.TRS(position, Quaternion.LookRotation(normal, parent.up), Vector3.one);
        this.normal = normal;
    }

    /// <summary>
    /// Writes back through a local copy because the array holds structs; modifying
    /// instancingData[index] fields through a temporary would be lost.
    /// </summary>
    public void updateActiveGroup(LightSequenceGroup group, LightSequence.LightInstancingData[] instancingData)
    {
        var instance = instancingData[index];
        instance.groupIndex = group.index;
        instancingData[index] = instance;
    }
}
