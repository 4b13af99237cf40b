/// <summary>
/// Pins a ride operator in place. A person not on an existing Entrance block is logged and killed.
/// Otherwise its transform is set once from its current position and rotation and is then no longer
/// written.
/// </summary>
public class OperateAttractionBehaviour : PersonBehaviour
{
	public override void onChangeToThisBehaviour(PersonBehaviour fromBehaviour, bool isDeserialized, SerializationContext serializationContext)
	{
		if (!SerializedMonoBehaviour.exists(person.currentBlock as Entrance))
		{
			UnityEngine.Debug.LogWarning("Tried to operate an attraction, but isn't on a ride entrance tile! Despawning.");
			person.Kill();
		}
		else
		{
			person.writeTransform = false;
			person.transform.SetPositionAndRotation(person.currentPosition, person.currentRotation);
			base.onChangeToThisBehaviour(fromBehaviour, isDeserialized, serializationContext);
		}
	}

	public override string getDescription()
	{
		return I18N.GetString("Operating ride");
	}
}
