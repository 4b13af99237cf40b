/*
 * Serialized asset holding an array of ReferenceableMonoBehaviour components, nothing more.
 */
using UnityEngine;

public class ReferenceableObjectContainer : ScriptableObject
{
	public ReferenceableMonoBehaviour[] referenceableObjects;
}
