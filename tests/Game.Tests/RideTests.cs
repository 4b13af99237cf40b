using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>
/// Rides built with their entrance and exit through the game's build commands, opened with the open command, and run
/// by the park's own step with frames.
/// </summary>
public class RideTests
{
    /// <summary>
    /// Gives the asset manager a ride's prefab with the blank entrance and exit.
    /// </summary>
    private static void register(SerializedMonoBehaviour ride)
    {
        AssetManager assets = ScriptableSingleton<AssetManager>.Instance;
        assets.registerObject(ride);
        assets.registerObject(gatePrefab<Entrance>("BlankEntrance"));
        assets.registerObject(gatePrefab<Exit>("BlankExit"));
    }

    /// <summary>
    /// Ends the park, then takes back the prefabs register gave and destroys them with the ride's other assets.
    /// </summary>
    private static void cleanup(Park park, SerializedMonoBehaviour ride, params Component[] rideAssets)
    {
        PathTests.cleanup(park);
        AssetManager assets = ScriptableSingleton<AssetManager>.Instance;
        List<Component> prefabs = new List<Component>(rideAssets) { ride, assets.getPrefab("BlankEntrance"), assets.getPrefab("BlankExit") };
        foreach (Component prefab in prefabs)
        {
            if (prefab is SerializedMonoBehaviour serialized)
            {
                assets.unregisterObject(serialized);
            }
            Object.DestroyImmediate(prefab.gameObject);
        }
    }

    /// <summary>
    /// A blank flat ride of three by three tiles with its main axis, registered under its name.
    /// </summary>
    private static T flatRidePrefab<T>(string name, System.Action<T, Transform> setMainAxis) where T : FlatRide
    {
        GameObject ridePrefab = new GameObject(name);
        ridePrefab.SetActive(false);
        T ride = ridePrefab.AddComponent<T>();
        Transform axis = new GameObject("Axis", typeof(AttractionTransform)).transform;
        axis.parent = ridePrefab.transform;
        setMainAxis(ride, axis);
        ride.xSize = ride.zSize = 3;
        ridePrefab.SetActive(true);
        register(ride);
        return ride;
    }

    /// <summary>
    /// Lays a path past the flat ride's entrance and exit, builds it there with them and opens it.
    /// </summary>
    private static T buildAndOpen<T>(Park park, string name) where T : FlatRide
    {
        CommandController.Instance.addCommand(new PathBuildCommand("Path", new Vector3(2.5f, 0f, 3.5f), new Vector3(8.5f, 0f, 3.5f), new Color[0], null, false, false, false));
        // Built as a replay builds it, without opening the ride's window, whose UI is not written.
        CommandController.Instance.addCommand(new FlatRideBuildCommand(name, new Vector3(5.5f, 0f, 6.5f), Vector3.forward) { isReplayCommand = true });
        StandIn.EngineLoop.Run(1);
        T built = (T)park.getAttractions()[0];
        CommandController.Instance.addCommand(new FlatRideEntranceExitBuildCommand(built, "BlankEntrance", new Vector3(4.5f, 0f, 4.5f), Vector3.back));
        CommandController.Instance.addCommand(new FlatRideEntranceExitBuildCommand(built, "BlankExit", new Vector3(6.5f, 0f, 4.5f), Vector3.back));
        StandIn.EngineLoop.Run(1);
        CommandController.Instance.addCommand(new AttractionChangeStateCommand(built, Attraction.State.OPENED));
        StandIn.EngineLoop.Run(1);
        Assert.True(built.isOpened());
        return built;
    }

