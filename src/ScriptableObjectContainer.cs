/*
 * Serialized asset whose only data is an array of ScriptableObject references.
 */
using UnityEngine;

public class ScriptableObjectContainer : ScriptableObject
{
	public UnityEngine.ScriptableObject[] scriptableObjects;
}
