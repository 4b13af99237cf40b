using System;

/// <summary>
/// Put on a SerializedMonoBehaviour class whose objects are never written to a file.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class DontSerialize : Attribute
{
}
