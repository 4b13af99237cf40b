/*
 * Serializable data for one ride fence style: lookup identifier, display name, fence prefab.
 */
using System;
using UnityEngine;

[Serializable]
public class RideFenceStyle
{
	public string identifier;

	public string name;

	public GameObject fenceGO;
}
