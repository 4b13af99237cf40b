/*
 * Builds fence and wall pieces from a FenceBuildCommand, one per stored edge position. An edge is
 * skipped when neither tile beside it is a valid build position. TileIterator supplies the
 * straight line of tiles that FenceBuilder turns into those positions.
 */
using System.Collections.Generic;
using UnityEngine;

public class FenceBuilderImplementation : BuilderImplementation<FenceBuildCommand.Data>
{
    protected override GameObject getDefaultSpawnParticles()
    {
        return ScriptableSingleton<AssetManager>.Instance.plopParticlesSmallGO;
    }
    
    protected override void startAnimateSpawn(BuildableObject builtObject)
    {
        // Walls spawn with zero velocity, and the cast expects the built object to be a Deco.
        builtObject.OnStarted += () => (builtObject as Deco).startAnimateSpawn(Vector3.zero);
    }

    protected override IEnumerable<BuildableObject> build()
    {
        foreach (Vector3 position in data.positions)
        {
            // Finds the tile in front of the edge by stepping half a unit along forward and
            // flooring. For an edge at x 4.0 with forward (1,0,0) that is tile 4, and the tile
            // behind it is 3. The wall is built if either tile is valid.
            Vector3 decoPosition = new Vector3(
                Mathf.FloorToInt(position.x + data.forward.x * 0.5f),
                position.y,
                Mathf.FloorToInt(position.z + data.forward.z * 0.5f));

            if (GameController.Instance.park.isValidBuildPosition(decoPosition) ||
                GameController.Instance.park.isValidBuildPosition(decoPosition - data.forward))
            {
                Wall wall = ScriptableSingleton<AssetManager>.Instance.instantiatePrefab<Wall>(data.referenceName);
                wall.transform.position = position;
                wall.transform.forward = data.forward;

                wall.Initialize();

                if (data.colors != null)
                {
                    CustomColors customColors = wall.GetComponent<CustomColors>();
                    if (customColors != null)
                    {
                        customColors.setColors(data.colors, false);
                    }
                }

                yield return wall;
            }
        }
    }

    protected override float getGhostOffsetY()
    {
        return 0f;
    }
}

/// <summary>
/// Walks whole tiles in a straight line from startWorldPos toward endWorldPos along one axis,
/// yielding only tiles that have terrain.
/// </summary>
class TileIterator
{
    public Vector3 startWorldPos;
    public Vector3 endWorldPos;
    public Vector3 direction;

    public IEnumerable<Vector3> getNextTilePosition()
    {
        Vector3 targetPos = endWorldPos;

        targetPos.x = Mathf.FloorToInt(targetPos.x);
        targetPos.z = Mathf.FloorToInt(targetPos.z);

        Vector3 startPos = startWorldPos;
        startPos.x = Mathf.FloorToInt(startPos.x);
        startPos.z = Mathf.FloorToInt(startPos.z);

        // Both ends are floored to tiles, height is ignored, and the axis not named by direction
        // is zeroed. For example, start (2.3, y, 5.7), end (6.8, y, 5.1) and direction (1,0,0)
        // give diff (4,0,0) and 5 steps. The tiles yielded have x from 2 to 6, z 5 and the start's
        // height.
        Vector3 diff = targetPos - startPos;
        diff.y = 0;

        if (direction.x != 0)
        {
            diff.z = 0;
        }
        else
        {
            diff.x = 0;
        }

        // When start and end share a tile, diff is zero and so is its normalized value, so the
        // single step yields the start tile.
        Vector3 dir = diff.normalized;

        int steps = Mathf.RoundToInt(diff.magnitude) + 1; // at least one

        Vector3 pos = startWorldPos;
        for (int i = 0; i < steps; i++)
        {
            if (i > 0)
            {
                pos = pos + dir;
            }

            pos.x = Mathf.FloorToInt(pos.x);
            pos.z = Mathf.FloorToInt(pos.z);

            if (GameController.Instance.park.getTerrain(pos) != null)
                yield return pos;
        }
    }
}
