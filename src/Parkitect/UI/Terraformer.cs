/*
 * Drives the terrain height tool. Each frame, Update reads the size keys, starts or ends a drag
 * and finds the pressed tile's closest corner. It then hands off to changeHeight, which raises or
 * lowers terrain, or to flatten, which levels a dragged rectangle. Both paths queue commands
 * through the command controller and share the mouse-down tile, the corner, slopeHeight, size and
 * smoothen. Tool type, size and smoothen are static, so they survive between uses and Start copies
 * them back into the controls. In multiplayer, the shared cursor is shown, moved and hidden as the
 * drag proceeds.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class Terraformer : TabbedBuilderBase
    {
        public GameObject cursorMarkerGO;

        public TextMeshProUGUI toolSizeText;

        public Slider sizeSlider;

        public Toggle smoothenToggle;

        public Toggle[] toolTypeToggles;

        /// <summary>
        /// Four markers created on enable. For the height tool they mark the corners of the
        /// size-by-size area; with size below 1 only the first is shown, turned toward the chosen
        /// corner.
        /// </summary>
        private GameObject[] cursorMarkers;

        /// <summary>
        /// Tile of the press, set through setMouseDownWorldPosition so it is floored and then
        /// clamped to a valid park position.
        /// </summary>
        private int mouseDownTileX = 0;
        private int mouseDownTileZ = 0;
        /// <summary>
        /// Corner of the pressed tile as computed in Update: 0 is low x low z, 1 is high x low z, 2
        /// is high x high z, 3 is low x high z.
        /// </summary>
        private int mouseDownClosestCorner = 0;

        /// <summary>
        /// Height of one raise or lower step, and the step passed to the flatten command.
        /// changeHalfSlopes sets it to one or two terrain steps.
        /// </summary>
        private float slopeHeight = LandPatch.TERRAIN_STEP_HEIGHT;

        /// <summary>
        /// Static, so the choice persists across tool instances; Start pushes it back into the
        /// toggle.
        /// </summary>
        private static bool smoothen = true;

        private static int toolType;

        /// <summary>
        /// Marker rotations indexed by corner. All look straight down, with the up vector turned
        /// left, back, right or forward for corners 0 to 3.
        /// </summary>
        private Quaternion[] rotations = { Quaternion.LookRotation(Vector3.down, Vector3.left),
            Quaternion.LookRotation(Vector3.down, Vector3.back),
            Quaternion.LookRotation(Vector3.down, Vector3.right),
            Quaternion.LookRotation(Vector3.down, Vector3.forward) };

        /// <summary>
        /// Static edge length of the height tool area. A value of 0 means single-corner mode.
        /// </summary>
        private static int size = 1;

        private TerrainAreaHighlightRectangle landSelectionHighlight;

        private Vector3 currentMouseWorldPosition;

        /// <summary>
        /// Screen position where the last height step was applied. It serves as the drag reference
        /// when one step is too small on screen.
        /// </summary>
        private Vector3 lastDragScreenPosition;

        public override void onMouseToolEnable()
        {
            base.onMouseToolEnable();

            cursorMarkers = new GameObject[4];
            for (int i = 0; i < cursorMarkers.Length; ++i)
            {
                cursorMarkers[i] = Instantiate(cursorMarkerGO);
            }

            landSelectionHighlight = Instantiate(ScriptableSingleton<AssetManager>.Instance.terrainAreaHighlightRectangleGO);
            landSelectionHighlight.setMaterial(ghostMaterial);
        }

        /// <summary>
        /// Restores the toggles and slider from the static settings left by the last use of the
        /// tool. toolType must be a valid index into toolTypeToggles.
        /// </summary>
        protected override void Start()
        {
            toolTypeToggles[toolType].isOn = true;
            smoothenToggle.isOn = smoothen;
            sizeSlider.value = size;
        }

        public override void onMouseToolDisable()
        {
            base.onMouseToolDisable();

            // When quitting, the markers and highlight are not destroyed here.
            if (GameController.Instance.isQuittingGame)
                return;

            foreach (var marker in cursorMarkers)
            {
                Destroy(marker);
            }

            Destroy(landSelectionHighlight.gameObject);
        }

        /// <summary>
        /// The slider value is truncated to an int. 0 shows "-" and switches to single-corner mode;
        /// for example, 3 shows "3x3".
        /// </summary>
        public void onChangeToolSize(float newSize)
        {
            size = (int)newSize;

            if (size < 1)
            {
                toolSizeText.text = "-";
            }
            else
            {
                toolSizeText.text = size + "x" + size;
            }

            showHideMarkers();
        }

        /// <summary>
        /// In Update, tool type 0 changes height and 1 flattens. The size slider is visible only
        /// for type 0.
        /// </summary>
        public void setToolType(int newToolType)
        {
            toolType = newToolType;

            sizeSlider.gameObject.SetActive(toolType == 0);

            showHideMarkers();
        }

        public void changeSmoothen(bool enabled)
        {
            smoothen = enabled;
        }

        /// <summary>
        /// Enabled gives steps of one TERRAIN_STEP_HEIGHT; disabled gives steps of two.
        /// </summary>
        public void changeHalfSlopes(bool enabled)
        {
            if (enabled)
            {
                slopeHeight = LandPatch.TERRAIN_STEP_HEIGHT;
            }
            else
            {
                slopeHeight = LandPatch.TERRAIN_STEP_HEIGHT * 2;
            }
        }

        /// <summary>
        /// Markers show only for the height tool: all four for size 1 or more, only the first for
        /// size below 1, and none for other tool types.
        /// </summary>
        private void showHideMarkers()
        {
            if (toolType == 0)
            {
                cursorMarkers[0].SetActive(true);

                if (size < 1)
                {
                    cursorMarkers[1].SetActive(false);
                    cursorMarkers[2].SetActive(false);
                    cursorMarkers[3].SetActive(false);
                }
                else
                {
                    cursorMarkers[1].SetActive(true);
                    cursorMarkers[2].SetActive(true);
                    cursorMarkers[3].SetActive(true);
                }
            }
            else
            {
                cursorMarkers[0].SetActive(false);
                cursorMarkers[1].SetActive(false);
                cursorMarkers[2].SetActive(false);
                cursorMarkers[3].SetActive(false);
            }
        }

        protected void Update()
        {
            if (!gameController.isActiveMouseTool(this))
                return;

            // The size keys change the slider rather than size, so the slider's range clamps the
            // value. They are ignored while a text field has focus.
            if (InputManager.getKeyDown("BuildingIncreaseObjectSize") && !UIUtility.isInputFieldFocused())
            {
                sizeSlider.value = sizeSlider.value + 1;
            }
            else if (InputManager.getKeyDown("BuildingDecreaseObjectSize") && !UIUtility.isInputFieldFocused())
            {
                sizeSlider.value = sizeSlider.value - 1;
            }

            // A press sets the mouse-down position from the hit point. The drag starts only if the
            // tile is valid and the park can pay for one corner change; otherwise the shared
            // cursor is hidden and mouseDown is cleared.
            if (Input.GetMouseButtonDown(0) && !UIUtility.isMouseOverUIElement())
            {
                BuilderMousePositionInfo hitInfo = getHitInfo();

                if (hitInfo.hitSomething)
                {
                    // nudge the position inside a tile
                    setMouseDownWorldPosition(hitInfo.hitPosition + new Vector3(0.0001f, 0, 0.0001f));

                    lastDragScreenPosition = Input.mousePosition;

                    if (!gameController.park.isValidPosition(mouseDownTileX, mouseDownTileZ))
                    {
                        CommandController.Instance.multiplayerController?.sendHideCursor();
                        setMouseDown(false);
                        return;
                    }

                    // One corner costs 0.15 times terraformingCostMultiplicator, the same rate
                    // applyChangedCornerCosts charges. For example, with a multiplicator of 2 the
                    // park must afford 0.3.
                    if (!gameController.park.parkInfo.mayDoPurchase(0.15f * GameController.Instance.park.settings.terraformingCostMultiplicator))
                    {
                        ErrorMessageController.showErrorMessage(GlobalStrings.NOT_ENOUGH_MONEY);

                        if (mouseDown)
                        {
                            CommandController.Instance.multiplayerController?.sendHideCursor();
                        }

                        setMouseDown(false);
                        return;
                    }

                    setMouseDown(true);

                    if (CommandController.Instance.isInMultiplayerMode())
                    {
                        CommandController.Instance.multiplayerController.sendCursorType(CursorType.CONSTRUCT, mouseDownWorldPosition);
                    }
                }
                else
                {
                    if (mouseDown)
                    {
                        CommandController.Instance.multiplayerController?.sendHideCursor();
                    }
                    setMouseDown(false);
                }
            }

            // Picks the corner of the mouse-down tile nearest the point from its fractional
            // offsets. Example: a point at 10.7, 4.2 on tile 10, 4 has offsets 0.7 and 0.2, so
            // corner 1.
            mouseDownClosestCorner = 0;
            float length = mouseDownWorldPosition.x - mouseDownTileX;
            float height = mouseDownWorldPosition.z - mouseDownTileZ;

            if (length < 0.5f)
            {
                if (height < 0.5f)
                {
                    mouseDownClosestCorner = 0;
                }
                else
                {
                    mouseDownClosestCorner = 3;
                }
            }
            else
            {
                if (height < 0.5f)
                {
                    mouseDownClosestCorner = 1;
                }
                else
                {
                    mouseDownClosestCorner = 2;
                }
            }

            // Affordability is checked again on every frame of the drag, so the drag ends as soon
            // as the park cannot pay for a corner.
            if (mouseDown)
            {
                if (!gameController.park.parkInfo.mayDoPurchase(0.15f * GameController.Instance.park.settings.terraformingCostMultiplicator))
                {
                    ErrorMessageController.showErrorMessage(GlobalStrings.NOT_ENOUGH_MONEY);

                    if (mouseDown)
                    {
                        CommandController.Instance.multiplayerController?.sendHideCursor();
                    }

                    setMouseDown(false);
                    return;
                }

                if (CommandController.Instance.isInMultiplayerMode())
                {
                    BuilderMousePositionInfo hitInfo = getHitInfo();
                    CommandController.Instance.multiplayerController.sendCursorPosition(hitInfo.hitPosition);
                }
            }

            // Runs before the mouse-up check below, so flatten still sees mouseDown as true on the
            // release frame and can queue its command.
            if (toolType == 0)
            {
                changeHeight();
            }
            else if (toolType == 1)
            {
                flatten();
            }

            // Release ends the drag, and onMouseDownChanged then clears the highlight and plays
            // the finishing sound.
            if(Input.GetMouseButtonUp(0))
            {
                CommandController.Instance.multiplayerController?.sendHideCursor();
                setMouseDown(false);
            }
        }

        /// <summary>
        /// Casts a ray from the main camera through the mouse against layer mask 4096. A miss
        /// returns the default value, with hitSomething false.
        /// </summary>
        private BuilderMousePositionInfo getHitInfo()
        {
            BuilderMousePositionInfo mousePositionInfo;
            mousePositionInfo = default(BuilderMousePositionInfo);

            // this is the ray to test for a hit
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

            // this object will hold the hit data when a hit occurs
            RaycastHit hitInfo;

            if (Physics.Raycast(ray, out hitInfo, Mathf.Infinity, 4096))
            {
                // we use the point from the hit info structure
                mousePositionInfo.hitPosition = hitInfo.point;
                mousePositionInfo.hitSomething = true;
                mousePositionInfo.hitObject = hitInfo.collider.gameObject;
                mousePositionInfo.hitLayerMask = 1 << hitInfo.collider.gameObject.layer;
            }

            return mousePositionInfo;
        }

        protected override void onMouseDownChanged()
        {
            base.onMouseDownChanged();

            if (mouseDown)
            {
                // The warning does not end the drag. In the scenario editor it is not shown at
                // all.
                if (!gameController.park.getTerrain(mouseDownTileX, mouseDownTileZ).BelongsToPark && !gameController.isInScenarioEditor)
                {
                    ErrorMessageController.showErrorMessage(I18N.GetString("The park does not own terraforming rights for this location."));
                }
            }
            else
            {
                landSelectionHighlight.clear();
                landSelectionHighlight.render();

                ScriptableSingleton<SoundAssetManager>.Instance.buildTerraformLast.play2D(-1f);
            }
        }

        private void changeHeight()
        {
            if (mouseDown)
            {
                // The threshold is the on-screen length of one slopeHeight step at the press
                // point, so each step needs that much vertical mouse movement.
                Vector3 mouseDownScreenPosition = Camera.main.WorldToScreenPoint(mouseDownWorldPosition);
                Vector3 sqrLengthScreen = Camera.main.WorldToScreenPoint(mouseDownWorldPosition + Vector3.up * slopeHeight);

                float comparingDistance = Vector3.Distance(sqrLengthScreen, mouseDownScreenPosition);

                // When a step spans less than 10 pixels on screen, the threshold is fixed at 10
                // and measured from the last step's screen position instead. Example: a step that
                // projects to 4 pixels needs a 10 pixel move since the last step.
                if (comparingDistance < 10)
                {
                    mouseDownScreenPosition = lastDragScreenPosition;
                    comparingDistance = 10;
                }

                float deltaHeight = Mathf.Abs(Input.mousePosition.y - mouseDownScreenPosition.y);
                if (deltaHeight < comparingDistance)
                {
                    return;
                }

                lastDragScreenPosition = Input.mousePosition;

                // Direction follows whether the mouse is above or below the reference point, and
                // each command changes the height by a single step.
                float heightDirection = 0;

                if (Input.mousePosition.y > mouseDownScreenPosition.y)
                {
                    heightDirection = slopeHeight;
                }
                else
                {
                    heightDirection = -slopeHeight;
                }

                CommandController.Instance.addCommand(new TerrainSmoothChangeHeightCommand(mouseDownTileX, mouseDownTileZ, mouseDownClosestCorner, heightDirection, size, smoothen));

                // Raising the reference point by the step makes the next comparison start from the
                // new height, so continued dragging adds one step per threshold distance.
                mouseDownWorldPosition += Vector3.up * heightDirection;
            }
            else
            {
                // this is the ray to test for a hit
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

                // this object will hold the hit data when a hit occurs
                RaycastHit hitInfo;

                // While not dragging, the hover point keeps updating the mouse-down tile, so the
                // markers follow the cursor before a press.
                if (Physics.Raycast(ray, out hitInfo, Mathf.Infinity, 4096))
                {
                    // nudge the position inside a tile
                    setMouseDownWorldPosition(hitInfo.point + new Vector3(0.0001f, 0, 0.0001f));
                }
            }

            // Markers sit at tile centres at a fixed height of 30. Example: size 3 on tile 5, 8
            // puts markers at x 5.5 and 7.5, z 8.5 and 10.5.
            float x = mouseDownTileX + 0.5f;
            float z = mouseDownTileZ + 0.5f;

            if (size >= 1)
            {
                cursorMarkers[0].transform.position = new Vector3(x, 30, z);
                cursorMarkers[0].transform.rotation = rotations[0];

                cursorMarkers[1].transform.position = new Vector3(x + (size - 1), 30, z);
                cursorMarkers[1].transform.rotation = rotations[1];

                cursorMarkers[2].transform.position = new Vector3(x + (size - 1), 30, z + (size - 1));
                cursorMarkers[2].transform.rotation = rotations[2];

                cursorMarkers[3].transform.position = new Vector3(x, 30, z + (size - 1));
                cursorMarkers[3].transform.rotation = rotations[3];
            }
            else
            {
                cursorMarkers[0].transform.position = new Vector3(x, 30, z);
                cursorMarkers[0].transform.rotation = rotations[mouseDownClosestCorner];
            }
        }

        /// <summary>
        /// The tile is floored from the position and then clamped into the park, so the stored
        /// world position can lie outside the stored tile.
        /// </summary>
        private void setMouseDownWorldPosition(Vector3 mouseDownWorldPosition)
        {
            this.mouseDownWorldPosition = mouseDownWorldPosition;
            mouseDownTileX = Mathf.FloorToInt(mouseDownWorldPosition.x);
            mouseDownTileZ = Mathf.FloorToInt(mouseDownWorldPosition.z);

            gameController.park.clampToValidPosition(ref mouseDownTileX, ref mouseDownTileZ);
        }

        /// <summary>
        /// Levels the rectangle between the pressed tile and the tile under the mouse to the
        /// pressed corner's height. The highlight updates every frame, but the command is queued
        /// only on the release frame.
        /// </summary>
        private void flatten()
        {
            if (!mouseDown)
            {
                return;
            }

            BuilderMousePositionInfo hitInfo = getHitInfo();

            if (hitInfo.hitSomething)
            {
                currentMouseWorldPosition = hitInfo.hitPosition + new Vector3(0.0001f, 0, 0.0001f);
            }

            // The target height is read each frame from the pressed tile's closest corner, so
            // earlier changes to that corner affect it.
            float flattenHeight = gameController.park.getTerrain(mouseDownTileX, mouseDownTileZ).h[mouseDownClosestCorner];

            int toTileX = Mathf.FloorToInt(currentMouseWorldPosition.x);
            int toTileZ = Mathf.FloorToInt(currentMouseWorldPosition.z);

            // Clamping the end tile, as setMouseDownWorldPosition clamps the start, keeps the
            // rectangle inside the park.
            gameController.park.clampToValidPosition(ref toTileX, ref toTileZ);

            int fromX = Mathf.Min(mouseDownTileX, toTileX);
            int toX = Mathf.Max(mouseDownTileX, toTileX);
            int fromZ = Mathf.Min(mouseDownTileZ, toTileZ);
            int toZ = Mathf.Max(mouseDownTileZ, toTileZ);

            landSelectionHighlight.setRectangle(fromX, fromZ, toX, toZ);

            if(Input.GetMouseButtonUp(0))
            {
                CommandController.Instance.addCommand(new TerrainFlattenCommand(fromX, fromZ, toX, toZ, flattenHeight, slopeHeight, smoothen));
                landSelectionHighlight.clear();
            }

            landSelectionHighlight.render();
        }

        /// <summary>
        /// Charges 0.15 times the multiplicator per changed corner as a construction transaction
        /// and floats a cost label when the point is on screen. Example: 8 corners at multiplicator
        /// 1 cost 1.2. Zero changed corners do nothing.
        /// </summary>
        public static void applyChangedCornerCosts(int changedCorners, int landPatchX, int landPatchZ)
        {
            float totalCost = changedCorners * 0.15f * GameController.Instance.park.settings.terraformingCostMultiplicator;

            if (totalCost != 0)
            {
                GameController.Instance.park.parkInfo.moneyTransaction(-totalCost, MonthlyTransactions.Transaction.CONSTRUCTION);

                Vector3 worldPosition = GameController.Instance.park.getTerrainPointAt(new Vector3(landPatchX, 0, landPatchZ));

                Camera mainCamera = Camera.main;
                if (mainCamera != null)
                {
                    Vector3 inScreenPosition = mainCamera.WorldToScreenPoint(GameController.Instance.park.getTerrainPointAt(worldPosition));

                    // The label is created only when the point projects inside the screen and in
                    // front of the camera, with z not negative.
                    if (inScreenPosition.x >= 0 && inScreenPosition.x <= Screen.width && inScreenPosition.y >= 0 && inScreenPosition.y <= Screen.height && inScreenPosition.z >= 0)
                    {
                        MoneyLabel moneyLabel = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.moneyLabelGO);
                        // Half a tile is added so the label sits over the patch centre rather than
                        // its corner.
                        worldPosition.x += 0.5f;
                        worldPosition.z += 0.5f;

                        moneyLabel.worldPosition = worldPosition;
                        moneyLabel.setMoney(-totalCost);
                        moneyLabel.floatAwaySlow();
                    }
                }
            }
        }
    }
}
