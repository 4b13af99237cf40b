/*
 * Queries a surface for flatness and sloped sides, and for points at sides, corners and a given
 * world position.
 */
using Parkitect.UI;
using UnityEngine;
using UnityEngine.UI;

public interface ISurface
{
	bool isSideSloped(int side);

	bool isFlat();

	Vector3 getSideCenterPosition(int side);
	Vector3 getSideSlopePosition(int side, Vector3 worldPosition);
	Vector3 getPoint(Vector3 worldPosition);

	Vector3 getCornerPoint(int cornerIndex);
}
