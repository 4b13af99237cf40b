/*
 * ZoneEntry is a list row bound to one Zone: it keeps the zone's name and colour in sync through
 * the zone's events and, on click, pans the camera and opens a ZoneInfoWindow. ZoningTools lets
 * the player drag a tile rectangle, left button to add and right button to remove, and issues one
 * ZoneEditCommand on release. A ZonesDrawer draws the zones and tracks highlightZone, which
 * follows the zone under the cursor and decides which zone an edit targets. While the tool is
 * enabled, the list is rebuilt whenever the park reports a zone change.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Parkitect.UI
{
    public class ZoneEntry : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField] private Image zoneColorImage;
        [SerializeField] private TMPro.TextMeshProUGUI zoneNameText;
        private Zone zone;

        /// <summary>
        /// Subscribes to the zone, and OnDestroy unsubscribes from the stored zone, so a zone must
        /// be set before the entry is destroyed.
        /// </summary>
        public void setZone(Zone zone)
        {
            this.zone = zone;
            
            updateNameUI();
            updateColorUI();
            
            zone.OnNameChanged += updateNameUI;
            zone.OnColorChanged += updateColorUI;
        }

        private void OnDestroy()
        {
            // Unsubscribing keeps the zone from calling into a destroyed entry.
            zone.OnNameChanged -= updateNameUI;
            zone.OnColorChanged -= updateColorUI;
        }

        private void updateNameUI()
        {
            zoneNameText.text = zone.Name;
        }

        private void updateColorUI()
        {
            zoneColorImage.color =  zone.Color;
        }
        
        
        
        public void OnPointerClick(PointerEventData eventData)
        {
            GameController.Instance.cameraController.panTo(zone.getCenterPoint());
            // The window is spawned with the zone and also given it through setZone; its title is
            // set only if a UIWindowSettings sits on it or on a parent.
            ZoneInfoWindow window = UIWindowsController.Instance.spawnWindowFromPrefab<ZoneInfoWindow>(UIAssetManager.Instance.zoneInfoWindowGO, zone);
            window.setZone(zone);
            
            UIWindowSettings settings = window.GetComponentInParent<UIWindowSettings>();
            if (settings != null)
            {
                settings.title = zone.Name;
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
        }

        public void OnPointerUp(PointerEventData eventData)
        {
        }
    }
    
    public class ZoningTools : TabbedBuilderBase
    {

        public Material zoneTileMaterial;
        public Transform zoneListContent;
        
	    public override GameController.GameFeature getDisallowedFeatures()
	    {
		    // While zoning, picking, delete and drag-delete are disallowed, so clicks only edit
		    // zones.
		    return GameController.GameFeature.Picking | GameController.GameFeature.Delete | GameController.GameFeature.DragDelete;
	    }

	    private TerrainAreaHighlightRectangleDecal landSelectionHighlight;

	    public override void onMouseToolEnable()
        {
            base.onMouseToolEnable();
            
            // The drawer, list, highlight decal and event subscription are all created here and
            // released in onMouseToolDisable.
            zonesDrawer = Instantiate(UIAssetManager.Instance.zonesDrawerGO);
            updateZonesList();

            landSelectionHighlight = Instantiate(AssetManager.Instance.terrainAreaHighlightRectangleDecalGO);

            gameController.park.OnZonesChanged += onZonesChanged;
        }

        public override void onMouseToolDisable()
        {
            base.onMouseToolDisable();
            // When quitting, returns before destroying objects and before unsubscribing.
            if (GameController.Instance.isQuittingGame)
                return;
            
            Destroy(landSelectionHighlight.gameObject);
            Destroy(zonesDrawer.gameObject);
            
            gameController.park.OnZonesChanged -= onZonesChanged;
        }

        private void onZonesChanged()
        {
            updateZonesList();
            zonesDrawer.drawZones();
        }

        private Vector3 currentMouseWorldPosition;
        protected void Update()
        {
            if (!gameController.isActiveMouseTool(this))
                return;


            // The raycast runs every frame, not only on clicks, because hover highlighting needs
            // it.
            BuilderMousePositionInfo info = getHitInfo();
            if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
            {
                // A drag starts only on a land hit outside UI; the start sound depends on which
                // button was pressed.
                if (!UIUtility.isMouseOverUIElement() && info.hitSomething)
                {
                    mouseDownWorldPosition = info.hitPosition + new Vector3(0.0001f, 0, 0.0001f);

                    setMouseDown(true);
                    
                    if (Input.GetMouseButtonDown(0))
                        SoundAssetManager.Instance.addZoneStart.play2D();
                    else
                        SoundAssetManager.Instance.removeZoneStart.play2D();

                    // Pressing on a tile outside the highlighted zone clears the highlight, so the
                    // edit falls back to that tile's first zone; this check reads
                    // currentMouseWorldPosition before it is updated this frame.
                    if (zonesDrawer.highlightZone != null)
                    {
                        LandPatch hitLandPatch = getLandPatchForHighlighting();
                        if (hitLandPatch != null)
                        {
                            if (!hitLandPatch.hasZone(zonesDrawer.highlightZone))
                            {
                                zonesDrawer.highlightZone = null;
                                zonesDrawer.drawZones();
                            }
                        }
                    }
                }
            }
            // A miss keeps the last position, so leaving the terrain mid-drag keeps the
            // rectangle's last corner.
            if (info.hitSomething)
            {
                currentMouseWorldPosition = info.hitPosition + new Vector3(0.0001f, 0, 0.0001f);
            }
            
            updateZoneHighlight();
            drawSelectionHighlight();

            if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonUp(1))
            {
                if (!mouseDown)
                    return;
                
                setMouseDown(false);
                
                // A left release adds; a right release removes.
                bool addZone = Input.GetMouseButtonUp(0);

                // Tile coordinates come from flooring after min and max: pressing at x 3.7 and
                // releasing at x 1.2 gives minX 1 and maxX 3, the same bounds the decal shows.
                int minX = Mathf.FloorToInt(Mathf.Min(mouseDownWorldPosition.x, currentMouseWorldPosition.x));
                int maxX = Mathf.FloorToInt(Mathf.Max(mouseDownWorldPosition.x, currentMouseWorldPosition.x));
                int minZ = Mathf.FloorToInt(Mathf.Min(mouseDownWorldPosition.z, currentMouseWorldPosition.z));
                int maxZ = Mathf.FloorToInt(Mathf.Max(mouseDownWorldPosition.z, currentMouseWorldPosition.z));
                
                Zone zone = null;
                // The target zone comes from the tile where the drag began: its first zone, or the
                // highlighted zone if that tile holds it.
                LandPatch landPatch = GameController.Instance.park.getTerrain(Mathf.FloorToInt(mouseDownWorldPosition.x), Mathf.FloorToInt(mouseDownWorldPosition.z));
                if (landPatch != null && landPatch.hasZone())
                {
                    IReadOnlyList<Zone> zones = landPatch.getZones();
                    if (zones != null)
                    {
                         zone = zones[0];
                         if (zonesDrawer.highlightZone != null && zones.Contains(zonesDrawer.highlightZone))
                         {
                             zone = zonesDrawer.highlightZone;
                         }
                    }
                }

                // The zone is passed as its index in the park's zone list, or -1 when the start
                // tile has no zone.
                AbstractCommand command = new ZoneEditCommand(addZone, minX, maxX, minZ, maxZ, zone != null ? GameController.Instance.park.getZones().IndexOf(zone) : -1);
                CommandController.Instance.addCommand(command);

                if (addZone)
                {
                    SoundAssetManager.Instance.addZoneEnd.play2D();
                    // After an add the edited zone stays highlighted; after a removal the
                    // highlight clears.
                    zonesDrawer.highlightZone = zone;
                }
                else
                {
                    SoundAssetManager.Instance.removeZoneEnd.play2D();
                    zonesDrawer.highlightZone = null;
                }
            }
        }

        /**
         * Determines and returns mouse position information using a raycast, and uses InfoLayer.LANDPATCHES as mask
         */
        private BuilderMousePositionInfo getHitInfo()
        {
            BuilderMousePositionInfo info = new BuilderMousePositionInfo();

            RaycastHit hit;
            if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity, 1 << (int)InfoLayer.LANDPATCHES))
            {
                info.hitPosition = hit.point;
                info.hitSomething = true;
                info.hitObject = hit.collider.gameObject;
                info.hitLayerMask = 1 << hit.collider.gameObject.layer;
            }

            return info;
        }

        private LandPatch getLandPatchForHighlighting()
        {
            // Uses the last hit position, so a frame without a hit samples the previous tile.
            int x = Mathf.FloorToInt(currentMouseWorldPosition.x);
            int z = Mathf.FloorToInt(currentMouseWorldPosition.z);
            return GameController.Instance.park.getTerrain(x, z);
        }

        private void updateZoneHighlight()
        {
            // Frozen while dragging, so the edit target cannot change mid-drag.
            if (mouseDown)
                return;
            
            LandPatch hitLandPatch = getLandPatchForHighlighting();
            if (hitLandPatch == null)
                return;

            IReadOnlyList<Zone> zones = hitLandPatch.getZones();
            Zone oldHighlightZone = zonesDrawer.highlightZone;
            
            // No zones clears the highlight and one zone selects it; a tile with several zones
            // keeps the current highlight.
            if (zones == null || zones.Count == 0)
            {
                zonesDrawer.highlightZone = null;
            }
            else if (zones != null && zones.Count == 1)
            {
                zonesDrawer.highlightZone = zones[0];
            }

            // Redraws only when the highlight actually changed.
            if (oldHighlightZone != zonesDrawer.highlightZone)
            {
                zonesDrawer.drawZones();
            }
        }

        private void drawSelectionHighlight()
        {
            if (mouseDown)
            {
                int minX = Mathf.FloorToInt(Mathf.Min(mouseDownWorldPosition.x, currentMouseWorldPosition.x));
                int maxX = Mathf.FloorToInt(Mathf.Max(mouseDownWorldPosition.x, currentMouseWorldPosition.x));
                int minZ = Mathf.FloorToInt(Mathf.Min(mouseDownWorldPosition.z, currentMouseWorldPosition.z));
                int maxZ = Mathf.FloorToInt(Mathf.Max(mouseDownWorldPosition.z, currentMouseWorldPosition.z));

                // Passes the floored tile bounds that the release command also uses.
                landSelectionHighlight.setRectangle(minX, minZ, maxX, maxZ);
            }
            else
            {
                landSelectionHighlight.clear();
            }
        }

        private void updateZonesList()
        {
            // Unity defers Destroy to the end of the frame, so iterating over children while
            // destroying them works; new rows follow the park's zone order.
            foreach (Transform child in zoneListContent)
            {
                Destroy(child.gameObject);
            }
            
            foreach (Zone zone in GameController.Instance.park.getZones())
            {
                ZoneEntry entry = Instantiate(UIAssetManager.Instance.zoneEntryGO);
                entry.setZone(zone);
                entry.transform.SetParent(zoneListContent, false);
            }
        }

        /// <summary>
        /// Exists only between onMouseToolEnable and onMouseToolDisable; its highlightZone is state
        /// shared by the hover, press and release handling.
        /// </summary>
        private ZonesDrawer zonesDrawer;

    }
}
