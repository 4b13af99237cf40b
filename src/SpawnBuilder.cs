/*
 * Tool that lets the editor place guest spawn points, several in one session, snapped to tile
 * centers and auto-turned to face along the path under the cursor. It builds no indicators, and
 * leaves the actual placement to a SpawnBuildCommand; the builder object destroys itself when the
 * tool is switched off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpawnBuilder : Builder
{
    protected override void Awake()
    {
        base.Awake();
        // Cleared so the tool stays active after a placement and more spawns can be placed.
        onlyBuildOne = false;
        setBuiltObject(this.gameController.park.spawnGO.GetComponent<Spawn>());
    }

    protected override bool canChangeHeight() { return false; }

    protected override bool forceUseHeightMarker() { return false; }

    protected override bool canManuallyRotate() { return false; }

    protected override void instantiateBuildIndicator() { }

    protected override void instantiateNoBuildIndicator() { }
    
    public override void onMouseToolDisable()
    {
        base.onMouseToolDisable();
        Destroy(this.gameObject);
    }

    protected override Vector3 getAutoRotation()
    {
        Path firstPath = this.gameController.park.blockData.getBlock(this.ghostPos) as Path;
        if (firstPath != null)
        {
            // On a sloped path the current forward direction is kept.
            if (firstPath.slopeHeight > 0.0)
                return this.forward;

            BlockNeighbour[] connected = firstPath.getConnected();
            // Sums unit vectors toward each neighbour: one neighbour gives length 1 pointing at
            // it, a corner gives length about 1.41 on the diagonal, a T junction leaves the stem
            // since the opposite pair cancels. Zero or four neighbours keep forward.
            if (connected.Length > 0 && connected.Length <= 3)
            {
                Vector3 directionSum = Vector3.zero;
                foreach (BlockNeighbour blockNeighbour in connected)
                {
                    Vector3 pathToNeighbor = blockNeighbour.block.transform.position - firstPath.transform.position;
                    pathToNeighbor.y = 0.0f;
                    pathToNeighbor.Normalize();

                    directionSum += pathToNeighbor;
                }

                // A straight path with two opposite neighbours sums to zero, so the threshold
                // catches that case and falls back to the first neighbour's direction.
                if (directionSum.sqrMagnitude > 0.5)
                {
                    return directionSum;
                }

                Vector3 toFirstNeighbour = (connected[0].block.transform.position - firstPath.transform.position);
                toFirstNeighbour.y = 0.0f;
                return toFirstNeighbour;
            }
        }

        return this.forward;
    }

    protected override Vector3 makeValidBuildPosition(Vector3 position)
    {
        // Centers the spawn on its tile, e.g. x 3.7 gives 3.5 and x -1.2 floors to -2, giving
        // -1.5.
        return new Vector3(Mathf.FloorToInt(position.x) + 0.5f, base.getRoundedHeight(position.y), Mathf.FloorToInt(position.z) + 0.5f);
    }
    
    protected override IEnumerable<AbstractBaseBuildCommand> generateBuildCommands()
    {
        yield return new SpawnBuildCommand(this.builtObjectGO.getReferenceName(), makeValidBuildPosition(ghostPos), this.forward);
    }
}
