/*
 * Lists cursor kinds for picking, moving, resizing, selecting and building, marked serializable.
 */
using System;
using UnityEngine;

[Serializable]
public enum CursorType
{
	DEFAULT,
	COLOR_PICKING,
	COLOR_DRAWING,
	MOVE,
	RESIZE,
	ADD_OBJECT,
	RECTANGLE_SELECTION,
	PICKUP,
	CONSTRUCT,
	DEFAULT_FORCE,
	RESIZE_HORIZONTAL
}
