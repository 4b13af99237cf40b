/*
 * Makes a path tile that only employees may step onto and tints it with the color of the park zone
 * that contains it. When a placed, non-preview tile spawns, it looks for a zone holding its center
 * and attaches to it. Attaching subscribes to that zone's color event, so later zone recolors
 * repaint the tile through the same routine. It also opts out of deco scoring, reports a fixed
 * negative visual score and gives precomputed visibility cells.
 */
using UnityEngine;

public class EmployeePath : Path, IEmployeeOnlyBlock {
    private Zone zone;

    private MaterialPropertyBlock materialPropertyBlock;

    /// <inheritdoc />
    protected override bool calculateDecoScore {
        get { return false; }
    }

    /// <inheritdoc />
    protected override void Awake() {
        base.Awake();
        materialPropertyBlock = new MaterialPropertyBlock();
    }

    /// <inheritdoc />
    public override PathStyleContainer getPathStyleContainer() {
        return ScriptableSingleton<AssetManager>.Instance.employeePathStyles;
    }

    /// <inheritdoc />
    protected override bool requiresDecoScore() {
        return false;
    }

    /// <inheritdoc />
    public override bool canBeSteppedOn(Block fromBlock, IPathfindingAgent byPerson) {
        // A non-employee is refused only when stepping from a block that is not itself
        // employee-only; coming from another employee-only block, the base rules decide.
        if (!byPerson.isEmployee() && !(fromBlock is IEmployeeOnlyBlock)) {
            return false;
        }

        return base.canBeSteppedOn(fromBlock, byPerson);
    }

    /// <inheritdoc />
    protected override void spawnCorrectTile() {
        base.spawnCorrectTile();
        if (!isPreview) {
            // Only the first zone that contains the tile center is attached. If none matches, the
            // current zone (null on a fresh tile) is kept and the color is still refreshed.
            foreach (var zone in gameController.park.getZones()) {
                if (zone.contains(centerPosition)) {
                    attachToZone(zone);
                    break;
                }
            }

            setColorFromZone();
        }
    }

    public void attachToZone(Zone newZone) {
        // Re-attaching the same zone only refreshes the color, so the handler is never subscribed
        // twice to one zone.
        if (zone == newZone) {
            setColorFromZone();
            return;
        }

        // The old zone is unsubscribed first so its later color changes no longer repaint this
        // tile.
        if (zone != null) {
            zone.OnColorChanged -= setColorFromZone;
        }

        if (newZone != null) {
            newZone.OnColorChanged += setColorFromZone;
        }

        zone = newZone;
        setColorFromZone();
    }

    private void setColorFromZone() {
        // The renderer can be missing before a tile is spawned. Reading the existing block first
        // keeps other properties already set on it, and a tile with no zone is painted white.
        if (tileMeshRenderer != null) {
            tileMeshRenderer.GetPropertyBlock(materialPropertyBlock);
            materialPropertyBlock.SetColor("_CustomColor1", zone == null ? Color.white : zone.Color);
            tileMeshRenderer.SetPropertyBlock(materialPropertyBlock);
            onCustomColorsChanged();
        }
    }
    /// <inheritdoc/>
    public override VoxelizeInstruction getVoxelizeInstruction() {
        // Four cells sit at the quarter points of the tile's x/z square, all at height 0.25 above
        // tilePosition.
        return new VoxelizeInstruction {
            flags = VisibilityGridObjectTypeFlag.SOLID_OPAQUE,
            localToWorldMatrix = logicTransform.localToWorldMatrix,
            precalculated=new []{
                new VisibilityGridCell(tilePosition+new Vector3(0.25f,0.25f,0.25f)),
                new VisibilityGridCell(tilePosition+new Vector3(0.25f,0.25f,0.75f)),
                new VisibilityGridCell(tilePosition+new Vector3(0.75f,0.25f,0.25f)),
                new VisibilityGridCell(tilePosition+new Vector3(0.75f,0.25f,0.75f))
            }
        };
    }

    public override VisualScoreInfo getVisualScore() {
        return new VisualScoreInfo(-0.3f);
    }
}