    /// <summary>
    /// A ride's entrance or exit with its gate, booth and fence.
    /// </summary>
    private static T gatePrefab<T>(string name) where T : EntranceExit
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        T block = go.AddComponent<T>();
        GameObject gate = new GameObject("Gate", typeof(Animator), typeof(AttractionGate));
        gate.transform.parent = go.transform;
        block.gateGO = gate.GetComponent<AttractionGate>();
        GameObject fence = new GameObject("Fence");
        fence.transform.parent = go.transform;
        if (block is Entrance entrance)
        {
            entrance.fenceGO = fence;
            entrance.boothGO = new GameObject("Booth").AddComponent<RideEntranceBooth>();
            entrance.boothGO.transform.parent = go.transform;
            entrance.boothGO.rideOperatorMarker = entrance.boothGO.transform;
        }
        else
        {
            (block as Exit).fenceGO = fence;
        }
        go.SetActive(true);
        return block;
    }

    [Fact]
    public void StaffKeepToThePathBesideAnOpenedFlatRideAndDoTheirWork()
    {
        Park park = StaffWorkTests.makePark();
        AssetManager assets = ScriptableSingleton<AssetManager>.Instance;
        Gravitron ride = flatRidePrefab<Gravitron>("BlankFlatRide", (prefab, axis) => prefab.mainAxis = axis);
        // The mechanic's tool, taken in hand for the work.
        Item wrench = assets.wrenchGO;
        assets.wrenchGO = new GameObject("Wrench", typeof(ToolItem)).GetComponent<ToolItem>();
        try
        {
            FlatRide built = buildAndOpen<FlatRide>(park, "BlankFlatRide");
            Janitor janitor = StaffWorkTests.hire<Janitor>(park, Prefabs.Janitor, new Vector3(2.5f, 0f, 3.5f));
            Mechanic mechanic = StaffWorkTests.hire<Mechanic>(park, Prefabs.Mechanic, new Vector3(8.5f, 0f, 3.5f));
            // Wandering, they pass the ride's entrance and exit but keep to the path.
            for (int frame = 0; frame < 60 * 30; frame++)
            {
                StandIn.EngineLoop.Run(1);
                Assert.IsAssignableFrom<Path>(janitor.currentBlock);
                Assert.IsAssignableFrom<Path>(mechanic.currentBlock);
            }
            Trash trash = new GameObject("Trash", typeof(Trash)).GetComponent<Trash>();
            trash.Initialize();
            trash.drop(new Vector3(5.7f, 0f, 3.8f));
            Path path = (Path)park.blockData.getBlock(new Vector3(5.5f, 0f, 3.5f));
            CommandController.Instance.addCommand(new AttractionMaintainCommand(built));
            StandIn.EngineLoop.Run(1);
            Assert.NotNull(built.getMaintainAttractionJob());

            for (int frame = 0; frame < 60 * 600 && (path.isDirty() || built.getMaintainAttractionJob() != null); frame++)
            {
                StandIn.EngineLoop.Run(1);
            }

            // The janitor swept the litter, and the mechanic walked in through the exit's gate to its repair box and
            // inspected the ride.
            Assert.Equal(1, janitor.footpathsSwept);
            Assert.Null(built.getMaintainAttractionJob());
            Assert.Equal(1, mechanic.ridesMaintained);
        }
        finally
        {
            cleanup(park, ride, assets.wrenchGO);
            assets.wrenchGO = wrench;
        }
    }

    [Fact]
    public void OpenedSwingingShipSwingsNoHigherThanItsTargetSpeedCarriesIt()
    {
        Park park = StaffWorkTests.makePark();
        SwingingShip ride = flatRidePrefab<SwingingShip>("BlankSwingingShip", (prefab, axis) => prefab.mainAxis = axis);
        try
        {
            SwingingShip built = buildAndOpen<SwingingShip>(park, "BlankSwingingShip");
            // One empty cycle, from its start until it has settled, with the ship's highest swing.
            float highest = 0f;
            bool started = false;
            for (int frame = 0; frame < 60 * 600 && !(started && !built.rideCycleIsRunning); frame++)
            {
                StandIn.EngineLoop.Run(1);
                started |= built.rideCycleIsRunning;
                highest = Mathf.Max(highest, Quaternion.Angle(Quaternion.identity, built.mainAxis.localRotation));
            }
            // The ship is pumped until it passes the bottom at its target speed, 0.7 a second on its 13.5 long
            // pendulum, which carries it up to about 48.5 degrees; the pump near the bottom tops that up a little.
            float target = Mathf.Acos(1f - 0.7f * 0.7f * 13.5f / (2f * Global.GRAVITY)) * Mathf.Rad2Deg;
            Assert.True(started);
            Assert.InRange(highest, target - 2f, target + 2f);
        }
        finally
        {
            cleanup(park, ride);
        }
    }

    [Fact]
    public void FlatRidePrefabUnregisteredAndRegisteredAgainIsBuiltByItsName()
    {
        Park park = StaffWorkTests.makePark();
        AssetManager assets = ScriptableSingleton<AssetManager>.Instance;
        Gravitron ride = flatRidePrefab<Gravitron>("BlankFlatRide", (prefab, axis) => prefab.mainAxis = axis);
        try
        {
            // Taken back and given again, as an asset pack does when it is turned off and on.
            assets.unregisterObject(ride);
            assets.registerObject(ride);
            Assert.Same(ride, assets.getPrefab("BlankFlatRide"));
            Assert.Single(assets.getUncategorizedAttractions(), ride);
            CommandController.Instance.addCommand(new FlatRideBuildCommand("BlankFlatRide", new Vector3(5.5f, 0f, 6.5f), Vector3.forward) { isReplayCommand = true });
            StandIn.EngineLoop.Run(1);
            Assert.IsType<Gravitron>(Assert.Single(park.getAttractions()));
        }
        finally
        {
            cleanup(park, ride);
        }
    }

    [Fact]
    public void GuestCalledAwayFromWatchingARideStopsLookingAround()
    {
        Park park = StaffWorkTests.makePark();
        Gravitron ride = flatRidePrefab<Gravitron>("BlankFlatRide", (prefab, axis) => prefab.mainAxis = axis);
        try
        {
            FlatRide built = buildAndOpen<FlatRide>(park, "BlankFlatRide");
            Guest guest = park.spawnGuest();
            guest.teleportToPosition(new Vector3(5.5f, 0f, 3.5f));
            guest.animator = guest.gameObject.AddComponent<Animator>();
            WatchAttractionBehaviour watch = guest.getBehaviour<WatchAttractionBehaviour>();
            watch.attraction = built;
            watch.watchedPosition = built.transform.position;
            guest.changeBehaviour(watch);
            // Once in place the guest's head turns to the ride; a few frames on, the guest is called away.
            for (int frame = 0; frame < 60 * 10 && guest.animator.GetLayerWeight(Person.animationHeadLayerIndex) == 0f; frame++)
            {
                StandIn.EngineLoop.Run(1);
            }
            Assert.True(guest.animator.GetLayerWeight(Person.animationHeadLayerIndex) > 0f);
            StandIn.EngineLoop.Run(10);
            guest.changeToRoamingBehaviour();
            StandIn.EngineLoop.Run(60 * 10);
            Assert.Equal(0f, guest.animator.GetLayerWeight(Person.animationHeadLayerIndex));
            Assert.Equal(0f, guest.animator.GetFloat(Person.animationParamHeadVertical));
        }
        finally
        {
            cleanup(park, ride);
        }
    }

    [Fact]
    public void CoastersTrainRunsRoundTheClosedCircuitOnceOpened()
    {
        Park park = StaffWorkTests.makePark();
        AssetManager assets = ScriptableSingleton<AssetManager>.Instance;
        GameObject ridePrefab = new GameObject("BlankCoaster");
        ridePrefab.SetActive(false);
        Coaster ride = ridePrefab.AddComponent<Coaster>();
        ride.meshGenerator = ScriptableObject.CreateInstance<SteelCoasterMeshGenerator>();
        ride.meshGenerator.tunnelMeshGenerator = ScriptableObject.CreateInstance<TunnelMeshGenerator>();
        ride.meshGenerator.stationPlatformGO = new GameObject("StationPlatform", typeof(StationPlatform)).GetComponent<StationPlatform>();
        ride.carTypes = new[] { ScriptableObject.CreateInstance<CoasterCarInstantiator>() };
        // A car half a unit long between its axles, with its mesh.
        GameObject car = new GameObject("Car", typeof(MeshFilter), typeof(MeshRenderer));
        car.SetActive(false);
        Transform backAxis = new GameObject("backAxis").transform;
        backAxis.parent = car.transform;
        backAxis.localPosition = new Vector3(0f, 0f, -0.5f);
        ride.carTypes[0].vehicleGO = car.AddComponent<Car>();
        car.SetActive(true);
        ride.trainGO = new GameObject("Train", typeof(Train)).GetComponent<Train>();
        ridePrefab.SetActive(true);
        register(ride);
        try
        {
            CommandController.Instance.addCommand(new TrackedRideBuildCommand("BlankCoaster", new Vector3(3f, 0f, 3f), Quaternion.identity) { isReplayCommand = true });
            StandIn.EngineLoop.Run(1);
            TrackedRide built = (TrackedRide)park.getAttractions()[0];
            TrackedRideBuildSegmentCommand.TrackSettings station = new TrackedRideBuildSegmentCommand.TrackSettings { segmentType = Prefabs.Station, size = 1 };
            TrackedRideBuildSegmentCommand.TrackSettings curve = new TrackedRideBuildSegmentCommand.TrackSettings { segmentType = Prefabs.RightCurve, curveAngle = 90f, size = 1 };
            TrackedRideBuildSegmentCommand.TrackSettings straight = new TrackedRideBuildSegmentCommand.TrackSettings { segmentType = Prefabs.Straight, size = 1 };
            // No special segment, as the track builder leaves it.
            station.trackSpecialSegmentSettings.clear();
            curve.trackSpecialSegmentSettings.clear();
            straight.trackSpecialSegmentSettings.clear();
            // A two tile station along z 3.5, then a loop turning right back into it.
            foreach (TrackedRideBuildSegmentCommand.TrackSettings segment in new[] { station, curve, curve, straight, straight, curve, curve })
            {
                CommandController.Instance.addCommand(new TrackedRideBuildSegmentCommand(built, built.Track.trackSegments.Count - 1, segment));
            }
            Assert.True(built.Track.isClosedTrack);
            CommandController.Instance.addCommand(new PathBuildCommand("Path", new Vector3(2.5f, 0f, 5.5f), new Vector3(6.5f, 0f, 5.5f), new Color[0], null, false, false, false));
            CommandController.Instance.addCommand(new TrackedRideEntranceExitBuildCommand(built, "BlankEntrance", new Vector3(3.5f, 0f, 4.5f), Vector3.forward));
            CommandController.Instance.addCommand(new TrackedRideEntranceExitBuildCommand(built, "BlankExit", new Vector3(4.5f, 0f, 4.5f), Vector3.forward));
            StandIn.EngineLoop.Run(1);
            CommandController.Instance.addCommand(new AttractionChangeStateCommand(built, Attraction.State.OPENED));
            StandIn.EngineLoop.Run(1);
            Assert.True(built.isOpened());
            // The first train, set at the station's front, leaves it and comes round through every segment back into
            // the station's first.
            Train train = built.Track.trains[0];
            HashSet<int> segments = new HashSet<int>();

            for (int frame = 0; frame < 60 * 600 && segments.Count < built.Track.trackSegments.Count; frame++)
            {
                StandIn.EngineLoop.Run(1);
                segments.Add((int)train.currentTrackPosition);
            }

            Assert.Equal(built.Track.trackSegments.Count, segments.Count);
        }
        finally
        {
            cleanup(park, ride, ride.trainGO, ride.carTypes[0].vehicleGO, ride.meshGenerator.stationPlatformGO);
        }
    }

    [Fact]
    public void BoatSpawnsOnTheOpenedBoatRide()
    {
        Park park = StaffWorkTests.makePark();
        AssetManager assets = ScriptableSingleton<AssetManager>.Instance;
        GameObject ridePrefab = new GameObject("BlankBoatRide");
        ridePrefab.SetActive(false);
        BoatRide ride = ridePrefab.AddComponent<BoatRide>();
        ride.boatRidePlatformGO = new GameObject("BoatRidePlatform", typeof(BoatRidePlatform)).GetComponent<BoatRidePlatform>();
        ride.boatRidePlatformGO.supportPillarGO = new GameObject("SupportPillar", typeof(SupportPillar));
        ride.boatRidePlatformGO.handrailGO = new GameObject("Handrail");
        ride.boatRidePlatformGO.supportPillarGO.transform.parent = ride.boatRidePlatformGO.handrailGO.transform.parent = ride.boatRidePlatformGO.transform;
        ride.carTypes = new[] { ScriptableObject.CreateInstance<CoasterCarInstantiator>() };
        // A boat a unit long, so one fits the one tile station.
        ride.carTypes[0].vehicleGO = new GameObject("Boat", typeof(MeshFilter), typeof(MeshRenderer), typeof(Animator), typeof(Boat)).GetComponent<Boat>();
        ride.carTypes[0].vehicleGO.offsetFront = ride.carTypes[0].vehicleGO.offsetBack = 0.5f;
        ridePrefab.SetActive(true);
        register(ride);
        // Entrance, exit and their paths stand on the water on platforms with support pillars.
        GameObject pillar = assets.platformTileMapper.supportPillarGO;
        assets.platformTileMapper.supportPillarGO = ride.boatRidePlatformGO.supportPillarGO;
        PathStyle pathStyle = assets.pathStyles.getPathStyle("Blank");
        PathTileMapper pathPlatforms = pathStyle.platformTileMapper;
        pathStyle.platformTileMapper = assets.platformTileMapper;
        try
        {
            // The water's colliders lie on the layer a boat ride collects its navigation mesh from.
            park.waterChunkGO.gameObject.layer = 12;
            // A lake of 8 by 8 tiles, a unit deep.
            CommandController.Instance.addCommand(new TerrainFlattenCommand(0, 0, 11, 11, 1f, 1f, false));
            CommandController.Instance.addCommand(new TerrainFlattenCommand(2, 2, 9, 9, 0f, 1f, false));
            CommandController.Instance.addCommand(new WaterFloodCommand(new Vector3(5.5f, 0.5f, 5.5f), 0, Color.blue));
            StandIn.EngineLoop.Run(1);
            float water = park.getTerrain(5, 5).WaterHeight;
            CommandController.Instance.addCommand(new BoatRideBuildCommand("BlankBoatRide", new Vector3(5.5f, water, 4.5f), Vector3.forward) { isReplayCommand = true });
            StandIn.EngineLoop.Run(1);
            BoatRide built = (BoatRide)park.getAttractions()[0];
            CommandController.Instance.addCommand(new PathBuildCommand("Path", new Vector3(3.5f, water, 4.5f), new Vector3(3.5f, water, 4.5f), new Color[0], null, false, false, false));
            CommandController.Instance.addCommand(new PathBuildCommand("Path", new Vector3(7.5f, water, 4.5f), new Vector3(7.5f, water, 4.5f), new Color[0], null, false, false, false));
            CommandController.Instance.addCommand(new BoatRideEntranceExitBuildCommand(built, "BlankEntrance", new Vector3(4.5f, water, 4.5f), Vector3.left));
            CommandController.Instance.addCommand(new BoatRideEntranceExitBuildCommand(built, "BlankExit", new Vector3(6.5f, water, 4.5f), Vector3.right));
            StandIn.EngineLoop.Run(1);
            CommandController.Instance.addCommand(new AttractionChangeStateCommand(built, Attraction.State.OPENED));
            // Opening built the navigation mesh from the water; the station's boat comes out on the park's next tick.
            Assert.True(built.isOpened());
            Assert.NotNull(built.navMesh);
            for (int frame = 0; frame < 60 && built.boats.Count == 0; frame++)
            {
                StandIn.EngineLoop.Run(1);
            }
            Boat boat = Assert.Single(built.boats);
            Assert.Equal(built.transform, boat.transform.parent);
        }
        finally
        {
            cleanup(park, ride, ride.boatRidePlatformGO, ride.carTypes[0].vehicleGO);
            assets.platformTileMapper.supportPillarGO = pillar;
            pathStyle.platformTileMapper = pathPlatforms;
        }
    }
}
