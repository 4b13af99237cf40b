using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;

/// <summary>
/// Betterer Tracks
/// </summary>
public class Track4 : SerializedMonoBehaviour, IStartEvent, IEventedObject, IUpdateEvent, IFixedUpdateEvent, IFixedStartEvent
{
   [Serialized, OnlySerializeInAttribute(SerializationContext.Context.Multiplayer)]
   private int physicsTickCount = 0;

   public List<TrackSegment4> trackSegments = new List<TrackSegment4>();
   public List<Train> trains = new List<Train>();

   private float currentTime;

   /// <summary>
   /// last time a physics tick was applied - used for Animation interpolation
   /// </summary>
   public float lastPhysicsTickTime { get; private set; } = -1;

   private bool __isClosedTrack;
   private bool __isClosedTrackDirty = false;
   private bool __trainSpawnLocationsDirty = false;
   private List<TrainSpawnLocation> __trainSpawnLocations = new List<TrainSpawnLocation>();
   private TrackedRide __trackedRide;

   #region Event Handling
   public delegate void OnAddTrackSegmentHandler(TrackSegment4 trackSegment);
   /// <summary>
    /// Invoked when a new track section is connected to the ride
    /// </summary>
   public event OnAddTrackSegmentHandler OnAddTrackSegment;

   public delegate void OnTrackSegmentAddedAndInitializedHandler(TrackSegment4 trackSegment);
   /// <summary>
   /// Invoked after a new track segment is connected and initialized
   /// </summary>
   public event OnTrackSegmentAddedAndInitializedHandler OnTrackSegmentAddedAndInitialized;

   public delegate void OnRemoveTrackSegmentHandler(TrackSegment4 trackSegment);
   /// <summary>
   /// Invoked when a track section is dismantled
   /// </summary>
   public event OnRemoveTrackSegmentHandler OnRemoveTrackSegment;
   #endregion

   public PooledLinkedListNode<IUpdateEvent> updateListNode { get; set; }
   public PooledLinkedListNode<IFixedUpdateEvent> fixedUpdateListNode { get; set; }

   /// <summary>
   /// Set while this track is subscribed to the visibility grid's update event, so removing many
   /// segments subscribes only once and onKill can unsubscribe.
   /// </summary>
   bool visibilityGridGlobalUpdateRegistered = false;

   public TrackedRide TrackedRide {
      get {
         return __trackedRide;
      }
      // Assigning the ride also parents this track under it at zero local offset, so every segment
      // later parented here moves with the ride. A null value throws here, because the transform
      // of the assigned ride is read.
      set {
         __trackedRide = value;
         
         transform.parent = __trackedRide.transform;
         transform.localPosition = Vector3.zero;
         transform.localRotation = Quaternion.identity;
      }
   }

   public bool isClosedTrack {
      get {
         return __isClosedTrack;
      }
   }

   /// <summary>
   /// Lazily rebuilt: the list is recomputed only on first read after a segment add or remove or a
   /// car type change, so callers must read through this property, not the backing field.
   /// </summary>
   public List<TrainSpawnLocation> TrainSpawnLocations {
        get {
            if(__trainSpawnLocationsDirty) {
                __trainSpawnLocations = findTrainSpawnLocations();
                __trainSpawnLocationsDirty = false;
            }
            return __trainSpawnLocations;
        }
   }

   /// <summary>
   /// A track with no owning ride is killed instead of initialized, so all later code may assume
   /// TrackedRide is set.
   /// </summary>
   public override void Initialize()
   {
      if(TrackedRide == null) {
         Debug.LogWarning("Track ("+ getDebugData() +") doesn't belong to any tracked ride! Killing.");
         Kill();
         return;
      }
      base.Initialize();
   }
   /// <summary>
   /// Tunnels are skipped for previews. The closed state is computed here, but
   /// recalculateIsClosedTrack does nothing unless the dirty flag was raised by an add, a remove or
   /// an old savegame.
   /// </summary>
   public void eventFixedStart()
   {
      if(!isPreview) {
         regenerateTunnels();
      }
     
      recalculateIsClosedTrack();
   }

   public void eventFixedUpdate()
   {
      // -1 marks "never ticked"; the first fixed update seeds it so the interpolation factor does
      // not start from a huge gap.
      if (lastPhysicsTickTime == -1)
      {
         setLastPhysicsTickTime(Time.time);
      }

      physicsTickCount++;
      // Physics runs only on every Nth fixed step. With an interval of 3, ticks 3, 6, 9 run and
      // the rest return, so deltaTime passed below is 3 * fixedDeltaTime to cover the skipped
      // steps.
      if(physicsTickCount % TrackedRide.physicsFixedUpdateTicksInterval != 0) {
         //avoid ticking every physics frame, to save some performance
         return;
      }

      setLastPhysicsTickTime( Time.time );

      //as this is done in a fixed update, we can use Time.fixedDeltaTime (TrackedRide.physicsFixedUpdateTicksInterval)
      applyTrainPhysics(Time.fixedDeltaTime * TrackedRide.physicsFixedUpdateTicksInterval);
   }

   public void setTime(float time)
   {
      this.currentTime=time;
   }

   public void setLastPhysicsTickTime(float time)
   {
      this.lastPhysicsTickTime=time;
   }

   /// <summary>
   /// T value for animation interpolation between last physics frame and current frame
   /// based on percentage of physics applied (percentage of recorded physicsticks between last and current frame)
   /// </summary>
   /// <returns></returns>
   public float getAnimationInterpolationFactor()
   {
      // Fraction of one physics interval that has passed since the last tick. For example, with
      // fixedDeltaTime 0.02, interval 3 and 0.03 s elapsed, this gives 0.03 / 0.06 = 0.5. It is
      // clamped so a late tick never extrapolates past 1.
      return Mathf.Clamp01(((currentTime - lastPhysicsTickTime) / (Time.fixedDeltaTime*TrackedRide.physicsFixedUpdateTicksInterval)));
   }

    public void eventUpdate() {
      // While paused the stored time is frozen, so the interpolation factor stays constant and
      // cars do not drift.
      if(Time.timeScale != 0) {
         setTime(Time.time);
      }
      for(var i=0; i<trains.Count; i++) {
         //important to reposition and rotate cars in world in an update method, 
         //because FixedUpdate and LateUpdate were locking the framerate to 30/60 and even limited it to some hundred fps in Unity 2018.3
         trains[i].repositionCarsInWorld();
      }
   }

   /// <summary>
   /// tick and apply physics for all trains
   /// </summary>
   private void applyTrainPhysics(float deltaTime)
   {
      //beforePhysicsUpdate
      for (int i = 0; i < trains.Count; i++)
      {
         // Three separate passes: every train finishes beforePhysicsUpdate before any train ticks,
         // and all ticks finish before any afterPhysicsUpdate, so each tick sees the same pre-step
         // state of the other trains.
         trains[i].beforePhysicsUpdate(deltaTime);
      }
      
      // anyhing that needs to be updated for ALL train related physics needs to be done before here
      //         for example, property which indicates which gap needs to be watched, or separate car positions, etc.

      for(int i=0;i<trains.Count;i++) {
         trains[i].tick(deltaTime);
      }
      
      for (int i = 0; i < trains.Count; i++)
      {
         trains[i].afterPhysicsUpdate(deltaTime);
      }
   }

