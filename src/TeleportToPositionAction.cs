/*
 * Moves the person straight to a position from the data context and reports the move through
 * onMoved. With dontMove, which defaults to true, velocity and walk animation speed are also
 * zeroed so the person stands still on arrival.
 */
using BehaviourTree;
using UnityEngine;

public class TeleportToPositionAction : Node
{
    private string inPosition;
    private bool dontMove;

    public TeleportToPositionAction(string inPosition, bool dontMove = true)
    {
        this.inPosition = inPosition;
        this.dontMove = dontMove;
    }

    protected override Result run(float deltaTime, DataContext dataContext)
    {
        dataContext.person.setPosition(dataContext.getVector3(inPosition));
        dataContext.person.onMoved();

        if (dontMove)
        {
            dataContext.person.velocity = Vector3.zero;
            dataContext.person.setAnimationSpeedFromWalkingSpeed(0);
        }

        return Result.SUCCESS;
    }
}
