/*
 * Defines a seat that also reports its attraction and whether it is moving.
 */
using UnityEngine;
using UnityEngine.Animations;

public abstract class AttractionSeat : Seat
{
    public abstract Attraction getAttraction();
    public abstract bool isMoving();
}