   #region track segments

   /// <summary>
    /// Adds a new track section to the track.
    /// </summary>
    /// <param name="segment"></param>
    /// <param name="position"></param>
    public void addSegment(TrackSegment4 segment, int position)
   {
      // The neighbour is picked before inserting, from the old list. Inserting at index 0 wraps to
      // the last segment, so a new segment at the front is initiated from the track's tail.
      TrackSegment4 previousSegment=null;
      if(trackSegments.Count>0) {
         previousSegment=trackSegments[getPreviousSegmentIndex(position)];
      }

      // Indices from position onward shift by one, so the stored index of each segment must be
      // renumbered.
      trackSegments.Insert(position, segment);
      updateSegmentIndizes(position);

      foreach (var train in trains)
      {
         // Train and car positions are float track coordinates. Anything strictly past the insert
         // index moves up one segment, so it stays on the same piece of track. A position inside
         // the segment at the insert index itself is not shifted.
         if (train.currentTrackPosition > position)
         {
            train.currentTrackPosition++;
         }

         foreach (var car in train.cars)
         {
            if (car.previousTrackPosition > position)
            {
               car.previousTrackPosition++;
            }

            if (car.currentTrackPosition > position)
            {
               car.currentTrackPosition++;
            }
         }
      }

      //The track could have been changed from closed to open
      __isClosedTrackDirty = true;
      // Adding a piece can open or close the loop and change spawn zones, so both caches are
      // invalidated rather than recomputed per insert.
      __trainSpawnLocationsDirty = true;
      TrackedRide.maintenanceCostDirty = true;

      segment.setTrack(this);
      // Segments restored from a save arrive already initiated and keep their stored geometry.
      // Only freshly built ones are shaped from the previous segment and snapped to the one now
      // after them.
      if(!segment.isInitiated) {
         // prevent initialization on segments which are supposed to be initiated already
         segment.initiateFromPreviousSegment(previousSegment);
         // Read after the insert, so this is the segment that now follows the new one. With a
         // single segment it wraps to the new segment itself.
         var nextSegment=trackSegments[getNextSegmentIndex(position)];
         segment.autoSnap(nextSegment);
      }

      // Lengths must be known before the added callbacks and events fire, since spawn and distance
      // math read getLength.
      segment.calculateLengthAndNormals();
      
      segment.onAddedToTrack();

      //set parent to Track4 here, so we can reposition our Tracks Track over from a single position
      segment.transform.parent = this.transform;

      // Adding a block-enforcing piece only ever switches to block mode here. Switching back
      // happens in redetermineOperationMode when such a piece is removed.
      if(segment.enforcesBlockSectionedMode()) {
         this.TrackedRide.operationMode = TrackedRide.OperationMode.BLOCK_SECTIONED_MODE;
      }
      
      OnAddTrackSegment?.Invoke(segment);
   }

   /// <summary>
    /// Removes the track section at the given index from the track
    /// </summary>
    /// <param name="position"></param>
    public void removeSegment(int position)
   {
      var trackSegment=trackSegments[position];
      // Mirror of addSegment: positions strictly past the removed index move down one. Cars that
      // were on the removed segment keep their index, which now names the following segment.
      trackSegments.RemoveAt(position);
      updateSegmentIndizes(position);

      foreach (var train in trains)
      {
         if (train.currentTrackPosition > position)
         {
            train.currentTrackPosition--;
         }

         foreach (var car in train.cars)
         {
            if (car.previousTrackPosition > position)
            {
               car.previousTrackPosition--;
            }

            if (car.currentTrackPosition > position)
            {
               car.currentTrackPosition--;
            }
         }
      }

      //The track could have been changed from open to closed
      __isClosedTrackDirty = true;
      __trainSpawnLocationsDirty = true;
      TrackedRide.maintenanceCostDirty = true;
      TrackedRide.statsAreOutdated = true;

      trackSegment.onRemovedFromTrack();
      //reconsider the current Operation Mode
      if(trackSegment.isBlockSegment()) {
         // Only removing a block segment can lift block mode, so the full rescan runs only then.
         redetermineOperationMode();
      }

      OnRemoveTrackSegment?.Invoke(trackSegment);

      // Deco score is recomputed once, on the next visibility grid update, however many segments
      // were removed before it. The handler unsubscribes itself.
      if(!visibilityGridGlobalUpdateRegistered) {
         visibilityGridGlobalUpdateRegistered = true;
         GameController.Instance.park.visibilityGrid.OnVisibilityGridUpdated += onVisibilityGridUpdated;
      }
   }

   /// <summary>
   /// recalculates decoration score on all track segments
   /// </summary>
   void onVisibilityGridUpdated()
   {
      // One-shot handler: it unsubscribes first and clears the flag, so the next segment removal
      // can register again.
      GameController.Instance.park.visibilityGrid.OnVisibilityGridUpdated -= onVisibilityGridUpdated;
      visibilityGridGlobalUpdateRegistered = false;
      TrackedRide.updateDecoScoreOnAllSegments();
      Debug.Log("Triggered deco score update - caused by segment remove");
   }

   public void triggerOnTrackSegmentAddedAndInitialized(TrackSegment4 trackSegment)
   {
      OnTrackSegmentAddedAndInitialized?.Invoke(trackSegment);
   }

   private void updateSegmentIndizes(int fromIndex)
   {
      for (int i = fromIndex; i < trackSegments.Count; i++)
      {
         trackSegments[i].index = i;
      }
   }

   /// <summary>
   /// Defaults to continuous mode and switches to block mode as soon as any segment enforces it.
   /// </summary>
   private void redetermineOperationMode() {
      TrackedRide.operationMode = TrackedRide.OperationMode.CONTINUOUS_CIRCUIT_MODE;
      for(var i=0;i<trackSegments.Count; i++){
         if(trackSegments[i].enforcesBlockSectionedMode()) {
            TrackedRide.operationMode = TrackedRide.OperationMode.BLOCK_SECTIONED_MODE;
            break;
         }
      }
   }

   /// <summary>
   /// Wraps to the last segment for index 0. With an empty list the modulo divides by zero, so
   /// callers need at least one segment.
   /// </summary>
   public int getPreviousSegmentIndex(int currentIndex)
   {
      var index = currentIndex - 1;
      if (index < 0)
      {
         index = trackSegments.Count - 1;
      }

      return index % trackSegments.Count;
   }

   /// <summary>
   /// Wraps the last index to 0. It also assumes a non-empty list.
   /// </summary>
   public int getNextSegmentIndex(int currentIndex)
   {
      return (currentIndex + 1) % trackSegments.Count;
   }
   #endregion

   #region Train spawn location handling

   /// <summary>
   /// Car type changes train length, which changes the max-train-length limits stored in spawn
   /// locations.
   /// </summary>
   public void onCarTypeChanged() {
       __trainSpawnLocationsDirty = true;
    }

