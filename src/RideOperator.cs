/*
 * Ride-operator employee with fixed stats and no progression. A newly created operator starts at
 * happiness 0.4 and tiredness 0, and every tick then forces tiredness back to 0.2. It has no
 * required behaviours, is hidden from the employee overview panel, and reports zero experience,
 * zero levels and an empty completed-tasks text. Its visit history uses a separate park table.
 */
using System.Collections.Generic;

public class RideOperator : Employee
{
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
		// Entering a queue is avoided unless the operator is already in one; other moves fall back
		// to the base rule.
		if (toBlock is Queue && !(fromBlock is Queue))
		{
			return true;
		}
		return base.shouldAvoidSteppingOnto(fromBlock, toBlock);
	}

	protected override Dictionary<uint, double> getLastVisitedBlockTimes()
	{
		return GameController.Instance.park.lastVisitedBlockTimesRideOperator;
	}

	public override string getCompletedTasksString()
	{
		return "";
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
		return I18N.GetString("Ride Operator");
	}
}
