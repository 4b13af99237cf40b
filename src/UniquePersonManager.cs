/*
 * Holds the registry of unique people and tracks which of them are free to hand out. reset numbers
 * the kickstarter entries first and then the regular ones by their place in one list, marks every
 * one available and records staff. Callers take a random free id, reserve it while it is in use
 * and return it later.
 */
using System;
using System.Collections.Generic;

public class UniquePersonManager : ScriptableSingleton<UniquePersonManager>
{
	[NonSerialized]
	private List<UniquePerson> totalUniquePersons = new List<UniquePerson>();

	/// <summary>
	/// The SortedList is used as a sorted set, with each id as both key and value, so Keys[index]
	/// gives the index-th free id.
	/// </summary>
	[NonSerialized]
	private SortedList<int, int> totalAvailableUniquePersons = new SortedList<int, int>();

	[NonSerialized]
	private SortedList<int, int> parkitectStaffPersons = new SortedList<int, int>();

	[UnityEngine.SerializeField]
	private UniquePerson[] uniquePersons;

	[UnityEngine.SerializeField]
	private UniquePersonKickstarter[] kickstarterPersons;

	public void OnEnable()
	{
		reset();
	}

	public void reset()
	{
		totalUniquePersons.Clear();
		totalAvailableUniquePersons.Clear();
		parkitectStaffPersons.Clear();
		UniquePerson[] array = kickstarterPersons;
		foreach (UniquePerson uniquePerson in array)
		{
			addAvailableUniquePerson(uniquePerson);
		}
		array = uniquePersons;
		foreach (UniquePerson uniquePerson2 in array)
		{
			addAvailableUniquePerson(uniquePerson2);
			if (uniquePerson2.isParkitectStaff)
			{
				parkitectStaffPersons.Add(uniquePerson2.id, uniquePerson2.id);
			}
		}
	}

	private void addAvailableUniquePerson(UniquePerson uniquePerson)
	{
		// The id is the position in the list, so getUniquePerson can index the list directly.
		uniquePerson.id = totalUniquePersons.Count;
		totalUniquePersons.Add(uniquePerson);
		totalAvailableUniquePersons.Add(uniquePerson.id, uniquePerson.id);
	}

	/// <summary>
	/// Only the serialized array changes; the new people get ids at the next reset. Because the
	/// list grows as it goes, duplicates within the new list are skipped as well.
	/// </summary>
	public void addKickstarterPersons(List<UniquePersonKickstarter> newKickstarterPersons)
	{
		List<UniquePersonKickstarter> list = new List<UniquePersonKickstarter>(kickstarterPersons);
		foreach (UniquePersonKickstarter newKickstarterPerson in newKickstarterPersons)
		{
			if (list.FindIndex((UniquePersonKickstarter x) => x.backerID == newKickstarterPerson.backerID) < 0)
			{
				list.Add(newKickstarterPerson);
			}
		}
		kickstarterPersons = list.ToArray();
	}

	public UniquePerson getUniquePerson(int id)
	{
		if (id < 0 || id >= totalUniquePersons.Count)
		{
			return null;
		}
		return totalUniquePersons[id];
	}

	public int getRandomAvailableUniquePersonId()
	{
		if (totalAvailableUniquePersons.Count <= 0)
		{
			return -1;
		}
		int index = RandomGenerator.Instance().Range(0, totalAvailableUniquePersons.Count);
		return totalAvailableUniquePersons.Keys[index];
	}

	public void reserveAvailableUniquePersonId(int id)
	{
		// Removing an id that is not free has no effect.
		totalAvailableUniquePersons.Remove(id);
	}

	public void returnAvailableUniquePersonId(int id)
	{
		// This check keeps Add from throwing on a duplicate key.
		if (!isUniquePersonIdAvailable(id))
		{
			totalAvailableUniquePersons.Add(id, id);
		}
	}

	public bool isUniquePersonIdAvailable(int id)
	{
		return totalAvailableUniquePersons.ContainsKey(id);
	}

	public bool isParkitectStaff(int id)
	{
		return parkitectStaffPersons.ContainsKey(id);
	}

	public IList<int> getParkitectStaffIDs()
	{
		// Values come out in ascending id order.
		return parkitectStaffPersons.Values;
	}

	public int getUniquePersonIdByTag(UniquePerson.Tag tag)
	{
		// This returns the lowest id with a matching tag, or -1 if none has it.
		foreach (UniquePerson totalUniquePerson in totalUniquePersons)
		{
			if (totalUniquePerson.tag == tag)
			{
				return totalUniquePerson.id;
			}
		}
		return -1;
	}
}
