/*
 * Describes a grid hit; the constructor sets hit, so a default value reads as no hit.
 */
using UnityEngine;

public struct VisibilityGridHitInfo
{
    public enum HitType
    {
        Terrain,
        Object
    }

    public VisibilityGridCell hitCell;

    public bool hit;

    public HitType hitType;

    public VisibilityGridHitInfo(VisibilityGridCell hitCell, HitType hitType)
    {
		this.hitCell = hitCell;
        this.hitType = hitType;
		this.hit = true;
    }
}
