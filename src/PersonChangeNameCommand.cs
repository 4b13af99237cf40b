/*
 * Renames a person to the given first name, nickname and last name. Only the object ID is
 * serialized, so run looks the person up again and, if no person has that ID, logs a warning and
 * changes nothing.
 */
using UnityEngine;

public class PersonChangeNameCommand : OrderedCommand
{
	[SerializeField]
	private uint personID;

	[SerializeField]
	private string firstName;

	[SerializeField]
	private string nickname;

	[SerializeField]
	private string lastName;

	public PersonChangeNameCommand()
	{
	}

	public PersonChangeNameCommand(Person person, string firstName, string nickname, string lastName)
	{
		personID = person.objectID;
		this.firstName = firstName;
		this.nickname = nickname;
		this.lastName = lastName;
	}

	public override void run()
	{
		Person serializedObject = GameController.Instance.getSerializedObject<Person>(personID);
		if (serializedObject == null)
		{
			Debug.LogWarning("Dropped change person name command. Could not find person by id: " + personID);
		}
		else
		{
			serializedObject.setName(firstName, nickname, lastName);
		}
	}
}
