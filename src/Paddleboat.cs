using UnityEngine;

/// <summary>
/// Boat that keeps its driving animation running while
/// waiting for passengers in the station.
/// </summary>
public class Paddleboat : Boat
{
    public override void leaveStation(StationController stationController)
    {
        base.leaveStation(stationController);

        // Resume full animation speed once the boat leaves, since moving into the station set it
        // to zero.
        updateAnimationSpeeds(1f);
    }

    protected override void stateMoveInStation()
    {
        base.stateMoveInStation();

        // Freeze the animation while the boat pulls into the station.
        updateAnimationSpeeds(0f);
    }

    protected override void changeState(State state)
    {
        base.changeState(state);

        // Restart the driving clip from time 0 so the boat keeps animating while it waits for
        // passengers.
        if (state == State.WAITING_FOR_PASSENGERS && this.animator != null) {
            this.animator.Play(animationDriving, -1, 0);
        }
    }
}
