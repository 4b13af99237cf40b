using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The seats of a ride, bench or vehicle: one per child transform whose name starts with "Seat".
/// </summary>
public class Seats<T> : List<T> where T : Seat, new()
{
    public virtual void initialize( Transform root )
    {
        Clear();
        List<Transform> seatTransforms = new List<Transform>();
        Utility.recursiveFindTransformsStartingWith( "Seat", root, seatTransforms );
        foreach( Transform seatTransform in seatTransforms )
        {
            T seat = new T();
            seat.setTransform( seatTransform );
            Add( seat );
        }
    }

    /// <summary>
    /// Gives each seat the sitting type of the configuration with the longest transform name that
    /// the seat's name starts with (ignoring case).
    /// </summary>
    public void applySeatConfigurations( AttractionSeatConfiguration[] configurations )
    {
        if( configurations == null )
            return;

        foreach( T seat in this )
        {
            AttractionSeatConfiguration best = null;
            foreach( AttractionSeatConfiguration configuration in configurations )
            {
                if( seat.transform.name.StartsWith( configuration.transformName, StringComparison.OrdinalIgnoreCase )
                    && (best == null || configuration.transformName.Length > best.transformName.Length) )
                {
                    best = configuration;
                }
            }
            if( best != null )
            {
                seat.sittingType = best.sittingType;
            }
        }
    }

    /// <summary>
    /// The first seat from startIndex on that is neither reserved nor occupied, or null.
    /// </summary>
    public T getFreeSeat( int startIndex = 0 )
    {
        for( int i = startIndex; i < Count; i++ )
        {
            if( !this[i].isOccupied )
                return this[i];
        }
        return null;
    }

    public T getSeat( Transform seatTransform )
    {
        return Find( seat => seat.transform == seatTransform );
    }

    public IEnumerable<T> getSeats( string transformName )
    {
        foreach( T seat in this )
        {
            if( seat.transform.name == transformName )
                yield return seat;
        }
    }
}
