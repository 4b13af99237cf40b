/*
 * A buildable marker placed on a flat path over unobtainable terrain that registers itself with
 * the park as a spawn point. It caches its tile and tile-centre position from its transform. It
 * shows an indicator object where appropriate and destroys itself when the path under it is
 * killed.
 */
using System.Collections.Generic;
using UnityEngine;

[SerializedPosition]
public class Spawn : BuildableObject
{
    Vector3 __centerPosition;
    TileVector3 __tilePosition;
    bool __cachedCenterPosition;
    bool __cachedTilePosition;

    public Vector3 centerPosition { get; private set; }
    public TileVector3 tilePosition { get; private set; }

    [SerializeField]
    GameObject spawnIndicatorGO;

    [SerializeField]
    Vector3 spawnIndicatorOffset;

    GameObject spawnIndicator;

    /// <summary>
    /// A spawn can be removed only in the scenario editor.
    /// </summary>
    public override bool canBeDestroyed()
    {
        return base.canBeDestroyed() && gameController.isInScenarioEditor;
    }

    /// <summary>
    /// Previews were never added to the park, so only real spawns are removed from it.
    /// </summary>
    public override void Kill()
    {
        base.Kill();
        if (spawnIndicator != null)
            DestroyPart(spawnIndicator);
        if (!isPreview)
            gameController.park.removeSpawn(this);
    }

    public override void Initialize()
    {
        base.Initialize();
        updatePositionData();
        
        // Newly built spawns show the indicator at once. Loaded ones show it only when the park
        // starts playing in the scenario editor.
        if (!isDeserialized)
        {
            showSpawnIndicator();
        }
        else
        {
            EventManager.Instance.OnStartPlayingPark += () =>
            {
                if (gameController.isInScenarioEditor)
                    showSpawnIndicator();
            };
        }

        // Previews neither follow the path's lifetime nor register with the park.
        if (!isPreview)
        {
            //setup event called when the attached path is destroyed.
            var attachedPath = gameController.park.blockData.getBlock(transform.position) as Path;
            if (attachedPath != null)
                attachedPath.OnKilled += PathOnKilled;
            
            //add to spawnlist
            gameController.park.addSpawn(this);
        }
    }

    public override void onPositionedForPreview()
    {
        base.onPositionedForPreview();
        updatePositionData();
    }

    /// <summary>
    /// x and z are floored and y is rounded to a tile height. The centre sits half a tile in on x
    /// and z. For example, a transform at (3.7, y, 5.2) gives tile x 3 and z 5, with a centre at
    /// (3.5, tile y, 5.5).
    /// </summary>
    private void updatePositionData()
    {
        tilePosition = new TileVector3(Mathf.FloorToInt(transform.position.x),
            MathUtility.roundToTileY(transform.position.y), Mathf.FloorToInt(transform.position.z));
        
        Vector3 centerPosition = new Vector3();
        centerPosition.x = tilePosition.x + 0.5f;
        centerPosition.y = tilePosition.y;
        centerPosition.z = tilePosition.z + 0.5f;

        this.centerPosition = centerPosition;
    }

    private void showSpawnIndicator()
    {
        spawnIndicator = Instantiate(this.spawnIndicatorGO);
        spawnIndicator.transform.parent = this.transform;
        spawnIndicator.transform.forward = transform.forward;
        spawnIndicator.transform.localPosition = this.spawnIndicatorOffset;
    }

    /// <summary>
    /// Build rules, in order: there must be a path, the terrain must be unobtainable (NONE), the
    /// path must be flat, and the tile must not already be a spawn tile.
    /// </summary>
    public override BuildableObject.CanBuild canBuild()
    {
        var blockOnSpot = gameController.park.blockData.getBlock(this.transform.position);
        if (blockOnSpot is Path)
        {
            if (gameController.park.getTerrain(transform.position).Ownership != OwnershipState.NONE)
                return new BuildableObject.CanBuild
                {
                    message = I18N.GetString("This has to be placed on unobtainable terrain."), result = false
                };

            if (((Path) blockOnSpot).slopeHeight > 0.0)
                return new BuildableObject.CanBuild
                {
                    message = I18N.GetString("This has to be placed on a flat path."), result = false
                };

            // Placement is allowed only when the tile is not already a spawn tile. The message is
            // null in the allowed case.
            var isSpawnTile = gameController.park.isSpawnTile(blockOnSpot.tilePosition);
            return new BuildableObject.CanBuild
            {
                result = !isSpawnTile,
                message = isSpawnTile ? I18N.GetString("This location is already occupied.") : null
            };
        }
        else
        {
            return new BuildableObject.CanBuild
            {
                message = I18N.GetString("This has to be placed on a path."), result = false
            };
        }
    }
    
    /// <summary>
    /// A spawn cannot outlive the path it stands on.
    /// </summary>
    void PathOnKilled(SerializedMonoBehaviour path)
    {
        Kill();
    }

    /// <summary>
    /// The cached positions are rebuilt from the transform after loading.
    /// </summary>
    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);

        updatePositionData();
    }
}
