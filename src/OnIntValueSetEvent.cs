/*
 * Serializable int event, so listeners can be assigned in the inspector.
 */
using UnityEngine.Events;

[System.Serializable]
public class OnIntValueSetEvent : UnityEvent<int>
{
    
}
