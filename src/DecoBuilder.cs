/*
 * Places single decoration objects with the mouse, either freely or snapped to a grid. The grid's
 * subdivision comes from the decoration and can be changed at run time. setBuiltObject stores the
 * Deco that almost every override reads, so it must run before the ghost and grid logic. While the
 * snap key is held, Update lets digit keys pick the subdivision and highlights the terrain grid
 * projectors, and resetToDefaultGrid returns them to the decoration's own setting.
 * makeValidBuildPosition does the snapping, and generateBuildCommands packs position, rotation,
 * velocity, size and colors into one DecoBuildCommand.
 */
using System;
using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;

public class DecoBuilder : Builder
{
    /// <summary>
    /// Set from the object handed to setBuiltObject and read by most overrides below.
    /// </summary>
    private Deco deco;

    /// <summary>
    /// Created lazily by repositionSnapIndicator, reused afterwards and destroyed in releaseData.
    /// </summary>
    private GameObject snapIndicator;

    /// <summary>
    /// Grid cells per world unit used when snapping, so 4 gives steps of 0.25. Each new ghost
    /// overwrites it with the decoration's default.
    /// </summary>
    private float gridSubdivision = 4f;

    private int propertyWindSwayDisabledID;

    protected override void Awake()
    {
        base.Awake();
        // Looks up the shader property id once, so ToggleWindSway does not resolve the name for
        // every renderer.
        propertyWindSwayDisabledID = Shader.PropertyToID("_WindSwayDisabled");
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        onlyBuildOne = false;
        // Applies the current decoration's grid settings to the projectors. It does nothing until
        // a decoration has been set.
        resetToDefaultGrid();

        //shows snap indicator again after being disabled in OnDisable
        if (snapIndicator != null)
        {
            snapIndicator.gameObject.SetActive(true);
            return;
        }
    }
    protected override void releaseData()
    {
        base.releaseData();
        if (snapIndicator != null) Destroy(snapIndicator.gameObject);
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        // While the game is quitting, this returns early and leaves the projectors and the
        // indicator untouched.
        if (gameController.isQuittingGame)
        {
            return;
        }
        
        gameController.terrainGridProjector.setHighIntensityEnabled(false);
        gameController.terrainGridBuilderProjector.setHighIntensityEnabled(false);
        // Puts the builder projector back to a single cell per unit, so this builder's subdivision
        // does not stay on it.
        gameController.terrainGridBuilderProjector.setGridSubdivision(1);

        
        if (snapIndicator != null) snapIndicator.gameObject.SetActive(false);
        
    }
    
    protected override void Update()
    {

        base.Update();

        // Key handling below only runs while this builder is the active mouse tool.
        if (!gameController.isActiveMouseTool(this))
        {
            return;
        }
          
        // Decorations that always build on the grid keep their fixed subdivision, so only freely
        // placed ones can change it at run time.
        if (!deco.buildOnGrid)
        {
            if (InputManager.getKey("BuildingSnapToGrid"))
            {
                
                // While the snap key is held, 0 selects 10 subdivisions and 1 to 9 select that
                // many, from the main row or the keypad.
                if (Input.GetKeyDown(KeyCode.Alpha0))
                {
                    gridSubdivision = 10;
                    gameController.terrainGridBuilderProjector.setGridSubdivision(gridSubdivision);
                }
                
                for (int i = 1; i <= 9; i++)
                {
                    if (Input.GetKeyDown("" + i) || Input.GetKeyDown("[" + i + "]"))
                    {
                        gridSubdivision = i;
                        gameController.terrainGridBuilderProjector.setGridSubdivision(gridSubdivision);
                    }
                }

            }

            // Pressing the snap key shows the grid at the chosen subdivision, and releasing it
            // restores the decoration's default view through resetToDefaultGrid.
            if (InputManager.getKeyDown("BuildingSnapToGrid"))
            {
                gameController.terrainGridProjector.setHighIntensityEnabled(true);
                gameController.terrainGridBuilderProjector.setHighIntensityEnabled(true);
                gameController.terrainGridBuilderProjector.setGridSubdivision(gridSubdivision);
            }
            else if (InputManager.getKeyUp("BuildingSnapToGrid"))
            {
                resetToDefaultGrid();
            }
        }
     
    }

