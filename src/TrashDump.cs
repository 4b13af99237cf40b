/*
 * Path block that acts as a place where trash bags are delivered. It is usable only by employees.
 * By default it can only be placed on terrain the park does not own. It can be removed only in the
 * scenario editor. Non-preview instances register themselves with the park's trash-bag receivers
 * and visibility grid, and onKill undoes that registration. The dump has a negative visual score.
 */
using System.Collections.Generic;
using UnityEngine;

public class TrashDump : Path, ITrashBagReceiver, ISerialized, IEmployeeOnlyBlock, IVisibilityGridEntry{
    public bool canBuildInPark;
    
    protected override bool calculateDecoScore => false;
    
    public override void Initialize()
    {
        base.Initialize();
        // Preview instances are left out of both park lists.
        if (!isPreview)
        {
            gameController.park.trashBagReceivers.Add(this);
            gameController.park.visibilityGrid.add(this);
        }
    }
    
    protected override void onKill()
    {
        base.onKill();
        gameController.park.trashBagReceivers.Remove(this);
        if (!isPreview)
        {
            // The visibility grid removal is limited to non-preview objects, matching what
            // Initialize added.
            gameController.park.visibilityGrid.remove(this);
        }
    }

    public override CanBuild canBuild()
    {
        var canBuild = base.canBuild();
        // Unless canBuildInPark is set, any terrain whose ownership is not NONE rejects placement,
        // even when the base checks pass.
        if (canBuild.result && !canBuildInPark && gameController.park.getTerrain(transform.position).Ownership !=
            OwnershipState.NONE)
        {
            canBuild.result = false;
            canBuild.message = I18N.GetString("This must be placed on unobtainable terrain!");
        }

        return canBuild;
    }
    
    public override bool canBeDestroyed()
    {
        // Outside the scenario editor the dump can never be destroyed, whatever the base class
        // allows.
        return base.canBeDestroyed() && gameController.isInScenarioEditor;
    }

    protected override bool requiresDecoScore()
    {
        return false;
    }

    public virtual void onTrashBagReceived(TrashBag trashBag)
    {
        
    }

    public virtual bool canReceiveTrashBag()
    {
        return true;
    }

    public override bool canBeSteppedOn(Block fromBlock, IPathfindingAgent byPerson) {
        // A non-employee is refused unless they are stepping in from another employee-only block.
        // Employees, and that exception, fall through to the normal path rules.
        if (!byPerson.isEmployee() && !(fromBlock is IEmployeeOnlyBlock)) {
            return false;
        }
        return base.canBeSteppedOn(fromBlock, byPerson);
    }

    public Block getTrashDumpBlock() {
        return this;
    }

    public override VoxelizeInstruction getVoxelizeInstruction() {
        var res = new VoxelizeInstruction();
        res.flags = VisibilityGridObjectTypeFlag.SOLID_OPAQUE;
        res.localToWorldMatrix = logicTransform.localToWorldMatrix;
        // Four precalculated cells mark a 2×2 grid at quarter offsets in the lower half of the
        // tile.
        res.precalculated = new[] {
            new VisibilityGridCell((Vector3)tilePosition + new Vector3(0.25f, 0.25f, 0.25f)),
            new VisibilityGridCell((Vector3)tilePosition + new Vector3(0.25f, 0.25f, 0.75f)),
            new VisibilityGridCell((Vector3)tilePosition + new Vector3(0.75f, 0.25f, 0.25f)),
            new VisibilityGridCell((Vector3)tilePosition + new Vector3(0.75f, 0.25f, 0.75f))
        };
        return res;
    }

    public override VisualScoreInfo getVisualScore() {
        return new VisualScoreInfo(-0.25f);
    }
}
