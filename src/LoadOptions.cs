/*
 * Command data flags for skipping decoration, paths, rides, shops or utility when loading.
 */
using UnityEngine;
using System;

[Serializable]
[CommandData]
public struct LoadOptions
{
	public bool skipDeco;
	public bool skipPaths;
	public bool skipRides;
	public bool skipShops;
	public bool skipUtility;
}
