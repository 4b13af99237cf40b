using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Asks whether the mouse and keyboard belong to the interface or to the park.
/// </summary>
public static class UIUtility
{
	public static bool isMouseOverUIElement()
	{
		return EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();
	}

	/// <summary>
	/// hoveredObject is the interface object under the mouse, or null when none is known.
	/// </summary>
	public static bool isMouseOverUIElement(out GameObject hoveredObject)
	{
		hoveredObject = null;
		return isMouseOverUIElement();
	}

	/// <summary>
	/// True when a text field has the keyboard, so hotkeys must be ignored.
	/// </summary>
	public static bool isInputFieldFocused()
	{
		GameObject selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
		if (selected == null)
		{
			return false;
		}
		InputField inputField = selected.GetComponent<InputField>();
		if (inputField != null && inputField.isFocused)
		{
			return true;
		}
		TMP_InputField tmpInputField = selected.GetComponent<TMP_InputField>();
		return tmpInputField != null && tmpInputField.isFocused;
	}

	/// <summary>
	/// True when the mouse is inside the screen, not over the interface, and the active mouse
	/// tool allows the given features.
	/// </summary>
	public static bool isMouseUsable(GameController.GameFeature feature = 0)
	{
		Vector3 mousePosition = Input.mousePosition;
		if (mousePosition.x < 0f || mousePosition.y < 0f || mousePosition.x > Screen.width || mousePosition.y > Screen.height)
		{
			return false;
		}
		if (isMouseOverUIElement())
		{
			return false;
		}
		IMouseTool mouseTool = GameController.Instance != null ? GameController.Instance.getActiveMouseTool() : null;
		return mouseTool == null || (mouseTool.getDisallowedFeatures() & feature) == 0;
	}
}
