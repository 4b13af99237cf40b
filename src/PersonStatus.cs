/*
 * Holds a status line's text, colour and optional buttons; the one-argument form uses the UI
 * neutral status colour.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public struct PersonStatus
{
	public string text;

	public Color color;

	public PersonStatusButton[] buttons;

	public PersonStatus(string text)
		: this(text, ScriptableSingleton<UIAssetManager>.Instance.colorStatusNeutral)
	{
	}

	public PersonStatus(string text, Color color)
	{
		this.text = text;
		this.color = color;
		buttons = null;
	}
}
