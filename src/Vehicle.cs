/*
 * Base for a ride car that owns its passenger seats and its restraint controllers. Awake collects
 * the seats, switching to the rabbit-hole seat collection when any RabbitHole child exists, and
 * links each seat back to this vehicle. It also sorts the restraint controllers by order.
 * Initialize then pairs each controller with a serialized state object by index, applies the
 * ride's seat configurations and, for new non-preview cars, the ride's colors for this car. Seat
 * helpers count, weigh and unload passengers for the station, while the restraint checks walk the
 * sorted controllers one order group at a time. Subclasses supply the train and car index, the
 * owning ride and whether the car moves.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class Vehicle : SerializedMonoBehaviour
{
    //-------------------------------------------------------------
    // Member fields
    //-------------------------------------------------------------

    public float seatWaypointOffset = 0.2f;

    //offsets from anchorpoint to front and back
    public float offsetBack;
    public float offsetFront;

    //use this instead of the seat's script collection
    [NonSerialized, Serialized, DontInstantiateNewWhenDeserializing, DontSerializeIn(SerializationContext.Context.Blueprint)]
    public Seats<VehicleSeat> seats = new Seats<VehicleSeat>();

    /// <summary>
    /// One state per restraint controller, matched by array index to the sorted
    /// restraintControllers.
    /// </summary>
    [Serialized]
    private RestraintControllerState[] restraintControllerStates;

    /// <summary>
    /// Sorted ascending by order in Awake, and the restraint checks depend on that sort.
    /// </summary>
    private RestraintController[] restraintControllers;

    protected abstract int getTrainIndex();

    protected abstract int getCarIndex();

    public abstract VehicleRide getAttraction();
    //-------------------------------------------------------------
    // Getter & Setter
    //-------------------------------------------------------------

    public CustomColors customColors { get; private set; }
    /// <summary>
    /// Set only for non-preview vehicles, and used to register and remove mouse colliders.
    /// </summary>
    private BuildableObject owner;

    //-------------------------------------------------------------
    // Initialisation
    //-------------------------------------------------------------

    protected override void Awake()
    {
        base.Awake();
        customColors = GetComponent<CustomColors>();
        if (customColors != null)
        {
            customColors.OnColorsChanged += onCustomColorsChanged;
        }

        // The true argument also finds inactive RabbitHole children.
        if (GetComponentInChildren<RabbitHole>(true) != null)
        {
            seats = new SeatsRabbitHole<VehicleSeat>();
        }
        seats.initialize(transform);
        foreach (VehicleSeat s in seats)
        {
            // The back-link lets a VehicleSeat reach its ride and movement state through this
            // vehicle.
            s.vehicle = this;
        }

        restraintControllers = GetComponents<RestraintController>();
        Array.Sort(restraintControllers, RestraintController.restraintComparerByOrderAscending);
    }

    public override void Initialize()
    {
        base.Initialize();

        // Saved states are reused only when their count matches the controllers. Otherwise all are
        // replaced, so 2 saved states against 3 controllers gives 3 fresh states.
        if (restraintControllerStates == null || restraintControllerStates.Length != restraintControllers.Length)
        {
            restraintControllerStates = new RestraintControllerState[restraintControllers.Length];
            for (int i = 0; i < restraintControllerStates.Length; i++)
            {
                restraintControllerStates[i] = new RestraintControllerState();
            }
        }
        for (int i = 0; i < restraintControllers.Length; i++)
        {
            // States are matched by index, so the sort order from Awake must stay stable between
            // saves and loads.
            restraintControllers[i].Initialize(restraintControllerStates[i]);
        }

        seats.applySeatConfigurations(getSeatConfigurations());

        // setup custom colors
        if (!isDeserialized && !isPreview && customColors != null)
        {
            // Only freshly built, non-preview cars take the ride's colors. The clone keeps the car
            // from sharing an array with the ride's stored palette.
            customColors.setColors((Color[])getAttraction().getCustomizedCarColors(getCarIndex(), getTrainIndex()).Clone());
        }

        if (!isPreview)
        {
            owner = GetComponentInParent<BuildableObject>();
        }
    }

	protected override void onKill()
    {
        base.onKill();

        // Every seat is killed along with the vehicle.
        foreach (Seat s in seats)
        {
            s.kill();
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Undoes the collider registration that eventStart made for the owner.
        if (!isPreview && owner != null)
        {
            MouseCollisions.Instance.removeColliders(owner, this.gameObject);
        }
    }

    public override void eventStart()
    {
        base.eventStart();
        if (!isPreview && owner != null)
        {
            MouseCollisions.Instance.addColliders(owner, this.gameObject, true);
        }
    }

    //-------------------------------------------------------------
    // Physics simulation
    //-------------------------------------------------------------

    public abstract bool isMoving();

    //-------------------------------------------------------------
    // General
    //-------------------------------------------------------------

    protected override void Reset()
    {
        base.Reset();
        gameObject.layer = 8;
    }

    //-------------------------------------------------------------
    // Seat getters
    //-------------------------------------------------------------

    public Seat getFreeSeat()
    {
        return seats.getFreeSeat();
    }

    public int getOccupiedSeatsCount()
    {
        int count = 0;
        foreach (Seat s in seats)
        {
            // A seat counts as occupied only when it holds a person.
            if (s.occupiedByPerson != null)
            {
                count++;
            }
        }
        return count;
    }

    public float getFillAmountPercentage()
    {
        // A car with no seats reports 1, i.e. full. Otherwise 3 of 4 seats occupied gives 0.75.
        if (seats.Count <= 0)
        {
            return 1;
        }
        else
        {
            return (float)getOccupiedSeatsCount() / (float)seats.Count;
        }
    }

    public float getWeight()
    {
        float weight = 0;
        foreach (Seat s in seats)
        {
            if (s.isOccupied)
            {
                if (s.occupiedByPerson != null)
                {
                    weight += s.occupiedByPerson.Weight;
                }
                else
                {
                    // An occupied seat with no person attached adds a weight of 1.
                    weight++;
                }
            }
        }
        return weight;
    }

    protected bool hasOccupiedSeats()
    {
        foreach (Seat s in seats)
        {
            if (s.occupiedByPerson != null)
            {
                return true;
            }
        }
        return false;
    }

    public void removePassengers(StationController stationController)
    {
        foreach (Seat s in seats)
        {
            if (s.occupiedByPerson != null)
            {
                // Each seated person decides whether to leave. The seat is freed first, and only
                // people in OnAttractionBehaviour are sent walking to this station's exit from
                // that seat.
                if (s.occupiedByPerson.shouldLeaveTrackedRide(stationController))
                {
                    Person p = s.occupiedByPerson;
                    s.beFreed();
                    if (p != null)
                    {
                        if (p.currentBehaviour is OnAttractionBehaviour)
                        {
                            WalkToAttractionExitBehaviour walkToAttractionExitBehaviour = p.getBehaviour<WalkToAttractionExitBehaviour>();
                            walkToAttractionExitBehaviour.stationController = stationController;
                            walkToAttractionExitBehaviour.fromSeat = s;
                            p.changeBehaviour(walkToAttractionExitBehaviour);
                        }
                    }
                }
            }
        }
    }

    public float getSeatCachedPositionsChecksum()
    {
        float checksum = 0;
        foreach (VehicleSeat s in seats)
        {
            // A plain sum of per-seat checksums, so seat order does not change the result.
            checksum += s.getCachedTransformChecksum();
        }
        return checksum;
    }

    public void setRestraintPositionsOnLetGuestsInOrOut()
    {
        foreach (RestraintController restraintController in restraintControllers)
        {
            restraintController.setPositionsOnLetGuestsInOrOut();
        }
    }

    public bool restraintsOpened()
    {
        // A car without restraints counts as open.
        if (restraintControllers.Length == 0)
        {
            return true;
        }

        bool isOpen = true;

        // Walks from the highest order down and returns true only if every controller is open.
        // After the first non-open one it finishes that order group and stops. With orders 1, 1,
        // 2, where order 2 is open and one order-1 controller is not, the result is false.
        int order = restraintControllers[restraintControllers.Length - 1].order;
        for (int i = restraintControllers.Length - 1; i >= 0; i--)
        {
            RestraintController restraintController = restraintControllers[i];
            if (!isOpen && restraintController.order != order)
            {
                break;
            }

            if (!restraintController.isOpen())
            {
                isOpen = false;
            }

            order = restraintController.order;
        }

        return isOpen;
    }

    public bool restraintsClosed()
    {
        if (restraintControllers.Length == 0)
        {
            return true;
        }

        bool isClosed = true;

        // The mirror of restraintsOpened: walks upward from the lowest order, and returns true
        // only if every controller is closed.
        int order = restraintControllers[0].order;
        for (int i = 0; i < restraintControllers.Length; i++)
        {
            RestraintController restraintController = restraintControllers[i];
            if (!isClosed && restraintController.order != order)
            {
                break;
            }

            if (!restraintController.isClosed())
            {
                isClosed = false;
            }

            order = restraintController.order;
        }

        return isClosed;
    }

    public bool restraintsOpeningOrClosing()
    {
        foreach (RestraintController rc in restraintControllers)
        {
            if (rc.isOpeningOrClosing())
            {
                return true;
            }
        }
        return false;
    }

    public void setRestraintsClosed()
    {
        foreach (RestraintController rc in restraintControllers)
        {
            rc.setClosed();
        }
    }

    public void setRestraintsOpened()
    {
        foreach (RestraintController rc in restraintControllers)
        {
            rc.setOpened();
        }
    }

    public virtual bool isReadyForLettingGuestsInAndOut()
    {
        // Base vehicles are always ready; subclasses may override this.
        return true;
    }

    private void onCustomColorsChanged()
    {
        // Stores this car's colors in the ride's per-train, per-car overrides, keyed by this car's
        // car and train index.
        getAttraction().setCustomizedCarColors(getCarIndex(), getTrainIndex(), customColors.getColors());
    }

    public override bool onOpenInfoWindow()
    {
        Attraction attraction = getAttraction();
        return (attraction != null && attraction.onOpenInfoWindow());
    }

    protected AttractionSeatConfiguration[] getSeatConfigurations()
    {
        VehicleRide vehicleRide = getAttraction();
        // Null when the vehicle has no ride.
        return (vehicleRide != null) ? vehicleRide.getSeatConfigurations() : null;
    }

    //Visualize Transforms with "Seat" in name (Seats for guests)...
    protected virtual void OnDrawGizmosSelected()
    {
        // draw spheres at the seat positions
        Utility.drawSeatsGizmo(transform);

        //Waypoint handling...

        List<Transform> seatTransformsList = new List<Transform>();
        Utility.recursiveFindTransformsStartingWith("Seat", transform, seatTransformsList);

        Gizmos.color = Color.red;
        foreach (Transform seat in seatTransformsList)
        {
            // Draws the seat waypoint, pushed forward by seatWaypointOffset as VehicleRide does
            // when pathing without waypoints, and lowered 0.2 so it stays visible.
            Gizmos.DrawSphere(seat.position + seat.forward * seatWaypointOffset - Vector3.up * 0.2f, 0.01f);
        }
    }
}
