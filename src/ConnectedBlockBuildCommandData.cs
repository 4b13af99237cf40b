/*
 * Command payload describing a connected block build or delete between two points, with facing,
 * slope height and a straight-build flag.
 */
using UnityEngine;

[System.Serializable]
[CommandData]
public struct ConnectedBlockBuildCommandData
{
	public string referenceName;
	public Vector3 startPosition;
	public Vector3 endPosition;
	public Vector3 forward;
	public bool delete;
	public float slopeDeltaHeight;
	public bool buildStraight;
}
