/*
 * Runs a boat ride's station by keeping the boats there in arrival order and answering the base
 * station's questions from the boat at the front. Boats are appended as they enter; the front boat
 * is sent off and dropped when the ride starts, and removeBoat can also take a boat out. With no
 * boat present, most checks answer false, while needsToWaitForMoreGuests answers true and
 * letGuestsOut reports done. initialize must run first, since it stores the BoatRide used by the
 * capacity, exit and position queries.
 */
using System.Collections.Generic;
using UnityEngine;


public class BoatRideStationController : StationController
{
    /// <summary>
    /// Index 0 is the front boat, which loads and unloads; the rest wait behind it in the order
    /// onBoatEnteredStation added them.
    /// </summary>
    [SerializedReference] private List<Boat> boatsInStation = new List<Boat>();
    private BoatRide boatRide;

    public override void initialize(Attraction attraction, bool isDeserialized = false, SerializationContext serializationContext = null)
    {
        // Set before base.initialize, so the ride is already in place while the base setup runs.
        boatRide = (BoatRide)attraction;

        updateStationStateDisplay();
        
        base.initialize(attraction, isDeserialized, serializationContext);
    }

    protected override bool canLetMoreGuestsIn()
    {
        if (!boatRide.canLetMoreGuestsIn())
        {
            return false;
        }

        // Can let more guests in, check if the first boat has a free seat.
        return boatsInStation.Count > 0 && boatsInStation[0].getFreeSeat() != null;
    }

    protected override void onStartRide()
    {
        if (boatsInStation.Count > 0)
        {
            boatsInStation[0].leaveStation(this);
            // The departing boat leaves the list, so the next boat in line becomes index 0.
            boatsInStation.RemoveAt(0);
        }
    }

    protected override void onStopRide()
    {
        // nothing to do here
    }

    protected override bool shouldLetGuestsOut()
    {
        return boatsInStation.Count > 0 && boatsInStation[0].isReadyForLettingGuestsInAndOut();
    }

    protected override void letGuestIn(Guest guest)
    {
        if (boatsInStation.Count > 0)
        {
            // The boat's seats are positioned for boarding and read before one is picked.
            boatsInStation[0].setPositionsOnLetGuestsInOrOut();
            
            boatsInStation[0].readSeatPositions();
            
            // The first free seat goes to the guest. If no seat is free or no boat is present, the
            // guest's behaviour is left as it was.
            foreach (var seat in boatsInStation[0].seats)
            {
                if (!seat.isOccupied)
                {
                    WalkToSeatBehaviour walkBehaviour = guest.getBehaviour<WalkToSeatBehaviour>();
                    walkBehaviour.Seat = seat;
                    walkBehaviour.StationController = this;
                    guest.changeBehaviour(walkBehaviour, false);
                    return;
                }
            }
        }
    }

    protected override bool isReadyToStart()
    {
        if (boatsInStation.Count <= 0)
        {
            return false;
        }

        return base.isReadyToStart();
    }

    protected override bool letGuestsOut()
    {
        if (boatsInStation.Count > 0)
        {
            Boat boat = boatsInStation[0];
            // A boat still waiting for passengers is treated like an empty station and reports
            // done.
            if (!boat.isWaitingForPassengers())
            {
                boat.setPositionsOnLetGuestsInOrOut();
                
                boat.readSeatPositions();
                
                return boat.letGuestsOut(this);
            }
        }
        
        return true;
    }

    protected override bool rideIsReadyForNewGuests()
    {
        return boatsInStation.Count > 0 && boatsInStation[0].isReadyForLettingGuestsIn();
    }

    protected override bool restraintsOpened()
    {
        return boatsInStation.Count > 0 && boatsInStation[0].restraintsOpened();
    }

    protected override bool restraintsClosed()
    {
        return boatsInStation.Count > 0 && boatsInStation[0].restraintsClosed();
    }

    protected override bool needsToWaitForMoreGuests()
    {
        // An empty station always counts as waiting.
        return boatsInStation.Count <= 0 || boatsInStation[0].needsToWaitForMoreGuests();
    }

    public override bool guestsAreOut()
    {
        // Guests count as out once none are still walking toward this station's exit.
        return !boatRide.guestsAreWalkingToExit(getExit());
    }

    protected override bool shouldLetGuestsIn()
    {
        return true;
    }

    public void onBoatEnteredStation(Boat boat)
    {
        boatsInStation.Add(boat);
    }

    public void onBoatReachedFrontOfStation(Boat boat)
    {
        changeState(State.ACTIVE);
    }

    public void removeBoat(Boat boat)
    {
        // Removes the first match and does nothing if the boat is not queued.
        boatsInStation.Remove(boat);
    }

    public override Vector3 getPosition()
    {
        if (boatRide == null)
        {
            // Before initialize there is no ride, so the origin is returned.
            return Vector3.zero;
        }
        
        return boatRide.getBoatStoppingPosition();
    }

    public Boat getBoatInStationBefore(Boat boat)
    {
        Boat returnBoat = null;
        int boatIndex = boatsInStation.IndexOf(boat);
        // Returns the boat queued just ahead; e.g. with [A, B, C], B gives A, while A or a boat
        // not in the list (index -1) gives null.
        if (boatIndex > 0)
        {
            returnBoat = boatsInStation[boatIndex - 1];
        }
        return returnBoat;
    }

    private void updateStationStateDisplay()
    {
    }

    public override void cleanup()
    {
        base.cleanup();

        // The display object is destroyed and the reference cleared, so a repeated cleanup skips
        // it.
        if (stationStateDisplay != null)
        {
            Object.Destroy(stationStateDisplay.gameObject);
            stationStateDisplay = null;
        }
    }

    public override string getDebugInfo()
    {
        return base.getDebugInfo() + "\nBoats in station: " + boatsInStation.Count;
    }
}
