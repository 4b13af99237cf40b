/*
 * Shopkeeper employee attached to a product shop that counts products sold. A newly created
 * shopkeeper starts at happiness 0.4 and tiredness 0, and every tick forces tiredness to 0.2. It
 * has no required behaviours, no experience or levels, no extra stats text, and is hidden from the
 * employee overview panel.
 */
using System.Collections.Generic;

public class Shopkeeper : Employee
{
	[System.NonSerialized]
	[Serialized]
	public ProductShop productShop;

	[Serialized]
	[DontSerializeIn(SerializationContext.Context.Scenario)]
	public int productsSold { get; private set; }

	public override void Initialize()
	{
		base.Initialize();
		if (!isDeserialized)
		{
			Happiness = 0.4f;
			Tiredness = 0f;
		}
	}

	protected override void tick()
	{
		base.tick();
		Tiredness = 0.2f;
	}

	protected override void setupRequiredBehaviours()
	{
	}

	public override bool isVisibleInEmployeeOverviewPanel()
	{
		return false;
	}

	public override bool shouldAvoidSteppingOnto(Block fromBlock, Block toBlock)
	{
		// Entering a queue is avoided unless the shopkeeper is already in one.
		if (toBlock is Queue && !(fromBlock is Queue))
		{
			return true;
		}
		return base.shouldAvoidSteppingOnto(fromBlock, toBlock);
	}

	protected override Dictionary<uint, double> getLastVisitedBlockTimes()
	{
		return GameController.Instance.park.lastVisitedBlockTimesShopkeeper;
	}

	public void raiseProductsSold()
	{
		// Fires the stat-changed notification so displays of the completed-tasks text can refresh.
		productsSold++;
		raiseOnCompletedTasksStatChanged();
	}

	public override string getAdditionalStatsText()
	{
		return string.Empty;
	}

	public override string getCompletedTasksString()
	{
		return I18N.GetString("Products sold: {0}", TextUtility.formatNumber(productsSold));
	}

	public override float calculateExperienceLevel()
	{
		return 0f;
	}

	public override float calculateTrainingUnitsRequiredForNextLevel()
	{
		return 0f;
	}

	public override int getMaxExperienceLevel()
	{
		return 0;
	}

	public override string getJobName()
	{
		return I18N.GetString("Shopkeeper");
	}
}
