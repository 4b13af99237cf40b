/*
 * Rests a staff member in a staff room, counted as inside it while the behaviour lasts, until
 * tiredness reaches 0 or the room is gone.
 */
using System.Runtime.CompilerServices;
using UnityEngine.Serialization;

public class TakeBreakBehaviour : PersonBehaviour
{
	[SerializedReference]
	public StaffRoom staffRoom;

	public override void onChangeToThisBehaviour(PersonBehaviour fromBehaviour, bool isDeserialized, SerializationContext serializationContext)
	{
		// The person is not counted again on load, while leaving decrements the count whenever the
		// room exists.
		if (SerializedMonoBehaviour.exists(staffRoom) && !isDeserialized)
		{
			staffRoom.increaseStaffInsideCount();
		}
		person.setAnimationSpeedFromWalkingSpeed(0f);
		base.onChangeToThisBehaviour(fromBehaviour, isDeserialized, serializationContext);
	}

	public override void onChangeAwayFromThisBehaviour()
	{
		if (SerializedMonoBehaviour.exists(staffRoom))
		{
			staffRoom.decreaseStaffInsideCount();
		}
		base.onChangeAwayFromThisBehaviour();
	}

	public override void tick(float deltaTime)
	{
		base.tick(deltaTime);
		// Each tick, tiredness drops by deltaTime times about 0.0222 and nausea by about 0.00256,
		// so a deltaTime of 10 lowers them by 0.222 and 0.0256.
		person.Tiredness += deltaTime * -0.011111111f * 2f;
		person.Nausea += deltaTime * -0.0025641026f;
		if (!SerializedMonoBehaviour.exists(staffRoom) || person.Tiredness <= 0f)
		{
			person.instantlyChangeBehaviour<RoamingBehaviour>();
		}
	}

	public override int getTickInterval()
	{
		return 50;
	}

	public override string getDescription()
	{
		return I18N.GetString("Taking a break");
	}
}