    public override void setBuiltObject(BuildableObject builtObjectGO)
    {
        base.setBuiltObject(builtObjectGO);
        deco = builtObjectGO as Deco;
       
        // Scales how the ghost follows the cursor by the decoration's wobble multiplier, so a
        // multiplier of 2 gives acceleration 0.2 and drag 1.7.
        acceleration = 0.1f*deco.previewWobbleMultiplier();
        drag = 0.85f*deco.previewWobbleMultiplier();
    }

    /// <summary>
    /// Both projectors are highlighted only for grid decorations with more than one subdivision.
    /// The builder projector shows the decoration's subdivision for grid decorations and a single
    /// cell otherwise.
    /// </summary>
    private void resetToDefaultGrid()
    {
        if (deco == null)
        {
            return;
        }
        
        if (!deco.buildOnGrid || gridSubdivision == 1)
        {
            gameController.terrainGridProjector.setHighIntensityEnabled(false);
        }
        else
        {
            gameController.terrainGridProjector.setHighIntensityEnabled(true);
        }
        
        if (!deco.buildOnGrid || gridSubdivision == 1)
        {
            gameController.terrainGridBuilderProjector.setHighIntensityEnabled(false);
        }
        else
        {
            this.gameController.terrainGridBuilderProjector.setHighIntensityEnabled(true);
        }
        if (!deco.buildOnGrid)
        {
            gameController.terrainGridBuilderProjector.setGridSubdivision(1);
        }
        else
        {
            gameController.terrainGridBuilderProjector.setGridSubdivision(gridSubdivision);
        }
    }

    protected override void turnIntoGhostMaterial(Transform transform, Material material)
    {
        // Decorations with useGhostMaterial off keep their normal materials in the preview.
        if (deco.useGhostMaterial)
        {   
            base.turnIntoGhostMaterial(transform, material);   
        }
    }

    protected override void onNewGhostTargetPosition(Vector3 worldPosition)
    {
        base.onNewGhostTargetPosition(worldPosition);
        // The indicator shows whenever snapping applies: always for grid decorations, and for
        // others only while the snap key is held.
        if (deco.buildOnGrid || InputManager.getKey("BuildingSnapToGrid"))
        {
            repositionSnapIndicator();
        }
        else
        {
            hideSnapIndicator();
        }
    }

    void repositionSnapIndicator()
    {
        if (snapIndicator == null)
        {
            snapIndicator = Instantiate(ScriptableSingleton<AssetManager>.Instance.builderSnapIndicatorGO);
        }
        snapIndicator.SetActive(true);
        Vector3 pos = ghostPos;
        // Lifts the indicator a thousandth of a unit so it sits just above the ghost's position.
        pos.y += 0.001f;
        snapIndicator.transform.position = pos;
    }

    void hideSnapIndicator()
    {
        if (snapIndicator != null) snapIndicator.SetActive(false);
    }

    protected override void onNewGhostInstantiated(BuildableObject buildableObjectInstance)
    {
        base.onNewGhostInstantiated(buildableObjectInstance);
        // Resets the subdivision to the decoration's default before refreshing the projectors, so
        // a value picked for an earlier ghost does not carry over.
        gridSubdivision = deco.defaultGridSubdivision;
        resetToDefaultGrid();
        setRandomRotation();
        // only build on specific ground layers
        hitLayerMask = (int) deco.buildOnLayerMask.value;
        
        // Turns wind sway off on the ghost so the preview stays still.
        ToggleWindSway(buildableObjectInstance, false);
    }
    