   #endregion

   public void resetResettableTrackSegments()
    {
        for (int i = 0; i < trackSegments.Count; ++i)
        {
            if (trackSegments[i] is IResettableTrackSegment resettableTrackSegment)
            {
                resettableTrackSegment.resetToInitialState();
            }
        }
    }

   #region Station handling

   /// <summary>
   /// Rebuilds the mapping of station blocks to controllers. Each station block keeps the
   /// controller already held by its lowest-index station, when one exists, so controller settings
   /// survive track edits. Controllers no longer used by any block are cleaned up at the end.
   /// </summary>
   public void assignStationControllers() {
      //Clean track for station controllers and assign TrackedRide.StationController instances to Stations
      var trainSpawnLocations = TrainSpawnLocations; // make sure this is actually up to date
      //create a copy of all station controllers on track, 
      //in case we need to delete some stuff from it because the track changed
      var existingStationControllers = new List<StationController>(TrackedRide.getStationControllers());

      TrackedRide.clearStationControllers();

      foreach(var trainSpawnLocation in trainSpawnLocations) {
         if(!trainSpawnLocation.isStation) {
            continue;
         }

         var blockStart   = trainSpawnLocation.getBlockStartIndex();
         // Block length in segments counts wrap-around. For example, on 10 segments, start 8 and
         // end 1 give 1 - 8 = -7, plus 10 = 3, plus 1 = 4 segments (8, 9, 0, 1).
         var blockLength  = trainSpawnLocation.getBlockEndIndex()-trainSpawnLocation.getBlockStartIndex(); //including the yet-to-find station segment at the end
         if (blockLength < 0){ 
            blockLength += trackSegments.Count;
         }
         ++blockLength; // including yet-to-find station segment at the end of the block

         // loop thru (block) track, search for lowest index stationController
         blockStart = trainSpawnLocation.getBlockStartIndex();
         TrackedRideStationController trackStationController=null;
         // Walks the block with wrap-around and keeps the first controller found, so the station
         // nearest the block start decides which existing controller is reused.
         for (int i=0; i < blockLength; ++i) {
            var station = trackSegments[blockStart] as Station;
            if (station == null) {
               Debug.LogError("Segment #" + blockStart + " is supposed to be a station, there's something wrong here!");
            }
            // If the cast above failed, station is null and this line throws after the error is
            // logged.
            if (station.stationController != null && station.stationController != null){
               trackStationController = station.stationController;
               break;
            }
            blockStart = getNextSegmentIndex(blockStart);
         }

         // clear station controller from all Stations on the block, or get new station controller
         if (trackStationController == null) {
            trackStationController=(TrackedRideStationController)TrackedRide.getNewStationControllerInstance();
         }
         else {
            // remove station controller from our existing station controllers list...
            existingStationControllers.Remove(trackStationController);
            // ...and all affected Stations
            foreach(var segment in trackSegments) {
               Station station = segment as Station;
               if(station==null) continue;
               if(station.stationController == trackStationController){
                  station.stationController=null;
               }
            }
         }
         
         // assign stationController to all Stations on block
         blockStart = trainSpawnLocation.getBlockStartIndex();
         TrackedRide.addStationController(trackStationController);
         // Entrance and exit are cleared here and reassigned for all controllers together by
         // assignEntrancesAndExistsToStationControllers at the end.
         trackStationController.setEntrance(null);
         trackStationController.setExit(null);
         trackStationController.setStationStartSegment(trackSegments[blockStart] as Station);
         trackStationController.setStationEndSegment(trackSegments[trainSpawnLocation.getBlockEndIndex()] as Station);

         for (int i=0; i < blockLength; ++i) {
            var station = trackSegments[blockStart] as Station;
            if (station == null) {
               Debug.LogError("Segment #" + blockStart + " is supposed to be a station, there's something wrong here!");
            }
            station.stationController = trackStationController;
            blockStart = getNextSegmentIndex(blockStart);
         }
      }

      // Anything left in this list was not claimed by any station block. It is cleaned up and
      // unlinked from every station it was synchronized with. The list copy lets
      // removeSynchronizedStation change the original while it is being looped over.
      foreach (var stationController in existingStationControllers) {
         stationController.cleanup();
         var synchronizedStations = new List<StationController>(stationController.getSynchronizedStations());
         foreach(var synchroStation in synchronizedStations) {
            synchroStation.removeSynchronizedStation(stationController);
         }
      }
      TrackedRide.assignEntrancesAndExistsToStationControllers();
      return;
   }
   #endregion

   /// <summary>
   /// Returns the start t for a train. Spawn locations are walked in reverse list order, and each
   /// train is placed one full train length behind the previous one, counting back from a
   /// location's block end. Trains sharing a lane slot are spaced together: with 2 lanes, trains 0
   /// and 1 both get slot 0, and trains 2 and 3 get slot 1.
   /// </summary>
   private float getTrainStartingPosition(int trainNumber, out bool reversed)
   {
       // A copy, because it is reversed below and the cached list must keep its order.
       List<TrainSpawnLocation> trainSpawnLocations = new List<TrainSpawnLocation>(TrainSpawnLocations);
       // With no spawn locations every train starts at t = 0, not reversed.
       if(trainSpawnLocations.Count <= 0) {
          reversed = false;
          return 0;
       }
       
          // starting position of the first train has to be one track distance on the right of the initial test train daemon
       var idForLaneMath = trainNumber;
       if(TrackedRide.laneOffsets != null && TrackedRide.laneOffsets.Length > 0) {
          idForLaneMath = idForLaneMath/TrackedRide.laneOffsets.Length;
       }
       var nextTrainPosOnTrack = calculateTrainLengthInUnits(TrackedRide.trainLength);

       //Get starting position for requested train in the block sensor section
       trainSpawnLocations.Reverse();
       var enumerator = trainSpawnLocations.GetEnumerator();
       enumerator.MoveNext();
       float trainSpawnLocationLength = enumerator.Current.getLength();
       float currentTrainSpawnLocationEndT = enumerator.Current.getBlockEndT();
       bool spawnReversed = false;
       float startingPosition = currentTrainSpawnLocationEndT;
       int trainCount = -1;

       // When a track-length percentage is set, trains are always placed, even when the location
       // runs out of room, and the loop never moves to another location. Trains are simply stacked
       // backwards along the track from the first location.
       bool enforceTrackLengthPercentage = TrackedRide.trackLengthPercentageUsedForTrainSpawns > 0;
       do {
          trainSpawnLocationLength -= nextTrainPosOnTrack;
          
          // trainCount starts at -1, so the first train that fits becomes slot 0 and the loop ends
          // once slot idForLaneMath is reached.
          if(trainSpawnLocationLength >= 0 || enforceTrackLengthPercentage) {
             // train fits in this segment - make this the new starting segment
             startingPosition = currentTrainSpawnLocationEndT;
             trainCount++;
             
             //one train is already placed there (TrainStartSegment.onPlacedTrain) therefore
             //position only train length to the left
             currentTrainSpawnLocationEndT = getTForDistance(currentTrainSpawnLocationEndT, -nextTrainPosOnTrack);
             spawnReversed = enumerator.Current.spawnReversed;
          }

          if (!enforceTrackLengthPercentage)
          {
             // Station locations keep taking trains until they run out of room. Any other location
             // holds at most one train before moving on. When the locations run out, the loop ends
             // with the last placed position.
             if (!enumerator.Current.isStation || trainSpawnLocationLength < 0)
             {
                //Train does not fit completly into this spawn range - get next train spawn range to the right
                if (!enumerator.MoveNext()) break;
                trainSpawnLocationLength = enumerator.Current.getLength();
                currentTrainSpawnLocationEndT = enumerator.Current.getBlockEndT();
             }
          }
       } while (trainCount < idForLaneMath);
       
       // getTForDistance already wraps its result, so this only applies when a block end t itself
       // is negative.
       if(startingPosition < 0) {
          startingPosition += trackSegments.Count;
       }

       enumerator.Dispose();

       reversed = spawnReversed;
       
       return startingPosition;
   }

