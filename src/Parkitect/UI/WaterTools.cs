/*
 * Builder for flooding terrain with water: the ghost picks a point, the water body type list and
 * colour picker decide what fills it, and a build emits a WaterFloodCommand, while right-clicking
 * on water issues a WaterUnfloodCommand. Each ghost move rebuilds the preview: rebuildBuildMarker
 * asks WaterFlooding for the tiles that would flood and lays a flat quad over each visible one,
 * reusing pooled PlaneMarker objects. The selected type and the palette are static, so they
 * persist across tool instances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;

namespace Parkitect.UI
{
	public class WaterTools : TabbedBuilder
	{
		public ToggleGroup waterBodyTypeToggleGroup;
		public ColorPickerButton colorPickerButton;
		public RectTransform waterBodyTypeContentPanel;
		public WaterBodyTypeEntry waterBodyTypeEntryGO;

        protected override void Awake()
        {
	        base.Awake();

			// index tracks the position in waterBodyTypes, which the sort below and
			// selectedWaterBodyType both rely on.
			int index = 0;

			List<WaterBodyTypeEntry> entries = new List<WaterBodyTypeEntry>();
			
			foreach (WaterBodyType waterBodyType in AssetManager.Instance.waterBodyTypes)
			{
				// Skipped types still take an index, so index always matches the position in
				// waterBodyTypes.
				if (!DLC.isOwnedAndEnabledInCurrentPark(waterBodyType.dlc))
				{
					index++;
					continue;
				}
				
		        WaterBodyTypeEntry waterBodyTypeEntry = Instantiate(waterBodyTypeEntryGO);
		        waterBodyTypeEntry.toggle.group = waterBodyTypeToggleGroup;
		        // Restores the last selected type; if that type is now skipped, no entry starts
		        // on.
		        waterBodyTypeEntry.toggle.isOn = index == selectedWaterBodyType;
		        waterBodyTypeEntry.waterBodyType = index;
		        
		        // A per-pass copy, so each listener keeps its own index instead of the loop
		        // variable's final value.
		        int tmpIndex = index;
		        waterBodyTypeEntry.toggle.onValueChanged.AddListener(delegate(bool selected)
		        {
			        if (selected)
			        {
				        selectedWaterBodyType = tmpIndex;
				        // The colour choice only applies to plain water, so the picker is hidden
				        // for other body types.
				        colorPickerButton.gameObject.SetActive(AssetManager.Instance.waterBodyTypes[selectedWaterBodyType].bodyType == WaterBody.BodyType.WATER);
			        }
		        });
		       
		        entries.Add(waterBodyTypeEntry);

		        index++;
			}
			
			// Reorders display only, by sortOrder; entries keep their list index, and the
			// SetParent order below sets sibling order.
			entries.Sort((x, y) =>  AssetManager.Instance.waterBodyTypes[x.waterBodyType].sortOrder.CompareTo(AssetManager.Instance.waterBodyTypes[y.waterBodyType].sortOrder));
			
			foreach (WaterBodyTypeEntry waterBodyTypeEntry in entries)
				waterBodyTypeEntry.transform.SetParent(waterBodyTypeContentPanel, false);

			showPriceTag = false;
			maintainGhostHeight = false;
			
			// The palette holds only WaterBody.defaultWaterColor; generateBuildCommands reads the
			// first picked colour.
			colorPickerButton.setPalette(WaterTools.colorPickerPalette, -1);
        }
        
        private static int selectedWaterBodyType = 0;
        private static Color[] colorPickerPalette = new Color[] {WaterBody.defaultWaterColor};

		protected override void Update()
		{
            // Returning before base.Update means hovering over UI also stops the base builder from
            // updating this frame.
            if (UIUtility.isMouseOverUIElement())
                return;

            base.Update();
            
            if(!gameController.isActiveMouseTool(this)) 
                return;

   
            // Right click removes water: the ray only hits the WATER layer, and the hit point goes
            // to WaterUnfloodCommand.
            if (Input.GetMouseButtonDown(1))
            {
                RaycastHit hit;
                if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity, 1 << (int)InfoLayer.WATER))
                {
                    CommandController.Instance.addCommand<WaterUnfloodCommand>(new WaterUnfloodCommand(hit.point));
                }
            }
        }

        /// <summary>
        /// The flooded area depends on the ghost position, so the preview is rebuilt on each move.
        /// </summary>
        protected override void onGhostPositionOrRotationChanged()
        {
            base.onGhostPositionOrRotationChanged();
            destroyBuildIndicator();
            instantiateBuildIndicator();
        }

        /// <summary>
        /// Empty override, so no cancel logic runs for this tool.
        /// </summary>
        public override void cancelBuilding()
		{

        }

        protected override void OnEnable()
        {
            base.OnEnable();

            // With onlyBuildOne false the tool stays active after a flood, and the ghost is not
            // moved to a preview position.
            onlyBuildOne = false;
            moveGhostToPreviewPosition = false;

            Initialize();
        }

        protected override float getHeightChangeDelta()
        {
            // Water height moves in 0.25 steps; makeValidBuildPosition also uses this step to lift
            // the point.
            return 0.25f;
        }

        protected override Vector3 makeValidBuildPosition(Vector3 position)
        {
            
            // Height is rounded and the point clamped into the park before the terrain is sampled.
            Vector3 newPosition = gameController.park.clampToValidPosition(new Vector3(position.x, getRoundedHeight(position.y), position.z));
            
            LandPatch landPatch = gameController.park.getTerrain(newPosition);
            
            // If the terrain at the point stands more than 0.01 above the water height, the point
            // is pushed 0.01 sideways away from the patch's base centre; y is zeroed so the push
            // stays level.
            if (landPatch.getPoint(newPosition).y > (newPosition.y + 0.01f))
            {
                Vector3 landPatchCenter = landPatch.BaseCenterPosition - newPosition;
                landPatchCenter.y = 0;

                newPosition -= landPatchCenter.normalized * 0.01f;
            }
            else if (newPosition.y <= landPatch.getLowestHeight() && (newPosition.y + getHeightChangeDelta()) < landPatch.getHighestHeight())
            {
                newPosition.y += getHeightChangeDelta();
            }

            return newPosition;
        }

        protected override void instantiateBuildIndicator()
        {
            // Both indicator kinds draw the same flood preview; canBuildAt always succeeds.
            rebuildBuildMarker(ghostPos);
        }

        protected override void instantiateNoBuildIndicator()
        {
            rebuildBuildMarker(ghostPos);
        }

        protected override BuildableObject.CanBuild canBuildAt(Builder.MultiObjectBuildType multiObjectBuildType, bool updateMaterials = false)
        {
	        return new BuildableObject.CanBuild() {result = true};
        }

        protected override Vector3 getAutoRotation()
        {
			return Vector3.zero;
        }

        protected override void releaseData()
		{
			base.releaseData();

            // Destroys every pooled marker object, active or not, and empties the pool.
            foreach (PlaneMarker planeMarker in planeMarkers)
            {
                Object.Destroy(planeMarker.gameObject);
            }

			planeMarkers.Clear();
		}

        protected override void destroyBuildIndicator()
        {
            // Markers are detached before the base call runs, so they are no longer children of
            // buildIndicator and stay reusable.
            removePlaneMarkersFromBuildIndicator();
            
            base.destroyBuildIndicator();
        }

        private void removePlaneMarkersFromBuildIndicator()
        {
            foreach (PlaneMarker planeMarker in planeMarkers)
            {
                // Unparented and hidden, but kept in planeMarkers for reuse.
                planeMarker.gameObject.transform.parent = null;
                planeMarker.gameObject.SetActive(false);
            }
        }

        protected override void instantiateHeightMarker()
        {
            base.instantiateHeightMarker();
            
            if (builderHeightMarker != null)
            {
                // Detached from the ghost so rebuildBuildMarker can place it; it always shows the
                // height and draws no line.
                builderHeightMarker.transform.parent = null;
                builderHeightMarker.attachedTo = null;
                builderHeightMarker.alwaysShowHeight = true;
                builderHeightMarker.showHeightLine = false;
            }
        }

        private void rebuildBuildMarker(Vector3 position)
        {
            // Counts the markers used in this rebuild and doubles as the cursor into the pool.
            int index = 0;
            
            LandPatchesList landPatches = WaterFlooding.getFloodedTiles(position);
           
            removePlaneMarkersFromBuildIndicator();

            // A new indicator object is made on each rebuild, as a child of this tool, and the
            // markers below hang under it.
            buildIndicator = new GameObject("WaterBuildIndicator");
            buildIndicator.transform.parent = this.transform;
            
            foreach (LandPatch landPatch in landPatches.landPatches)
            {
                // Tiles whose water already lies within 0.25 of the target, for example 2.1
                // against 2.0, get no quad.
                if (Mathf.Abs(landPatch.WaterHeight - position.y) < 0.25f)
                    continue;

                Vector3 viewPoint = Camera.main.WorldToViewportPoint(new Vector3(landPatch.x + 0.5f, position.y, landPatch.z + 0.5f));
                
                // Viewport coordinates run from 0 to 1; tiles whose centre projects beyond a 0.2
                // margin on any side get no marker.
                if (viewPoint.x < -0.2f || viewPoint.x > 1.2f || viewPoint.y < -0.2f || viewPoint.y > 1.2f)
                    continue;

                PlaneMarker marker;
                
                // Pooled markers are reused in order, and the pool grows only when this rebuild
                // needs more than it holds.
                if (index < planeMarkers.Count)
                {
                    marker = planeMarkers[index];
                }
                else
                {
                    marker = new PlaneMarker(ghostMaterial);
                    planeMarkers.Add(marker);
                }
                
                marker.gameObject.SetActive(true);
                
                // Unit square over tile x to x+1 and z to z+1 at the target height, in the corner
                // order the mesh triangles expect.
                marker.vertices[0] = new Vector3(landPatch.x, position.y, landPatch.z);
                marker.vertices[1] = new Vector3(landPatch.x + 1, position.y, landPatch.z);
                marker.vertices[2] = new Vector3(landPatch.x + 1, position.y, landPatch.z + 1);
                marker.vertices[3] = new Vector3(landPatch.x, position.y, landPatch.z + 1);

                marker.mesh.vertices = marker.vertices;
                // Bounds must be recalculated after moving vertices, or the renderer keeps culling
                // with the old box.
                marker.mesh.RecalculateBounds();

                marker.gameObject.transform.parent = buildIndicator.transform;
                // Lowers each quad 0.04 below the indicator's origin.
                marker.gameObject.transform.localPosition = new Vector3(0, -0.04f, 0);
                marker.gameObject.transform.localRotation = Quaternion.identity;
                
                index++;
            }
            
            builderHeightMarker.transform.position = position;
            // The height marker shows only when at least one tile would flood.
            builderHeightMarker.gameObject.SetActive(landPatches.Count > 0);
        }

        protected override IEnumerable<AbstractBaseBuildCommand> generateBuildCommands()
        {
            Vector3 validPosition = makeValidBuildPosition(ghostPos);
            // Re-validates the ghost position and uses the static type and the picker's first
            // colour.
            yield return new WaterFloodCommand(validPosition, selectedWaterBodyType, colorPickerButton.getColors()[0]);
        }

        /// <summary>
        /// One reusable quad object that holds its own mesh and vertex array, so rebuilds can
        /// rewrite the vertices in place.
        /// </summary>
        private class PlaneMarker
        {
		    public GameObject gameObject;
			public Vector3[] vertices;
		    public Mesh mesh;

		    public PlaneMarker(Material ghostMaterialInstance)
		    {
				gameObject = new GameObject("PlaneMarker");

				gameObject.AddComponent<MeshRenderer>();
				MeshFilter filter = gameObject.AddComponent<MeshFilter>();

				mesh = new Mesh();

				mesh.name = "WaterToolsMesh";

				vertices = new[]
				{
					new Vector3(0, 0, 0),
					new Vector3(1, 0, 0),
					new Vector3(1, 0, 1),
					new Vector3(0, 0, 1)
				};

				Vector2[] uv = new[]
				{
					new Vector2(1, 1),
					new Vector2(1, 0),
					new Vector2(0, 1),
					new Vector2(0, 0)
				};

				// Two triangles, 0-3-1 and 1-3-2, split the square along its 1 to 3 diagonal.
				int[] triangles = new[]
				{
					0, 3, 1,
					1, 3, 2
				};

				mesh.vertices = vertices;
				mesh.uv = uv;
				mesh.triangles = triangles;
				
				mesh.RecalculateNormals();
				filter.mesh = mesh;
				
				gameObject.GetComponent<Renderer>().material = ghostMaterialInstance;
		    }
        }

        /// <summary>
        /// Marker pool: it grows to the largest count one rebuild needed and is emptied only by
        /// releaseData.
        /// </summary>
        private List<PlaneMarker> planeMarkers = new List<PlaneMarker>();
	}
}
