/*
 * Picking tool that inspects the buildable object under the mouse each time tick is called, unless
 * the mouse is over UI. A left click on a pickable object clears the highlight and raises
 * OnObjectSelected. Otherwise, at most every 0.05 seconds of unscaled time, it shows a tooltip and
 * a highlight for a pickable object and listens to that object's OnKilled event so the highlight
 * can be dropped if the object dies. Subclasses decide what is pickable and may change the tooltip
 * text, the highlighted renderers and how the object is found.
 */
using Parkitect.UI;
using System.Collections.Generic;
using UnityEngine;

public abstract class AbstractPipetteTool : AbstractMouseTool
{
	public delegate void OnObjectSelectedHandler(BuildableObject buildableObject);

	/// <summary>
	/// Counts down in unscaled time; the hover check runs only once it reaches zero or below.
	/// </summary>
	private float updateTooltipTimeout = 0f;

	private BuildableObject lastTooltipObject = null;

	private HighlightOverlayController.HighlightHandle highlightHandle = null;

	private BuildableObject previousHighlightedObject = null;

	public event OnObjectSelectedHandler OnObjectSelected;

	public override void onMouseToolEnable()
	{
		base.onMouseToolEnable();
		ScriptableSingleton<CursorManager>.Instance.setCursorType(CursorType.COLOR_PICKING);
	}

	public override void onMouseToolDisable()
	{
		base.onMouseToolDisable();
		// The default cursor is restored only if the cursor is still the picking one.
		if (ScriptableSingleton<CursorManager>.Instance.cursorType == CursorType.COLOR_PICKING)
		{
			ScriptableSingleton<CursorManager>.Instance.setCursorType(CursorType.DEFAULT);
		}
		highlightHandle?.remove();
		highlightHandle = null;
	}

	public void tick()
	{
		if (UIUtility.isMouseOverUIElement())
		{
			return;
		}
		if (Input.GetMouseButtonDown(0))
		{
			BuildableObject buildableObjectBelowMouse = getBuildableObjectBelowMouse();
			if (isPickableObject(buildableObjectBelowMouse))
			{
				highlightHandle?.remove();
				highlightHandle = null;
				this.OnObjectSelected(buildableObjectBelowMouse);
			}
		}
		else if (updateTooltipTimeout <= 0f)
		{
			updateTooltipTimeout = 0.05f;
			BuildableObject buildableObjectBelowMouse2 = getBuildableObjectBelowMouse();
			if (isPickableObject(buildableObjectBelowMouse2))
			{
				// The tooltip lasts 0.055 seconds, slightly longer than the 0.05 second refresh,
				// so it stays up while the mouse rests on the same object.
				UITooltipController.Instance.showTooltip(getTooltipText(buildableObjectBelowMouse2), instantly: true, updateTooltipTimeout * 1.1f);
				// The highlight is rebuilt only when the hovered object changes; staying on one
				// object just refreshes the tooltip.
				if (lastTooltipObject != buildableObjectBelowMouse2)
				{
					if (previousHighlightedObject != null)
					{
						previousHighlightedObject.OnKilled -= onHighlightedObjectKilled;
					}
					highlightHandle?.remove();
					highlightHandle = HighlightOverlayController.Instance.add(findHighlightedRenderers(buildableObjectBelowMouse2));
					buildableObjectBelowMouse2.OnKilled += onHighlightedObjectKilled;
					previousHighlightedObject = buildableObjectBelowMouse2;
				}
			}
			else
			{
				highlightHandle?.remove();
				highlightHandle = null;
				if (previousHighlightedObject != null)
				{
					previousHighlightedObject.OnKilled -= onHighlightedObjectKilled;
				}
				previousHighlightedObject = null;
			}
			// Set in both branches, so moving off an object and back onto it rebuilds its
			// highlight.
			lastTooltipObject = buildableObjectBelowMouse2;
		}
		updateTooltipTimeout -= Time.unscaledDeltaTime;
	}

	protected abstract bool isPickableObject(BuildableObject buildableObject);

	protected virtual List<Renderer> findHighlightedRenderers(BuildableObject buildableObject)
	{
		List<Renderer> list = new List<Renderer>();
		getRenderersBelongingTo(buildableObject, list);
		return list;
	}

	protected void getRenderersBelongingTo(BuildableObject buildableObject, List<Renderer> highlightedRenderers)
	{
		buildableObject.retrieveRenderersToHighlight(highlightedRenderers);
	}

	protected virtual string getTooltipText(BuildableObject buildableObject)
	{
		return buildableObject.getName();
	}

	/// <summary>
	/// Drops the highlight when the highlighted object is killed, and unhooks itself from that
	/// object's event.
	/// </summary>
	private void onHighlightedObjectKilled(SerializedMonoBehaviour smb)
	{
		previousHighlightedObject.OnKilled -= onHighlightedObjectKilled;
		highlightHandle?.remove();
		highlightHandle = null;
	}

	protected virtual BuildableObject getBuildableObjectBelowMouse()
	{
		Utility.ObjectBelowMouseInfo objectBelowMouse = Utility.getObjectBelowMouse<BuildableObject>();
		if (objectBelowMouse.hitSomething)
		{
			return objectBelowMouse.hitObject as BuildableObject;
		}
		return null;
	}

	public override bool canEscapeMouseTool()
	{
		return true;
	}

	public override GameController.GameFeature getDisallowedFeatures()
	{
		return GameController.GameFeature.Picking;
	}
}
