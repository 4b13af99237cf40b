using UnityEngine;

/// <summary>
/// This class is used for seats in vehicles of rides.
/// </summary>
public class VehicleSeat : AttractionSeat
{
    public Vehicle vehicle;

    //-------------------------------------------------------------
    // Getter & Setter
    //-------------------------------------------------------------

    public override Attraction getAttraction()
    {
        // Resolves through the owning vehicle, so vehicle must be set; Vehicle.Awake assigns it
        // for every seat it collects.
        return vehicle.getAttraction();
    }

    public override bool isMoving()
    {
        return vehicle.isMoving();
    }
}
