/*
 * Queued action that spawns a money label for an amount and makes it float away fast. The position
 * comes from the explicit set overload or, when the guest overload was used, from the guest's
 * transform at trigger time, projected through the main camera.
 */
using System;
using UnityEngine;

public class ActionMoneyLabelFloatAwayFast : IQueuedAction
{
	private Guest guest;

	public Vector3 worldPosition;

	public Vector3 screenPosition;

	public float money;

	public void trigger()
	{
		if (guest != null)
		{
			worldPosition = guest.transform.position;
			// Without a main camera no screen position can be computed, so no label is spawned.
			if (Camera.main == null)
			{
				return;
			}
			screenPosition = Camera.main.WorldToScreenPoint(worldPosition);
		}
		Parkitect.UI.MoneyLabel moneyLabel = UnityEngine.Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.moneyLabelGO);
		moneyLabel.worldPosition = worldPosition;
		moneyLabel.useWorldPosition = true;
		moneyLabel.screenOffset = Vector3.zero;
		moneyLabel.screenPosition = screenPosition;
		moneyLabel.setMoney(money);
		moneyLabel.floatAwayFast();
	}

	public void set(Vector3 worldPosition, Vector3 screenPosition, float money)
	{
		this.worldPosition = worldPosition;
		this.screenPosition = screenPosition;
		this.money = money;
	}

	public void set(Guest guest, float money)
	{
		this.guest = guest;
		this.money = money;
	}
}
