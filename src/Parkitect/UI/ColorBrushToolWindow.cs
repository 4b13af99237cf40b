/*
 * Runs the color brush and the color picker (pipette) tools from a tool window. The palette button
 * holds the brush colors. They start from a static last-used palette, which the picker tool
 * replaces when it picks colors. Each frame, while the brush tool is active and the left button is
 * held, the press recolors the object hit and records its category or type. Dragging then recolors
 * further objects only when they match it. Recolors go through RecolorObjectCommand, and cursor
 * position and type are sent for multiplayer.
 */
using System;
using UnityEngine;

namespace Parkitect.UI
{
	public class ColorBrushToolWindow : MonoBehaviour
	{
		/// <summary>
		/// Shared by every window and kept between windows. It is filled with four black colors the
		/// first time a window starts.
		/// </summary>
		static Color[] lastUsedColors;
		
		public ColorPickerButton paletteButton;

		IMouseTool colorBrushTool = new ColorBrushTool();
		ColorPickerTool colorPickerTool = new ColorPickerTool();

		/// <summary>
		/// Last object recolored or tried, so holding the mouse over one object does not queue a
		/// command every frame.
		/// </summary>
		private SerializedMonoBehaviour lastObjectBelowMouse;
		/// <summary>
		/// Match key for a drag: a buildable object's category tag, or else the exact runtime type
		/// of the first object hit.
		/// </summary>
		private string recoloredObjectCategory;
		private Type recoloredObjectType;

		private bool mouseDown;

		void Start()
		{
			if (lastUsedColors == null)
			{
				lastUsedColors = new Color[]
				{
					Color.black,
					Color.black,
					Color.black,
					Color.black
				};
			}
			
			paletteButton.setPalette(lastUsedColors, -1);
			colorPickerTool.OnColorsPicked += onColorsPicked;
		}
		
		private void onColorsPicked(Color[] paletteColors)
		{
			lastUsedColors = paletteColors;
			paletteButton.updateColors(paletteColors);
		}

		public void onStartColorDrawer()
		{
			if (!GameController.Instance.isActiveMouseTool(colorBrushTool))
				GameController.Instance.enableMouseTool(colorBrushTool);
			else
				GameController.Instance.removeMouseTool(colorBrushTool);
		}

		public void onStartColorPicker()
		{
			if (!GameController.Instance.isActiveMouseTool(colorPickerTool))
				GameController.Instance.enableMouseTool(colorPickerTool);
			else
				GameController.Instance.removeMouseTool(colorPickerTool);
		}

		void Update()
		{
			if (InputManager.getKeyDown("PipetteTool") && UIWindowsController.Instance.isForemost(GetComponentInParent<UIWindowFrame>()))
			{
				onStartColorPicker();
			}

			// Handled before the over-UI check, so releasing over the UI still ends the stroke.
			if(Input.GetMouseButtonUp(0))
			{
				mouseDown = false;

				if(GameController.Instance.isActiveMouseTool(colorBrushTool))
				{
					CommandController.Instance.multiplayerController?.sendHideCursor();
				}
			}
			
			// A press over the UI never sets mouseDown, so no stroke starts there.
			if (UIUtility.isMouseOverUIElement())
				return;

			if (colorPickerTool != null && GameController.Instance.isActiveMouseTool(colorPickerTool))
			{
				colorPickerTool.tick();
			}

			if (Input.GetMouseButtonDown(0))
				mouseDown = true;
			if (mouseDown && GameController.Instance.isActiveMouseTool(colorBrushTool))
			{
				if (Input.GetMouseButtonDown(0))
				{
					Utility.ObjectBelowMouseInfo objectBelowMouseInfo = Utility.getObjectBelowMouse<SerializedMonoBehaviour>(0);
					if(objectBelowMouseInfo.hitSomething)
					{
						CommandController.Instance.multiplayerController?.sendCursorType(CursorType.COLOR_DRAWING, objectBelowMouseInfo.hitPosition);
					}
					
					// A new press clears the previous stroke's match key and last object before it
					// recolors the first hit.
					recoloredObjectCategory = null;
					recoloredObjectType = null;
					lastObjectBelowMouse = null;
					recolorObject(objectBelowMouseInfo);
					
					if (objectBelowMouseInfo.hitObject as BuildableObject != null)
						recoloredObjectCategory = (objectBelowMouseInfo.hitObject as BuildableObject).categoryTag;
					else if (objectBelowMouseInfo.hitObject != null)
						recoloredObjectType = objectBelowMouseInfo.hitObject.GetType();
				}

				if (Input.GetMouseButton(0))
				{
					Utility.ObjectBelowMouseInfo objectBelowMouseInfo = Utility.getObjectBelowMouse();
					if(CommandController.Instance.isInMultiplayerMode())
					{
						CommandController.Instance.multiplayerController.sendCursorPosition(objectBelowMouseInfo.hitPosition);
					}

					if (objectBelowMouseInfo.hitObject != null &&
					    objectBelowMouseInfo.hitObject != lastObjectBelowMouse)
					{
						// A buildable hit is compared by category when a category was recorded.
						// Otherwise the hit's exact type must equal the recorded type.
						if (objectBelowMouseInfo.hitObject as BuildableObject != null && recoloredObjectCategory != null)
						{
							if ((objectBelowMouseInfo.hitObject as BuildableObject).categoryTag == recoloredObjectCategory)
							{
								recolorObject(objectBelowMouseInfo);
							}
						}
						else if (recoloredObjectType != null && objectBelowMouseInfo.hitObject.GetType() == recoloredObjectType)
						{
							recolorObject(objectBelowMouseInfo);
						}
					}
				}
			}
		}

		void OnDestroy()
		{
			GameController.Instance.removeMouseTool(colorBrushTool);
			GameController.Instance.removeMouseTool(colorPickerTool);
		}

		/// <summary>
		/// applies the brushes colors to the object below the mouse
		/// </summary>
		/// <param name="objectBelowMouseInfo">info about the object below the mouse</param>
		private void recolorObject(Utility.ObjectBelowMouseInfo objectBelowMouseInfo)
		{
			if (objectBelowMouseInfo.hitObject == null)
				return;

			CustomColors customColors = objectBelowMouseInfo.hitObject.gameObject.GetComponentInParent<CustomColors>();

			if (customColors != null && customColors.canDrawColor)
			{
				// Cloned, so palette colors go into a separate array rather than the one getColors
				// returned. Only the slots both have are overwritten: a three-slot object takes
				// palette colors 0 to 2 of four.
				Color[] colors = (Color[])customColors.getColors().Clone();

				for (int i = 0; i < colors.Length && i < paletteButton.length; i++)
				{
					colors[i] = paletteButton[i];
				}

				CommandController.Instance.addCommand(
					new RecolorObjectCommand(
						objectBelowMouseInfo.hitObject as SerializedMonoBehaviour,
						colors, 
						objectBelowMouseInfo.hitPosition, 
						objectBelowMouseInfo.hitNormal
					), null, true);
			}
			
			// Set even when the object has no drawable colors, so a drag does not try it again
			// until another object is hit.
			lastObjectBelowMouse = objectBelowMouseInfo.hitObject as SerializedMonoBehaviour;
		}
	}
}
