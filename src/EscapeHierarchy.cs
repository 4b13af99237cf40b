/*
 * Keeps one lazily created stack of escape handlers: push moves a handler to the top, removing any
 * earlier entry of it, so each handler appears once, and getCurrent returns the top handler or
 * null when the stack is empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class EscapeHierarchy
{
	public delegate void OnEscapeHandler();

	private static EscapeHierarchy __instance;

	public static EscapeHierarchy Instance
	{
		get
		{
			if (__instance == null)
			{
				__instance = new EscapeHierarchy();
			}

			return __instance;
		}
	}

	private EscapeHierarchy()
	{
	}

	private List<OnEscapeHandler> escapeStack = new List<OnEscapeHandler>();

	public OnEscapeHandler fallbackAction;

	public void push(OnEscapeHandler handler)
	{
		remove(handler);
		escapeStack.Add(handler);
	}

	public void remove(OnEscapeHandler handler)
	{
		escapeStack.Remove (handler);
	}

	public OnEscapeHandler getCurrent()
	{
		if (escapeStack.Count > 0)
		{
			return escapeStack[escapeStack.Count-1];
		}
		return null;
	}

	public void clear()
	{
		escapeStack.Clear ();
	}
}