   public void setTrainToStartingPosition(Train train)
   {
      if(TrackedRide.laneOffsets != null && TrackedRide.laneOffsets.Length > 0) {
         // Lanes are numbered from 1, cycling through the lane offsets by train number. Lane 0 is
         // the default used by the lane parameters below.
         train.lane = train.trainNumber%TrackedRide.laneOffsets.Length + 1;
      }
      
      // starting position of the first train has to be one track distance on the right of the initial train spawn daemon
      bool startReversed;
      train.resetAtPosition(getTrainStartingPosition(train.trainNumber, out startReversed));
      // reverse() toggles, so it is called only when the current direction differs from the one
      // the spawn location wants.
      if (startReversed != train.isReversed) train.reverse();
   }

   /// <summary>
   /// Sum of the car lengths, where each car is its back axle distance plus front and back offsets.
   /// Each car is fetched by its index in a train of the given length, so different end and middle
   /// cars are counted. This assumes every vehicle has a child named "backAxis" and is a Car.
   /// </summary>
   public float calculateTrainLengthInUnits(int trainLengthInCars)
   {
      float length = 0;
      CoasterCarInstantiator vehicleInstantiator = TrackedRide.getVehicleInstantiator();
      for (int i = 0; i < trainLengthInCars; i++)
      {
         Car trainCar = vehicleInstantiator.getVehicleGO(i, trainLengthInCars) as Car;
         var trainCarLength = Mathf.Abs(trainCar.transform.Find("backAxis").localPosition.z) + trainCar.offsetBack +
                              trainCar.offsetFront;
         length += trainCarLength;
      }

      return length;
   }

   public int calculateMaxTrainLength() {
      CoasterCarInstantiator vehicleInstantiator = TrackedRide.getVehicleInstantiator();
      // When the vehicle allows at most one car, that limit is returned as is, with no spawn space
      // check.
      if(vehicleInstantiator.maxTrainLength <= 1) {
         return TrackedRide.getVehicleInstantiator().maxTrainLength;
      }

      List<TrainSpawnLocation> trainSpawnLocations = TrainSpawnLocations;
      float minSpawnLocationLength = float.MaxValue;
      foreach(var trainSpawnLocation in trainSpawnLocations) {
         minSpawnLocationLength = Mathf.Min(minSpawnLocationLength, trainSpawnLocation.getMaxTrainLength());
      }
      int trainLength = 1;
      // Grows the train one car at a time while the next size still fits in the tightest spawn
      // location, then clamps up to the vehicle's minimum. The minimum wins even if it does not
      // fit. With no spawn locations the limit stays float.MaxValue, so the vehicle maximum is
      // reached.
      for(;
         trainLength < vehicleInstantiator.maxTrainLength && calculateTrainLengthInUnits(trainLength+1) < minSpawnLocationLength; 
         trainLength++);

      return Mathf.Max(trainLength, vehicleInstantiator.minTrainLength);
   }
   

   /// <summary>
   /// calculates the maximum number of trains which may be spawned on this coaster
   /// </summary>
   /// <returns></returns>
   public int calculateMaxTrainCount()
   {
      // An open track that supports shuttle mode, and a multi-lap non-race ride, each allow only
      // one train.
      if (!isClosedTrack && TrackedRide.canRunInShuttleMode)
      {
         return 1;
      }

      if (TrackedRide.laps > 1 && !TrackedRide.isRace)
      {
         return 1;
      }

      List<TrainSpawnLocation> trainSpawnLocations = TrainSpawnLocations;
      float nextTrainPosOnTrack = calculateTrainLengthInUnits(TrackedRide.trainLength);

      int numTrains = 0;
      if (TrackedRide.operationMode == TrackedRide.OperationMode.BLOCK_SECTIONED_MODE)
      {
         foreach (TrainSpawnLocation trainSpawnLocation in trainSpawnLocations)
         {
            if (trainSpawnLocation.getLength() >= nextTrainPosOnTrack)
            {
               numTrains++;
            }
         }

         // In block mode one block must always stay free, so the count is capped at number of
         // locations minus one, and never goes below 1. For example, 4 locations that all fit give
         // min(4, 3) = 3 trains.
         numTrains = Mathf.Max(1, Mathf.Min(numTrains, trainSpawnLocations.Count - 1));
      }
      else
      {
         foreach (TrainSpawnLocation trainSpawnLocation in trainSpawnLocations)
         {
            if (trainSpawnLocation.isStation)
            {
               // Stations can hold several trains back to back, e.g. a 25-unit station with
               // 10-unit trains takes 2. Other locations take at most one.
               numTrains += Mathf.FloorToInt(trainSpawnLocation.getLength() / nextTrainPosOnTrack);
            }
            else if (trainSpawnLocation.getLength() >= nextTrainPosOnTrack)
            {
               numTrains++;
            }
         }

         if (TrackedRide.trackLengthPercentageUsedForTrainSpawns > 0)
         {
            // The percentage mode can raise the count to as many trains as fit in that share of
            // the total length. For example, 200 units at 0.5 with 10-unit trains gives 10.
            numTrains = Mathf.Max(numTrains, Mathf.FloorToInt(this.calculateLength() * TrackedRide.trackLengthPercentageUsedForTrainSpawns / nextTrainPosOnTrack));
         }
      }

      return Mathf.Max(1, numTrains);
   }

   /// <summary>
   /// calculates the total length of the track in world units
   /// </summary>
   /// <returns></returns>
   public float calculateLength()
   {
      float length = 0;
      foreach (var trackSegment in trackSegments)
      {
         // Uses lane 0 lengths only.
         length = length + trackSegment.getLength(0);
      }

      return length;
   }

