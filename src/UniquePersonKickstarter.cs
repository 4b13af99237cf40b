/*
 * A unique person with backer data; addKickstarterPersons uses backerID to skip duplicates.
 */
using System;
using UnityEngine;

[Serializable]
public class UniquePersonKickstarter : UniquePerson
{
	[Multiline]
	public string comment;

	public int backerID;

	public int pledgeTier;
}
