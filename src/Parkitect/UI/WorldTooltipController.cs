/*
 * Scene singleton that owns every world tooltip, along with a smaller list of collapsible ones
 * that appear only when the mouse comes near. Each frame it orders all tooltips by depth so nearer
 * ones draw on top. Unless the mouse is over UI, it then picks the collapsible tooltip closest to
 * the mouse on screen within 20 px as the single active one, hiding the previous one. Tooltips
 * register themselves from their Awake, so this Awake must run first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI    {
	
/// <summary>
/// Manages a tooltip that shows up in world space above certain in-game objects while hovering it with the mouse
/// </summary>
public class WorldTooltipController : MonoBehaviour 
{
	/// <summary>
	/// Screen pixels. It is compared squared, as 400, against squared distances.
	/// </summary>
	private const float maxMouseDistToTooltip = 20f;
	
	private List<WorldTooltip> worldTooltips = new List<WorldTooltip>();

	private List<WorldTooltip> worldTooltipsCollapsible = new List<WorldTooltip>();
	
	private static WorldTooltipController __instance;

	private WorldTooltip activeTooltip;

	public RectTransform tooltipsRectTransform { get; private set; }

	public static WorldTooltipController Instance { get; private set; }

	private void Awake()
	{
		if (Instance != null)
		{
			// A second instance only logs; it still replaces Instance.
			Debug.LogError("There already is an existing WorldTooltipController instance!");
		}
		Instance = this;
		
		// Container for all tooltips, created here so tooltips can parent themselves to it in
		// their Awake.
		GameObject tooltipsGO = new GameObject("Tooltips", typeof(RectTransform));
		tooltipsGO.transform.SetParent(transform, false);
		this.tooltipsRectTransform = tooltipsGO.GetComponent<RectTransform>();
	}

	private void OnDestroy()
	{
		__instance = null;	
	}

	public void add(WorldTooltip worldTooltip)
	{
		// Duplicate registrations are ignored.
		if (worldTooltips.Contains(worldTooltip))
			return;
		
		worldTooltips.Add(worldTooltip);
	}

	public void remove(WorldTooltip worldTooltip)
	{
		worldTooltips.Remove(worldTooltip);
		// Also drops it from the collapsible list, so a destroyed tooltip can't be picked.
		removeCollapsible(worldTooltip);
	}

	public void addCollapsible(WorldTooltip worldTooltip)
	{
		if (worldTooltipsCollapsible.Contains(worldTooltip))
			return;

		this.worldTooltipsCollapsible.Add(worldTooltip);
	}

	public void removeCollapsible(WorldTooltip worldTooltip)
	{
		worldTooltipsCollapsible.Remove(worldTooltip);
	}

	/// <summary>
	/// Passing null only hides the current tooltip.
	/// </summary>
	public void setActive(WorldTooltip worldTooltip)
	{
		if (activeTooltip != null)
		{
			activeTooltip.hide();
		}

		activeTooltip = worldTooltip;

		if (activeTooltip != null)
		{
			activeTooltip.show();
		}
	}

	private void Update()
	{
		sortTooltips();
		
		// While the mouse is over UI, the active tooltip is left as it is.
		if (UIUtility.isMouseOverUIElement())
			return;
		
		WorldTooltip nearestTooltip = null;
		float nearestDistToMouse = float.MaxValue;
		
		foreach (WorldTooltip t in worldTooltipsCollapsible)
		{
			// Distance in x and y screen pixels only; the depth of the projected point is ignored.
			float distToMouse = ((Vector2)UnityEngine.Camera.main.WorldToScreenPoint(t.worldPosition) - (Vector2)Input.mousePosition).sqrMagnitude;
			
			if (distToMouse < nearestDistToMouse && distToMouse < maxMouseDistToTooltip*maxMouseDistToTooltip)
			{
				nearestTooltip = t;
				nearestDistToMouse = distToMouse;
			}
		}
		
		// When the mouse has left the active tooltip, or a closer one wins, the old one is hidden
		// first.
		if (activeTooltip != null && nearestTooltip != activeTooltip)
		{
			setActive(null);
		}

		if (nearestTooltip != null && nearestTooltip != activeTooltip)
		{
			setActive(nearestTooltip);
		}
	}

	private void sortTooltips()
	{
		// Keeps the tooltip container above the controller's other children.
		tooltipsRectTransform.SetAsLastSibling();
		// Ascending depth puts -50 (farther) before -10 (nearer), so nearer tooltips get higher
		// sibling indices and draw later.
		worldTooltips.Sort((WorldTooltip x, WorldTooltip y) => x.depth.CompareTo(y.depth));

		for (int i = 0; i < worldTooltips.Count; i++)
		{
			worldTooltips[i].transform.SetSiblingIndex(i);
		}
	}
}

}