   /// <summary>
   /// Builds the spawn locations by one pass around the track, starting just after the rightmost
   /// end of a spawn run. This way no run is split at index 0. Spawn locations end where spawn
   /// segments stop, where station and non-station segments meet, or where the track is broken.
   /// </summary>
   private List<TrainSpawnLocation> findTrainSpawnLocations()
   {
      // Spawn locations read isConnectedToNextSegment, so connection flags must be current first.
      recalculateIsClosedTrack();
      List<TrainSpawnLocation> trainSpawnLocations = new List<TrainSpawnLocation>();
      if(trackSegments.Count <= 0) {
         return trainSpawnLocations;
      }

      //Find the head of the first train spawn range in this track
      int i = 0;
      // i stays 0 if no spawn segment exists, and the check below then returns an empty list.
      for (int ii = 0; ii < trackSegments.Count; ii++)
      {
         if (trackSegments[i].isSpawnSegment())
         {
            break;
         }

         i = getNextSegmentIndex(i);
      }

      if (!trackSegments[i].isSpawnSegment())
      {
         //there are no train spawns on this track
         return trainSpawnLocations;
      }

      //Go as fas as possible to the right
      i = getNextSegmentIndex(i);
      // Walks right to the last segment of this spawn run, or stops early at a break in the track,
      // so the main pass starts right after the run.
      for (int ii = 0; ii < trackSegments.Count - 1; ii++)
      {
         TrackSegment4 trackSegment = trackSegments[i];
         if (!trackSegment.isSpawnSegment())
         {
            //went too far
            i = getPreviousSegmentIndex(i);
            break;
         }

         if (!trackSegment.isConnectedToNextSegment)
         {
            //we are on the last (right) connecting segment and its still a spawnSegment 
            // -> this spawn segment might actually belong to the spawnLocation and not to the left outside!
            break;
         }

         i = getNextSegmentIndex(i);
      }

      // Length of a single lead car, used as the minimum space a location must allow.
      float nextTrainPosOnTrack = calculateTrainLengthInUnits(1);

      float spawnLocationGapLength = 0;
      TrainSpawnLocation currentTrainSpawnLocation = null;
      TrainSpawnLocation lastStationTrainSpawnLocation = null;
      
      //go over the track (once) from the most left spawn segment
      for (int ii = 0; ii < trackSegments.Count; ii++)
      {
         // Advancing before reading means the pass covers every segment exactly once, ending on
         // the segment it started after.
         i = getNextSegmentIndex(i);

         TrackSegment4 trackSegment = trackSegments[i];

         bool isNewTrainSpawnSegment = false;

         //Check if the current spawn segment has to be sorted into another train spawn location than the last one
         if (currentTrainSpawnLocation != null)
         {
            // Switching between station and non-station spawn segments also starts a new location,
            // so a location is never part station, part plain spawn.
            if (!trackSegment.isSpawnSegment() ||
                currentTrainSpawnLocation.isStation != trackSegment is Station)
            {
               // this segment is not part of the current train spawn range, leave the range
               currentTrainSpawnLocation = null;
            }
         }

         //create a new train spawn location
         if (currentTrainSpawnLocation == null && trackSegment.isSpawnSegment())
         {
            // create new TrainSpawnLocaton
            currentTrainSpawnLocation = new TrainSpawnLocation(i);
            trainSpawnLocations.Add(currentTrainSpawnLocation);
            isNewTrainSpawnSegment = true;
         }

         if (currentTrainSpawnLocation != null)
         {
            // add to current TrainSpawnLocation
            currentTrainSpawnLocation.addLength(trackSegment.getLength(0));
            currentTrainSpawnLocation.isStation |= trackSegment is Station;
            // Overwritten per segment, so these flags reflect the last segment of the location.
            currentTrainSpawnLocation.isReversingTrain = trackSegment.isReversing();
            currentTrainSpawnLocation.isReversingTrainAtSpawn = trackSegment.isReversingAtSpawn();
            // Block end moves forward with each added segment, so a finished location ends at its
            // last segment.
            currentTrainSpawnLocation.updateBlockEnd(i + 1, i);

            if (currentTrainSpawnLocation.isStation)
            {
               // temporarily make the train spawn location in front of a station as long as the train is.
               //   this way, it will be assured that even with a block control system installed, the train will
               //   stop at the station. The block section system will compensate for a "missed" sensor by waiting until
               //   the length of the train has passed
               float trainCarOffsetFront = ((TrackedRide.getVehicleInstantiator().getVehicleGO(0,TrackedRide.trainLength)) as Car).offsetFront;
               // Station block start is pushed forward by 0.05 plus the stop offset plus the first
               // car's front overhang, so the train stops within the station. Only 0.05 plus the
               // stop offset is taken off the length.
               currentTrainSpawnLocation.setBlockStartOffset(0.05f + TrackedRide.stationStopPositionOffset + trainCarOffsetFront);
               currentTrainSpawnLocation.setBlockLengthOffset(0.05f + TrackedRide.stationStopPositionOffset);
            }

            if (currentTrainSpawnLocation.isStation && lastStationTrainSpawnLocation == null)
            {
               lastStationTrainSpawnLocation = currentTrainSpawnLocation;
            }

            if (trackSegment is ITranslatingTrackSegment)
            {
               ITranslatingTrackSegment translatingTrackSegment = trackSegment as ITranslatingTrackSegment;
               float brakingDistance = translatingTrackSegment.calculateAdditionalBrakingDistance();
               float emptyDistance = translatingTrackSegment.calculateAdditionalEmptyDistance();
               var maxTrainLength = trackSegment.getLength(0) - brakingDistance - emptyDistance;

               //always allow a train to enter and stop, even if it is longer than the TrainSpawnLocation.maxTrainLength
               maxTrainLength = Mathf.Max(nextTrainPosOnTrack, maxTrainLength);
               currentTrainSpawnLocation.updateMaxTrainLength(maxTrainLength);
               
            }

            if (isNewTrainSpawnSegment)
            {
               // The gap length counts track between the previous location and this one, and is
               // reset once assigned.
               currentTrainSpawnLocation.addDistanceToPreviousSpawnLocation(spawnLocationGapLength);
               spawnLocationGapLength = 0;
            }
         }
         else
         {
            spawnLocationGapLength += trackSegment.getLength(0);
         }

         if (!trackSegment.isConnectedToNextSegment)
         {
            // The track is not connected beyond this segment,
            //   so the current train spawn range and the gap length are reset

            //if the train spawns are not interconnected already, reset the counter
            currentTrainSpawnLocation = null;
            spawnLocationGapLength = 0;
            
         }
      }

      //Fail-safe: Remove a train spawn if its smaller than the smallest track of the selected train
      if (nextTrainPosOnTrack > 1 && trainSpawnLocations.Count > 1)
      {
         TrainSpawnLocation trainSpawnLocationToRemove = null;
         float smallestSpawnLocationSize = float.MaxValue;
         foreach (TrainSpawnLocation trainSpawnLocation in trainSpawnLocations)
         {
            if (!trainSpawnLocation.isStation)
            {
               float trainSpawnLocationMaxTrainLength = trainSpawnLocation.getMaxTrainLength();
               if (trainSpawnLocationMaxTrainLength < smallestSpawnLocationSize)
               {
                  trainSpawnLocationToRemove = trainSpawnLocation;
                  smallestSpawnLocationSize = trainSpawnLocationMaxTrainLength;
               }
            }
         }

         if (smallestSpawnLocationSize < nextTrainPosOnTrack)
         {
            trainSpawnLocations.Remove(trainSpawnLocationToRemove);
         }
      }

      //Decide which direction the train should go when starting at a train spawn
      if (lastStationTrainSpawnLocation != null)
      {
         // The first station found is the reference. Each other location starts with its own
         // reversing-at-spawn flag, then flips once for every reversing location met when walking
         // forward, with wrap-around, until the reference station is reached. An even number of
         // flips leaves the direction unchanged.
         for (i = 0; i < trainSpawnLocations.Count; i++)
         {
            TrainSpawnLocation trainSpawnLocation = trainSpawnLocations[i];
            if (trainSpawnLocation == lastStationTrainSpawnLocation)
            {
               continue;
            }

            trainSpawnLocation.spawnReversed = trainSpawnLocation.isReversingTrainAtSpawn;
            int j = i;
            TrainSpawnLocation nextTrainSpawnLocation = null;
            do
            {
               j = (j + 1) % trainSpawnLocations.Count;
               nextTrainSpawnLocation = trainSpawnLocations[j];
               if (nextTrainSpawnLocation.isReversingTrain && nextTrainSpawnLocation != trainSpawnLocation)
               {
                  trainSpawnLocation.spawnReversed = !trainSpawnLocation.spawnReversed;
               }
            } while (nextTrainSpawnLocation != trainSpawnLocation &&
                     nextTrainSpawnLocation != lastStationTrainSpawnLocation);
         }
      }

      return trainSpawnLocations;
   }

