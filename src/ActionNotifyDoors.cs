/// <summary>
/// Queued action that has the destination block notify its doors about a person arriving from
/// fromBlock; only toBlock and person must be non-null.
/// </summary>
public class ActionNotifyDoors : IQueuedAction
{
	public Block fromBlock;

	public Block toBlock;

	public Person person;

	public void trigger()
	{
		if (toBlock != null && person != null)
		{
			toBlock.notifyDoors(fromBlock, person);
		}
		fromBlock = null;
		toBlock = null;
		person = null;
	}

	public void set(Block fromBlock, Block toBlock, Person person)
	{
		this.fromBlock = fromBlock;
		this.toBlock = toBlock;
		this.person = person;
	}
}
