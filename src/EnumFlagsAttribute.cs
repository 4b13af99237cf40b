using UnityEngine;

// An attribute that resolves the Enum as a flag field
[System.AttributeUsage(System.AttributeTargets.Field | System.AttributeTargets.Enum)]
public class EnumFlagsAttribute : PropertyAttribute
{
    public EnumFlagsAttribute()
    {
    }   
}
