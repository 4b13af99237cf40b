/*
 * Lets the player repaint terrain type, either as a dragged rectangle or, in triangle paint mode,
 * continuously under the cursor. Awake builds one toggle per terrain type and sorts them by
 * sortOrder, while each entry keeps its index into AssetManager.Instance.terrainTypes; the active
 * toggle supplies the type for every edit. Update drives a drag state through setMouseDown: a
 * press on land starts it, paint mode enqueues a batch command each frame, and rectangle mode
 * issues one TerrainChangeTypeCommand on release. Left Shift inverts the rectangle toggle, and the
 * grid projector texture follows whichever mode applies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class TerrainTypeTool : TabbedBuilderBase
    {
        public ToggleGroup terrainTypeToggleGroup;

        public Toggle rectanglePaintToggle;
        public RectTransform terrainTypeContentPanel;

        public TerrainTypeEntry terrainTypeEntryGO;

        protected override void Awake()
        {
            base.Awake();

            // index counts the position in terrainTypes, so each entry's terrainType stays a valid
            // index into that list after the display sort below.
            int index = 0;

            List<TerrainTypeEntry> entries = new List<TerrainTypeEntry>();
            
            foreach (TerrainType terrainType in AssetManager.Instance.terrainTypes)
            {
                TerrainTypeEntry terrainTypeEntry = Instantiate(terrainTypeEntryGO);
                terrainTypeEntry.toggle.group = terrainTypeToggleGroup;
                // Only the entry whose index equals the static selectedTerrain starts on, which
                // restores the last pick when the tool is created again.
                terrainTypeEntry.toggle.isOn = index == selectedTerrain;
                terrainTypeEntry.terrainType = index;
                
                // The lambda captures tmpIndex, a fresh local on each pass; capturing index
                // instead would leave every listener reading its final value after the loop.
                int tmpIndex = index;

                terrainTypeEntry.toggle.onValueChanged.AddListener(delegate(bool selected)
                {
                    // Toggle groups also fire false on the toggle being turned off, so only the
                    // newly selected entry writes selectedTerrain.
                    if (selected)
                    {
                        selectedTerrain = tmpIndex;
                    }
                });

                entries.Add(terrainTypeEntry);
                index++;
            }
            
            // Sorting changes display order only, since terrainType keeps the list index;
            // parenting comes after the sort because SetParent appends each entry as the last
            // sibling.
            entries.Sort((x, y) =>  AssetManager.Instance.terrainTypes[x.terrainType].sortOrder.CompareTo(AssetManager.Instance.terrainTypes[y.terrainType].sortOrder));
            
            foreach (TerrainTypeEntry terrainTypeEntry in entries)
                terrainTypeEntry.transform.SetParent(terrainTypeContentPanel, false);

            // Shows the mode stored in the static rectanglePaintEnabled, which carries it across
            // tool instances.
            rectanglePaintToggle.isOn = rectanglePaintEnabled;
        }

        /// <summary>
        /// Static, so the chosen type survives the tool being destroyed and rebuilt.
        /// </summary>
        private static int selectedTerrain = 0;
        private static bool rectanglePaintEnabled = true;
        public override void onMouseToolEnable()
        {
            base.onMouseToolEnable();

            // Created on each enable and hidden until a drag starts; onMouseToolDisable destroys
            // it.
            landSelectionHighlight = Instantiate(AssetManager.Instance.terrainHighlightProjectorGO);
            landSelectionHighlight.enabled = false;

            gameController.terrainGridBuilderProjector.setGridSubdivision(2f);
            gameController.terrainGridBuilderProjector.setCurrentlyEnabled(true);

            setGridProjectorTexture();
        }

        public void onRectanglePaintToggleChanged(bool enabled)
        {
            // Stores the mode for the next Awake and swaps the grid texture; it does not change
            // rectanglePaintToggle.isOn.
            rectanglePaintEnabled = enabled;
            setGridProjectorTexture();
        }

        private void setGridProjectorTexture()
        {
            // Triangle grid for paint mode, square grid for rectangle mode.
            if (isInTerrainPaintMode())
                gameController.terrainGridBuilderProjector.setGridTexture(gameController.terrainGridBuilderProjector.gridTextureTriangles);
            else
                gameController.terrainGridBuilderProjector.setGridTexture(gameController.terrainGridBuilderProjector.gridTextureSquares);
        }

        private Vector3 currentMouseWorldPosition;
        protected void Update()
        {
            if (!gameController.isActiveMouseTool(this))
                return;

            // Both press and release trigger this, so holding Shift shows the inverted mode's grid
            // and releasing restores it; the value passed is true when rectangle mode now applies.
            if (Input.GetKeyDown(KeyCode.LeftShift) || Input.GetKeyUp(KeyCode.LeftShift))
                onRectanglePaintToggleChanged(!isInTerrainPaintMode());

            // A drag starts only on a press outside UI that hits a land patch; otherwise mouseDown
            // stays false and a later release returns early.
            if ((Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1)))
            {
                if (!UIUtility.isMouseOverUIElement())
                {
                    BuilderMousePositionInfo info = getHitInfo();
                    if (info.hitSomething)
                    {
                        mouseDownWorldPosition = info.hitPosition + new Vector3(0.0001f, 0, 0.0001f);

                        setMouseDown(true);
                        
                        CommandController.Instance.multiplayerController?.sendCursorType(CursorType.CONSTRUCT, mouseDownWorldPosition);
                    }
                }
            }

            // While dragging, currentMouseWorldPosition follows the cursor; on a frame with no hit
            // it keeps its last value.
            if (mouseDown)
            {
                BuilderMousePositionInfo info = getHitInfo();
                if (info.hitSomething)
                {
                    currentMouseWorldPosition = info.hitPosition + new Vector3(0.0001f, 0, 0.0001f);

                    if (CommandController.Instance.isInMultiplayerMode())
                        CommandController.Instance.multiplayerController.sendCursorPosition(currentMouseWorldPosition);
                }
                
                // Paint mode returns from this block, so the rectangle highlight and rectangle
                // command below never run in it.
                if (isInTerrainPaintMode())
                {
                    if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1))
                    {
                        if (!mouseDown)
                            return;

                        // Releasing ends the drag, but the enqueue below still runs for this
                        // frame's position.
                        setMouseDown(false);
                        
                        CommandController.Instance.multiplayerController?.sendHideCursor();
                    }

                    // The group's active toggle carries a TerrainTypeEntry whose terrainType is
                    // the index to paint.
                    int newTerrainType = terrainTypeToggleGroup.GetActive().GetComponent<TerrainTypeEntry>().terrainType;

                    TerrainChangeTypeBatchCommand.enqueue(
                        TerrainChangeTypeBatchCommand.LandPatchTriangle.create(
                            currentMouseWorldPosition, newTerrainType));

                    // Moves the drag origin to the latest point, so switching out of paint mode
                    // mid-drag with Shift starts a rectangle from here rather than from the
                    // original press.
                    mouseDownWorldPosition = currentMouseWorldPosition;
                    return;
                }
            }
            
            // Runs every frame outside paint mode, so the projector hides as soon as mouseDown
            // turns false.
            drawSelectionHighlight();

            if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1))
            {
                if (!mouseDown)
                    return;

                setMouseDown(false);
                
                CommandController.Instance.multiplayerController?.sendHideCursor();
                
                // Min and max make the bounds independent of drag direction: pressing at x 3.2 and
                // releasing at x 1.7 gives 1.7 to the floor call and 3.2 to the ceil call, both on
                // a 0.5 step.
                float minX = MathUtility.floorToNearest(Mathf.Min(mouseDownWorldPosition.x, currentMouseWorldPosition.x), 0.5f);
                float maxX = MathUtility.ceilToNearest(Mathf.Max(mouseDownWorldPosition.x, currentMouseWorldPosition.x), 0.5f);
                float minZ = MathUtility.floorToNearest(Mathf.Min(mouseDownWorldPosition.z, currentMouseWorldPosition.z), 0.5f);
                float maxZ = MathUtility.ceilToNearest(Mathf.Max(mouseDownWorldPosition.z, currentMouseWorldPosition.z), 0.5f);

                int newTerrainType = terrainTypeToggleGroup.GetActive().GetComponent<TerrainTypeEntry>().terrainType;


                // Uses the same bounds formulas as drawSelectionHighlight, so the command covers
                // the area the projector showed.
                CommandController.Instance.addCommand<TerrainChangeTypeCommand>(new TerrainChangeTypeCommand(minX, maxX, minZ, maxZ, newTerrainType));
            }
        }

        private bool isInTerrainPaintMode()
        {
            // Paint mode when the toggle and Left Shift agree: toggle on with Shift held, or
            // toggle off without it; otherwise rectangle mode.
            return rectanglePaintToggle.isOn == Input.GetKey(KeyCode.LeftShift);
        }

        protected override void onMouseDownChanged()
        {
            base.onMouseDownChanged();

            // The terraform sound plays for the whole drag and stops when it ends.
            if (mouseDown)
            {
                SoundAssetManager.Instance.buildTerraform.play2D();
            }
            else
            {
                SoundAssetManager.Instance.buildTerraform.stop();
            }
        }

        public override void onMouseToolDisable()
        {
            base.onMouseToolDisable();
            
            CommandController.Instance.multiplayerController?.sendHideCursor();
            
            // When quitting, the cleanup below is skipped; the cursor hide above is still sent.
            if (gameController.isQuittingGame)
                return;
            
            Destroy(landSelectionHighlight.gameObject);

            // Turns the grid off and leaves it on the squares texture.
            gameController.terrainGridBuilderProjector.setCurrentlyEnabled(false);
            gameController.terrainGridBuilderProjector.setGridTexture(gameController.terrainGridBuilderProjector.gridTextureSquares);
        }

        /**
         * Determines and returns mouse position information using a raycast, and uses InfoLayer.LANDPATCHES as mask
         */
        private BuilderMousePositionInfo getHitInfo()
        {
            BuilderMousePositionInfo info = new BuilderMousePositionInfo();

            RaycastHit hit;
            // The mask limits the ray to land patch colliders; hitSomething is only set on a hit.
            if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity, 1 << (int)InfoLayer.LANDPATCHES))
            {
                info.hitPosition = hit.point;
                info.hitSomething = true;
                info.hitObject = hit.collider.gameObject;
                info.hitLayerMask = 1 << hit.collider.gameObject.layer;
            }

            return info;
        }

        private void drawSelectionHighlight()
        {
            if (mouseDown)
            {
                float minX = MathUtility.floorToNearest(Mathf.Min(mouseDownWorldPosition.x, currentMouseWorldPosition.x), 0.5f);
                float maxX = MathUtility.ceilToNearest(Mathf.Max(mouseDownWorldPosition.x, currentMouseWorldPosition.x), 0.5f);
                float minZ = MathUtility.floorToNearest(Mathf.Min(mouseDownWorldPosition.z, currentMouseWorldPosition.z), 0.5f);
                float maxZ = MathUtility.ceilToNearest(Mathf.Max(mouseDownWorldPosition.z, currentMouseWorldPosition.z), 0.5f);

                // Example: bounds x 1.5 to 3.5 and z 0 to 1 give centre (2.5, 90, 0.5),
                // orthographicSize 0.5 (half the z depth) and aspectRatio 1 / 0.5 = 2, a 2 by 1
                // projection.
                landSelectionHighlight.transform.position = new Vector3(minX + (maxX - minX) / 2, 90, minZ + (maxZ - minZ) / 2);

                landSelectionHighlight.orthographicSize = (maxZ - minZ) / 2;
                landSelectionHighlight.aspectRatio = ((maxX - minX) / 2) / landSelectionHighlight.orthographicSize;

                landSelectionHighlight.enabled = true;
            }
            else
            {
                landSelectionHighlight.enabled = false;
            }
        }

        /// <summary>
        /// Valid only between onMouseToolEnable and onMouseToolDisable.
        /// </summary>
        private Projector landSelectionHighlight;
    }
}
