/*
 * Pairs a UI button with the action it should run in a person's status.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public struct PersonStatusButton
{
	public Button gameObject;

	public UnityAction action;

	public PersonStatusButton(Button gameObject, UnityAction action)
	{
		this.gameObject = gameObject;
		this.action = action;
	}
}
