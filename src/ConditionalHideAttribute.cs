/*
 * Abstract inspector attribute storing a source field name and a comparison value; subclasses
 * decide through isVisible whether the decorated member is shown.
 */
using UnityEngine;
using System;

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property |
                AttributeTargets.Class | AttributeTargets.Struct, Inherited = true )]
public abstract class ConditionalHideAttribute : PropertyAttribute
{
    public string conditionalSourceField { get; private set; }

    protected object value;

    public ConditionalHideAttribute(string conditionalSourceField, object value)
    {
        this.conditionalSourceField = conditionalSourceField;
        this.value = value;
    }

    public abstract bool isVisible(object value);
}
