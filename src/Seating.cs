/*
 * Is a path attachment holding a set of seats that people can take. Awake binds the seats to this
 * transform, and onPositionedOnPath refreshes their cached transforms after placement. It cannot
 * be vandalized while any seat is taken. When killed it sends every occupant back to roaming,
 * frees all seats and kills their transform caches.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

public class Seating : PathAttachment
{
    /// <summary>
    /// Not saved in blueprints; on load the existing instance is filled rather than replaced.
    /// </summary>
    [Serialized, DontSerializeIn(SerializationContext.Context.Blueprint), DontInstantiateNewWhenDeserializing]
    private Seats<Seat> seats = new Seats<Seat>();

    public bool hasBackRest = true;

    protected override void Awake()
    {
        base.Awake();
        this.seats.initialize(this.transform);
    }

    public override void onPositionedOnPath()
    {
        base.onPositionedOnPath();
        foreach(Seat s in seats)
        {
            s.cachedTransform.syncRead(false);
        }
    }

    public Seat getFreeSeat()
    {
        return seats.getFreeSeat();
    }

    public override bool canBeVandalized()
    {
        if (!base.canBeVandalized())
        {
            return false;
        }

        foreach(Seat seat in seats)
        {
            if (seat.isOccupied)
            {
                return false;
            }
        }

        return true;
    }

    protected override void onKill()
    {
        base.onKill();
        freeAllSeats(true);

        foreach(Seat s in seats)
        {
            s.kill();
        }
    }

    /// <summary>
    /// Occupants switch to roaming before the seat is freed, and beFreed also clears reservations
    /// on empty seats.
    /// </summary>
    private void freeAllSeats(bool unparentImmediately = false)
    {
        foreach (Seat seat in seats)
        {
            if (seat.occupiedByPerson != null)
            {
                if (unparentImmediately)
                {
                    //seat.occupiedByPerson would automatically reset the parent to null after the next frame. Doing it here will prevent weird behaviour
                    seat.occupiedByPerson.transform.parent = null;
                }
                seat.occupiedByPerson.instantlyChangeBehaviour<RoamingBehaviour>();
            }

            seat.beFreed();
        }
    }

    void OnDrawGizmosSelected()
    {
        Utility.drawSeatsGizmo(this.transform);
    }

}
