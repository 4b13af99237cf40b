using UnityEngine;
/// <summary>
/// The multipliers scale step costs. A step costing 3 with a multiplier of 2 counts as 6.
/// </summary>
public interface IPathfindingAgent
{
	/// <summary>
	/// Determines if this agent can use the specified attraction for pathfinding.
	/// </summary>
	/// <param name="attraction">The attraction.</param>
	/// <returns>
	///   <c>true</c> if pathfinding can use specified attraction; otherwise, <c>false</c>.
	/// </returns>
	bool canUseForPathfinding(Attraction attraction);

	/// <summary>
	/// Cost multiplier for path from one 'fromBlock' to 'toBlock'. If the path is complety blocked, the returned value may be IPathfinding.blockedPathCosts.
	/// </summary>
	/// <param name="fromBlock">From block.</param>
	/// <param name="toBlock">To block.</param>
	/// <returns></returns>
	float pathfindingCostsMultiplier(Block fromBlock, Block toBlock);

	bool isEmployee();
}
