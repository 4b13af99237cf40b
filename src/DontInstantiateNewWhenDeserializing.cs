using System;

/// <summary>
/// Reading fills the object, list or dictionary already held by the member instead of creating a
/// new one, and writing leaves out the "@type" that creating one would need.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class DontInstantiateNewWhenDeserializing : Attribute
{
}
