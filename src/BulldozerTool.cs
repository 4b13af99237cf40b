/*
 * Lets the player pick buildable objects to demolish, highlights them with a pulsing red material,
 * previews the refund, and bulldozes the whole selection in one command. Selection events from the
 * base tool expand each pick to the objects that belong to it. The first add opens a confirmation
 * bubble, and removing the last object closes it. Both handlers only mark the price tag dirty;
 * tick recomputes it once, animates the shared highlight materials and moves the label to the
 * mouse.
 */
using System;
using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;

public class BulldozerTool : ObjectSelectionTool
{
	/// <summary>
	/// The filter limits what the base tool may select to objects passing isDeleteableObject, and
	/// the two handlers see every selection change.
	/// </summary>
	public BulldozerTool()
	{
		this.objectFilter = new ObjectSelectionTool.ObjectFilter(BulldozerTool.isDeleteableObject);
		this.OnAddedSelectedObject += this.onAddedSelectedObject;
		this.OnRemovedSelectedObject += this.onRemovedSelectedObject;
		this.selectionType = ObjectSelectionTool.SelectionType.Bulldozing;
	}

	/// <summary>
	/// Copies of the asset materials let tick recolor the highlight without touching the shared
	/// assets. onMouseToolRemove destroys the copies, so they are recreated on each enable.
	/// </summary>
	public override void onMouseToolEnable()
	{
		base.onMouseToolEnable();
		if (this.currentlySelectedSegmentMaterialInstance == null)
		{
			this.currentlySelectedSegmentMaterialInstance = UnityEngine.Object.Instantiate<Material>(ScriptableSingleton<AssetManager>.Instance.selectedObjectMaterial);
		}
		if (this.currentlySelectedSegmentMaterialWindSwayInstance == null)
		{
			this.currentlySelectedSegmentMaterialWindSwayInstance = UnityEngine.Object.Instantiate<Material>(ScriptableSingleton<AssetManager>.Instance.selectedObjectMaterialWindSway);
		}
	}

	private void onAddedSelectedObject(SerializedMonoBehaviour selectedObject)
	{
		if (!BulldozerTool.isDeleteableObject(selectedObject))
		{
			return;
		}
		// One pick stands for a group, and every object listed as belonging to it is selected and
		// highlighted. The NoEventTrigger add keeps these extra selections from re-entering this
		// handler.
		List<SerializedMonoBehaviour> belongingObjects = new List<SerializedMonoBehaviour>();
		selectedObject.retrieveObjectsBelongingToThis(belongingObjects);
		// Trees get the wind-sway variant, and tick recolors both variants together.
		Material newMaterialInstance = (selectedObject is TreeEntity) ? this.currentlySelectedSegmentMaterialWindSwayInstance : this.currentlySelectedSegmentMaterialInstance;
		foreach (SerializedMonoBehaviour serializedMonoBehaviour in belongingObjects)
		{
			this.addSelectedObjectNoEventTrigger(serializedMonoBehaviour);
			Utility.attachMaterialManagerByObjectForSelection(serializedMonoBehaviour, "BulldozerSelectedObject", newMaterialInstance, true);
		}
		// Only one bubble exists at a time, and it stays open when focus moves so more objects can
		// be added before confirming.
		if (this.confirmationBubble == null)
		{
			this.confirmationBubble = ConfirmationBubble.launch(this.attachedToRectTransform, new ConfirmationBubble.OnConfirmedHandler(this.onConfirmed));
			this.confirmationBubble.closeWhenFocusIsLost = false;
			this.confirmationBubble.OnClosed += this.onClosed;
		}
		// Deferring the refund to tick means several selection changes in one frame cost one
		// recalculation.
		this.priceTagDirty = true;
	}

	private void onRemovedSelectedObject(SerializedMonoBehaviour selectedObject)
	{
		if (selectedObject == null)
		{
			return;
		}
		List<SerializedMonoBehaviour> belongingObjects = new List<SerializedMonoBehaviour>();
		selectedObject.retrieveObjectsBelongingToThis(belongingObjects);
		foreach (SerializedMonoBehaviour serializedMonoBehaviour in belongingObjects)
		{
			// A belonging object keeps its highlight if the base tool still reports it selected
			// after this removal.
			this.removeSelectedObjectNoEventTrigger(serializedMonoBehaviour);
			if (!this.isSelected(serializedMonoBehaviour))
			{
				Utility.destroyMaterialManagerByObject(serializedMonoBehaviour, "BulldozerSelectedObject");
			}
		}
		// Forgetting the closed bubble lets the next add open a fresh one.
		if (this.getSelectedObjects().Count == 0 && this.confirmationBubble != null)
		{
			this.confirmationBubble.close();
			this.confirmationBubble = null;
		}
		this.priceTagDirty = true;
	}

