using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Splits the walkable blocks of the park into areas that are connected to each other, once for
/// guests and once for employees (who may also use staff-only blocks), so behaviours can skip
/// targets that no path leads to without running the pathfinding. Building or removing paths
/// triggers a remapping, done on the next run. Two blocks are connected when someone may step
/// from either one onto the other, so a one-way step counts both ways.
/// </summary>
public class ConnectivityMapper
{
	private class MappingAgent : IPathfindingAgent
	{
		private readonly bool employee;

		public MappingAgent(bool employee)
		{
			this.employee = employee;
		}

		public bool canUseForPathfinding(Attraction attraction)
		{
			return false;
		}

		public float pathfindingCostsMultiplier(Block fromBlock, Block toBlock)
		{
			return 1f;
		}

		public bool isEmployee()
		{
			return employee;
		}
	}

	private static ConnectivityMapper instance;

	public static ConnectivityMapper Instance => instance ?? (instance = new ConnectivityMapper());

	private readonly Dictionary<Block, int> guestAreas = new Dictionary<Block, int>();
	private readonly Dictionary<Block, int> employeeAreas = new Dictionary<Block, int>();
	private readonly MappingAgent guestAgent = new MappingAgent(false);
	private readonly MappingAgent employeeAgent = new MappingAgent(true);
	private bool remappingRequired = true;

	public void triggerRemapping()
	{
		remappingRequired = true;
	}

	public void run()
	{
		triggerInstantRemappingIfRequired();
	}

	public void triggerInstantRemappingIfRequired()
	{
		if (!remappingRequired || GameController.Instance == null || GameController.Instance.park == null || GameController.Instance.park.blockData == null)
			return;

		remappingRequired = false;
		IList<Block> blocks = GameController.Instance.park.blockData.getAllBlocks();
		map(blocks, guestAgent, guestAreas);
		map(blocks, employeeAgent, employeeAreas);
	}

	/// <summary>
	/// Positions that are not on a mapped block count as reachable, leaving the decision to the
	/// pathfinding.
	/// </summary>
	public bool canReach(Person person, Vector3 from, Vector3 to)
	{
		return isConnected(person.isEmployee() ? employeeAreas : guestAreas, from, to);
	}

	public bool canReachEmployees(Vector3 from, Vector3 to)
	{
		return isConnected(employeeAreas, from, to);
	}

	public bool canReachEmployees(TransportSystemConnector from, TransportSystemConnector to)
	{
		return isConnected(employeeAreas, from, to);
	}

	public void cleanup()
	{
		instance = null;
	}

	private static bool isConnected(Dictionary<Block, int> areas, Vector3 from, Vector3 to)
	{
		BlockData blockData = GameController.Instance.park.blockData;
		return isConnected(areas, blockData.getBlock(from), blockData.getBlock(to));
	}

	private static bool isConnected(Dictionary<Block, int> areas, Block fromBlock, Block toBlock)
	{
		if (fromBlock == null || toBlock == null || !areas.TryGetValue(fromBlock, out int fromArea) || !areas.TryGetValue(toBlock, out int toArea))
			return true;
		return fromArea == toArea;
	}

	private static void map(IList<Block> blocks, IPathfindingAgent agent, Dictionary<Block, int> areas)
	{
		areas.Clear();
		Stack<Block> open = new Stack<Block>();
		int area = 0;
		foreach (Block start in blocks)
		{
			if (start == null || areas.ContainsKey(start) || !start.canPathThrough())
				continue;

			area++;
			areas.Add(start, area);
			open.Push(start);
			while (open.Count > 0)
			{
				Block block = open.Pop();
				foreach (BlockNeighbour neighbour in block.getConnected())
				{
					Block next = neighbour.block;
					if (next == null || areas.ContainsKey(next) || !next.canPathThrough())
						continue;
					if (!next.canBeSteppedOn(block, agent) && !block.canBeSteppedOn(next, agent))
						continue;
					areas.Add(next, area);
					open.Push(next);
				}
			}
		}
	}
}
