/*
 * Declares callbacks for objects that take trash bags at a dump block and for people reaching a
 * new block.
 */
using System;
using Parkitect.UI;
using ProtoBuf;
using UnityEngine;
using Random = UnityEngine.Random;

public interface ITrashBagReceiver : ISerialized
{
	void onTrashBagReceived(TrashBag trashBag);

	bool canReceiveTrashBag();

	Block getTrashDumpBlock();
}
public interface OnReachNewBlockListener
{
	void onReachNewBlock(Person person);
}
