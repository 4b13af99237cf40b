/*
 * Turns the person to a rotation read from the data context. initialize sets it as the target
 * rotation. When the person is visible or in multiplayer, run keeps returning RUNNING while the
 * interpolated rotation is more than 0.5 away; otherwise it snaps to the target at once.
 */
using BehaviourTree;
using Unity.Mathematics;
using UnityEngine;

public class RotateToQuaternionAction : Node
{
	private Person person;
	private string inRotation;
	private Quaternion targetRotation;

	public RotateToQuaternionAction(string inRotation)
	{
		this.inRotation = inRotation;
	}

	public override void initialize(DataContext dataContext, bool isDeserialized, SerializationContext serializationContext)
	{
		base.initialize(dataContext, isDeserialized, serializationContext);
		person = dataContext.person;
		targetRotation = dataContext.get<Quaternion>(inRotation);
		person.currentRotation = targetRotation;
	}

	protected override Result run(float deltaTime, DataContext dataContext)
	{
		if (person.isVisible || CommandController.Instance.isInMultiplayerMode())
		{
			person.interpolateMovement();
			if (ExtensionMethods.Angle((quaternion)person.interpolatedRotation, (quaternion)targetRotation) > 0.5f)
			{
				return Result.RUNNING;
			}
		}
		
		person.setRotation(targetRotation);

		return Result.SUCCESS;
	}
}
