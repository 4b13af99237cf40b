/*
 * Base for rides whose vehicles can be recoloured and switched between car types. carType is a
 * reference name resolved through AssetManager to a CoasterCarInstantiator, and carTypes[0] is the
 * fallback. Colors live at two levels: the ride-wide carColors palette, and sparse per-train,
 * per-car overrides in customizedTrainColors. Vehicles read the overrides during Initialize and
 * write them when their CustomColors change. The setters fire their change events and mark stats
 * outdated, and vehicles are respawned only while the ride is in TESTING. The pathfinding methods
 * build guest walking routes between a platform entrance or exit and a seat. They use the
 * vehicle's Waypoints graph when it has one, and otherwise two seat-side points.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// This class describes a ride which has vehicles that can be customized
/// (color and car type)
/// </summary>
public abstract class VehicleRide : Attraction
{
    //-------------------------------------------------------------
    // Event handling
    //-------------------------------------------------------------

    public delegate void OnAllCarColorsChangedHandler();
    /// <summary>
    /// Raised after the palette is reloaded from the car type, and after setCarColors.
    /// </summary>
    public event OnAllCarColorsChangedHandler OnAllCarColorsChanged;

    public void registerOnAllCarColorsChangedHandler(OnAllCarColorsChangedHandler handler)
    {
        OnAllCarColorsChanged += handler;
    }

    public void unregisterOnAllCarColorsChangedHandler(OnAllCarColorsChangedHandler handler)
    {
        OnAllCarColorsChanged -= handler;
    }

    public delegate void OnTrainCountChangedHandler();
    /// <summary>
    /// Raised by setTrainCount only when the value actually changes.
    /// </summary>
    public event OnTrainCountChangedHandler OnTrainCountChanged;

    public void registerOnTrainCountChangedHandler(OnTrainCountChangedHandler handler)
    {
        OnTrainCountChanged += handler;
    }

    public void unregisterOnTrainCountChangedHandler(OnTrainCountChangedHandler handler)
    {
        OnTrainCountChanged -= handler;
    }

    public delegate void OnTrainLengthChangedHandler();
    /// <summary>
    /// Raised by setTrainLength only when the clamped value differs from the current one.
    /// </summary>
    public event OnTrainLengthChangedHandler OnTrainLengthChanged;

    public void registerOnTrainLengthChangedHandler(OnTrainLengthChangedHandler handler)
    {
        OnTrainLengthChanged += handler;
    }

    public void unregisterOnTrainLengthChangedHandler(OnTrainLengthChangedHandler handler)
    {
        OnTrainLengthChanged -= handler;
    }

    public delegate void OnCarTypeChangedHandler();
    /// <summary>
    /// Raised by setCarType after the palette has been reloaded and settings have been refreshed.
    /// </summary>
    public event OnCarTypeChangedHandler OnCarTypeChanged;

    public void registerOnCarTypeChangedHandler(OnCarTypeChangedHandler handler)
    {
        OnCarTypeChanged += handler;
    }

    public void unregisterOnCarTypeChangedHandler(OnCarTypeChangedHandler handler)
    {
        OnCarTypeChanged -= handler;
    }

    //-------------------------------------------------------------
    // Member fields
    //-------------------------------------------------------------

    public CoasterCarInstantiator[] carTypes;

    /// <summary>
    /// setTrainLength clamps this to the car type's limits, but writing the field directly bypasses
    /// that clamp.
    /// </summary>
    [NonSerialized, Serialized]
    public int trainLength = 1;

    /// <summary>
    /// Not clamped anywhere in this class.
    /// </summary>
    [NonSerialized, Serialized]
    public int trainCount = 1;

    /// <summary>
    /// The default palette for every car. It is null when the car prefab has no CustomColors.
    /// </summary>
    [Serialized] public Color[] carColors { get; private set; }

    [Serialized]
    public string carType { get; private set; }

    /// <summary>
    /// The outer index is the train and the inner index is the car. Entries exist only up to the
    /// highest index ever customised.
    /// </summary>
    [Serialized]
    private List<SerializedTrainColors> customizedTrainColors = new List<SerializedTrainColors>();

    //-------------------------------------------------------------
    // Initialization and cleanup
    //-------------------------------------------------------------

    public override void Initialize()
    {
        base.Initialize();

        // A new ride starts with the first car type and that type's palette.
        if (!isDeserialized)
        {
            // we just instantiated this ride for the first time
            carType = carTypes[0].getReferenceName();
            applyCarColorsFromCurrentCarType();
        }
        else
        {
            // ride gets reloaded
            CustomColors customColors = getVehicleInstantiator().getVehicleGO(0, 1).GetComponent<CustomColors>();

            // also override if lengths mismatch (this could happen when the old game version wrote 2 colors while there are no sections to be painted)
            if (customColors != null)
            {
                // A loaded palette is replaced when it is missing or its length differs from the
                // current prefab's color count.
                if (carColors == null || customColors.getColors().Length != carColors.Length)
                {
                    applyCarColorsFromCurrentCarType();
                }
            }
        }
    }

    //-------------------------------------------------------------
    // Ride characteristics
    //-------------------------------------------------------------

    public abstract void spawnVehicles();

    public abstract void despawnVehicles();

    public abstract int calculateMaxTrainCount();

    public AttractionSeatConfiguration[] getSeatConfigurations()
    {
        return getVehicleInstantiator().seatConfigurations;
    }

    //-------------------------------------------------------------
    // Customization
    //-------------------------------------------------------------

    public void setCustomizedCarColors(int carIndex, int trainIndex, Color[] colors)
    {
        // fill vector with new spaces if needed

        if (trainIndex >= customizedTrainColors.Count)
        {
            // Starting at Count-1 appends just enough entries for trainIndex to be valid. With
            // Count 0 and trainIndex 2 the loop runs for i = -1, 0, 1, adding 3 entries.
            for (int i = customizedTrainColors.Count - 1; i < trainIndex; ++i)
            {
                customizedTrainColors.Add(new SerializedTrainColors());
            }
        }

        SerializedTrainColors trainColors = customizedTrainColors[trainIndex];

        if (carIndex >= trainColors.carColorPalettes.Count)
        {
            // Same padding for the car palettes inside this train.
            for (int i = trainColors.carColorPalettes.Count - 1; i < carIndex; ++i)
            {
                trainColors.carColorPalettes.Add(new SerializedColorPalette());
            }
        }

        // Cloned, so later edits to the caller's array do not change the stored colors.
        trainColors.carColorPalettes[carIndex].colors = (Color[])colors.Clone();
    }

    public Color[] getCustomizedCarColors(int carIndex, int trainIndex)
    {
        if (trainIndex >= customizedTrainColors.Count)
        {
            // Falls back to the shared palette itself, not a copy. Vehicle clones it before use.
            return this.carColors;
        }

        SerializedTrainColors trainColors = customizedTrainColors[trainIndex];

        if (carIndex >= trainColors.carColorPalettes.Count)
        {
            return this.carColors;
        }

        return trainColors.carColorPalettes[carIndex].colors;
    }

    private void applyCarColorsFromCurrentCarType()
    {
        // car colors
        CustomColors customColors = getVehicleInstantiator().getVehicleGO(0, 1).GetComponent<CustomColors>();
        // Always a fresh copy of the prefab's default colors, so edits to carColors leave the
        // prefab untouched.
        carColors = customColors != null ? (Color[])customColors.getColors().Clone() : null;

        // eventhandlers
        if (OnAllCarColorsChanged != null)
            OnAllCarColorsChanged();
    }

    public void setCarColors(Color[] newColors)
    {
        // colors
        if (newColors != null)
        {
            // Copies only up to the shorter of the two arrays, so extra new colors are ignored.
            for (int i = 0; i < newColors.Length && i < carColors.Length; i++)
            {
                carColors[i] = newColors[i];
            }
        }

        // removed customized trains
        customizedTrainColors.Clear();

        onUpdateCarColors();

        // eventhandlers
        if (OnAllCarColorsChanged != null) OnAllCarColorsChanged();
    }

    protected abstract void onUpdateCarColors();

    public virtual void setCarType(string carType)
    {
        // Choosing the current type again changes nothing and raises no event.
        if (this.carType == carType)
        {
            return;
        }

        this.carType = carType;
        // Overrides are dropped and the palette is reloaded from the new type's prefab.
        customizedTrainColors.Clear();
        applyCarColorsFromCurrentCarType();

        onSettingsChanged();

        // eventhandlers
        if (OnCarTypeChanged != null)
            OnCarTypeChanged();
    }

    private void onSettingsChanged()
    {
        // Vehicles are rebuilt only while testing. Stats are marked outdated in every state.
        if (state == State.TESTING)
        {
            despawnVehicles();
            spawnVehicles();
        }
        statsAreOutdated = true;
    }

    //-------------------------------------------------------------
    // Pathfinding
    //-------------------------------------------------------------

    /**
     * This is for entering
     */
    public override List<Vector3> getPathFromEntranceToSeat(Entrance entrance, Seat seat)
    {
        // Each Insert(0) puts a point in front of the earlier ones, so the list ends at the
        // entrance centre and the seat-side points come first.
        Vehicle vehicle = ((VehicleSeat)seat).vehicle;
        Waypoints waypoints = vehicle.GetComponent<Waypoints>();

        float platformHeight = entrance.connectedAttractionPlatform.platformHeight;
        // This is a flat unit direction from the platform centre to the entrance; clearing y keeps
        // height out of it.
        Vector3 pathEntranceDirection = entrance.centerPosition - entrance.connectedAttractionPlatform.centerPosition;
        pathEntranceDirection.y = 0;
        pathEntranceDirection.Normalize();

        var path = new List<Vector3>();
        path.Insert(0, entrance.centerPosition);

        // platform corner waypoint
        path.Insert(0, entrance.connectedAttractionPlatform.centerPosition + pathEntranceDirection * (0.5f + entrance.connectedAttractionPlatform.platformRampWaypointOffset));

        // also add two more default path waypoints at the very end
        Vector3 entrancePos2 = entrance.centerPosition - entrance.transform.forward * 0.55f + new Vector3(0, platformHeight, 0);
        path.Insert(0, entrancePos2);
        Vector3 entrancePos1 = entrancePos2 - entrance.transform.forward * 0.05f;
        path.Insert(0, entrancePos1);

        if (waypoints != null)
        {
            // find nearest seat waypoint and nearest outer waypoint
            waypoints.cachedTransform.syncRead();

            // Squared distances avoid square roots and still pick the same nearest waypoint.
            Waypoint closestOuterWaypoint = null;
            float closestOuterWaypointDistance = float.MaxValue;
            Waypoint closestSeatWaypoint = null;
            float closestSeatWaypointDistance = float.MaxValue;

            foreach (var wp in waypoints.waypoints)
            {
                // The nearest waypoint to the seat becomes the graph target. The nearest outer
                // waypoint to entrancePos1 becomes the graph start.
                Vector3 worldWaypointPosition = wp.getWorldPosition(vehicle.transform);

                // check seat waypoint
                float seatWpDistanceSqr = (worldWaypointPosition - seat.cachedTransform.position).sqrMagnitude;
                if (seatWpDistanceSqr < closestSeatWaypointDistance)
                {
                    closestSeatWaypoint = wp;
                    closestSeatWaypointDistance = seatWpDistanceSqr;
                }

                // check outer waypoint
                if (wp.isOuter)
                {
                    float distanceSqr = (worldWaypointPosition - entrancePos1).sqrMagnitude;
                    if (distanceSqr < closestOuterWaypointDistance)
                    {
                        closestOuterWaypoint = wp;
                        closestOuterWaypointDistance = distanceSqr;
                    }
                }
            }

            if (closestOuterWaypoint != null && closestSeatWaypoint != null)
            {
                // The graph route from the outer waypoint to the seat waypoint goes in front as
                // one block. If either waypoint is missing, nothing is added.
                var waypointPath = PathfindingWaypoints.Instance.findPath(waypoints, closestOuterWaypoint, closestSeatWaypoint);
                path.InsertRange(0, waypointPath);
            }
        }
        else
        {
            // add a last point in the vehicle to simulate entering the seat
            Vector3 seatWaypoint = seat.cachedTransform.position + seat.cachedTransform.forward * vehicle.seatWaypointOffset;
            // Without waypoints, the seat point is pushed forward by seatWaypointOffset and
            // flattened to entrancePos1's height.
            seatWaypoint.y = entrancePos1.y;

            // project this so, it is exactly to the front
            Vector3 diffVector = Vector3.Project(seatWaypoint - entrancePos1, entrance.connectedAttractionPlatform.transform.right);

            // Subtracting the part along the platform's right axis gives a point level with
            // entrancePos1 sideways. For an offset of (2,0,1) with right along x, the point moves
            // by (2,0,0).
            path.Insert(0, seatWaypoint - diffVector);
            path.Insert(0, seatWaypoint);
        }

        return path;
    }

    /**
     * This is for exiting
     */
    public override List<Vector3> getPathFromSeatToExit(Seat seat, Exit exit)
    {
        // Built with Add, so the points keep the order in which they are appended: the exit points
        // first, then the platform points, then the seat-side points.
        Vehicle vehicle = ((VehicleSeat)seat).vehicle;
        Waypoints waypoints = vehicle.GetComponent<Waypoints>();

        float platformHeight = exit.connectedAttractionPlatform.platformHeight;
        Vector3 pathExitDirection = exit.centerPosition - exit.connectedAttractionPlatform.centerPosition;
        pathExitDirection.y = 0;
        pathExitDirection.Normalize();

        var path = new List<Vector3>();

        Vector3 exitPathDirection = exit.getPathDirection();
        Vector3 exitCross = Vector3.Cross(exitPathDirection, Vector3.up).normalized;

        // The random sideways offsets, up to ±0.15 and ±0.1 across the exit direction, spread
        // exiting guests apart.
        path.Add(exit.centerPosition + exitPathDirection * 0.55f + exitCross * RandomGenerator.Instance().Range(-0.15f, 0.15f));
        path.Add(exit.centerPosition + exitPathDirection * 0.25f + exitCross * RandomGenerator.Instance().Range(-0.1f, 0.1f));

        // platform corner waypoint
        path.Add(exit.connectedAttractionPlatform.centerPosition + pathExitDirection * (0.5f + exit.connectedAttractionPlatform.platformRampWaypointOffset));

        // also add two more default path waypoints at the very end
        Vector3 exitPos2 = exit.centerPosition - exit.transform.forward * 0.55f + new Vector3(0, platformHeight, 0);
        path.Add(exitPos2);
        Vector3 exitPos1 = exitPos2 - exit.transform.forward * 0.05f;
        path.Add(exitPos1);

        if (waypoints != null)
        {
            // find nearest seat waypoint and nearest outer waypoint
            waypoints.cachedTransform.syncRead();

            Waypoint closestOuterWaypoint = null;
            float closestOuterWaypointDistance = float.MaxValue;
            Waypoint closestSeatWaypoint = null;
            float closestSeatWaypointDistance = float.MaxValue;

            foreach (var wp in waypoints.waypoints)
            {
                Vector3 worldWaypointPosition = wp.getWorldPosition(vehicle.transform);

                // check seat waypoint
                float seatWpDistanceSqr = (worldWaypointPosition - seat.cachedTransform.position).sqrMagnitude;
                if (seatWpDistanceSqr < closestSeatWaypointDistance)
                {
                    closestSeatWaypoint = wp;
                    closestSeatWaypointDistance = seatWpDistanceSqr;
                }

                // check outer waypoint
                if (wp.isOuter)
                {
                    // The outer waypoint is matched against exitPos1, the platform point next to
                    // the exit.
                    float distanceSqr = (worldWaypointPosition - exitPos1).sqrMagnitude;
                    if (distanceSqr < closestOuterWaypointDistance)
                    {
                        closestOuterWaypoint = wp;
                        closestOuterWaypointDistance = distanceSqr;
                    }
                }
            }

            if (closestOuterWaypoint != null && closestSeatWaypoint != null)
            {
                // The graph route here runs from the seat waypoint to the outer waypoint, the
                // reverse of the entering case.
                var waypointPath = PathfindingWaypoints.Instance.findPath(waypoints, closestSeatWaypoint, closestOuterWaypoint);
                path.AddRange(waypointPath);
            }
        }
        else
        {
            // add a last point in the vehicle to simulate leaving the seat
            Vector3 seatWaypoint = seat.cachedTransform.position + seat.cachedTransform.forward * vehicle.seatWaypointOffset;
            seatWaypoint.y = exitPos1.y;

            // project this so, it is exactly to the front
            Vector3 diffVector = Vector3.Project(exitPos1 - seatWaypoint, exit.connectedAttractionPlatform.transform.right);

            // Adding the part along the platform's right axis moves the seat point sideways to
            // line up with exitPos1.
            path.Add(seatWaypoint + diffVector);
        }

        return path;
    }

    //-------------------------------------------------------------
    // Pricing
    //-------------------------------------------------------------

    [Header("Money Balance")]
    public float maintenanceCostPerCar = 1.0f;

    public override int getSeatCount()
    {
        // Seats are counted on one sample car: RabbitHole seat counts plus transforms whose names
        // start with "Seat". That per-car total is multiplied by trainCount; for example, 2 holes
        // of 4 seats plus 2 seat transforms give 10 per car, and trainCount 3 gives 30.
        Vehicle vehicle = getVehicleInstantiator().getVehicleGO(0, 1).GetComponent<Vehicle>();
        int seatsPerCar = 0;
        RabbitHole[] rabbitHoles = vehicle.GetComponentsInChildren<RabbitHole>(true);
        foreach (RabbitHole rabbitHole in rabbitHoles)
        {
            seatsPerCar += rabbitHole.seatCount;
        }

        List<Transform> seatTransformsList = new List<Transform>();
        Utility.recursiveFindTransformsStartingWith("Seat", vehicle.transform, seatTransformsList);
        seatsPerCar += seatTransformsList.Count;
        
        return trainCount * seatsPerCar;
    }

    //-------------------------------------------------------------
    // Getter & Setter
    //-------------------------------------------------------------

    public CoasterCarInstantiator getVehicleInstantiator()
    {
        // An unknown or unset carType falls back to the first entry of carTypes.
        CoasterCarInstantiator vehicle = AssetManager.Instance.getReferenceableScriptableObject<CoasterCarInstantiator>(carType);
        if (vehicle == null)
        {
            vehicle = carTypes[0];
        }
        return vehicle;
    }

    public override float getRainProtection()
    {
        // The better rain protection of the vehicle type and the base value wins.
        return Mathf.Max(getVehicleInstantiator().rainProtection, base.getRainProtection());
    }

    public override float getBaseMaintenanceCost(bool allowRecalculation)
    {
        // Adds a cost for every car: with a base of 10, train length 4, train count 2 and 1.0 per
        // car, the result is 18.
        return base.getBaseMaintenanceCost(allowRecalculation) + trainLength * trainCount * maintenanceCostPerCar;
    }

    public void setTrainCount(int trainCount)
    {
        // Unchanged values exit early, so no respawn happens and no event is raised.
        if (this.trainCount == trainCount)
        {
            return;
        }

        this.trainCount = trainCount;

        onSettingsChanged();

        // eventhandlers
        if (OnTrainCountChanged != null)
            OnTrainCountChanged();
    }

    public void setTrainLength(int trainLength)
    {
        // Clamped before the comparison: with limits 2 to 6, a request of 9 becomes 6, and if the
        // length is already 6 nothing happens.
        trainLength = Mathf.Clamp(trainLength, getVehicleInstantiator().minTrainLength, getVehicleInstantiator().maxTrainLength);

        if (this.trainLength == trainLength)
        {
            return;
        }

        this.trainLength = trainLength;

        onSettingsChanged();

        // eventhandlers
        if (OnTrainLengthChanged != null)
            OnTrainLengthChanged();
    }

    //-------------------------------------------------------------
    // Cleanup
    //-------------------------------------------------------------

    protected override void onKill()
    {
        base.onKill();
        // Vehicles are removed together with the ride.
        despawnVehicles();
    }
}
