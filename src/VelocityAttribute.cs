/*
 * Property attribute that carries an optional tooltip, empty by default.
 */
using UnityEngine;

public class VelocityAttribute : PropertyAttribute
{
	public VelocityAttribute(string tooltip = "")
	{
		this.tooltip = tooltip;
	}

	public readonly string tooltip;
}
