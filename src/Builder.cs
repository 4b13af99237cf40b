/*
 * Runs an interactive placement tool in which a semi-transparent copy of a template object follows
 * the mouse, snaps to a height grid, can be rotated, resized and recoloured, and is checked for
 * buildability and cost before a click turns it into build commands. Update drives the flow each
 * frame: it reads input, moves the logical position ghostPos, eases the visible ghost toward it,
 * and re-runs canBuildAt when something changed. It then refreshes the indicator, materials and
 * price tag, and on mouse release builds directly or through a confirmation window. Subclasses
 * supply the build commands, the indicators and the auto-rotation. The static dictionaries keep
 * size, colour and particle settings per reference name across builders, and the static
 * fixed-height fields carry a chosen height from one builder to the next. setBuiltObject must run
 * before Start, because Start's Initialize builds the ghost from builtObjectGO.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.Assertions.Comparers;
using UnityEngine.Rendering;

public abstract class Builder : BuilderBase
{
    /// <summary>
    /// Screen-space offset given to each new price tag. It is static, so every builder shares the
    /// same value.
    /// </summary>
    public static Vector3 moneyLabelScreenOffset = new Vector3(60, -20, 0);

    /// <summary>
    /// Keyed by getReferenceName(), so every instance of the same object type shares one stored
    /// value. These static entries outlive any single builder; they are written only through the
    /// store methods, which also raise the matching static event.
    /// </summary>
    protected static Dictionary<string, float> buildableObjectCustomSizes = new Dictionary<string, float>();
    protected static Dictionary<string, Color[]> buildableObjectCustomColors = new Dictionary<string, Color[]>();
    protected static Dictionary<string, float> buildableObjectParticleSystemSettingValues = new Dictionary<string, float>();

    /// <summary>
    /// Template object the preview is cloned from. Cloning happens in
    /// instantiateBuildableObjectPreview, so changing this value alone does not rebuild an existing
    /// ghost.
    /// </summary>
    public BuildableObject builtObjectGO { get; private set; }

    /// <summary>
    /// Preview instances parented under the ghost. Each one is tested in canBuildAt, priced in
    /// calculateTotalBuildingCosts and recoloured; clearGhost empties the list after killing them.
    /// </summary>
    protected List<BuildableObject> actualBuiltObjects = new List<BuildableObject>();

    /// <summary>
    /// forward and rotation are kept in step (rotation is always LookRotation(forward) when set
    /// here); the starting facing is -z.
    /// </summary>
    protected Vector3 forward = -Vector3.forward;
    protected Quaternion rotation = Quaternion.LookRotation(-Vector3.forward);
    /// <summary>
    /// Offset that tilts the visible ghost. updateGhostToHitSurface adds lag times acceleration to
    /// it, and Update multiplies it by drag every frame. Example: a lag of 2 units adds 0.5, and
    /// after one frame it decays to 0.225.
    /// </summary>
    protected Vector3 ghostVelocity = Vector3.zero;
    /// <summary>
    /// Combined with the fixed-height toggle when the height key is released. While false, the
    /// toggle cannot stay on.
    /// </summary>
    protected bool maintainGhostHeight = true;
    
    protected float acceleration = 0.25f;
    protected float drag = 0.45f;
    /// <summary>
    /// World-unit distance the mouse must move across the horizontal plane, while held, before a
    /// press counts as a drag rather than a click.
    /// </summary>
    protected float clickDragThreshold = 0.5f;
    /// <summary>
    /// When true, a successful build releases the ghost and tag; when false, the ghost is hidden
    /// and re-shown on the next movement so further objects can be placed.
    /// </summary>
    protected bool onlyBuildOne = true;

    /// <summary>
    /// When false, Update leaves the visible ghost transform alone, skips the tilt and hover, and
    /// does not move the build indicator.
    /// </summary>
    protected bool moveGhostToPreviewPosition = true;
    /// <summary>
    /// Eased copy of rotation that the visible ghost turns toward at 20 times the frame time.
    /// </summary>
    protected Quaternion ghostForwardRotation = Quaternion.identity;

    protected bool showPriceTag = true;

    public CaldavoEvent turnSound;
    /// <summary>
    /// Records at mouse down whether the hit layer was anything other than terrain.
    /// </summary>
    protected bool clickedOnPath;

    /// <summary>
    /// Logical, snapped target position. The visible ghost lags behind it; Update places the ghost
    /// here only temporarily while checks run.
    /// </summary>
    protected Vector3 ghostPos;

    /// <summary>
    /// Per-builder switch. When on, getHitInfo intersects a horizontal plane at fixedGhostHeight
    /// and Update forces ghostPos.y to it.
    /// </summary>
    protected bool useFixedGhostHeight;

    /// <summary>
    /// Static, so a height fixed in one builder is reused by the next builder that turns on
    /// useFixedGhostHeight.
    /// </summary>
    protected static float fixedGhostHeight;

    /// <summary>
    /// Static flag set whenever a fixed height is recorded. Releasing the height key keeps
    /// useFixedGhostHeight only while this is set.
    /// </summary>
    protected static bool hasFixedGhostHeight;

    /// <summary>
    /// Empty container object. Previews are children at local zero, so moving or rotating it moves
    /// them all.
    /// </summary>
    protected GameObject ghost;

    /// <summary>
    /// Optional transform that follows ghostPos and rotation directly, without easing, when it is
    /// non-null.
    /// </summary>
    protected Transform ghostBuildVolume;

    /// <summary>
    /// Recreated by Update whenever the build result changes, the ghost changes or this field is
    /// null.
    /// </summary>
    protected GameObject buildIndicator;

    /// <summary>
    /// Default mask for getHitInfo. OnEnable resets it every time the builder is enabled.
    /// </summary>
    protected int hitLayerMask;

    /// <summary>
    /// Forces the next Update to recompute canBuild, the indicator and the ghost material. Update
    /// clears it after the indicator and material steps.
    /// </summary>
    protected bool ghostChanged;

    /// <summary>
    /// While true, mouse movement does not reposition the ghost. A confirmation window sets it so
    /// the object stays where the click happened.
    /// </summary>
    protected bool dontReposition;

    protected BlueprintRenderer blueprintRenderer;

    protected BuilderHeightMarker builderHeightMarker;

    protected MultiObjectBuildType multiObjectBuildType;
    
    /// <summary>
    /// World hit position recorded at mouse down.
    /// </summary>
    protected Vector3 buildStartWorldHitPosition;

    /// <summary>
    /// Anchor for the height drag. The mouse's vertical screen distance from this point's
    /// projection sets the new height.
    /// </summary>
    protected Vector3 changeHeightStartWorldPosition;
    /// <summary>
    /// True while the height key is held. It switches Update from surface tracking to vertical
    /// dragging and makes the underground check run immediately instead of delayed.
    /// </summary>
    protected bool changeHeight;
    /// <summary>
    /// Whether the current height drag actually changed the height. If not, releasing the key
    /// toggles the fixed height instead.
    /// </summary>
    private bool hasChangedHeight;

    /// <summary>
    /// Set when a click-drag rotated the object, so that release does not also build.
    /// onMouseDownChanged clears it when the button goes up.
    /// </summary>
    protected bool dontBuildDuringThisClick;
    protected MoneyLabel priceTag;
    
    /// <summary>
    /// When non-null, ghost materials and the multiplayer preview are applied to this single object
    /// instead of to each preview instance.
    /// </summary>
    protected GameObject combinedHullMesh;
    
    /// <summary>
    /// Open confirmation window, if any. OnDisable cancels it and both of its callbacks null this
    /// field.
    /// </summary>
    protected ConfirmationWindow confirmationWindow;

    /// <summary>
    /// Blocks getAutoRotation after a manual rotation or a drag. It is cleared only when the mouse
    /// button is released.
    /// </summary>
    private bool dontAutoRotate;

    /// <summary>
    /// Last displayed rotation, including the tilt. The cannot-build wobble oscillates around it
    /// and restores it.
    /// </summary>
    private Quaternion ghostRotation;

    /// <summary>
    /// Per-object canBuild results. Update clears this before each recompute, so canBuildAt and
    /// calculateTotalBuildingCosts call each object's canBuild() at most once per recompute. Later
    /// calls, such as the one on mouse up, reuse these results until the next clear.
    /// </summary>
    private Dictionary<BuildableObject, BuildableObject.CanBuild> builtObjectsCanBuildCache =
        new Dictionary<BuildableObject, BuildableObject.CanBuild>();

    /// <summary>
    /// Result of the last recompute. Update compares it with the previous frame's value to decide
    /// whether the indicator and materials need rebuilding.
    /// </summary>
    private BuildableObject.CanBuild canBuild;

    /// <summary>
    /// Handle of the pending delayed underground check, kept so a new request or a disable can stop
    /// it.
    /// </summary>
    private Coroutine checkEnableUndergroundModeDelayedCoroutine;

    public enum MultiObjectBuildType
    {
        /// <summary>
        /// Any failing preview fails the whole build, and the ghost is coloured as one unit in
        /// Update.
        /// </summary>
        DONT_BUILD_IF_ONE_OBJECT_FAILS,
        /// <summary>
        /// Failing previews are skipped, left out of the price and coloured one by one inside
        /// canBuildAt. The build still proceeds for the rest.
        /// </summary>
        ONLY_BUILD_NON_FAILING_OBJECTS,
    }

    /// <summary>
    /// Called by buildObjects only after canBuildAt passes. Null entries are skipped, and the first
    /// non-null command carries the multiplayer preview data.
    /// </summary>
    protected abstract IEnumerable<AbstractBaseBuildCommand> generateBuildCommands();

    /// <summary>
    /// Called by Update when the result is buildable and the indicator needs renewal. While
    /// buildIndicator is still null afterwards, Update calls this again each frame.
    /// </summary>
    protected abstract void instantiateBuildIndicator();

    protected abstract void instantiateNoBuildIndicator();

    /// <summary>
    /// Desired facing. Return Vector3.zero for no change; a non-zero value is applied only when
    /// building is possible (or the override allows it) and its dot product with forward is below
    /// 0.9.
    /// </summary>
    protected abstract Vector3 getAutoRotation();

    /// <summary>
    /// Overwrites any earlier size for this object type and notifies static listeners with the same
    /// object.
    /// </summary>
    public static void storeCustomSize(BuildableObject buildableObject, float size)
    {
        buildableObjectCustomSizes[buildableObject.getReferenceName()] = size;

        OnCustomSizeChanged?.Invoke(buildableObject);
    }

    public static void storeCustomColors(BuildableObject buildableObject, Color[] colors)
    {
        buildableObjectCustomColors[buildableObject.getReferenceName()] = colors;

        OnCustomColorsChanged?.Invoke(buildableObject);
    }

    public static void storeParticleSystemSettingValue(BuildableObject buildableObject, float value)
    {
        buildableObjectParticleSystemSettingValues[buildableObject.getReferenceName()] = value;
        
        OnParticleSystemSettingValueChanged?.Invoke(buildableObject);
    }

    public delegate void OnBuildTriggeredHandler();
    public delegate void OnCancelledEventHandler();

    public event OnBuildTriggeredHandler OnBuildTriggered;
    public event OnCancelledEventHandler OnCancelled;

    public static event OnCustomColorsChangedHandler OnCustomColorsChanged;
    public static event OnCustomSizeChangedHandler OnCustomSizeChanged;
    public static event OnParticleSystemSettingValueChangedHandler OnParticleSystemSettingValueChanged;

    public delegate void OnCustomColorsChangedHandler(BuildableObject buildableObject);
    public delegate void OnCustomSizeChangedHandler(BuildableObject buildableObject);
    public delegate void OnParticleSystemSettingValueChangedHandler(BuildableObject buildableObject);

    /// <summary>
    /// Matches by reference name, so a value stored from any instance of the same type is returned.
    /// </summary>
    public static bool tryGetStoredCustomSize(BuildableObject buildableObject, out float size)
    {
        return buildableObjectCustomSizes.TryGetValue(buildableObject.getReferenceName(), out size);
    }

    public static bool tryGetStoredCustomColors(BuildableObject buildableObject, out Color[] colors)
    {
        return buildableObjectCustomColors.TryGetValue(buildableObject.getReferenceName(), out colors);
    }
    
    public static bool tryGetParticleSystemSettingValue(BuildableObject buildableObject, out float value)
    {
        return buildableObjectParticleSystemSettingValues.TryGetValue(buildableObject.getReferenceName(), out value);
    }

    /// <summary>
    /// Restores what OnDisable hid, registers cancelBuilding with the escape stack when allowed,
    /// and sets ghostChanged so the first Update recomputes buildability. Hints are only refreshed
    /// once a template is set.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();
        hitLayerMask = 4608;
        ghostChanged = true;
        if (canEscapeOut)
        {
            EscapeHierarchy.Instance.push(cancelBuilding);
        }

        if (ghost != null)
        {
            ghost.gameObject.SetActive(true);
        }

        if (blueprintRenderer != null)
        {
            blueprintRenderer.gameObject.SetActive(true);
        }

        if (priceTag != null)
        {
            priceTag.gameObject.SetActive(true);
        }

        if (builderHeightMarker != null)
        {
            builderHeightMarker.gameObject.SetActive(true);
        }

        if (buildIndicator != null)
        {
            buildIndicator.gameObject.SetActive(true);
        }

        if (builtObjectGO != null)
        {
            updateTutorial();
        }
    }

    /// <summary>
    /// Returns early while the game is quitting. Otherwise it stops the pending underground check,
    /// unregisters escape, hides every helper object, clears ghost materials and hints, and cancels
    /// any open confirmation window so its build callback cannot run.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();
        if (GameController.Instance.isQuittingGame) return;
        
        if (checkEnableUndergroundModeDelayedCoroutine != null)
        {
            StopCoroutine(checkEnableUndergroundModeDelayedCoroutine);
        }
        
        if (canEscapeOut)
        {
            EscapeHierarchy.Instance.remove(cancelBuilding);
        }
        
        if (ghost != null)
        {
            ghost.gameObject.SetActive(false);
        }

        if (blueprintRenderer != null)
        {
            blueprintRenderer.gameObject.SetActive(false);
        }

        if (priceTag != null)
        {
            priceTag.gameObject.SetActive(false);
        }

        if (builderHeightMarker != null)
        {
            builderHeightMarker.gameObject.SetActive(false);
        }

        if (buildIndicator != null)
        {
            buildIndicator.gameObject.SetActive(false);
        }

        clearGhostMaterial();
        
        HintMessages.Instance.hideAll();
        if (confirmationWindow != null)
        {
            confirmationWindow.cancel();
            confirmationWindow = null;
        }
    }

    /// <summary>
    /// Re-runs the enable logic when this builder becomes the active mouse tool, and re-announces
    /// the builder to multiplayer peers.
    /// </summary>
    public override void onMouseToolEnable()
    {
        base.onMouseToolEnable();
        
        OnEnable();
        
        sendStartBuilderCommand();
    }

    /// <summary>
    /// Runs the disable logic and, when a template exists, asks the multiplayer controller to hide
    /// this player's cursor attachment.
    /// </summary>
    public override void onMouseToolDisable()
    {
        base.onMouseToolDisable();
        
        OnDisable();
        
        if (builtObjectGO != null)
        {
            CommandController.Instance.multiplayerController?.sendHideCursor();
        }
    }

    /// <summary>
    /// Builds the ghost, shows hints and announces the builder. builtObjectGO must already be set
    /// for a real preview to appear.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        
        Initialize();
        updateTutorial();

        sendStartBuilderCommand();
    }

    /// <summary>
    /// Runs only in multiplayer mode with a template. It sends the template's own CustomSize value,
    /// or 1 when that component is absent, and its colours, or null when absent, together with the
    /// current rotation.
    /// </summary>
    protected virtual void sendStartBuilderCommand()
    {
        if (builtObjectGO == null || !CommandController.Instance.isInMultiplayerMode())
        {
            return;
        }

        float startBuilderSize = 1;

        CustomSize customSize = builtObjectGO.GetComponent<CustomSize>();
        if (customSize != null)
        {
            startBuilderSize = customSize.getValue();
        }
        
        Color[] startBuilderColors = null;

        CustomColors customColors = builtObjectGO.GetComponent<CustomColors>();
        if (customColors != null)
        {
            startBuilderColors = customColors.getColors();
        }

        CommandController.Instance.addCommand(new StartBuilderCommand(builtObjectGO, this.rotation, startBuilderSize, startBuilderColors));
    }

    protected virtual void Initialize()
    {
        instantiateGhost();
    }

    /// <summary>
    /// Destroy is deferred by Unity until the end of the frame, so OnCancelled handlers run while
    /// this object still exists. OnDestroy later releases the ghost and helpers.
    /// </summary>
    public virtual void cancelBuilding()
    {
        if (this.gameObject != null)
        {
            Destroy(this.gameObject);
        }

        if (OnCancelled != null)
        {
            OnCancelled();
        }
    }

    /// <summary>
    /// releaseData runs first, so calling this again replaces the previous ghost, price tag,
    /// blueprint renderer and height marker. The blueprint renderer and height marker are created
    /// after the preview because both reference the ghost.
    /// </summary>
    protected virtual void instantiateGhost()
    {
        releaseData();

        instantiatePriceTag();

        instantiateBuildableObjectPreview();

        if (usesBlueprintRenderer())
        {
            this.blueprintRenderer = Instantiate(ScriptableSingleton<AssetManager>.Instance.blueprintCameraGO);
            this.blueprintRenderer.blueprintObject = this.ghost;
        }

        this.instantiateHeightMarker();
    }

    /// <summary>
    /// No price tag is created in the scenario editor or when showPriceTag is off. updatePriceTag
    /// and buildObjects then skip it through their null checks.
    /// </summary>
    protected void instantiatePriceTag()
    {
        if (showPriceTag && !GameController.Instance.isInScenarioEditor)
        {
            this.priceTag = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.moneyLabelGO);
            this.priceTag.screenOffset = moneyLabelScreenOffset;
        }
    }

    /// <summary>
    /// The marker is created only when height can change or use is forced, and not when it is
    /// force-disabled. Its step matches getHeightChangeDelta and its active state follows this
    /// builder's enabled flag.
    /// </summary>
    protected virtual void instantiateHeightMarker()
    {
        if (canChangeHeight() || forceUseHeightMarker())
        {
            if (!forceDontUseHeightMarker())
            {
                this.builderHeightMarker = Instantiate(ScriptableSingleton<AssetManager>.Instance.builderHeightMarkerGO);
                this.builderHeightMarker.attachedTo = this.ghost.transform;
                this.builderHeightMarker.heightChangeDelta = getHeightChangeDelta();
                this.builderHeightMarker.transform.position = Vector3.zero;
                this.builderHeightMarker.transform.parent = this.transform;
                this.builderHeightMarker.gameObject.SetActive(this.enabled);
            }
        }
    }

    /// <summary>
    /// Clones the template under a new "Ghost" container at the snapped ghostPos, marks the clone
    /// as a non-refundable, non-serialized preview, and applies stored custom settings before
    /// Initialize. Without a template, an "EmptyGhost" is made with no previews, so canBuildAt only
    /// checks that a cost of 0 is affordable.
    /// </summary>
    protected virtual void instantiateBuildableObjectPreview()
    {
        if (builtObjectGO != null)
        {
            BuildableObject buildableObject = Instantiate(this.builtObjectGO);
            this.onNewGhostInstantiated(buildableObject);
            this.actualBuiltObjects.Add(buildableObject);
            this.ghost = new GameObject("Ghost");
            this.ghost.transform.position = makeValidPreviewPosition(ghostPos);
            this.ghost.transform.rotation = this.rotation;
            buildableObject.transform.SetParent(this.ghost.transform);
            buildableObject.transform.localPosition = Vector3.zero;
            buildableObject.transform.localRotation = Quaternion.identity;
            buildableObject.gameObject.SetActive(true);
            buildableObject.canBeRefunded = false;
            buildableObject.dontSerialize = true;
            buildableObject.isPreview = true;
            applyCustomGhostProperties(buildableObject);
            buildableObject.Initialize();
            this.ghostChanged = true;
            this.ghost.gameObject.SetActive(this.enabled);
        }
        else
        {
            this.ghost = new GameObject("EmptyGhost");
        }
    }

    /// <summary>
    /// Looks up stored values by the template's reference name. A size is applied and followed by
    /// updateLogicTransform; a particle value is applied only when the clone has that component.
    /// </summary>
    protected virtual void applyCustomGhostProperties(BuildableObject buildableObject)
    {
        float size;
        if (tryGetStoredCustomSize(this.builtObjectGO, out size))
        {
            buildableObject.GetComponent<CustomSize>()?.setValue(size);
            buildableObject.updateLogicTransform();
        }

        float setValue;
        if (tryGetParticleSystemSettingValue(builtObjectGO, out setValue))
        {
            buildableObject.GetComponent<CustomParticleSystemSettings>()?.setValue(setValue);
        }
        
        Color[] r;
        if (tryGetStoredCustomColors(this.builtObjectGO, out r))
        {
            buildableObject.GetComponent<CustomColors>().setColors(r);
        }
    }

    /// <summary>
    /// Shows the rotation and height hints only when this builder allows those actions.
    /// </summary>
    protected virtual void updateTutorial()
    {
        //hints
        HintMessages.Instance.setVisible("ObjectChangeRotation", canManuallyRotate());
        HintMessages.Instance.setVisible("ObjectChangeHeight", canChangeHeight());
        HintMessages.Instance.setVisible("ObjectDelete", true);
    }

    protected virtual void onNewGhostInstantiated(BuildableObject buildableObjectInstance)
    {
    }

    /// <summary>
    /// Skipped while quitting. Otherwise it unregisters escape and destroys the ghost and its
    /// helpers.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        
        if (GameController.Instance.isQuittingGame) return;
        
        if (canEscapeOut)
        {
            EscapeHierarchy.Instance.remove(cancelBuilding);
        }

        this.releaseData();
    }

    protected virtual void Update()
    {
        // Nothing to place or check without a ghost, for example after a one-shot build released
        // it.
        if (ghost == null)
        {
            return;
        }

        // As a mouse tool, this builder reacts only while it is the active tool.
        if (isMouseTool && !gameController.isActiveMouseTool(this))
        {
            return;
        }

        // Snapshot of the logical pose before input is handled, used below to detect movement and
        // rotation made this frame.
        Vector3 ghostPosition = ghostPos;
        Quaternion rotation = this.rotation;

        if (canChangeHeight())
        {
            // Starting a height drag anchors it at the current hit point and resets
            // hasChangedHeight so release can tell a tap from a drag.
            if (InputManager.getKeyDown("BuildingChangeHeight"))
            {
                changeHeight = true;
                hasChangedHeight = false;

                BuilderMousePositionInfo hitInfo = getHitInfo(Input.mousePosition);
                if (hitInfo.hitSomething)
                {
                    changeHeightStartWorldPosition = hitInfo.hitPosition;
                }
            }
            else if (InputManager.getKeyUp("BuildingChangeHeight"))
            {
                changeHeight = false;
                
                // A tap without dragging toggles the fixed height. The line after the toggle keeps
                // it on only if a fixed height has ever been recorded and maintainGhostHeight
                // allows it; for example, a first tap with no recorded height ends with the flag
                // still off.
                if (!hasChangedHeight)
                {
                    useFixedGhostHeight = !useFixedGhostHeight;
                }
                
                useFixedGhostHeight &= hasFixedGhostHeight && maintainGhostHeight;
            }
            else if (InputManager.getKey("BuildingSnapToHeight"))
            {
                var hitInfo = Utility.getObjectBelowMouse<BuildableObject>(0);

                if (hitInfo.hitSomething)
                {
                    useFixedGhostHeight = true;
                    fixedGhostHeight = getRoundedHeight(((BuildableObject) hitInfo.hitObject).transform.position.y);
                }
            }
        }

        // Holding the height key while rotating turns the other way, giving -90 instead of +90
        // degrees.
        if (canManuallyRotate() && InputManager.getKeyDown("BuildingRotateObject") && !UIUtility.isInputFieldFocused())
        {
            int rotationDirection = 1;
            if (InputManager.getKey("BuildingChangeHeight"))
            {
                rotationDirection = -1;
            }

            this.changeRotation(rotationDirection);
            this.onRotationChanged();
        }
        
        // The size changes by 0.01 for every frame the key is held, so the rate depends on frame
        // rate.
        if (InputManager.getKey("BuildingIncreaseObjectSize") && !UIUtility.isInputFieldFocused())
        {
            changeSize(0.01f);
        }
        else if (InputManager.getKey("BuildingDecreaseObjectSize") && !UIUtility.isInputFieldFocused())
        {
            changeSize(-0.01f);
        }
        
        // Without the button held, the ghost follows the mouse unless a confirmation window has
        // frozen it.
        if (!mouseDown)
        {
            if (!dontReposition)
            {
                if (changeHeight)
                {
                    Vector3 screenSpace =
                        Camera.main.WorldToScreenPoint(this.changeHeightStartWorldPosition);
                    
                    // pixelHeightMultiplier is the number of screen pixels one world unit spans
                    // upward at the anchor, with a minimum of 20. Example: at 50 px per unit, with
                    // the mouse 125 px above the anchor, heightDelta is 2.5, so an anchor at y 0
                    // gives a snapped newHeight of 2.5 with the default 0.5 step.
                    float pixelHeightMultiplier = Mathf.Max(20f, Vector3.Distance(Camera.main.WorldToScreenPoint(this.changeHeightStartWorldPosition + Vector3.up), screenSpace));
                    float heightDelta = (Input.mousePosition.y - screenSpace.y) / pixelHeightMultiplier;
                    float startHeight = this.makeValidPreviewPosition(this.changeHeightStartWorldPosition).y;
                    float newHeight = this.makeValidPreviewPosition(this.changeHeightStartWorldPosition + Vector3.up * heightDelta).y;
                    // The fixed height is committed only once the snapped height differs from the
                    // start, or if it was already fixed, so a still mouse does not fix the height.
                    if (newHeight != startHeight || this.useFixedGhostHeight)
                    {
                        this.useFixedGhostHeight = true;
                        Builder.fixedGhostHeight = newHeight;
                        Builder.hasFixedGhostHeight = true;
                    }
                    
                    this.hasChangedHeight |= newHeight != startHeight;
                }
                else
                {
                    // Normal mode: raycast the surface under the mouse and move ghostPos there. A
                    // miss leaves ghostPos unchanged.
                    currentMousePositionInfo = getHitInfo(Input.mousePosition);
                    if (currentMousePositionInfo.hitSomething)
                    {
                        updateGhostToHitSurface(ghostPosition, rotation);
                    }
                }
                  
                // A fixed height overrides whatever y the surface or drag produced.
                if (useFixedGhostHeight)
                {
                    ghostPos.y = fixedGhostHeight;
                }

                onNewGhostTargetPosition(ghostPos);
            }
        }
        else
        {
            // With the button held, the mouse is projected onto a horizontal plane through the
            // press point, and the offset's dominant axis picks a cardinal direction. Example:
            // offset (0.8, 0, -0.3) becomes (1, 0, 0). Nothing happens until the offset reaches
            // clickDragThreshold.
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            Plane plane = new Plane(Vector3.up, this.mouseDownWorldPosition);
            
            float distance = 0f;
            if (plane.Raycast(ray, out distance))
            {
                Vector3 target = ray.GetPoint(distance) - this.mouseDownWorldPosition;
                target.y = 0f;

                if (target.magnitude >= this.clickDragThreshold)
                {
                    if (Mathf.Abs(target.x) > Mathf.Abs(target.z))
                    {
                        target.z = 0f;
                    }
                    else
                    {
                        target.x = 0f;
                    }
                    target.Normalize();

                    // A drag takes over facing, so auto-rotation stops until release.
                    this.dontAutoRotate = true;
                    
                    // The drag point passed on is re-projected at the ghost's height, not at the
                    // press height.
                    plane = new Plane(Vector3.up, this.ghostPos);
                    plane.Raycast(ray, out distance);

                    handleClickDrag(ray.GetPoint(distance), target);
                }
            }
        }

        if (checkIsMouseDown())
        {
            // A press over UI is discarded, and mouseDown is cleared so release does not build.
            if (UIUtility.isMouseOverUIElement())
            {
                setMouseDown(false);
                return;
            }
            BuilderMousePositionInfo mouseDownHitInfo = getHitInfo(Input.mousePosition);
            this.mouseDownWorldPosition = mouseDownHitInfo.hitPosition;
            this.buildStartWorldHitPosition = this.mouseDownWorldPosition;
            // Any hit layer other than terrain counts as clicking on a path for this flag.
            this.clickedOnPath = (mouseDownHitInfo.hitLayerMask != LayerMasks.TERRAIN);

            setMouseDown(true);
        }
        
        var ghostHasMoved = false;
        if (moveGhostToPreviewPosition)
        {
            // The visible ghost eases toward a point getGhostOffsetY above the logical position,
            // at a rate of 14 times the unscaled frame time, so it moves even while the game is
            // paused.
            Vector3 targetGhostPosition = ghostPos + Vector3.up * getGhostOffsetY();
            
            this.ghost.transform.position =
                Vector3.Lerp(this.ghost.transform.position, targetGhostPosition,
                    Time.unscaledDeltaTime * 14f);
            Vector3 position = this.ghost.transform.position;
            
            // The hover bob applies only when both the offset and the range are non-zero. It
            // replaces the eased y with the target y plus a sine of ghostPulse.
            if (getGhostHoverRange() != 0f && getGhostOffsetY() != 0f)
            {
                position.y = targetGhostPosition.y +
                    Mathf.Sin(this.ghostPulse / 2f) * getGhostHoverRange();
            }
            this.ghost.transform.position = position;
            
            Quaternion localRotation = this.rotation;
            this.ghostForwardRotation = Quaternion.Lerp(this.ghostForwardRotation, localRotation,
                Time.unscaledDeltaTime * 20f);
            // Tilts the eased facing by the velocity vector added to up, so fast movement leans
            // the ghost toward where it came from. drag then decays the velocity.
            this.ghostRotation = Quaternion.FromToRotation(Vector3.up, ghostVelocity + Vector3.up) * this.ghostForwardRotation;

            ghostVelocity *= drag;
            this.ghost.transform.rotation = ghostRotation;
            
            if (this.ghostBuildVolume != null)
            {
                this.ghostBuildVolume.position = ghostPos;
                this.ghostBuildVolume.rotation = this.rotation;
            }

            // Counts as moved while still more than 0.01 units or at least 1 degree from the
            // target; this later triggers onPreviewPositionChanged.
            ghostHasMoved = (targetGhostPosition - position).sqrMagnitude >= Mathf.Pow(0.01f, 2) || ExtensionMethods.Angle(localRotation, ghostRotation) >= 1.0f;
        }
        if (!dontAutoRotate)
        {
            Vector3 autoRotation = getAutoRotation();
            // Auto-rotation needs the last result to be buildable, unless overridden, plus a
            // non-zero suggestion more than about 26 degrees (dot below 0.9) from the current
            // facing.
            if ((this.canBuild.result || autoRotateEvenIfBuildingIsImpossible()) && autoRotation != Vector3.zero && Vector3.Dot(autoRotation, forward) < 0.9f)
            {
                forward = autoRotation.normalized;
                this.rotation = Quaternion.LookRotation(forward);
                onRotationChanged();
            }
        }
        
        // The ghost is moved to its logical pose so previews are tested where they would really be
        // built. The eased pose saved here is put back after the click handling.
        Vector3 prevPosition = ghost.transform.position;
        Quaternion prevRot = ghost.transform.rotation;
        ghost.transform.position = ghostPos;
        ghost.transform.rotation = this.rotation;
        BuildableObject.CanBuild prevCanBuild = canBuild;
        bool ghostHasMovedFromLastFrame = ghostPos != ghostPosition;
        bool ghostRotationIsChangedFromLastFrame = this.rotation != rotation;
        bool ghostPositionIsChanged = ghostHasMovedFromLastFrame || ghostRotationIsChangedFromLastFrame;
        ghostHasMoved |= ghostHasMovedFromLastFrame;
        if (ghostPositionIsChanged)
        {
            // Re-shows a ghost hidden after a repeat build and forces a full refresh.
            if (!ghost.gameObject.activeSelf)
            {
                ghost.gameObject.SetActive(true);
                ghostChanged = true;
            }
            
            onGhostPositionOrRotationChanged();

        }

        // Any mouse-button release also forces a recompute. The cache is cleared first so each
        // preview's canBuild() is asked again at the new pose.
        if (ghostPositionIsChanged || ghostChanged || Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1))
        {
            this.builtObjectsCanBuildCache.Clear();
            canBuild = this.canBuildAt();

            // During a height drag the underground view updates at once; otherwise the check is
            // delayed 0.1 s and restarted on each change, so rapid movement triggers it only once
            // it settles.
            if (changeHeight)
            {
                checkEnableUndergroundMode();
            }
            else
            {
                checkEnableUndergroundModeDelayed();
            }
            
            this.updatePriceTag();
        }

        if (CommandController.Instance.isInMultiplayerMode())
        {
            // Cursor updates are sent only for real changes and not while the mouse is over UI.
            if (ghostHasMovedFromLastFrame && !UIUtility.isMouseOverUIElement())
            {
                CommandController.Instance.multiplayerController.sendCursorPosition(this.ghostPos);
            }

            if (ghostRotationIsChangedFromLastFrame && !UIUtility.isMouseOverUIElement())
            {
                CommandController.Instance.multiplayerController.sendCursorRotation(this.rotation);
            }
        }
        
        // The indicator is rebuilt when the result changes in an observable way, when it is
        // missing, or when the ghost changed.
        if (!canBuild.isEquivalent(prevCanBuild) || buildIndicator == null || ghostChanged)
        {
            destroyBuildIndicator();
            if (!canBuild.result)
            {
                instantiateNoBuildIndicator();
            }
            else
            {
                instantiateBuildIndicator();
            }
        }

        // Whole-ghost colouring for the all-or-nothing mode: red-type material on failure,
        // intersect material when the build would remove objects, normal otherwise. The other mode
        // colours previews inside canBuildAt.
        if (multiObjectBuildType == MultiObjectBuildType.DONT_BUILD_IF_ONE_OBJECT_FAILS && ghost.gameObject.activeSelf)
        {
            if (!canBuild.isEquivalent(prevCanBuild) || ghostChanged)
            {
                clearGhostMaterial();
                Material material;
                if (!canBuild.result)
                {
                    material = this.ghostCantBuildMaterial;
                }
                else if (canBuild.removesObjects)
                {
                    material = this.ghostIntersectMaterial;
                }
                else
                {
                    material = this.ghostMaterial;
                }
                
                if (this.combinedHullMesh != null)
                {
                    this.turnIntoGhostMaterial(this.combinedHullMesh.transform, material);
                }
                else
                {
                    for (int j = 0; j < this.actualBuiltObjects.Count; j++)
                    {
                        BuildableObject ghostInstance = this.actualBuiltObjects[j];
                        this.turnIntoGhostMaterial(ghostInstance.transform, material);
                    }
                }
            }
        }

        ghostChanged = false;
        // The indicator follows the logical position 0.05 units up, not the eased ghost.
        if (buildIndicator != null && moveGhostToPreviewPosition)
        {
            buildIndicator.transform.position = this.ghostPos + Vector3.up * 0.05f;
            setBuildIndicatorRotation();
        }
        
        if (checkIsMouseUp())
        {
            if (!mouseDown)
            {
                return;
            }
            // A press that ended a rotating drag only rotates; it builds nothing.
            if (this.dontBuildDuringThisClick)
            {
                setMouseDown(false);
                return;
            }
            // Re-checks with cached per-object results, which in the skip-failing mode also
            // reapplies per-object materials.
            BuildableObject.CanBuild prevBuildableAt = this.canBuildAt();
            if (prevBuildableAt.result)
            {
                if (prevBuildableAt.collidesWithObjects)
                {
                    this.highlightCollidingObjects(this.actualBuiltObjects.ToArray());
                }

                onBeforeBuild();

                // When confirmation is needed, building waits for the window's confirm callback,
                // and setMouseDown(false) below still runs immediately.
                if (requiresConfirmation())
                {
                    launchConfirmationWindow(() =>
                    {
                        this.buildObjects();
                    });
                }
                else
                {
                    this.buildObjects();
                }
            }
            else
            {
                ErrorMessageController.showErrorMessage(prevBuildableAt.message);
                if (prevBuildableAt.collidesWithObjects)
                {
                    this.highlightCollidingObjects(this.actualBuiltObjects.ToArray());
                }

                // Restarted by name so a new failure begins the wobble from the start instead of
                // stacking two.
                StopCoroutine("animateCantBuild");
                StartCoroutine("animateCantBuild");
            }
            setMouseDown(false);
        }

        ghost.transform.position = prevPosition;
        ghost.transform.rotation = prevRot;

        if (ghostHasMoved)
        {
            onPreviewPositionChanged();
        }
    }

    /// <summary>
    /// Snaps the hit point. When the previous position was exactly zero (nothing placed yet), the
    /// visible ghost jumps there instead of sliding in from the origin. The lag between the visible
    /// and new positions, times acceleration, is added to the tilt velocity.
    /// </summary>
    protected virtual void updateGhostToHitSurface(Vector3 prevGhostPos, Quaternion prevRotation)
    {
        var validGhostPos = makeValidPreviewPosition(currentMousePositionInfo.hitPosition);
        if (prevGhostPos == Vector3.zero && moveGhostToPreviewPosition)
        {
            ghost.transform.position = validGhostPos;
        }

        ghostVelocity += (ghost.transform.position - validGhostPos) * acceleration;
        ghostPos = validGhostPos;
    }

    protected virtual void onBeforeBuild()
    {
    }

    /// <summary>
    /// Confirmation is needed only when the scenario's goals report that building now would fail a
    /// no-building-while-paused goal.
    /// </summary>
    protected virtual bool requiresConfirmation()
    {
        bool isNonMandatoryGoal;
        return GameController.Instance.park.scenario.goals.buildingWillFailNoBuildingWhilePausingGoal(out isNonMandatoryGoal);
    }

    /// <summary>
    /// Freezes repositioning while the window is open, picks the optional-goal wording when that
    /// goal is not mandatory, and unfreezes on either answer. If the goal check no longer holds, it
    /// logs a warning and builds at once.
    /// </summary>
    protected virtual void launchConfirmationWindow(ConfirmationWindow.OnConfirmedHandler onConfirmedHandler)
    {
        bool isNonMandatoryGoal;
        if (GameController.Instance.park.scenario.goals.buildingWillFailNoBuildingWhilePausingGoal(out isNonMandatoryGoal))
        {
            this.dontReposition = true;

            var message = GlobalStrings.BUILDING_VIOLATES_NO_BUILDING_WHILE_PAUSING_GOAL;
            if (isNonMandatoryGoal)
            {
                message = GlobalStrings.BUILDING_VIOLATES_NO_BUILDING_WHILE_PAUSING_GOAL_OPTIONAL;
            }
            
            this.confirmationWindow = ConfirmationWindow.launch(message, () =>
            {
                this.dontReposition = false;
                this.confirmationWindow = null;
                onConfirmedHandler();
            }, () =>
            {
                this.dontReposition = false;
                this.confirmationWindow = null;
            });
        }
        else
        {
            Debug.LogWarning("Builder required a confirmation but did not open any window");
            onConfirmedHandler();
        }
    }
    
    /// <summary>
    /// Re-runs canBuildAt because time may have passed since release, for example while a
    /// confirmation window was open. Each non-null command is queued, and the first carries the
    /// preview data (null outside multiplayer).
    /// </summary>
    protected void buildObjects()
    {
        var canBuildResult = canBuildAt();
        if (canBuildResult.result)
        {
            onBeforeGenerateBuildCommands();

            int commandCount = 0;
            foreach(var command in generateBuildCommands())
            {
                if (command != null)
                {
                    if (commandCount == 0)
                    {
                        command.setBuildPreviewData(createBuildPreviewData());
                    }
                    
                    CommandController.Instance.addCommand(command);
                    ++commandCount;
                }
            }

            onAfterBuildCommandsTriggered();

            // One-shot builders let the tag float away and release everything. Once the destroyed
            // ghost compares as null, later Update calls stop at their null-ghost check.
            if (onlyBuildOne)
            {
                if (priceTag != null)
                {
                    priceTag.floatAwayFast();
                    priceTag = null;
                }

                this.releaseData();
            }
            else
            {
                // Repeat builders hide the ghost until the next movement and spawn a floating copy
                // of the tag, so the live tag stays in place for the next placement.
                this.ghostChanged = true;
                this.ghost.gameObject.SetActive(false);
                clearGhostMaterial();
                if (priceTag != null && !GameController.Instance.isInScenarioEditor && priceTag.money != 0f)
                {
                    MoneyLabel moneyLabel =
                        Instantiate(ScriptableSingleton<UIAssetManager>.Instance.moneyLabelGO);
                    moneyLabel.worldPosition = priceTag.worldPosition;
                    moneyLabel.useWorldPosition = priceTag.useWorldPosition;
                    moneyLabel.screenOffset = priceTag.screenOffset;
                    moneyLabel.screenPosition = priceTag.screenPosition;
                    moneyLabel.setMoney(priceTag.money);
                    moneyLabel.floatAwayFast();
                }
            }
        }
        else
        {
            ErrorMessageController.showErrorMessage(canBuildResult.message);

            StopCoroutine("animateCantBuild");
            StartCoroutine("animateCantBuild");
        }
    }

    protected virtual void onAfterBuildCommandsTriggered()
    {
        OnBuildTriggered?.Invoke();
    }

    /// <summary>
    /// Only in multiplayer: records every preview mesh into a command buffer attached to the main
    /// camera after forward transparent rendering, and hands the buffer over in the preview data.
    /// </summary>
    protected virtual AbstractBaseBuildCommand.BuildPreviewData createBuildPreviewData()
    {
        if (!CommandController.Instance.isInMultiplayerMode())
        {
            return null;
        }
        
        var buildPreviewData = new AbstractBaseBuildCommand.BuildPreviewData();
        var commandBuffer = new CommandBuffer();
        commandBuffer.name = "Multiplayer Build Preview Ghost";
        Camera.main.AddCommandBuffer(CameraEvent.AfterForwardAlpha, commandBuffer);

        if (combinedHullMesh != null)
        {
            addToMultiplayerBuildPreview(commandBuffer, combinedHullMesh.transform);
        }
        else
        {
            for (int j = 0; j < actualBuiltObjects.Count; j++)
            {
                BuildableObject ghostInstance = actualBuiltObjects[j];
                addToMultiplayerBuildPreview(commandBuffer, ghostInstance.transform);
            }
        }

        buildPreviewData.commandBuffer = commandBuffer;
        
        return buildPreviewData;
    }

    /// <summary>
    /// Objects on the TransparentFX layer and meshes without a renderer are skipped. Each sub-mesh
    /// index gets its own draw with the shared preview material, and the matching material's main
    /// texture is set globally just before it (null when absent), so each draw samples its own
    /// texture.
    /// </summary>
    private void addToMultiplayerBuildPreview(CommandBuffer commandBuffer, Transform transform)
    {
        MeshFilter[] meshFilters = transform.GetComponentsInChildren<MeshFilter>();
        foreach(MeshFilter meshFilter in meshFilters)
        {
            if(meshFilter.gameObject.layer != LayerMasks.ID_TRANSPARENTFX){
                MeshRenderer meshRenderer = meshFilter.GetComponent<MeshRenderer>();
                if (meshRenderer == null) continue;
                Material[] materials = meshRenderer.sharedMaterials;
                
                for (int i = 0; i < materials.Length; i++)
                {
                    Texture mainTexture = null;
                    if (materials[i].HasProperty(mainTexturePropertyID))
                    {
                        mainTexture = materials[i].GetTexture(mainTexturePropertyID);
                    }
                    
                    commandBuffer.SetGlobalTexture(mainTexturePropertyID, mainTexture);
                    commandBuffer.DrawMesh(meshFilter.sharedMesh, meshRenderer.localToWorldMatrix, ScriptableSingleton<AssetManager>.Instance.multiplayerBuildPreviewGhostMaterial, i);
                }
            }

        }
    }

    protected virtual void onBeforeGenerateBuildCommands()
    {
    }

    /// <summary>
    /// Overridable so subclasses can trigger placement from a different input.
    /// </summary>
    protected virtual bool checkIsMouseDown()
    {
        return Input.GetMouseButtonDown(0);
    }

    protected virtual bool checkIsMouseUp()
    {
        return Input.GetMouseButtonUp(0);
    }

    /// <summary>
    /// Notifies previews while the visible ghost is still easing or has moved this frame, so
    /// animated previews can follow.
    /// </summary>
    protected virtual void onPreviewPositionChanged()
    {
        foreach (BuildableObject current in actualBuiltObjects)
        {
            current.onPositionedForAnimatedPreview();
        }
    }

    /// <summary>
    /// Notifies previews once the logical pose changes. Update calls this while the ghost is
    /// temporarily at that pose.
    /// </summary>
    protected virtual void onGhostPositionOrRotationChanged()
    {
        foreach (BuildableObject current in actualBuiltObjects)
        {
            current.onPositionedForPreview();
        }
    }

    /// <summary>
    /// On release, re-allows auto-rotation and building for the next click.
    /// </summary>
    protected override void onMouseDownChanged()
    {
        if (!mouseDown)
        {
            dontAutoRotate = false;
            dontBuildDuringThisClick = false;
        }
    }

    /// <summary>
    /// Turns by 90-degree steps about up. Example: forward (0, 0, -1) with direction 1 becomes (-1,
    /// 0, 0). It also blocks auto-rotation until release.
    /// </summary>
    protected virtual void changeRotation(int direction)
    {
        int angle = direction * 90;
        forward = (Quaternion.AngleAxis(angle, Vector3.up) * forward).normalized;
        rotation = Quaternion.LookRotation(forward);
        dontAutoRotate = true;
    }

    protected virtual BuilderMousePositionInfo getHitInfo(Vector3 mousePosition)
    {
        return getHitInfo(mousePosition, hitLayerMask);
    }

    /// <summary>
    /// Returns the closest accepted hit: each accepted hit lowers hitDistance, and later raycasts
    /// are limited by it. hitSomething stays false on a miss.
    /// </summary>
    protected virtual BuilderMousePositionInfo getHitInfo(Vector3 mousePosition, int layerMask)
    {
        Ray ray = Camera.main.ScreenPointToRay(mousePosition);
        BuilderMousePositionInfo result = default(BuilderMousePositionInfo);
        result.hitDistance = float.MaxValue;
        
        // With a fixed height, layers are ignored and only a horizontal plane at that height is
        // intersected. A ray that never meets it yields no hit.
        if (this.useFixedGhostHeight)
        {
            var hitPlane = new Plane(Vector3.up, Vector3.up * fixedGhostHeight);
            if (hitPlane.Raycast(ray, out result.hitDistance))
            {
                result.hitSomething = true;
                result.hitPosition = ray.GetPoint(result.hitDistance);
                result.hitNormal = Vector3.up;
            }
            return result;
        }

        // Pass over the game's own mouse colliders. Selectable objects that currently refuse
        // selection and surfaces rejected by the hook are skipped, and the position is adjusted by
        // getModifiedSurfacePosition.
        if ((layerMask & 2097152) != 0)
        {
            foreach (MouseCollider.HitInfo hitInfo in MouseCollisions.Instance.raycastAll(ray, result.hitDistance))
            {
                if (hitInfo.hitDistance < result.hitDistance)
                {
                    IMouseSelectable mouseSelectable = hitInfo.hitObject.GetComponentInParent<IMouseSelectable>();
                    if ((mouseSelectable == null || mouseSelectable.canBeSelected())
                        && this.isValidMouseCollisionSurface(hitInfo))
                    {
                        int newLayerMask = 1 << hitInfo.hitObject.layer;

                        result.hitSomething = true;
                        result.hitObject = hitInfo.hitObject;
                        result.hitPosition = this.getModifiedSurfacePosition(hitInfo.hitPosition);
                        result.hitDistance = hitInfo.hitDistance;
                        result.hitNormal = hitInfo.hitNormal;
                        result.hitLayerMask = newLayerMask;
                    }
                }
            }
        }

        if ((layerMask & ~2097152) != 0)
        {
            // In underground mode, when the mask has that bit, a first physics pass runs without
            // it, and every hit must pass isValidBuildCollisionSurface.
            if (GameController.Instance.park.isInUndergroundMode() &&
                (layerMask & 4096) != 0)
            {
                int undergroundLayerMask = layerMask & ~4096;
                if (undergroundLayerMask != 0)
                {
                    foreach (RaycastHit hitInfo in Physics.RaycastAll(ray, result.hitDistance, undergroundLayerMask))
                    {
                        if (hitInfo.distance < result.hitDistance)
                        {
                            IMouseSelectable mouseSelectable = hitInfo.collider.GetComponentInParent<IMouseSelectable>();
                            if ((mouseSelectable == null || mouseSelectable.canBeSelected())
                                && this.isValidBuildCollisionSurface(hitInfo))
                            {
                                int newLayerMask = 1 << hitInfo.collider.gameObject.layer;

                                result.hitSomething = true;
                                result.hitObject = hitInfo.collider.gameObject;
                                result.hitPosition = hitInfo.point;
                                result.hitDistance = hitInfo.distance;
                                result.hitNormal = hitInfo.normal;
                                result.hitLayerMask = newLayerMask;
                            }
                        }
                    }
                }
            }

            // The second pass runs when not underground or when nothing has been found yet, and it
            // always adds that bit. A hit with nothing yet recorded is accepted without surface
            // validation; closer hits after it must pass validation.
            if (!GameController.Instance.park.isInUndergroundMode() || !result.hitObject)
            {
                foreach (RaycastHit hitInfo in Physics.RaycastAll(ray, result.hitDistance,
                    layerMask | 4096))
                {
                    if (hitInfo.distance < result.hitDistance)
                    {
                        IMouseSelectable mouseSelectable = hitInfo.collider.GetComponentInParent<IMouseSelectable>();
                        if ((mouseSelectable == null || mouseSelectable.canBeSelected())
                            && (!result.hitObject || this.isValidBuildCollisionSurface(hitInfo)))
                        {
                            int newLayerMask = 1 << hitInfo.collider.gameObject.layer;

                            result.hitSomething = true;
                            result.hitObject = hitInfo.collider.gameObject;
                            result.hitPosition = hitInfo.point;
                            result.hitDistance = hitInfo.distance;
                            result.hitNormal = hitInfo.normal;
                            result.hitLayerMask = newLayerMask;
                        }
                    }
                }
            }

            // For a hit on that single layer, when this builder's own mask is not exactly it, y is
            // rounded up to the next 0.5. Example: 1.2 becomes 1.5.
            if (result.hitLayerMask == 16
                && hitLayerMask != 16)
            {
                result.hitPosition.y = MathUtility.ceilToNearest(result.hitPosition.y, 0.5f);
            }
        }

        return result;
    }

    protected virtual bool isValidMouseCollisionSurface(MouseCollider.HitInfo hitInfo)
    {
        return true;
    }

    protected virtual bool isValidBuildCollisionSurface(RaycastHit hitInfo)
    {
        return true;
    }

    protected virtual Vector3 getModifiedSurfacePosition(Vector3 surfacePosition)
    {
        return surfacePosition;
    }

    /// <summary>
    /// Unregisters the escape handler and destroys the ghost, indicator, blueprint renderer, height
    /// marker and price tag. Only priceTag is nulled here; the other references compare as null
    /// once Unity has destroyed them.
    /// </summary>
    protected virtual void releaseData()
    {
        EscapeHierarchy.Instance.remove(this.onEscapeBuilding);

        this.destroyGhost();
        this.destroyBuildIndicator();

        if (this.blueprintRenderer != null)
        {
            Destroy(this.blueprintRenderer.gameObject);
        }

        if (this.builderHeightMarker != null)
        {
            Destroy(this.builderHeightMarker.gameObject);
        }

        if (this.priceTag != null)
        {
            Destroy(this.priceTag.gameObject);
            this.priceTag = null;
        }
    }

    /// <summary>
    /// Kills the previews before destroying the container, and stops a pending underground check
    /// that would otherwise read the destroyed ghost.
    /// </summary>
    protected void destroyGhost()
    {
        this.clearGhost();

        if (checkEnableUndergroundModeDelayedCoroutine != null)
        {
            StopCoroutine(checkEnableUndergroundModeDelayedCoroutine);
        }
        
        if (this.ghost != null)
        {
            Destroy(this.ghost);
        }
    }

    /// <summary>
    /// Every BuildableObject under the ghost is killed, not only those in actualBuiltObjects, and
    /// the list is cleared even when there is no ghost.
    /// </summary>
    protected virtual void clearGhost()
    {
        if (this.ghost != null)
        {
            foreach(BuildableObject previewObject in this.ghost.GetComponentsInChildren<BuildableObject>())
            {
                previewObject.Kill();
            }
        }

        this.actualBuiltObjects.Clear();
    }

    protected virtual void destroyBuildIndicator()
    {
        UnityEngine.Object.Destroy(this.buildIndicator);
    }

    protected virtual void setBuildIndicatorRotation()
    {
        this.buildIndicator.transform.rotation = this.rotation;
    }

    /// <summary>
    /// Hook for preview placement; by default it is the same as build placement, which only snaps
    /// y.
    /// </summary>
    protected virtual Vector3 makeValidPreviewPosition(Vector3 position)
    {
        return makeValidBuildPosition(position);
    }

    protected virtual Vector3 makeValidBuildPosition(Vector3 position)
    {
        position.y = getRoundedHeight(position.y);
        return position;
    }

    protected virtual bool autoRotateEvenIfBuildingIsImpossible()
    {
        return false;
    }

    /// <summary>
    /// Restarts the 0.1 s timer, so only the last request in a burst of changes runs.
    /// </summary>
    private void checkEnableUndergroundModeDelayed()
    {
        if (checkEnableUndergroundModeDelayedCoroutine != null)
        {
            StopCoroutine(checkEnableUndergroundModeDelayedCoroutine);
        }
        checkEnableUndergroundModeDelayedCoroutine = StartCoroutine(checkEnableUndergroundModeDelayedCoroutineImpl());
    }

    private IEnumerator checkEnableUndergroundModeDelayedCoroutineImpl()
    {
        yield return new WaitForSecondsRealtime(0.1f);
        checkEnableUndergroundMode();
    }

    /// <summary>
    /// Puts the ghost at its logical pose while previews decide whether the underground view is
    /// needed, then restores the eased pose.
    /// </summary>
    protected virtual void checkEnableUndergroundMode()
    {
        var oldPos = ghost.transform.position;
        var oldRot = ghost.transform.rotation;
        ghost.transform.position = ghostPos;
        ghost.transform.rotation = this.rotation;
        if (this.isUnderground())
        {
            gameController.park.forceEnableUndergroundMode();
        }
        else
        {
            gameController.park.forceDisableUndergroundMode();
        }
        ghost.transform.position = oldPos;
        ghost.transform.rotation = oldRot;
    }

    protected BuildableObject.CanBuild canBuildAt()
    {
        return this.canBuildAt(this.multiObjectBuildType, true);
    }

    /// <summary>
    /// Merges per-object results in list order. In all-or-nothing mode it stops at the first
    /// failure; in skip-failing mode failures only add their collision flag. With no previews, or
    /// all of them failing in skip mode, the result stays true unless the money check below fails.
    /// </summary>
    protected virtual BuildableObject.CanBuild canBuildAt(MultiObjectBuildType multiObjectBuildType, bool updateMaterials = false)
    {
        var result = default(BuildableObject.CanBuild);
        result.result = true;

        if (multiObjectBuildType == MultiObjectBuildType.ONLY_BUILD_NON_FAILING_OBJECTS)
        {
            clearGhostMaterial();
        }
        for (int i = 0; i < this.actualBuiltObjects.Count; i++)
        {
            BuildableObject builtObject = this.actualBuiltObjects[i];
            var objectCanBuild = getBuiltObjectCanBuildCached(builtObject);
            if (updateMaterials && multiObjectBuildType == MultiObjectBuildType.ONLY_BUILD_NON_FAILING_OBJECTS)
            {
                if (!objectCanBuild.result)
                {
                    this.turnIntoGhostMaterial(builtObject.transform, this.ghostCantBuildMaterial);
                }
                else if (objectCanBuild.removesObjects)
                {
                    this.turnIntoGhostMaterial(builtObject.transform, this.ghostIntersectMaterial);
                }
                else
                {
                    this.turnIntoGhostMaterial(builtObject.transform, this.ghostMaterial);
                }
            }

            if (!objectCanBuild.result && multiObjectBuildType == MultiObjectBuildType.ONLY_BUILD_NON_FAILING_OBJECTS)
            {
                result.collidesWithObjects |= objectCanBuild.collidesWithObjects;
                continue;
            }
            result.merge(objectCanBuild);
            if (!result.result)
            {
                break;
            }
        }
        // Affordability is checked on the summed price and reported as not enough money.
        if (result.result && !GameController.Instance.park.parkInfo.mayDoPurchase(calculateTotalBuildingCosts()))
        {
            result.result = false;
            result.message = GlobalStrings.NOT_ENOUGH_MONEY;
        }
        return result;
    }

    /// <summary>
    /// Calls builtObject.canBuild() once per cache clear, so the result reflects the pose at the
    /// time of the first query after the clear.
    /// </summary>
    private BuildableObject.CanBuild getBuiltObjectCanBuildCached(BuildableObject builtObject)
    {
        if (!builtObjectsCanBuildCache.ContainsKey(builtObject))
        {
            builtObjectsCanBuildCache.Add(builtObject, builtObject.canBuild());
        }

        return builtObjectsCanBuildCache[builtObject];
    }

    /// <summary>
    /// True as soon as any preview needs the underground view.
    /// </summary>
    protected virtual bool isUnderground()
    {
        for (int i = 0; i < this.actualBuiltObjects.Count; i++)
        {
            if (this.actualBuiltObjects[i].needsUndergroundViewEnabled())
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Shows the cost as a negative amount. With several previews the tag sits at the last one in
    /// the list instead of at ghostPos.
    /// </summary>
    protected virtual void updatePriceTag()
    {
        float totalBuildingCosts = calculateTotalBuildingCosts();

        Vector3 ghostPosition = ghostPos;
        if (actualBuiltObjects.Count > 1)
        {
            ghostPosition = this.actualBuiltObjects[this.actualBuiltObjects.Count - 1].transform.position;
        }

        if (priceTag != null)
        {
            priceTag.setMoney(-totalBuildingCosts);
            priceTag.worldPosition = ghostPosition;
        }
    }

    /// <summary>
    /// In skip-failing mode, failing previews cost nothing. Example: three previews priced 100 each
    /// with one failing total 200.
    /// </summary>
    private float calculateTotalBuildingCosts()
    {
        float totalCost = 0f;
        for (int i = 0; i < this.actualBuiltObjects.Count; i++)
        {
            if (this.multiObjectBuildType !=
                MultiObjectBuildType.ONLY_BUILD_NON_FAILING_OBJECTS
                || this.getBuiltObjectCanBuildCached(this.actualBuiltObjects[i]).result)
            {
                totalCost += this.actualBuiltObjects[i].getRealPrice();
            }
        }

        return totalCost;
    }

    protected virtual void onNewGhostTargetPosition(Vector3 worldPosition)
    {
    }

    /// <summary>
    /// Stores the template only; an existing ghost is not rebuilt.
    /// </summary>
    public virtual void setBuiltObject(BuildableObject builtObjectGO)
    {
        this.builtObjectGO = builtObjectGO;
    }

    public BuildableObject getBuiltObject()
    {
        return this.builtObjectGO;
    }

    /// <summary>
    /// Faces the cardinal drag direction when it is more than about 26 degrees (dot below 0.9) from
    /// the current facing, and marks the click as rotate-only. ghostPos is then re-snapped, and the
    /// drag origin moves to it so the next drag is measured from the ghost.
    /// </summary>
    protected virtual void handleClickDrag(Vector3 worldPosition, Vector3 dragTo)
    {
        if (canManuallyRotate() && Vector3.Dot(this.forward, dragTo) < 0.9f)
        {
            this.forward = dragTo;
            this.rotation = Quaternion.LookRotation(this.forward);
            this.onRotationChanged();

            dontBuildDuringThisClick = true;
        }
        this.ghostPos = this.makeValidPreviewPosition(this.ghostPos);
        this.mouseDownWorldPosition = this.ghostPos;
    }

    protected virtual bool canManuallyRotate()
    {
        return true;
    }

    /// <summary>
    /// True exactly when the height step is positive, so overriding getHeightChangeDelta to return
    /// 0 or less turns off height controls, the marker and the hints.
    /// </summary>
    protected virtual bool canChangeHeight()
    {
        return getHeightChangeDelta() > 0f;
    }

    protected virtual float getHeightChangeDelta()
    {
        return 0.5f;
    }

    protected virtual float getDefaultRoundToHeight()
    {
        return 0f;
    }

    /// <summary>
    /// Rounds to the nearest multiple of the height step. Example: with step 0.5 the factor is 2,
    /// so 1.3 becomes RoundToInt(2.6) = 3, then 1.5. With no positive step or default, heights are
    /// clamped to at least 0 when height cannot change, and are otherwise returned as is.
    /// </summary>
    protected virtual float getRoundedHeight(float height)
    {
        float ghostHeightChangeDelta = getHeightChangeDelta();
        if (ghostHeightChangeDelta <= 0f || forceUseDefaultRoundToHeight())
        {
            ghostHeightChangeDelta = this.getDefaultRoundToHeight();
            if (ghostHeightChangeDelta <= 0f)
            {
                if (!canChangeHeight())
                {
                    return Mathf.Max(0f, height);
                }
                return height;
            }
        }
        float multiplicationFactor = 1f / ghostHeightChangeDelta;
        return Mathf.RoundToInt(height * multiplicationFactor) / multiplicationFactor;
    }

    protected virtual bool forceUseDefaultRoundToHeight()
    {
        return false;
    }

    protected virtual bool forceUseHeightMarker()
    {
        return false;
    }

    protected virtual bool forceDontUseHeightMarker()
    {
        return false;
    }

    protected virtual bool usesBlueprintRenderer()
    {
        return false;
    }

    /// <summary>
    /// Height above the logical position at which the visible ghost floats.
    /// </summary>
    protected virtual float getGhostOffsetY()
    {
        return 0.2f;
    }

    /// <summary>
    /// Amplitude of the hover bob; 0 disables it.
    /// </summary>
    protected virtual float getGhostHoverRange()
    {
        return 0.03f;
    }

    /// <summary>
    /// Sets the eased rotation as well, so the ghost faces the new direction at once instead of
    /// turning toward it.
    /// </summary>
    public void snapRotation(Vector3 forward)
    {
        this.forward = forward;
        this.rotation = Quaternion.LookRotation(forward);
        this.ghostForwardRotation = this.rotation;
        if (this.ghost != null)
        {
            this.ghost.transform.forward = forward;
        }
    }

    /// <summary>
    /// Fixes the height only when the position is more than half a step from the park height there.
    /// Example: with step 0.5, a point 0.3 above the ground is fixed and one 0.2 above is not.
    /// </summary>
    public void setFixedGhostHeightIfRaised(Vector3 position)
    {
        if (!this.canChangeHeight())
        {
            return;
        }
        if (Mathf.Abs(position.y - gameController.park.getHeightAt(position)) > (this.getHeightChangeDelta() / 2f))
        {
            setFixedGhostHeight(position.y);
        }
    }

    /// <summary>
    /// Also sets the static flag, so later tap toggles in any builder can keep the fixed height on.
    /// </summary>
    public void setFixedGhostHeight(float ghostHeight)
    {
        this.useFixedGhostHeight = true;
        Builder.fixedGhostHeight = ghostHeight;
        Builder.hasFixedGhostHeight = true;
    }

    /// <summary>
    /// Plays the error sound, then rocks the ghost about y for about a third of a second: t rises
    /// by 3 times the unscaled frame time, and sin(4πt) gives two full swings of 10 degrees. The
    /// last stored rotation is restored at the end.
    /// </summary>
    private IEnumerator animateCantBuild()
    {
        ScriptableSingleton<SoundAssetManager>.Instance.buildError.play2D();
        float t = 0f;
        while (t < 1f)
        {
            t += Time.unscaledDeltaTime * 3f;
            Vector3 euler = this.ghostRotation.eulerAngles;
            euler.y = this.ghostRotation.eulerAngles.y +
                      (Mathf.Sin(2f * t * 2f * 3.14159274f) * 10f);
            this.ghost.transform.eulerAngles = euler;
            yield return null;
        }
        this.ghost.transform.rotation = this.ghostRotation;
        yield break;
    }

    protected virtual void onRotationChanged()
    {
        if (this.turnSound != null)
        {
            this.turnSound.play2D();
        }
    }

    /// <summary>
    /// Stores the source object's settings under its own reference name, so future previews of that
    /// type start with them.
    /// </summary>
    public virtual void copySettingsFrom(BuildableObject buildableObject)
    {
        if (buildableObject.TryGetComponent(out CustomColors customColor))
        {
            storeCustomColors(buildableObject, customColor.getColors());
        }

        if (buildableObject.TryGetComponent(out CustomSize customSize))
        {
            storeCustomSize(buildableObject, customSize.getValue());
        }
        
        if (buildableObject.TryGetComponent(out CustomParticleSystemSettings customParticleSystemSetting))
        {
            storeParticleSystemSettingValue(buildableObject, customParticleSystemSetting.getValue());
        }
    }

    /// <summary>
    /// Starts from the stored value when one exists, otherwise from the template's current value. A
    /// size component takes precedence over particle settings.
    /// </summary>
    private void changeSize(float sizeDelta)
    {
        if (builtObjectGO == null)
        {
            return;
        }

        if (builtObjectGO.TryGetComponent(out CustomSize customSize))
        {
            var size = customSize.getValue();
            if (tryGetStoredCustomSize(builtObjectGO, out var setValue))
            {
                size = setValue;
            }
            setSize(size + sizeDelta);
        }
        else if (builtObjectGO.TryGetComponent(out CustomParticleSystemSettings customPSSettings))
        {
            var multiplierValue = customPSSettings.getValue();
            
            if (tryGetParticleSystemSettingValue(builtObjectGO, out var setValue))
            {
                multiplierValue = setValue;
            }
            
            setSize(multiplierValue + sizeDelta);
        }
    }

    /// <summary>
    /// Applies only when the template has CustomColors. The colours are stored for later previews,
    /// pushed to the ghost's first CustomColors, and sent as a cursor command.
    /// </summary>
    public void setColors(Color[] colors)
    {
        if (builtObjectGO == null)
        {
            return;
        }
        if (builtObjectGO.GetComponent<CustomColors>() != null)
        {
            storeCustomColors(builtObjectGO, colors);
            if (ghost != null)
            {
                this.ghost.GetComponentInChildren<CustomColors>().setColors(colors);
            }
            
            CommandController.Instance.addCommand(new ChangeCursorAttachmentColorsCommand(colors));
        }
    }

    /// <summary>
    /// Clamps to the component's range before storing and applying. Example: with range 0.5 to 2,
    /// 2.3 is stored as 2. ghostChanged forces a recheck, because a new size can change whether the
    /// object fits.
    /// </summary>
    public void setSize(float size)
    {
        if (builtObjectGO == null)
        {
            return;
        }
        
        if (builtObjectGO.TryGetComponent(out CustomSize customSize))
        {
            var s = Mathf.Clamp(size, customSize.minSize, customSize.maxSize);
            storeCustomSize(builtObjectGO, s);
            ghost?.GetComponentInChildren<CustomSize>()?.setValue(s);
            this.ghostChanged = true;
                    
            CommandController.Instance.addCommand(new ChangeCursorAttachmentSizeCommand(size));
        }
        else if (builtObjectGO.TryGetComponent(out CustomParticleSystemSettings customParticleSystemSetting))
        {
            var s = Mathf.Clamp(size, customParticleSystemSetting.multiplierMin, customParticleSystemSetting.multiplierMax);
            storeParticleSystemSettingValue(builtObjectGO, s);
            ghost?.GetComponentInChildren<CustomParticleSystemSettings>()?.setValue(s);
            this.ghostChanged = true;
        }
    }
}
