/*
 * Implements a connected block that links only with other transport blocks, rebuilds its tile, end
 * caps and support pillar, and animates its appearance. Placing or killing a non-preview block
 * triggers connectivity remapping and registers or unregisters it with the park. spawnDecorators
 * builds supports first, then the tile, and each step destroys what its previous run created. The
 * block also reports a fixed voxel footprint for visibility and a negative visual score.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TransportSystem : ConnectedBlock {
    /// <summary>
    /// Played instead of the inherited spawn sound for the final block of a multi-block spawn.
    /// </summary>
    public CaldavoEvent spawnLastSound;
    private List<GameObject> endCaps;
    private List<Collider> colliders;

    public override void Initialize () {
        base.Initialize();
        
        if (!isPreview) {
            ConnectivityMapper.Instance.triggerRemapping();
            gameController.park.addTransportSystem(this);
        }
    }

    protected override void onKill() {
        base.onKill();

        if (!isPreview) {
            ConnectivityMapper.Instance.triggerRemapping();
            gameController.park.removeTransportSystem(this);
        }
    }

    protected override bool canBeSplitByWalls() {
        return false;
    }

    protected override bool isAllowedToBuildUnderground() {
        return true;
    }

    protected override void spawnDecorators() {
        spawnPlatformAndSupports();
        
        spawnCorrectTile();
    }

    /// <summary>
    /// ORing in the preview-connected mask lets a neighbouring preview block shape this tile before
    /// it is built.
    /// </summary>
    protected virtual void spawnCorrectTile() {
        if(tile != null) {
            DestroyPart(tile);
            tile = null;
        }

        if(endCaps != null) {
            foreach(var endCap in endCaps) {
                DestroyPart(endCap);
            }
            endCaps.Clear();
        }
        
        var tileMapping = this.getTileMappingBitmask();
        tileMapping |= previewConnectedTileMappingBitmask;

        GameObject prefab;
        // Slope picks the prefab: above 0.5 the full ramp, above 0 up to 0.5 the half ramp, and
        // only flat blocks look up a tile by connection mask.
        if (slopeHeight > 0.5f)
        {
            prefab = ScriptableSingleton<AssetManager>.Instance.transportSystemTileMapper.tileRamp;
        }
        else if (slopeHeight > 0)
        {
            prefab = ScriptableSingleton<AssetManager>.Instance.transportSystemTileMapper.tileRampHalf;
        }
        else
        {
            prefab = ScriptableSingleton<AssetManager>.Instance.transportSystemTileMapper.getTileFor(tileMapping);
        }
        
        tile = Instantiate(prefab) as GameObject;
        tile.transform.parent = transform;
        tile.transform.localPosition = Vector3.zero;
        tile.SetLayerRecursively(gameObject.layer);
        // Ramps keep their prefab orientation, while flat tiles turn to the forward the mapper
        // gives for the mask.
        if (slopeHeight > 0)
        {
            tile.transform.localRotation = Quaternion.identity;
        }
        else
        {
            tile.transform.forward = ScriptableSingleton<AssetManager>.Instance.transportSystemTileMapper.getTileForwardFor(tileMapping);
        }

        if (!isPreview) {
            
            if(prefab != ScriptableSingleton<AssetManager>.Instance.transportSystemTileMapper.tile3WayGO && prefab != ScriptableSingleton<AssetManager>.Instance.transportSystemTileMapper.tileCornerGO) {
                // No end caps are placed on 3-way or corner tiles, nor on sloped tiles with no
                // connections.
                if (tileMapping != 0 || slopeHeight == 0)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        // An isolated block (mask 0) gets a cap on every side; otherwise a side
                        // gets one when it is open while the opposite side is connected. For
                        // example, a block joined only on side 0 gets a cap on side 2, since
                        // (2+2)%4 is 0.
                        if(tileMapping == 0 || (!this.isConnectedOnSide(i) && this.isConnectedOnSide((i+2) % 4))) {
                            var endCap = Instantiate(ScriptableSingleton<AssetManager>.Instance.transportSystemEndCapGO);
                            endCap.transform.parent = transform;
                            endCap.transform.forward = -this.getAttachmentForward(i);
                            endCap.transform.localPosition = this.getTopSideLocalPosition(0.5f, i);
                            endCap.transform.position += endCap.transform.forward * 0.5f;


                            if (endCaps == null)
                                endCaps = new List<GameObject>();
                            
                            endCaps.Add(endCap);
                        }
                    }
                }
            }
        }
        
        if (!isPreview)
        {
            // Colliders are registered for mouse picking, and the object queued for batching, only
            // when no preview neighbour affects the mask; otherwise the branch below keeps box
            // colliders on the block itself.
            if (previewConnectedTileMappingBitmask == 0)
            {
                MouseCollisions.Instance.addColliders(this);

                RuntimeBatcher.Instance.addToBatchQueue(gameObject);
            }
        }

        if (!isPreview && previewConnectedTileMappingBitmask != 0)
        {
            if (colliders == null)
                colliders = new List<Collider>();
            else
            {
                // Colliders copied by an earlier run are destroyed first so repeated rebuilds do
                // not stack them.
                foreach (var collider in colliders)
                {
                    Destroy(collider);
                }
                colliders.Clear();
            }
            
            //copy colliders, as the tiles are destroyed anyway
            foreach (var col in tile.GetComponentsInChildren<BoxCollider>())
            {
                var newCol = gameObject.AddComponent<BoxCollider>();
                newCol.center = col.center;
                newCol.size = col.size;
                colliders.Add(newCol);
                
                Destroy(col);
            }
            
        }
    }

    protected override bool canConnectWith(Block toBlock, Vector3 forward) {
        // Any TransportSystem, the connector subclass included, passes on to the base rules; every
        // other block is refused.
        if(!(toBlock is TransportSystem))
            return false;
        
        return base.canConnectWith(toBlock, forward);
    }

    protected override void spawnPlatformAndSupports() {
        if(supports != null) {
            foreach(var support in supports) {
                DestroyPart(support.gameObject);
            }
            supports.Clear();
        }
        
        // Pillars go on a checkerboard: tile (1,0) gets one, while (0,0) and (1,1) do not.
        if ((tilePosition.x % 2) == (tilePosition.z % 2)) {
            return;
        }
        
        LandPatch cachedTerrain = gameController.park.getTerrain(centerPosition);
        if (cachedTerrain == null) {
            return;
        }
        
        // The bottom includes the extra 0.2 from getLocalBottomSideY. A bottom at or below the
        // terrain's lowest point gets no pillar.
        float groundPos = centerPosition.y + getLocalBottomSideY(Vector3.zero);
        float lowestBorderHeight = cachedTerrain.getLowestHeight();
        
        if(groundPos > lowestBorderHeight) {
            Vector3 worldSupportPosition = centerPosition;
            worldSupportPosition.y = getBottomSideY(worldSupportPosition) - 0.2f;
            Vector3 worldLandPosition = cachedTerrain.getPoint(worldSupportPosition);

            // The pillar top sits 0.2 below the block bottom and is built only when it is more
            // than 0.25 above the ground under it.
            if (worldSupportPosition.y - worldLandPosition.y > 0.25f) {
                if (supports == null)
                    supports = new List<Support>();
                
                var pillar = (Instantiate(getSupportPrefab()) as GameObject).GetComponent<SupportPillar>();
                pillar.transform.parent = transform;
                pillar.transform.position = worldSupportPosition;
                pillar.transform.Translate(0, -0.04f, 0);
                pillar.setBottom(worldLandPosition);
                pillar.Initialize();
                
                supports.Add(pillar);
            }
        }
    }

    protected override GameObject getSupportPrefab() {
        return ScriptableSingleton<AssetManager>.Instance.transportSystemTileMapper.supportPillarGO;
    }

    public override float getLocalBottomSideY(Vector3 atLocalPosition) {
        return 0.2f + base.getLocalBottomSideY(atLocalPosition);
    }

    /*
     * ANIMATE SPAWN
     */

    public override void animateSpawn (int i, int length) {
        StartCoroutine(spawnAnimation(i, length));
    }

    /// <summary>
    /// Each block waits 0.02 s per index in the sequence, so block 10 starts 0.2 s after block 0.
    /// Meanwhile its tile sits at zero scale 0.5 units low, and its supports animate with the same
    /// delay.
    /// </summary>
    private IEnumerator spawnAnimation(int i, int length) {
        yield return new WaitForEndOfFrame();
        
        float delay = i * 0.02f;
        
        // hide tile
        Vector3 tilePos = Vector3.zero;
        float tileTargetY = 0.0f;
        float tileStartY = 0.0f;
        Vector3 scale;
        if(tile != null) {
            tilePos = tile.transform.position;
            tileTargetY = tilePos.y;
            tilePos.y -= 0.5f;
            tileStartY = tilePos.y;
            
            scale = Vector3.zero;
            tile.transform.localScale = scale;
            tile.transform.position = tilePos;
        }

        if(supports != null) {
            foreach(var support in supports) {
                support.animateSpawn(delay);
            }
        }
        
        yield return StartCoroutine(CoroutineUtility.WaitForSecondsUnscaled(delay));
        
        // add shockwave effect
        ShockwaveController.Instance.addShockwave(transform.position, 0.15f, true);
        
        // instantiate plop particles
        var particles = Instantiate(ScriptableSingleton<AssetManager>.Instance.plopParticlesGO) as GameObject;
        particles.transform.position = transform.position;
        
        // play sound, if this is the last block use the finish sound
        if (i == length -1 && length > 1) {
            spawnLastSound.play2D(-1);
        }else {
            spawnSound.play2D(-1);
        }
        
        float t = 0;
        // t grows by twice the unscaled frame time, so the rise takes about half a second whatever
        // the time scale. Scale snaps back to full on the first frame while the height eases with
        // Berp.
        while(t < 1) {
            t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 2);

            // raise tile back to full size
            scale = Vector3.one;
            
            if(tile != null) {
                tilePos.y = Mathfx.Berp(tileStartY, tileTargetY, t);
                tile.transform.position = tilePos;
                tile.transform.localScale = scale;
            }
            
            yield return null;
        }
    }

    public override  VoxelizeInstruction getVoxelizeInstruction() {
        VoxelizeInstruction instruction = new VoxelizeInstruction();
        instruction.flags = VisibilityGridObjectTypeFlag.SOLID_OPAQUE;
        instruction.localToWorldMatrix = logicTransform.localToWorldMatrix;
        // Four cells at height 0.25 over the centres of the tile's four quarters mark it as solid
        // for the visibility grid.
        instruction.precalculated = new VisibilityGridCell[] {
            new VisibilityGridCell(tilePosition + new Vector3(0.25f,0.25f,0.25f)),
            new VisibilityGridCell(tilePosition + new Vector3(0.25f,0.25f,0.75f)),
            new VisibilityGridCell(tilePosition + new Vector3(0.75f,0.25f,0.25f)),
            new VisibilityGridCell(tilePosition + new Vector3(0.75f,0.25f,0.75f)),
        };
        return instruction;
    }

    public override VisualScoreInfo getVisualScore() {
        return new VisualScoreInfo(-0.3f);
    }
}