    /// <summary>
    /// Reads each mesh renderer's current property block before setting the flag, which keeps that
    /// renderer's other overrides. The shader gets 1 to disable sway and 0 to enable it.
    /// </summary>
    private void ToggleWindSway(BuildableObject buildableObjectInstance, bool enabled) 
    {
        MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();

        var renderers = buildableObjectInstance.GetComponentsInChildren<MeshRenderer>();
        foreach (var renderer in renderers)
        {
            renderer.GetPropertyBlock(propertyBlock);
            propertyBlock.SetInt(propertyWindSwayDisabledID, enabled ? 0 : 1);
            renderer.SetPropertyBlock(propertyBlock);
        }
    }

    protected override void updateTutorial()
    {
        base.updateTutorial();
        // Grid hints appear only for freely placed decorations. The size hint appears only when
        // the object has a CustomSize or a CustomParticleSystemSettings component.
        HintMessages.Instance.setVisible("ObjectSnapGrid", !deco.buildOnGrid);
        HintMessages.Instance.setVisible("ObjectChangeGrid", !deco.buildOnGrid);
        HintMessages.Instance.setVisible("ObjectChangeSize",
            builtObjectGO.GetComponent<CustomSize>() != null ||
            builtObjectGO.GetComponent<CustomParticleSystemSettings>() != null);
    }

    /// <summary>
    /// Builds two candidates: posFloor at cell centers and posRound on cell edges. Both use the
    /// rounded height and are shifted along forward by gridSnapOffset. With gridSubdivision 4 and x
    /// = 1.3, posFloor.x is 5/4 + 0.125 = 1.375 and posRound.x is 1.25. Grid decorations choose
    /// between them by defaultSnapToGridCenter. When only the snap key is held, the candidate
    /// nearer the raw position wins, and ties go to posRound.
    /// </summary>
    protected override Vector3 makeValidBuildPosition(Vector3 position)
    {
        if (deco.buildOnGrid || InputManager.getKey("BuildingSnapToGrid"))
        {
            float offset = 1.0f/gridSubdivision * 0.5f;
            var posFloor = new Vector3(
                Mathf.FloorToInt(position.x * gridSubdivision)/((float) gridSubdivision) + offset,
                getRoundedHeight(position.y), 
                Mathf.FloorToInt(position.z * gridSubdivision)/((float)gridSubdivision) + offset);
            var posRound = new Vector3(
                Mathf.RoundToInt(position.x * gridSubdivision) / ((float)gridSubdivision),
                getRoundedHeight(position.y),
                Mathf.RoundToInt(position.z * gridSubdivision) / ((float)gridSubdivision));

            posFloor += forward * deco.gridSnapOffset;
            posRound += forward * deco.gridSnapOffset;
            
            if (deco.buildOnGrid)
            {
                if (deco.defaultSnapToGridCenter)
                {
                    return posFloor;
                }

                return posRound;
            }

            if (Vector3.Distance(posFloor, position) < Vector3.Distance(posRound, position))
            {
                return posFloor;
            }

            return posRound;
        }
        else
        {
            return base.makeValidBuildPosition(position);
        }
    }

    protected override Vector3 getModifiedSurfacePosition(Vector3 surfacePosition)
    {
        // Pushes the surface hit point along forward by the decoration's
        // stickToSurfaceForwardOffset.
        return surfacePosition + forward * deco.stickToSurfaceForwardOffset;
    }

    protected override bool isValidMouseCollisionSurface(MouseCollider.HitInfo hitInfo)
    {
        if(deco.stickToAnySurface)
            return true;
        
        // dot is the cosine between the hit normal and world up. Above 0.5 means within 60 degrees
        // of up, which counts as horizontal. An absolute value below 0.5 means between 60 and 120
        // degrees, which counts as vertical. Steeply downward-facing surfaces pass only through
        // stickToAnySurface.
        float dot = Vector3.Dot(Vector3.up, hitInfo.hitNormal);
        if (deco.stickToHorizontalSurfaces &&  dot > 0.5)
        {
            return true;
        }

        if (deco.stickToVerticalSurfaces && Mathf.Abs(dot) < 0.5)
        {
            return true;
        }

        return false;
    }

    protected override bool canManuallyRotate()
    {
        // When orientToSurfaceNormal is set, the surface normal fixes the rotation, so manual
        // rotation is turned off.
        return !deco.orientToSurfaceNormal;
    }

