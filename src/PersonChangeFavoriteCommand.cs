/*
 * Marks or unmarks a person as a favourite. The person is stored by object ID and looked up again
 * on run; a missing person only produces a warning.
 */
using UnityEngine;

public class PersonChangeFavoriteCommand : OrderedCommand
{
	[SerializeField]
	private uint personID;

	[SerializeField]
	private bool favorite;

	public PersonChangeFavoriteCommand()
	{
	}

	public PersonChangeFavoriteCommand(Person person, bool favorite)
	{
		personID = person.objectID;
		this.favorite = favorite;
	}

	public override void run()
	{
		Person serializedObject = GameController.Instance.getSerializedObject<Person>(personID);
		if (serializedObject == null)
		{
			Debug.LogWarning("Dropped change person favourite command. Could not find person by id: " + personID);
		}
		else
		{
			serializedObject.setIsFavorite(favorite);
		}
	}
}