   #region Train handling 

   public void addTrain(Train train)
   {
      // Train numbers match list indices, which getTrainAhead and getTrainBehind rely on.
      train.trainNumber = trains.Count;
      trains.Add(train);
      
      //this only applies to the initialization of the test train daemon .. 
      //   and the train ist just already at its acutal start position in its START_SEGMENT state
      if (train.state == Train.State.WAITING_FOR_PASSENGERS)
      {
         train.setPositionsOnLetGuestsInOrOut();
         train.readSeatPositions();
      }
   }

   public void removeTrain(Train train)
   {
      // The integer part of the train position is its segment. Each car is reported leaving that
      // segment so the segment releases it before the train is dropped.
      int lastSegmentPos = (int) train.currentTrackPosition;
      if (lastSegmentPos < trackSegments.Count)
      {
         foreach (Car car in train.cars)
         {
            trackSegments[lastSegmentPos].onCarLeaves(train, car.carNumber);
         }
      }

      trains.Remove(train);

      // Renumbering keeps trainNumber equal to list index after a removal.
      int i = 0;
      foreach (Train t in trains)
      {
         t.trainNumber = i;
         i++;
      }
   }

   /// <summary>
   /// The train ahead has the next lower number, wrapping from 0 to the last train. With a single
   /// train it returns itself.
   /// </summary>
   public Train getTrainAhead(int trainNumber)
   {
      int prevTrain = trainNumber - 1;
      if (prevTrain < 0)
      {
         prevTrain = trains.Count - 1;
      }

      return trains[prevTrain];
   }

   /// <summary>
   /// The train behind has the next higher number, wrapping from the last train to 0.
   /// </summary>
   public Train getTrainBehind(int trainNumber)
   {
       int nextTrain = trainNumber + 1;
       if(nextTrain >= trains.Count) {
         nextTrain = 0;
      }

      return trains[nextTrain];
   }

   #endregion

   /// <summary>
   /// Returns the world space position for the given point on the spline
   /// </summary>
   /// <param name="t">Spline position (in fractions, e.g. 1.5 for mid of 2nd segment</param>
   /// <param name="lane"></param>
   /// <returns></returns>
   public Vector3 getPoint(float t, int lane = 0)
   {
      float currentSegmentPosition;
      var currentSegment = getCurrentTrackSegment(t, out currentSegmentPosition);

      return currentSegment.getPoint(currentSegmentPosition, lane);
   }

   /// <summary>
   /// Returns position on track which is the given distance away of the starting position t in world units
   /// </summary>
   /// <param name="t"></param>
   /// <param name="distance"></param>
   /// <param name="lane"></param>
   /// <returns></returns>
   public float getTForDistance(float t, float distance, int lane = 0)
   {
      // Moves along the track by a signed world distance, crossing segments and wrapping around
      // the loop. Segment lengths are read per lane.
      if (distance == 0) return t;
      
       //prevent infinite loop when calculationing with extreme length values
       if(distance > 1000) {
          distance = distance % calculateLength();
       }

       float totalLength;
       TrackSegment4 currentSegment;
       bool wasMovingBackwards = false;
       int segmentIndex;
       do {
          // Only one full loop length is added, so t must be above -segmentCount.
          if (t < 0) {
             t += this.trackSegments.Count;
          }
          t = t % this.trackSegments.Count;
          segmentIndex = (int) t;
          float currentSegmentPosition = (t - segmentIndex);
          currentSegment = this.trackSegments[segmentIndex];

          float currentSegmentLength = currentSegment.getLength(lane);
          float currentSegmentDistance = 0;
          // Entering a segment from behind starts at its end, because t = index - 1 would
          // otherwise put the start at the segment's beginning.
          if (wasMovingBackwards) {
             currentSegmentDistance = currentSegmentLength;
          }
          else {
             currentSegmentDistance = currentSegment.getDistanceForT(currentSegmentPosition, lane);
          }

          totalLength = currentSegmentDistance + distance;
          if (totalLength > currentSegmentLength) {
             // train is moving beyond our current segment 
             distance -= (currentSegmentLength - currentSegmentDistance);
             t = segmentIndex + 1;
          }
          else if (totalLength < 0) {
             // train is moving back beyond our current segment 
             distance += currentSegmentDistance;
             t = segmentIndex - 1;
             wasMovingBackwards = true;
          }

       } while (totalLength > currentSegment.getLength(lane) ||
                totalLength < 0 && Mathf.Abs(distance) > 0);

       return ((segmentIndex + (currentSegment.getTForDistance(totalLength, lane))) % this.trackSegments.Count);
   }

