/*
 * Changes which guest and staff groups a path text sign turns away. The constructor packs six
 * no-entry booleans into one flag byte and stores it with the sign's object ID. run finds the sign
 * by that ID and drops the command with a warning if the sign is gone. Otherwise it updates the
 * sign's text from the flags, then calls each per-group setter only where the flag differs from
 * the sign's current value.
 */
using UnityEngine;

public class PathTextSignChangeEntryCommand : OrderedBufferedCommand
{
	[SerializeField]
	private uint pathTextSignID;

	/// <summary>
	/// Bit 0 is guests, 1 janitors, 2 haulers, 3 mechanics, 4 security and 5 entertainers; the two
	/// high bits are never set.
	/// </summary>
	[SerializeField]
	private byte entryFlags;

	/// <summary>
	/// The sign's object ID is reported as this command's context ID.
	/// </summary>
	public override uint getContextId()
	{
		return pathTextSignID;
	}

	private bool isNoEntryForGuests => (entryFlags & 1) != 0;

	private bool isNoEntryForJanitors => (entryFlags & 2) != 0;

	private bool isNoEntryForHaulers => (entryFlags & 4) != 0;

	private bool isNoEntryForMechanics => (entryFlags & 8) != 0;

	private bool isNoEntryForSecurity => (entryFlags & 0x10) != 0;

	private bool isNoEntryForEntertainers => (entryFlags & 0x20) != 0;

	public PathTextSignChangeEntryCommand()
	{
	}

	public PathTextSignChangeEntryCommand(PathTextSign pathTextSign, bool isNoEntryForGuests, bool isNoEntryForJanitors, bool isNoEntryForHaulers, bool isNoEntryForMechanics, bool isNoEntryForSecurity, bool isNoEntryForEntertainers)
	{
		pathTextSignID = pathTextSign.objectID;
		// Example: no entry for guests and security only gives 1 | 16 = 17.
		entryFlags = 0;
		if (isNoEntryForGuests)
		{
			entryFlags |= 1;
		}
		if (isNoEntryForJanitors)
		{
			entryFlags |= 2;
		}
		if (isNoEntryForHaulers)
		{
			entryFlags |= 4;
		}
		if (isNoEntryForMechanics)
		{
			entryFlags |= 8;
		}
		if (isNoEntryForSecurity)
		{
			entryFlags |= 16;
		}
		if (isNoEntryForEntertainers)
		{
			entryFlags |= 32;
		}
	}

	public override void run()
	{
		PathTextSign serializedObject = GameController.Instance.getSerializedObject<PathTextSign>(pathTextSignID);
		if (serializedObject == null)
		{
			Debug.LogWarning("Dropped change path text sign entry command. Could not find path text sign by id: " + pathTextSignID);
			return;
		}
		// The text is set from the flags before the individual setters run.
		serializedObject.setTextFromEntryFlags(isNoEntryForGuests, isNoEntryForJanitors, isNoEntryForHaulers, isNoEntryForMechanics, isNoEntryForSecurity, isNoEntryForEntertainers);
		// Groups whose value already matches are left alone, so a command identical to the sign's
		// state triggers no setter calls.
		if (isNoEntryForGuests != serializedObject.isNoEntryForGuests)
		{
			serializedObject.setIsNoEntryForGuests(isNoEntryForGuests);
		}
		if (isNoEntryForJanitors != serializedObject.isNoEntryForJanitors)
		{
			serializedObject.setIsNoEntryForJanitors(isNoEntryForJanitors);
		}
		if (isNoEntryForHaulers != serializedObject.isNoEntryForHaulers)
		{
			serializedObject.setIsNoEntryForHaulers(isNoEntryForHaulers);
		}
		if (isNoEntryForMechanics != serializedObject.isNoEntryForMechanics)
		{
			serializedObject.setIsNoEntryForMechanics(isNoEntryForMechanics);
		}
		if (isNoEntryForSecurity != serializedObject.isNoEntryForSecurity)
		{
			serializedObject.setIsNoEntryForSecurity(isNoEntryForSecurity);
		}
		if (isNoEntryForEntertainers != serializedObject.isNoEntryForEntertainers)
		{
			serializedObject.setIsNoEntryForEntertainers(isNoEntryForEntertainers);
		}
	}
}
