using UnityEngine;

/// <summary>
/// An asset that AssetManager registers under its reference name, the asset's name, so saves and
/// commands can name it (a resource, a car type, a costume...).
/// </summary>
public abstract class ReferenceableScriptableObject : ScriptableObject, NameReferenceableEntity
{
    public virtual string getReferenceName()
    {
        return name;
    }
}
