/*
 * Serializable pair of corner positions, lowerLeft and upperRight.
 */
using System;
using UnityEngine;

[Serializable]
public class BuildVolumeBox
{
	public Vector3 lowerLeft;

	public Vector3 upperRight;
}
