/*
 * Buys a rectangle of land tiles. run prices the tiles with
 * LandOwnershipTools.calculateBoughtTiles times the park's land tile price. Only when that count
 * is positive and the park may spend the total does it mark each for-sale patch in the inclusive
 * rectangle as owned, raise the ownership-changed event and charge the money as a land
 * transaction.
 */
using Parkitect.UI;
using UnityEngine;

public class PurchaseLandCommand : OrderedCommand
{
	[SerializeField]
	private short fromX;

	[SerializeField]
	private short toX;

	[SerializeField]
	private short fromZ;

	[SerializeField]
	private short toZ;

	public PurchaseLandCommand()
	{
	}

	/// <summary>
	/// Coordinates are stored as short, so they must fit in 16 bits.
	/// </summary>
	public PurchaseLandCommand(int fromX, int toX, int fromZ, int toZ)
	{
		this.fromX = (short)fromX;
		this.toX = (short)toX;
		this.fromZ = (short)fromZ;
		this.toZ = (short)toZ;
	}

	public override void run()
	{
		float landTilePrice = GameController.Instance.park.parkInfo.landTilePrice;
		int boughtTiles = LandOwnershipTools.calculateBoughtTiles(fromX, toX, fromZ, toZ);
		// Example: 6 tiles at a price of 25 cost 150.
		float money = (float)boughtTiles * landTilePrice;
		if (boughtTiles > 0 && GameController.Instance.park.parkInfo.mayDoPurchase(money))
		{
			for (int i = fromX; i <= toX; i++)
			{
				for (int j = fromZ; j <= toZ; j++)
				{
					LandPatch terrain = GameController.Instance.park.getTerrain(i, j);
					if (terrain != null && terrain.Ownership == OwnershipState.FOR_SALE)
					{
						terrain.Ownership = OwnershipState.OWNED;
					}
				}
			}
			GameController.Instance.park.triggerOnLandPatchOwnershipsChanged();
			GameController.Instance.park.parkInfo.moneyTransaction(0f - money, MonthlyTransactions.Transaction.LAND);
			if (!isOwnCommand)
			{
				// Other players' purchases get a floating money label at the rectangle's middle.
				// For example, fromX 2 and toX 6 give x 4. The label appears only if that point is
				// on screen and in front of the camera.
				Vector3 labelPosition = new Vector3(fromX + toX, 0f, fromZ + toZ);
				labelPosition = GameController.Instance.park.getTerrainPointAt(labelPosition / 2f);
				Vector3 screenPoint = Camera.main.WorldToScreenPoint(GameController.Instance.park.getTerrainPointAt(labelPosition));
				if (screenPoint.x >= 0f && screenPoint.x <= (float)Screen.width && screenPoint.y >= 0f && screenPoint.y <= (float)Screen.height && screenPoint.z >= 0f)
				{
					MoneyLabel moneyLabel = Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.moneyLabelGO);
					moneyLabel.setMoney(0f - money);
					moneyLabel.worldPosition = labelPosition;
					moneyLabel.floatAwayFast();
				}
			}
		}
		else if (boughtTiles > 0 && isOwnCommand)
		{
			// Own commands that count tiles but cannot be afforded show the not-enough-money
			// error; zero tiles do nothing.
			ErrorMessageController.showErrorMessage(GlobalStrings.NOT_ENOUGH_MONEY);
		}
	}
}