    protected override void updateGhostToHitSurface(Vector3 prevGhostPos, Quaternion prevRotation)
    {
        base.updateGhostToHitSurface(prevGhostPos, prevRotation);
        if (deco.orientToSurfaceNormal)
        {
            // In FORWARD mode the object's up follows the normal, and its forward is the cross
            // product of the normal and a helper axis. The helper switches from forward to up when
            // the normal is nearly parallel to it, because the cross product of parallel vectors
            // is zero. In the other mode the object faces along the normal, with world up as up.
            if (deco.axisToOrientAlongSurfaceNormal == Deco.OrientationAlongNormal.FORWARD)
            {
                Vector3 ghostUp = Vector3.forward;
                if (Mathf.Abs(Vector3.Dot(currentMousePositionInfo.hitNormal, ghostUp)) > 0.99f)
                {
                    ghostUp = Vector3.up;
                }
                
                forward = Vector3.Cross(currentMousePositionInfo.hitNormal, ghostUp);
                rotation = Quaternion.LookRotation(forward, currentMousePositionInfo.hitNormal);
            }
            else
            {
                forward = currentMousePositionInfo.hitNormal;
                rotation = Quaternion.LookRotation(forward, Vector3.up);
            }
        }
    }

    protected override float getGhostOffsetY()
    {
        return 0;
    }

    protected override float getHeightChangeDelta()
    {
        return deco.heightChangeDelta;
    }

    protected override bool forceUseDefaultRoundToHeight()
    {
        // Holding the change-height key lifts the forced default height, so the user can adjust
        // height on a surface.
        return deco.snapToDefaultHeightWhenStickingToSurface && !InputManager.getKey("BuildingChangeHeight");
    }

    protected override void instantiateHeightMarker()
    {
        base.instantiateHeightMarker();
        if (builderHeightMarker != null)
        {
            // Decorations always show the marker's height plane when a marker exists.
            builderHeightMarker.showHeightPlane = true;
        }
    }

    /// <summary>
    /// Left empty, so decorations show neither a build indicator nor a no-build indicator.
    /// </summary>
    protected override void instantiateBuildIndicator()
    {
    }

    protected override void instantiateNoBuildIndicator()
    {
    }

    protected override IEnumerable<AbstractBaseBuildCommand> generateBuildCommands()
    {
        // Size defaults to 1. If both a stored custom size and a particle system setting exist,
        // the particle setting wins because it is read last.
        float size = 1;
        
        float customSize;
        if (tryGetStoredCustomSize(builtObjectGO, out customSize))
        {
            size = customSize;
        }
        float tempSize;
        if (tryGetParticleSystemSettingValue(builtObjectGO, out tempSize))
        {
            size = tempSize;
        }

        // Colors stay null unless custom colors were stored, and the implementation then applies
        // no colors.
        Color[] colors = null;

        Color[] tempColors;
        if (tryGetStoredCustomColors(builtObjectGO, out tempColors))
        {
            colors = tempColors;
        }
        
        // ghostPos is passed through makeValidBuildPosition again, so the command carries the
        // snapped position.
        yield return new DecoBuildCommand(builtObjectGO.getReferenceName(), makeValidBuildPosition(ghostPos), rotation.eulerAngles, ghostVelocity, size, colors);
    }

    protected override Vector3 getAutoRotation()
    {
        // Decorations get no automatic rotation; their orientation comes from random, manual or
        // surface-normal rotation.
        return Vector3.zero;
    }

    void setRandomRotation()
    {
        if (deco.randomRotation)
        {
            // Picks a random yaw between 0 and 360 degrees about world up.
            forward = (Quaternion.AngleAxis(UnityEngine.Random.Range(0.0f, 360.0f), Vector3.up) * Vector3.forward).normalized;
            rotation = Quaternion.LookRotation(forward);
        }
    }

    protected override void onAfterBuildCommandsTriggered()
    {
        base.onAfterBuildCommandsTriggered();
        // Rerolls the rotation after each placement, so the next copy faces a new random
        // direction.
        setRandomRotation();
    }
}
