/*
 * Lets the user mark Deco objects through a selection tool, tinting them with a copied material
 * and setting their overrideSceneryRatingScore to -1. OnEnable rebuilds the selection from every
 * Deco whose override is non-zero. The two toggles pick individual or box selection mode, and the
 * tool's add and remove events apply or clear the tint and score. The changeObjects flag decides
 * whether deselecting also resets the score, so closing the tab only clears the visuals.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class UglyObjectsTab : UIBehaviour
	{
		public Material indestructibleObjectMaterial;

		public Toggle individualSelectionToggle;

		public Toggle rectangleSelectionToggle;

		private Material indestructibleObjectMaterialInstance;

		private ObjectSelectionTool objectSelectionTool = new ObjectSelectionTool();

		private bool changeObjects = true;

		protected override void Awake()
		{
			base.Awake();
			this.indestructibleObjectMaterialInstance = UnityEngine.Object.Instantiate<Material>(this.indestructibleObjectMaterial);
			// HideAndDontSave keeps the runtime copy out of the hierarchy and out of saved scenes,
			// and OnDestroy destroys it explicitly.
			this.indestructibleObjectMaterialInstance.hideFlags = (HideFlags.HideAndDontSave);
			this.objectSelectionTool.objectFilter = new ObjectSelectionTool.ObjectFilter(this.isValidDecoObject);
			this.objectSelectionTool.OnAddedSelectedObject += new ObjectSelectionTool.OnAddedSelectedObjectHandler(this.onAddedSelectedObject);
			this.objectSelectionTool.OnRemovedSelectedObject += new ObjectSelectionTool.OnRemovedSelectedObjectHandler(this.onRemovedSelectedObject);
			this.objectSelectionTool.OnRemoved += new AbstractMouseTool.OnRemovedHandler(this.onObjectSelectionToolDisabled);
			// The selection stays when the tool is removed, so switching modes or turning both
			// toggles off keeps the marks.
			this.objectSelectionTool.deselectOnRemove = false;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			UnityEngine.Object.Destroy(this.indestructibleObjectMaterialInstance);
			// Cleared before deselectAll, so deselection strips the tint but leaves each Deco's
			// score set.
			this.changeObjects = false;
			this.objectSelectionTool.deselectAll();
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			this.changeObjects = true;
			List<SerializedMonoBehaviour> serializedObjects = GameController.Instance.getSerializedObjects();
			foreach (SerializedMonoBehaviour current in serializedObjects)
			{
				Deco deco = current as Deco;
				// A non-zero score identifies objects marked earlier, so they reappear as
				// selected.
				if (!(deco == null) && deco.overrideSceneryRatingScore != 0f)
				{
					this.objectSelectionTool.addSelectedObject(deco);
				}
			}
		}

		protected override void OnDisable()
		{
			base.OnDisable();
			if (GameController.Instance.isQuittingGame)
			{
				return;
			}
			this.changeObjects = false;
			this.objectSelectionTool.deselectAll();
			GameController.Instance.removeMouseTool(this.objectSelectionTool);
		}

		private bool isValidDecoObject(SerializedMonoBehaviour selectedObject)
		{
			return selectedObject != null && selectedObject is Deco;
		}

		private void onAddedSelectedObject(SerializedMonoBehaviour selectedObject)
		{
			if (!this.isValidDecoObject(selectedObject))
			{
				return;
			}
			List<SerializedMonoBehaviour> list = new List<SerializedMonoBehaviour>();
			// Applies to the object and everything retrieveObjectsBelongingToThis adds, but only
			// Deco entries get the score.
			selectedObject.retrieveObjectsBelongingToThis(list);
			foreach (SerializedMonoBehaviour current in list)
			{
				current.attachMaterialManagerByObject("UglyObjectsSelectedObject", this.indestructibleObjectMaterialInstance, null, true);
				if (current is Deco)
				{
					(current as Deco).overrideSceneryRatingScore = -1f;
				}
			}
		}

		private void onRemovedSelectedObject(SerializedMonoBehaviour selectedObject)
		{
			if (selectedObject == null)
			{
				return;
			}
			List<SerializedMonoBehaviour> list = new List<SerializedMonoBehaviour>();
			selectedObject.retrieveObjectsBelongingToThis(list);
			foreach (SerializedMonoBehaviour current in list)
			{
				current.destroyMaterialManagerByObject("UglyObjectsSelectedObject");
				// Scores are reset to 0 only during a user deselection. While the tab is closing,
				// changeObjects is false and the score is kept.
				if (this.changeObjects && current is Deco)
				{
					(current as Deco).overrideSceneryRatingScore = 0f;
				}
			}
		}

		protected void Update()
		{
			if (GameController.Instance.isActiveMouseTool(this.objectSelectionTool))
			{
				this.objectSelectionTool.tick();
			}
		}

		public void onChangeIndividualSelection(bool enabled)
		{
			this.changeSelectionTool();
		}

		public void onChangeRectangleSelection(bool enabled)
		{
			this.changeSelectionTool();
		}

		private void changeSelectionTool()
		{
			// Individual mode wins when both toggles are on, and with neither on the tool is
			// removed.
			if (this.individualSelectionToggle.isOn)
			{
				this.objectSelectionTool.setMode(ObjectSelectionTool.Mode.SELECTION_INDIVIDUAL);
				GameController.Instance.enableMouseTool(this.objectSelectionTool);
			}
			else if (this.rectangleSelectionToggle.isOn)
			{
				this.objectSelectionTool.setMode(ObjectSelectionTool.Mode.SELECTION_BOX);
				GameController.Instance.enableMouseTool(this.objectSelectionTool);
			}
			else
			{
				GameController.Instance.removeMouseTool(this.objectSelectionTool);
			}
		}

		private void onObjectSelectionToolDisabled()
		{
			// Keeps both toggles in step when the tool is removed elsewhere.
			this.individualSelectionToggle.isOn = false;
			this.rectangleSelectionToggle.isOn = false;
		}
	}
}
