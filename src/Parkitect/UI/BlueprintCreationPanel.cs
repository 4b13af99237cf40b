/*
 * Drives the blueprint creation tool. Two toggles switch an object selection mouse tool between
 * single-pick and box modes. Each selected object and the objects belonging to it get a pulsing
 * highlight material. The create button is enabled while something is selected. Creating
 * serializes the selection, refuses it if the data exceeds the available blueprint bits, and
 * otherwise opens a save window; a successful save clears the selection. Disabling the panel
 * removes the tool and deselects everything.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class BlueprintCreationPanel : UIBehaviour
	{
		public Button createButton;
		public Slider remainingSpaceSlider;
		public Toggle individualSelectionToggle;
		public Toggle rectangleSelectionToggle;

		/// <summary>
		/// One tool instance lives as long as the panel and keeps its selection between enable
		/// cycles.
		/// </summary>
		private ObjectSelectionTool objectSelectionTool = new ObjectSelectionTool();
		
		private Material currentlySelectedSegmentMaterialInstance;
		private Material currentlySelectedSegmentMaterialWindSwayInstance;

		private float ghostPulse;

		protected override void Awake()
		{
			base.Awake();
			ObjectPoolExtensions.CreatePool(ScriptableSingleton<UIAssetManager>.Instance.blueprintBuilderEntryGO);
			currentlySelectedSegmentMaterialInstance =
				Instantiate(ScriptableSingleton<AssetManager>.Instance.selectedObjectMaterial);
			// The material copies are runtime-only, neither shown in the hierarchy nor saved, and
			// are destroyed in OnDestroy.
			currentlySelectedSegmentMaterialInstance.hideFlags = HideFlags.HideAndDontSave;
			currentlySelectedSegmentMaterialWindSwayInstance =
				Instantiate(ScriptableSingleton<AssetManager>.Instance.selectedObjectMaterialWindSway);
			currentlySelectedSegmentMaterialWindSwayInstance.hideFlags = HideFlags.HideAndDontSave;
			createButton.interactable = false;

			// The same validity check is used as the tool's filter and again in
			// onAddedSelectedObject.
			objectSelectionTool.objectFilter = BlueprintCreationUtility.isValidBlueprintObject;
			objectSelectionTool.OnAddedSelectedObject += onAddedSelectedObject;
			objectSelectionTool.OnRemovedSelectedObject += onRemovedSelectedObject;
			objectSelectionTool.OnRemoved += onObjectSelectionToolDisabled;
			// Removing the tool does not clear the selection; only the toggles are reset through
			// OnRemoved.
			objectSelectionTool.deselectOnRemove = false;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();

			Destroy(currentlySelectedSegmentMaterialInstance);
			Destroy(currentlySelectedSegmentMaterialWindSwayInstance);
		}

		protected override void OnEnable()
		{
			base.OnEnable();

			// Re-applies the highlight to anything the tool still holds from an earlier session.
			foreach (var selectedObject in objectSelectionTool.getSelectedObjects())
			{
				onAddedSelectedObject(selectedObject);
			}
		}

		protected override void OnDisable()
		{
			base.OnDisable();

			// Skipped while quitting, when the game controller may already be tearing down.
			if (GameController.Instance.isQuittingGame)
				return;

			GameController.Instance.removeMouseTool(objectSelectionTool);
			deselectAll();
		}

		protected void Update()
		{
			// Unscaled time keeps the pulse running while the game is paused or sped up; 5 rad/s
			// gives a period of about 1.26 s.
			ghostPulse += Time.unscaledDeltaTime * 5f;
			// Brightness swings between 0.5 (sin = -1) and 0.75 (sin = 1), with alpha held at 1.
			var newColorValue = Color.white * (0.5f + (1f + Mathf.Sin(ghostPulse)) * 0.125f);
			newColorValue.a = 1f;
			currentlySelectedSegmentMaterialInstance.color = newColorValue;
			currentlySelectedSegmentMaterialWindSwayInstance.color = newColorValue;

			// The tool only ticks while it is the active mouse tool.
			if (GameController.Instance.isActiveMouseTool(objectSelectionTool))
			{
				objectSelectionTool.tick();
			}
		}

		public void onChangeIndividualSelection(bool enabled)
		{
			changeSelectionTool();
		}

		public void onChangeRectangleSelection(bool enabled)
		{
			changeSelectionTool();
		}

		private void changeSelectionTool()
		{
			if (individualSelectionToggle.isOn)
			{
				objectSelectionTool.setMode(ObjectSelectionTool.Mode.SELECTION_INDIVIDUAL);
				GameController.Instance.enableMouseTool(objectSelectionTool);
			}
			else if (rectangleSelectionToggle.isOn)
			{
				objectSelectionTool.setMode(ObjectSelectionTool.Mode.SELECTION_BOX);
				GameController.Instance.enableMouseTool(objectSelectionTool);
			}
			else
			{
				GameController.Instance.removeMouseTool(objectSelectionTool);
			}
		}

		private void onObjectSelectionToolDisabled()
		{
			// Keeps the toggles in step when the tool is removed from elsewhere.
			individualSelectionToggle.isOn = false;
			rectangleSelectionToggle.isOn = false;
		}

		public void deselectAll()
		{
			objectSelectionTool.deselectAll();
		}

		private void onAddedSelectedObject(SerializedMonoBehaviour selectedObject)
		{
			if (!BlueprintCreationUtility.isValidBlueprintObject(selectedObject))
				return;

			var totals = new List<SerializedMonoBehaviour>();
			selectedObject.retrieveObjectsBelongingToThis(totals);

			// Trees use the wind-sway variant so the highlight keeps their motion.
			var material = selectedObject is TreeEntity
				? currentlySelectedSegmentMaterialWindSwayInstance
				: currentlySelectedSegmentMaterialInstance;

			foreach (var go in totals)
			{
				Utility.attachMaterialManagerByObjectForSelection(go, "BlueprintCreatorSelectedObject",
					material, true);
			}

			onSelectionChanged();
		}

		private void onRemovedSelectedObject(SerializedMonoBehaviour selectedObject)
		{
			if (selectedObject == null)
				return;

			var totals = new List<SerializedMonoBehaviour>();
			selectedObject.retrieveObjectsBelongingToThis(totals);

			foreach (var go in totals)
			{
				Utility.destroyMaterialManagerByObject(go, "BlueprintCreatorSelectedObject");
			}

			onSelectionChanged();
		}

		private void onSelectionChanged()
		{
			// Only checks for a non-empty selection; the size limit is checked when creating.
			createButton.interactable = objectSelectionTool.getSelectedObjects().Count > 0;
		}

		private void updateRemainingSpace()
		{
			var blueprintData =
				new BlueprintSerializer(
					BlueprintCreationUtility.collectBlueprintedObjects(objectSelectionTool.getSelectedObjects(), false),
					"A rather long name to take up some space in the serialized data, just to make sure there's enough space");
			// getSerialized gives bytes, so length is multiplied by 8 to compare with the bit
			// budget; 1000 bytes need 8000 bits.
			var requiredSize = blueprintData.getSerialized().Length * 8;
			var availableSize = BlueprintSerializer.getAvailableBitsCount();
			remainingSpaceSlider.maxValue = availableSize;
			remainingSpaceSlider.value = availableSize - requiredSize;
			createButton.interactable = requiredSize < availableSize;
		}

		public void createBlueprint()
		{
			// Collected once and reused, so the size check and the save window see the same
			// objects.
			var objectsCollection =
				BlueprintCreationUtility.collectBlueprintedObjects(objectSelectionTool.getSelectedObjects(), true);
			{
				var blueprintData =
					new BlueprintSerializer(objectsCollection,
						"A rather long name to take up some space in the serialized data, just to make sure there's enough space");
				var requiredSize = blueprintData.getSerialized().Length * 8;
				var availableSize = BlueprintSerializer.getAvailableBitsCount();

				// Equal sizes are allowed here; only a larger requirement fails.
				if (requiredSize > availableSize)
				{
					Debug.LogError("Not enough space available in blueprint! Required: " + requiredSize +
					               ", available: " + availableSize);
					ErrorWindow.launch(
						I18N.GetString(
							"There's not enough space available in a blueprint for all the objects you selected. Please deselect some objects.\n(There are {0} data blocks available, but you're trying to use {1}.)",
							TextUtility.formatNumber(availableSize), TextUtility.formatNumber(requiredSize)));
					return;
				}
			}

			var saveBlueprintWindow =
				UIWindowsController.Instance.spawnWindowFromPrefab<SaveBlueprintWindow>(ScriptableSingleton<
					UIAssetManager>.Instance.saveBlueprintWindowGO);
			saveBlueprintWindow.serializedObjects = objectsCollection;
			// A successful save clears the selection through onSavedBlueprint.
			saveBlueprintWindow.OnSaved += onSavedBlueprint;
		}

		private void onSavedBlueprint(BlueprintFile blueprintFile)
		{
			deselectAll();
		}
	}
}
