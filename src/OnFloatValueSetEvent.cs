/*
 * Serializable float event, so listeners can be assigned in the inspector.
 */
using UnityEngine.Events;

[System.Serializable]
public class OnFloatValueSetEvent : UnityEvent<float>
{
    
}
