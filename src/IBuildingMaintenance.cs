/// <summary>
/// Lets a building report its maintenance cost and be told how much was paid.
/// </summary>
public interface IBuildingMaintenance
{
	float getMaintenanceCost();

	void onMaintenancePaid(float amount);
}