   /// <summary>
   /// Returns the length in world units between two t positions. If two different input directions are provided, 
   /// it calculates the shuttle mode
   ///
   /// !ONLY WORKS IN ONE SAME DIRECTION OF THE TRACK CURRENTLY!
   /// 
   /// </summary>
   /// <param name="startT"></param>
   /// <param name="endT"></param>
   /// <param name="direction"></param>
   /// <param name="lane"></param>
   /// <returns></returns>
   public float getDistanceBetween(float startT, float endT, int direction, int lane = 0)
   {
      // Identical positions are returned first, so the wrap-around walk below never runs a full
      // lap for a zero distance.
      if (startT == endT)
      {
         return 0;
      }
      
      startT = startT % trackSegments.Count;
      endT = endT % trackSegments.Count;
      int startSegmentIndex = (int) startT;
      if (endT < 0)
      {
         endT += trackSegments.Count;
      }

      int endSegmentIndex = (int) endT;

      // only one segment involved - simple case
      if (startSegmentIndex == endSegmentIndex)
      {
         // Same segment: a plain difference of in-segment distances. The sign shows the order, and
         // direction is ignored.
         return trackSegments[endSegmentIndex].getDistanceForT(endT - endSegmentIndex, lane) - trackSegments[startSegmentIndex].getDistanceForT(startT - startSegmentIndex, lane);
      }

      //load value for start and end segment
      float distance = 0;
      // Partial lengths of the start and end segments are taken on the side facing the direction
      // of travel.
      if (direction < 0)
      {
         distance += trackSegments[startSegmentIndex].getDistanceForT(startT - startSegmentIndex, lane);
      }
      else
      {
         distance += trackSegments[startSegmentIndex].getLength(lane) - trackSegments[startSegmentIndex].getDistanceForT(startT - startSegmentIndex, lane);
      }

      if (direction > 0)
      {
         distance += trackSegments[endSegmentIndex].getDistanceForT(endT - endSegmentIndex, lane);
      }
      else
      {
         distance += trackSegments[endSegmentIndex].getLength(lane) - trackSegments[endSegmentIndex].getDistanceForT(endT - endSegmentIndex, lane);
      }

      //iterate the track (for the given direction) and sum up coaster lengths, skipping startSegment and endSegment
      //   max iterations are capped to prevent endless loop
      int maxSegmentIterations = 10000;
      // Adds each whole segment between start and end in the travel direction, with wrap-around.
      // The count cap stops the loop if end is never reached.
      do {
          startSegmentIndex += direction;
          if (startSegmentIndex < 0) {
             startSegmentIndex = trackSegments.Count-1;
          }
          if (startSegmentIndex > trackSegments.Count-1) {
             startSegmentIndex = 0;
          }
          if (startSegmentIndex == endSegmentIndex) break;
          distance += trackSegments[startSegmentIndex].getLength(lane);
          if (startSegmentIndex == endSegmentIndex) break;
       } while (maxSegmentIterations-- > 0);

       // The result is signed: walking backwards gives a negative distance.
       return distance * direction;
   }

   /// <summary>
   /// Returns the length between the two supplied segment indizes on the track. 
   /// It follows the closed or shuttle nature of the track and determines the correct route
   /// </summary>
   /// <param name="startIndex"></param>
   /// <param name="endIndex"></param>
   /// <param name="lane"></param>
   /// <returns></returns>
   public float getDistanceBetween(int startIndex, int endIndex, int lane = 0)
   {
      float distance = 0;
      if (!isClosedTrack && TrackedRide.canRunInShuttleMode)
      {
         //We are on an open track with shuttle coasters possible
         //   the positive distance from start to end and the negative distance from start to end are the same and added twice
         //   to acount for the total length, which is the distance from start to end * 2
         
         //Get the positive distance
         float currentInfiniteDistance = 0;
         float collectedDistance = 0;
         int currentTrackPosition = startIndex;
         for (int i = 0; i < trackSegments.Count - 1; i++)
         {
            TrackSegment4 currentTrackSegment = trackSegments[currentTrackPosition];
            distance += currentTrackSegment.getLength(lane);
            
            //If we found endIndex, we should save the current position to use for modelling the positive length
            if (currentTrackPosition == endIndex)
            {
               collectedDistance = distance;
               break;
            }

            //If we find the right end of the track, we go infinitly back to the left of the track from the current position
            //   length_infinite_positive = current_position_distance * (track_length/current_position_distance)
            //   length_infinite_negative = current_position_distance * (track_length/current_position_distance) - (current_position_distance - end_position_distance)
            if (!currentTrackSegment.isConnectedToNextSegment)
            {
               currentInfiniteDistance = distance;
               break;
            }

            currentTrackPosition = getNextSegmentIndex(currentTrackPosition);
         }

         //Get the negative distance
         distance = 0;
         currentTrackPosition = startIndex;
         for (int i = 0; i < trackSegments.Count - 1; i++)
         {
            TrackSegment4 currentTrackSegment = trackSegments[currentTrackPosition];
            distance += currentTrackSegment.getLength(lane);
            
            //If we found endIndex, we should save the current position to use for modelling the negative length
            if (currentTrackPosition == endIndex)
            {
               collectedDistance = distance;
               break;
            }

            //If we find the right end of the track, we go infinitly back to the left of the track from the current position
            //   length_infinite_positive = current_position_distance * (track_length/current_position_distance)
            //   length_infinite_negative = current_position_distance * (track_length/current_position_distance) - (current_position_distance - end_position_distance)
            if (!currentTrackSegment.isConnectedToPreviousSegment)
            {
               currentInfiniteDistance = distance;
               break;
            }

            currentTrackPosition = getPreviousSegmentIndex(currentTrackPosition);
         }
         
         currentInfiniteDistance = currentInfiniteDistance * 2f + collectedDistance;

         distance = (collectedDistance + currentInfiniteDistance) / 2f;
      }
      else
      {
         // Closed or non-shuttle case: walks forward with wrap-around, summing whole segment
         // lengths including both start and end segments, for at most Count - 1 segments.
         int currentTrackPosition = startIndex;
         for (int i = 0; i < trackSegments.Count - 1; i++)
         {
            TrackSegment4 currentTrackSegment = trackSegments[currentTrackPosition];
            distance += currentTrackSegment.getLength(lane);
            if (currentTrackPosition == endIndex)
            {
               break;
            }

            currentTrackPosition = getNextSegmentIndex(currentTrackPosition);
         }
      }

      return distance;
   }

   /// <summary>
   /// calculates the preserved gravitational energy for the given t position on the track
   /// </summary>
   /// <param name="t"></param>
   /// <returns></returns>
   public float getGravitationAt(float t)
   {
      float currentSegmentPosition;
      var currentSegment = getCurrentTrackSegment(t, out currentSegmentPosition);

      return currentSegment.getGravitationAt(currentSegmentPosition);
   }

   /// <summary>
    /// Returns the positional vector for the tangent of the track in world coordinates at the spline coordinate t (linear interpolation)
    /// </summary>
    /// <param name="t"></param>
    /// <returns></returns>
   public Vector3 getTangentPoint(float t)
   {
      float currentSegmentPosition;
      var currentSegment = getCurrentTrackSegment(t, out currentSegmentPosition);

      return currentSegment.getTangentPoint(currentSegmentPosition);
   }

   /// <summary>
    /// Returns the positional vector for the normal of the track in world coordinates at the spline coordinate t (linear interpolation)
    /// </summary>
    /// <param name="t"></param>
    /// <returns></returns>
   public Vector3 getNormalPoint(float t)
   {
      float currentSegmentPosition;
      var currentSegment = getCurrentTrackSegment(t, out currentSegmentPosition);

      return currentSegment.getNormal(currentSegmentPosition);
   }

