/*
 * Serializable entry naming a resource, whether its amount is tweakable, and its default amount.
 */
using System;

[Serializable]
public class Ingredient
{
	public Resource resource;

	public bool tweakable;

	public float defaultAmount = 1f;
}