	/// <summary>
	/// Sums getRemainingValue over every refundable buildable belonging to the selection. The
	/// HashSet counts an object shared by two selected groups once: if A and B both list C worth
	/// 50, C adds 50, not 100.
	/// </summary>
	private void updatePriceTag()
	{
		float totalRefund = 0f;
		List<SerializedMonoBehaviour> belongingObjects = new List<SerializedMonoBehaviour>();
		HashSet<BuildableObject> countedObjects = new HashSet<BuildableObject>();
		foreach (SerializedMonoBehaviour serializedMonoBehaviour in this.getSelectedObjects())
		{
			BuildableObject buildableObject = serializedMonoBehaviour as BuildableObject;
			if (buildableObject != null)
			{
				belongingObjects.Clear();
				buildableObject.retrieveObjectsBelongingToThis(belongingObjects);
				foreach (SerializedMonoBehaviour belongingObject in belongingObjects)
				{
					BuildableObject belongingBuildable = belongingObject as BuildableObject;
					if (belongingBuildable != null && belongingBuildable.isRefundable && countedObjects.Add(belongingBuildable))
					{
						totalRefund += belongingBuildable.getRemainingValue();
					}
				}
			}
		}
		// No label is shown in the scenario editor or when the refund is zero. An existing label
		// is destroyed in those cases, and otherwise one is created lazily.
		if (!GameController.Instance.isInScenarioEditor && totalRefund > 0f)
		{
			if (this.priceTag == null)
			{
				this.priceTag = UnityEngine.Object.Instantiate<MoneyLabel>(ScriptableSingleton<UIAssetManager>.Instance.moneyLabelGO);
				this.priceTag.useWorldPosition = false;
				// The label lives in screen space. tick puts it at the mouse, and this offset
				// shifts it 70 right and 25 down.
				this.priceTag.screenOffset = BulldozerTool.moneyLabelScreenOffset;
			}
		}
		else if (this.priceTag != null)
		{
			UnityEngine.Object.Destroy(this.priceTag.gameObject);
			this.priceTag = null;
		}
		if (this.priceTag != null)
		{
			this.priceTag.setMoney(totalRefund);
		}
	}

	/// <summary>
	/// Anything that is not a BuildableObject, null included, is rejected, and otherwise
	/// canBeDestroyedByPlayer decides.
	/// </summary>
	public static bool isDeleteableObject(SerializedMonoBehaviour selectedObject)
	{
		return selectedObject is BuildableObject && ((BuildableObject)selectedObject).canBeDestroyedByPlayer();
	}

	private void onConfirmed()
	{
		if (this.priceTag != null)
		{
			UnityEngine.Object.Destroy(this.priceTag.gameObject);
			this.priceTag = null;
		}
		BulldozeCommand bulldozeCommand = new BulldozeCommand();
		foreach (SerializedMonoBehaviour serializedMonoBehaviour in this.getSelectedObjects())
		{
			BuildableObject buildableObject = serializedMonoBehaviour as BuildableObject;
			if (buildableObject != null)
			{
				bulldozeCommand.addObject(buildableObject);
			}
		}
		CommandController.Instance.addCommand<BulldozeCommand>(bulldozeCommand, null, true);
		this.deselectAll();
		// Clearing the field here makes a later onClosed skip its deselectAll, since the selection
		// is already cleared.
		this.confirmationBubble = null;
	}

	/// <summary>
	/// A bubble still held here was dismissed without confirming, so the selection is dropped. The
	/// tool is removed in either case.
	/// </summary>
	private void onClosed(bool lostFocus)
	{
		if (this.priceTag != null)
		{
			UnityEngine.Object.Destroy(this.priceTag.gameObject);
			this.priceTag = null;
		}
		if (this.confirmationBubble != null)
		{
			this.deselectAll();
		}
		this.confirmationBubble = null;
		this.removeMouseTool();
	}

	public override void tick()
	{
		base.tick();
		// The phase grows by 5 per second of unscaled time, so one pulse takes about 1.26 seconds
		// whatever the game speed. The factor 0.5 + (1 + sin) * 0.125 swings between 0.5 and 0.75,
		// which gives red from 0.4 to 0.6 at full alpha.
		this.ghostPulse += Time.unscaledDeltaTime * 5f;
		Color pulseColor = new Color(0.8f, 0f, 0f) * (0.5f + (1f + Mathf.Sin(this.ghostPulse)) * 0.125f);
		pulseColor.a = 1f;
		if (this.currentlySelectedSegmentMaterialInstance != null)
		{
			this.currentlySelectedSegmentMaterialInstance.color = pulseColor;
		}
		if (this.currentlySelectedSegmentMaterialWindSwayInstance != null)
		{
			this.currentlySelectedSegmentMaterialWindSwayInstance.color = pulseColor;
		}
		if (this.priceTagDirty)
		{
			this.priceTagDirty = false;
			this.updatePriceTag();
		}
		if (this.priceTag != null)
		{
			this.priceTag.screenPosition = Input.mousePosition;
		}
	}

	public override void onMouseToolRemove()
	{
		base.onMouseToolRemove();
		if (this.confirmationBubble != null)
		{
			this.confirmationBubble.close();
			this.confirmationBubble = null;
		}
		// Destroying the material copies pairs with onMouseToolEnable, which recreates them.
		UnityEngine.Object.Destroy(this.currentlySelectedSegmentMaterialInstance);
		this.currentlySelectedSegmentMaterialInstance = null;
		UnityEngine.Object.Destroy(this.currentlySelectedSegmentMaterialWindSwayInstance);
		this.currentlySelectedSegmentMaterialWindSwayInstance = null;
	}

	/// <summary>
	/// This is the UI element the confirmation bubble is launched against, and nothing in this
	/// class assigns it.
	/// </summary>
	public RectTransform attachedToRectTransform;

	private ConfirmationBubble confirmationBubble;

	private Material currentlySelectedSegmentMaterialInstance;

	private Material currentlySelectedSegmentMaterialWindSwayInstance;

	private float ghostPulse;

	private bool priceTagDirty;

	private MoneyLabel priceTag;

	private static Vector3 moneyLabelScreenOffset = new Vector3(70f, -25f, 0f);
}
