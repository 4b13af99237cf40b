/*
 * Provides the shared base for placement tools that act as the game's mouse tool. Unity's
 * enable/disable/destroy callbacks register the tool with the game controller and undo that
 * registration, and they switch the terrain grid on and off. Two camera overlays are drawn through
 * command buffers that run after the skybox: a ghost preview of the object being placed, and a
 * short red flash over objects blocking placement. Subclasses call setMouseDown while a drag is in
 * progress, which arms the Escape handler, and they call turnIntoGhostMaterial and
 * highlightCollidingObjects to drive the overlays.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class BuilderBase : MonoBehaviour, IMouseTool {
    public bool canEscapeOut = true;
    
    public Material ghostStencilMaterial;
    public Material ghostMaterial;
    public Material ghostCantBuildMaterial;
    public Material ghostIntersectMaterial;

    public bool isMouseTool = true;

    /// <summary>
    /// Not serialized, so it always starts true; a subclass or caller must set it at runtime to
    /// keep the grid and underground mode active after this tool is disabled.
    /// </summary>
    [System.NonSerialized]
    public bool shouldDisableTerrainGridAndUndergroundMode = true;

    /// <summary>
    /// Declared for subclasses; nothing in this class reads or writes it.
    /// </summary>
    protected float ghostPulse;
    protected Vector3 mouseDownWorldPosition;
    protected BuilderMousePositionInfo currentMousePositionInfo;
    
    /// <summary>
    /// Cached ID of "_MainTex", set in Awake, which turnIntoGhostMaterial needs to copy each
    /// material's texture into the ghost passes.
    /// </summary>
    protected int mainTexturePropertyID;
    private CommandBuffer commandBufferStencil;

    private CommandBuffer commandBuffer;
    private CommandBuffer collidingObjectsCommandBuffer;

    private Coroutine animateHighlightCollidingObjectsCoroutine;
    protected GameController gameController => GameController.Instance;

    /// <summary>
    /// Changed only through setMouseDown, so the Escape registration always stays in step with this
    /// value.
    /// </summary>
    protected bool mouseDown {
        get;
        private set;
    }

    protected virtual void Awake() {
        mainTexturePropertyID = Shader.PropertyToID("_MainTex");
    }

    protected virtual void Start() { }

    protected virtual void OnEnable() {
        if (isMouseTool) {
            this.gameController.enableMouseTool(this);
        }

        gameController.terrainGridProjector.setCurrentlyEnabled(true);
    }

    protected virtual void OnDisable() {
        // Skipped during quit because the camera and singletons used below may already be torn
        // down.
        if (GameController.Instance.isQuittingGame) return;

        if (animateHighlightCollidingObjectsCoroutine != null) {
            StopCoroutine(animateHighlightCollidingObjectsCoroutine);
        }

        if (collidingObjectsCommandBuffer != null) {
            Camera.main.RemoveCommandBuffer(CameraEvent.AfterSkybox, collidingObjectsCommandBuffer);
            collidingObjectsCommandBuffer = null;
        }

        // Drops any Escape handler that a drag left pushed, so a disabled tool cannot be cancelled
        // later.
        EscapeHierarchy.Instance.remove(this.onEscapeBuilding);

        if (shouldDisableTerrainGridAndUndergroundMode) {
            gameController.park.forceDisableUndergroundMode();
            gameController.terrainGridProjector.setCurrentlyEnabled(false);
        }
    }

    protected virtual void OnDestroy() {
        if (gameController.isQuittingGame) return;

        if (animateHighlightCollidingObjectsCoroutine != null) {
            StopCoroutine(animateHighlightCollidingObjectsCoroutine);
        }

        if (collidingObjectsCommandBuffer != null) {
            Camera.main.RemoveCommandBuffer(CameraEvent.AfterSkybox, collidingObjectsCommandBuffer);
            collidingObjectsCommandBuffer = null;
        }

        // The ghost buffers are removed only here, not in OnDisable, so a re-enabled tool reuses
        // the same buffers.
        if (commandBufferStencil != null) {
            Camera.main.RemoveCommandBuffer(CameraEvent.AfterSkybox, commandBufferStencil);
        }

        if (commandBuffer != null) {
            Camera.main.RemoveCommandBuffer(CameraEvent.AfterSkybox, commandBuffer);
        }

        gameController.removeMouseTool(this);
    }

    protected void setMouseDown(bool newMouseDown) {
        // The equality check keeps onEscapeBuilding from being pushed twice onto the escape stack
        // or removed when it was never pushed.
        if (this.mouseDown == newMouseDown) return;

        this.mouseDown = newMouseDown;
        if (mouseDown) {
            EscapeHierarchy.Instance.push(this.onEscapeBuilding);
        } else {
            EscapeHierarchy.Instance.remove(this.onEscapeBuilding);
        }

        this.onMouseDownChanged();
    }

    /// <summary>
    /// While the mouse is held, pressing Escape runs this, which releases the drag and pops the
    /// handler through setMouseDown.
    /// </summary>
    protected virtual void onEscapeBuilding() {
        setMouseDown(false);
    }
    
    protected virtual void onMouseDownChanged() {}

    public virtual void onMouseToolEnable() {
       ScriptableSingleton<CursorManager>.Instance.setCursorType(CursorType.CONSTRUCT);
    }

    /// <summary>
    /// Clears the recorded ghost draws so no preview stays on screen, and resets the cursor only if
    /// it is still the construct cursor, leaving any cursor another tool set.
    /// </summary>
    public virtual void onMouseToolDisable() {
        clearGhostMaterial();
        if (ScriptableSingleton<CursorManager>.Instance.cursorType == CursorType.CONSTRUCT) {
            ScriptableSingleton<CursorManager>.Instance.setCursorType(CursorType.DEFAULT);
        }
    }

    public virtual void onMouseToolRemove() { }

    public virtual bool canEscapeMouseTool() {
        return canEscapeOut;
    }

    /// <summary>
    /// Blocks object picking while this tool is the active mouse tool.
    /// </summary>
    public virtual GameController.GameFeature getDisallowedFeatures() {
        return GameController.GameFeature.Picking;
    }

    /// <summary>
    /// Restarting stops any running flash first and removes its overlay buffer; a new coroutine
    /// creates a fresh one.
    /// </summary>
    protected void highlightCollidingObjects(params BuildableObject[] buildableObjects) {
        if (animateHighlightCollidingObjectsCoroutine != null) {
            StopCoroutine(animateHighlightCollidingObjectsCoroutine);
            animateHighlightCollidingObjectsCoroutine = null;
        }

        if (collidingObjectsCommandBuffer != null) {
            Camera.main.RemoveCommandBuffer(CameraEvent.AfterSkybox, collidingObjectsCommandBuffer);
            collidingObjectsCommandBuffer = null;
        }

        var collidingObjectsToHighlight = new List<BuildableObject>();

        // Several placed objects may collide with the same neighbour; that neighbour is added once
        // per source and is then drawn once per entry.
        for (int i = 0; i < buildableObjects.Length; ++i) {
            var collidingObjects = buildableObjects[i].getCollidingBuildableObjects(true);
            for (int j = 0; j < collidingObjects.Count; j++) {
                BuildableObject result = collidingObjects[j];
                if (isCollidingObjectThatShouldGetHighlighted(result)) {
                    collidingObjectsToHighlight.Add(result);
                }
            }
        }

        if (collidingObjectsToHighlight.Count > 0) {
            animateHighlightCollidingObjectsCoroutine =
                StartCoroutine(animateHighlightCollidingObjects(collidingObjectsToHighlight));
        }
    }

    /// <summary>
    /// Only objects that placement cannot clear on its own are flashed: those that cannot be
    /// auto-removed, or those marked indestructible.
    /// </summary>
    protected virtual bool isCollidingObjectThatShouldGetHighlighted(BuildableObject buildableObject) {
        return buildableObject != null && (!buildableObject.canAutoRemove || buildableObject.isMarkedIndestructible);
    }

    /// <summary>
    /// Records one red overlay draw per material slot of every renderer in the colliding objects,
    /// then animates a shared fade value for one second of unscaled time, so the flash also runs
    /// while the game is paused.
    /// </summary>
    private IEnumerator animateHighlightCollidingObjects(List<BuildableObject> collidingObjects) {
        if (collidingObjectsCommandBuffer == null) {
            collidingObjectsCommandBuffer = new CommandBuffer();
            collidingObjectsCommandBuffer.name = "Builder Colliding Objects Overlay";
            Camera.main.AddCommandBuffer(CameraEvent.AfterSkybox, collidingObjectsCommandBuffer);
        } else {
            collidingObjectsCommandBuffer.Clear();
        }

        var mainTexturePropertyID = Shader.PropertyToID("_MainTex");
        var colorPropertyID = Shader.PropertyToID("_Color");
        var fadePropertyID = Shader.PropertyToID("_Fade");

        foreach (var collidingObject in collidingObjects) {
            if (collidingObject == null) continue;
            foreach (Renderer renderer in collidingObject.GetComponentsInChildren<Renderer>()) {
                // Layer 1 is Unity's built-in TransparentFX layer.
                if (renderer.gameObject.layer == 1 || !renderer) continue;

                //use GetComponentInParent instead of GetComponentsInParents for performance
                if (renderer.GetComponentInParent<SerializedMonoBehaviour>() != collidingObject) continue;

                Material[] renderMaterials = renderer.sharedMaterials; //use shared materials to prevent material copies
                for (int i = 0; i < renderMaterials.Length; i++) {
                    Texture texture = null;
                    if (renderMaterials[i].HasProperty(mainTexturePropertyID)) {
                        texture = renderMaterials[i].GetTexture(mainTexturePropertyID);
                    }

                    collidingObjectsCommandBuffer.SetGlobalTexture(mainTexturePropertyID, texture);
                    collidingObjectsCommandBuffer.SetGlobalColor(colorPropertyID, Color.red);
                    collidingObjectsCommandBuffer.DrawRenderer(renderer, ScriptableSingleton<AssetManager>.Instance
                        .collidingObjectsHighlightOverlayMaterial, i);
                }
            }
        }

        // The fade is (cos(3πt)+1)/2. At t = 0 it is 1, at t = 1/3 it is 0, at t = 2/3 it is 1 and
        // at t = 1 it is 0, giving two visible flashes that end fully faded before the buffer is
        // removed.
        float t = 0f;
        while (t < 1f) {
            t = Mathf.Clamp01(t + Time.unscaledDeltaTime);
            collidingObjectsCommandBuffer.SetGlobalFloat(fadePropertyID,
                (Mathf.Cos(t * Mathf.PI * 3) + 1) / 2);

            yield return null;
        }

        if (collidingObjectsCommandBuffer != null) {
            Camera.main.RemoveCommandBuffer(CameraEvent.AfterSkybox, collidingObjectsCommandBuffer);
            collidingObjectsCommandBuffer = null;
        }
    }

    /// <summary>
    /// Empties both ghost buffers but keeps them attached to the camera; callers record a fresh
    /// preview after clearing, otherwise draws accumulate across calls.
    /// </summary>
    protected void clearGhostMaterial() {
        commandBuffer?.Clear();
        commandBufferStencil?.Clear();
    }

    /// <summary>
    /// Records the renderers under transform into the ghost buffers. Calls add to what is already
    /// recorded, so the same transform can be drawn over again until clearGhostMaterial runs.
    /// </summary>
    protected virtual void turnIntoGhostMaterial(Transform transform, Material material) {
        // Both buffers are created together, so checking one of them is enough. The stencil buffer
        // is added to the camera first, so at the same camera event it executes before the ghost
        // pass.
        if (commandBuffer == null) {
            commandBufferStencil = new CommandBuffer();
            commandBufferStencil.name = "Builder Ghost Stencil";
            Camera.main.AddCommandBuffer(CameraEvent.AfterSkybox, commandBufferStencil);

            commandBuffer = new CommandBuffer();
            commandBuffer.name = "Builder Ghost";
            Camera.main.AddCommandBuffer(CameraEvent.AfterSkybox, commandBuffer);
        }


        foreach (Renderer renderer in transform.GetComponentsInChildren<Renderer>()) {
            if (renderer.gameObject.layer == 1) continue;
            // Particle, trail and line renderers are left out of the ghost.
            if (renderer is ParticleSystemRenderer || renderer is TrailRenderer || renderer is LineRenderer) continue;

            Material[] renderMaterials = renderer.sharedMaterials; //use shared materials to prevent material copies
            for (int i = 0; i < renderMaterials.Length; i++) {
                Texture texture = null;
                if (renderMaterials[i].HasProperty(mainTexturePropertyID)) {
                    texture = renderMaterials[i].GetTexture(mainTexturePropertyID);
                }

                //draws stencil first, writes into stencil buffer
                commandBufferStencil.SetGlobalTexture(mainTexturePropertyID, texture);
                commandBuffer.SetGlobalTexture(mainTexturePropertyID, texture);
                commandBufferStencil.DrawRenderer(renderer, ghostStencilMaterial, i);
                //Afterwards, real ghost pass, respsecting stencil buffer.
                //Since the stencil is only influenced by the renderer itself and not its current material, we can change the material here without messing up a begin or end stencil marker.
                commandBuffer.DrawRenderer(renderer, material, i);
            }
        }
    }
}
