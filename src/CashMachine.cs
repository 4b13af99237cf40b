/*
 * A shop whose use pays out a random cash amount and adds it to a running total that appears in
 * its stats line. Each time decorators spawn, it rebuilds one visual attachment for each connected
 * path side. It uses a plain ShopSettings created on first request and admits fewer than four
 * people on its block.
 */
using UnityEngine;

public class CashMachine : Shop
{
	public GameObject cashMachineGO;

	private ShopSettings shopSettings;

	/// <summary>
	/// Indexed by neighbour side, one slot per side.
	/// </summary>
	private GameObject[] attachments = new GameObject[4];

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Scenario | SerializationContext.Context.Blueprint)]
	public int moneyWithdrawn { get; private set; }

	protected override void spawnDecorators()
	{
		base.spawnDecorators();
		spawnAttachments();
	}

	public float debitMoney()
	{
		// Each call draws a new amount, adds it to the total, counts a customer and raises the
		// money-withdrawn event.
		int amount = RandomGenerator.Instance().Range(20, 60);
		moneyWithdrawn += amount;
		increaseCustomersCount();
		EventManager.Instance.RaiseOnMoneyWithdrawn(amount);
		return amount;
	}

	private void spawnAttachments()
	{
		// Existing attachments are destroyed before rebuilding, so repeated decorator spawns do
		// not stack them.
		if (attachments != null)
		{
			foreach (GameObject attachment in attachments)
			{
				if (attachment != null)
				{
					DestroyPart(attachment);
				}
			}
		}
		attachments = new GameObject[4];
		BlockNeighbour[] connected = getConnected();
		foreach (BlockNeighbour blockNeighbour in connected)
		{
			// Only Path neighbours with a bit set in the low four side bits get an attachment,
			// stored at that side's index.
			if (blockNeighbour.block is Path && (blockNeighbour.sideBit & 0xF) != 0)
			{
				attachments[blockNeighbour.side] = instantiateAttachment(blockNeighbour.side);
			}
		}
	}

	private GameObject instantiateAttachment(int side)
	{
		GameObject attachment = Object.Instantiate(cashMachineGO);
		setTopSidePosition(attachment, 0f, side);
		return attachment;
	}

	public override float getMinWalkRange()
	{
		return 0.48f;
	}

	public override float getMaxWalkRange()
	{
		return 0.52f;
	}

	protected override float calculateInterest(Person person)
	{
		return person.calculateNeedForMoreMoney();
	}

	public override bool canBeUsed()
	{
		// Besides the base conditions, the machine accepts a user only while fewer than four
		// people are on the block.
		return base.canBeUsed() && PeopleOnBlock < 4;
	}

	public override ShopSettings getSettings()
	{
		if (shopSettings == null)
		{
			shopSettings = new ShopSettings();
		}
		return shopSettings;
	}

	public override string getAdditionalStatsString()
	{
		return I18N.GetString("<b>Money withdrawn:</b> {0}", TextUtility.formatMoney(moneyWithdrawn));
	}
}