   /// <summary>
   /// Returns the track segment which is at the given t position on the spline
   /// </summary>
   /// <param name="t"></param>
   /// <param name="currentSegmentPosition"></param>
   /// <returns></returns>
   public TrackSegment4 getCurrentTrackSegment(float t, out float currentSegmentPosition)
   {
      if (t < 0)
      {
         // Since we calculate the track loop generically, we wouldn't be able to
         //   determine when reaching the 0 crossing because it would iterate the same
         //   track over and over again. Therefore, we calculate with infinite positive values
         //   and modulo them back afterwards
         t = t + trackSegments.Count;
      }
      t = t % trackSegments.Count;
      int trackSegment = (int) t;

      currentSegmentPosition = (t - trackSegment);

      return trackSegments[trackSegment];
   }

    /// <summary>
   /// recalculates the "closed" attribute for track sections
   /// </summary>
   public void recalculateIsClosedTrack()
   {
       // Runs only after invalidation. Besides the closed flag it also refreshes every segment's
       // next and previous connection flags.
       if(!__isClosedTrackDirty) {
           return;
       }
       __isClosedTrackDirty = false;

      if (trackSegments.Count < 1)
      {
         //there is no track - this a new track
         __isClosedTrack = false;
         return;
      }

      bool closedTrack = true;

      for (int i = 0; i < trackSegments.Count; i++)
      {
         // Despite the name, this is the next index, wrapping the last segment to the first, so
         // the closing joint is checked too.
         int previousSegment = (i + 1) % trackSegments.Count;
         TrackSegment4 currentSegment = trackSegments[i];
         TrackSegment4 nextSegment = trackSegments[previousSegment];
         
         bool isCurrentSegmentConnectedToPrevious = currentSegment.isConnectedTo(nextSegment);
         currentSegment.isConnectedToNextSegment = isCurrentSegmentConnectedToPrevious;
         nextSegment.isConnectedToPreviousSegment = isCurrentSegmentConnectedToPrevious;

         if (!isCurrentSegmentConnectedToPrevious)
         {
            closedTrack = false;
         }
      }

      __isClosedTrack = closedTrack;
   }

   /// <summary>
   /// trigger regeneration of tunnels for all track sections (happens on loading)
   /// </summary>
   public void regenerateTunnels()
   {
      foreach(TrackSegment4 segment in trackSegments) {
         segment.regenerateTunnels();
      }
   }

   /// <summary>
   /// Start debug log coroutine for head chopper nodes
   /// </summary>
   public void triggerFindHeadChoppers()
   {
      StartCoroutine(findHeadChoppers());
   }

   /// <summary>
   /// FOR DEBUGGING PURPOSES: iterates trough all track segments and logs headchopper node count and approx heght of nodes
   /// </summary>
   /// <returns></returns>
   private IEnumerator findHeadChoppers()
   {
      // One segment per frame, so a long track does not stall a single frame.
      for (int i = 0; i < trackSegments.Count; i++)
      {
         trackSegments[i].findHeadChoppers();
         yield return null;
      }
   }

   #region Serialization

   protected override void onKill()
   {
      base.onKill();
      // Segments are killed together with the track, and the visibility grid subscription is
      // removed so the grid does not keep calling a dead object.
      foreach(TrackSegment4 segment in trackSegments) {
         segment.Kill();
      }

      if (visibilityGridGlobalUpdateRegistered)
      {
         visibilityGridGlobalUpdateRegistered = false;
         GameController.Instance.park.visibilityGrid.OnVisibilityGridUpdated -= onVisibilityGridUpdated;
      }
   }

   /// <summary>
   /// return all track segments and their children
   /// </summary>
   /// <param name="objectsBelongingToThis"></param>
   public override void retrieveObjectsBelongingToThis(List<SerializedMonoBehaviour> objectsBelongingToThis)
   {
      base.retrieveObjectsBelongingToThis(objectsBelongingToThis);

      for (int i = 0; i < trackSegments.Count; i++)
      {
         trackSegments[i].retrieveObjectsBelongingToThis(objectsBelongingToThis);
      }
   }

   public override SerializedMonoBehaviour getRootObject(ObjectSelectionTool.SelectionType selectionType)
   {
      if (TrackedRide == null) return null;
      return TrackedRide.getRootObject(selectionType);
   }

   public override void serialize(SerializationContext context, Dictionary<string, object> values)
   {
      base.serialize(context, values);
      // Only segment ids are saved. Segments are saved on their own and resolved by id on load.
      values.Add("trackSegments", trackSegments.Select(trackSegment =>
      {
         return trackSegment.getId();
      }).ToArray());
   }

   public override void deserialize(SerializationContext context, Dictionary<string, object> values)
   {
      base.deserialize(context, values);

      // Runs after all objects are deserialized, so segment references and the ride can be
      // resolved.
      Deserializer.Instance.addAfterDeserializationHandler(() =>
      {
         if (TrackedRide == null)
         {
            return;
         }
         List<object> segments = (List<object>) values["trackSegments"];
         int i = 0;
         foreach (object segment in segments)
         {
            var trackSegment = Deserializer.Instance.resolveReference<TrackSegment4>((string) segment);

            // Unresolved ids are skipped without advancing i, so the remaining segments stay
            // contiguous.
            if (trackSegment != null)
            {
               // Must be set before addSegment, so stored geometry is not re-initiated from its
               // neighbour.
               trackSegment.isInitiated = true; //don't initiate this segment, it already comes initiated from the deserializer
               addSegment(trackSegment, i);
               i++;
            }

         }

         // Savegames at version 0 get each segment's total rotation raised by the previous
         // segment's delta rotation, modulo 360.
         if (context.header.savegameVersion == 0)
         {
            //because this.totalRotation is sumed up in by every segment,
            //  it is not reset on pre-release detachment and reattachment
            TrackSegment4 previousSegment = null;
            foreach (var trackSegment in trackSegments)
            {
               if (previousSegment != null)
               {
                  trackSegment.totalRotation += previousSegment.deltaRotation % 360;
               }

               previousSegment = trackSegment;
            }
         }

         // Savegames before version 24 have station controllers assigned again after loading.
         if (context.header.savegameVersion < 24)
         {
            assignStationControllers();
         }

         // Savegames before version 27 get the binormals recomputed. The chain starts at the first
         // segment whose normal is within 4 degrees of straight down, so the recalculation does
         // not begin inside a loop.
         if (context.header.savegameVersion < 27)
         {
            //recalculate necessary because of the recalculated segment rotation

            //Find first segment which is not vertical looped
            int startIndex = 0;
            for (var j = 0; j < trackSegments.Count; j++)
            {
               if (Vector3.Angle(Vector3.down, trackSegments[j].getNormal(0)) < 4)
               {
                  startIndex = j;
                  break;
               }
            }

            TrackSegment4 previousTrackSegment = null;
            for (var j = 0; j < trackSegments.Count; j++)
            {
               var trackSegment = trackSegments[(j + startIndex) % trackSegments.Count];
               trackSegment.upgradeSavegameRecalculateBinormal(previousTrackSegment);
               previousTrackSegment = trackSegment;
            }

            // Binormal changes can affect connections, so closed state is rechecked on its next
            // request.
            __isClosedTrackDirty = true; //next time on request reevaluate it
         }
      });
   }

   #endregion
}
