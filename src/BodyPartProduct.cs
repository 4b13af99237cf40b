/// <summary>
/// Offers a body part to a person. Interest is 0.5, or 0 when the person already owns a
/// BodyPartProduct of the same type, and value is 3 plus that interest times 5: 5.5 when
/// interested, 3 otherwise. getBodyPart returns the female model only for a non-male person when
/// one is set.
/// </summary>
public class BodyPartProduct : Product
{
	public enum BodyPartType
	{
		TORSO
	}

	public BodyPartType bodyPartType;

	public UnityEngine.GameObject bodyPartMaleGO;

	public UnityEngine.GameObject bodyPartFemaleGO;

	public override float calculateValueFor(Person person)
	{
		return 3f + UnityEngine.Mathf.Lerp(0f, 5f, calculateInterestFor(person));
	}

	public override float calculateInterestFor(Person person)
	{
		float interest = 0.5f;
		System.Collections.Generic.IEnumerable<BodyPartProduct> ownedBodyParts = person.getFromInventory<BodyPartProduct>();
		foreach (BodyPartProduct ownedBodyPart in ownedBodyParts)
		{
			if (ownedBodyPart.bodyPartType == bodyPartType)
			{
				return 0f;
			}
		}
		return UnityEngine.Mathf.Clamp01(interest);
	}

	public UnityEngine.GameObject getBodyPart(Person person)
	{
		if (person.gender == Person.Gender.MALE || bodyPartFemaleGO == null)
		{
			return bodyPartMaleGO;
		}
		return bodyPartFemaleGO;
	}
}
