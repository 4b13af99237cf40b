using UnityEngine;

/// <summary>
/// Seats that include the hidden places of rabbit holes: each RabbitHole adds seatCount seats at
/// its transform, whose occupants are hidden until they leave. Guests are let out one at a time.
/// </summary>
public class SeatsRabbitHole<T> : Seats<T> where T : Seat, new()
{
    public override void initialize( Transform root )
    {
        base.initialize( root );
        foreach( RabbitHole rabbitHole in root.GetComponentsInChildren<RabbitHole>( true ) )
        {
            for( int i = 0; i < rabbitHole.seatCount; i++ )
            {
                T seat = new T();
                seat.isRabbitHoleSeat = true;
                seat.setTransform( rabbitHole.transform );
                Add( seat );
            }
        }
    }
}
