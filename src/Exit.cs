/*
 * Places an attraction's exit block, lets it take over its platform's station controller, and
 * builds a gate, two fences, a repair box and an optional ramp as its children.
 * connectWithNeighbours connects a ground-level platform neighbour and non-queue paths. Connecting
 * to the platform hands this exit to the station controller and turns the ramp. spawnGate aims the
 * props from the path and platform directions and links the gate's open and close events to the
 * doors.
 */
using System.Collections.Generic;
using UnityEngine;

public class Exit : EntranceExit {
   public GameObject fenceGO;
   GameObject fenceInstance1;
   GameObject fenceInstance2;

   GameObject rampInstance;

   public AttractionRepairBox attractionRepairBox { get; private set; }

   public override void Initialize() {
      base.Initialize();

      // Previews never register. The repair box is used without a null check, so spawnGate must
      // have created it before this point.
      if (attraction && !isPreview) {
         attraction.onAddExit(this);

         attractionRepairBox.setAttraction(attraction);
      }
   }

   protected override void onConnectedToAttractionPlatform() {
      assignToStationController();

      // The ramp is created once, and only if the platform supplies a prefab. Later reconnects
      // reuse it and only turn it again.
      if (!rampInstance && connectedAttractionPlatform.platformRampGO) {
         rampInstance= Instantiate(connectedAttractionPlatform.platformRampGO);
         rampInstance.transform.parent= transform;
         rampInstance.transform.localPosition= Vector3.zero;
      }

      if (rampInstance) {
         // The horizontal direction from the exit to the platform, with y zeroed so the ramp stays
         // level. For a platform centre at (3,1,0) and an exit at the origin this gives (1,0,0),
         // so the ramp faces (-1,0,0).
         Vector3 platformDir = connectedAttractionPlatform.centerPosition - centerPosition;
         platformDir.y= 0;
         platformDir.Normalize();
         rampInstance.transform.forward= -platformDir;
      }
   }

   public void assignToStationController() {
      if (!connectedAttractionPlatform) {
         Debug.LogError("This exit isn't connected to any AttractionPlatform!");
         return;
      }

      StationController control= connectedAttractionPlatform.getStationController();
      if (control != null) {
         Exit oldExit = control.getExit();
         // A controller keeps one exit, so a different previous exit is killed. Assigning this
         // same exit again changes nothing.
         if (oldExit && oldExit!=this) {
            oldExit.Kill();
         }

         control.setExit(this);
      }
   }

   protected override void connectWithNeighbours() {
      // Every path goes in under key 0, so any repeated insert relies on how this comparer handles
      // equal keys.
      SortedList<int,Path> paths=new SortedList<int, Path>(new QueueConnectionOrderComparer<int>());

      foreach (BlockNeighbour n in getAdjacent()) {
         if ((n.sideBit & 240) != 0) // only allow neighbours from the ground - prevents diagonal connections
            continue;

         if (n.block is AttractionPlatform) {
            connectToAttractionPlatform(n.block as AttractionPlatform);
         }
         else if ( (n.block is Path) && !(n.block is Queue)) {
            int queueConnectionOrder= 0;
            paths.Add(queueConnectionOrder,n.block as Path);
         }
      }

      foreach (KeyValuePair<int,Path> kv in paths) {
         connectWith(kv.Value);
      }
   }

   protected override void spawnGate() {
      // default spawning
      base.spawnGate();

      // spawn gate
      if (!attractionGate) {
         attractionGate= Instantiate(gateGO);
         attractionGate.transform.parent= transform;
         attractionGate.transform.localPosition= Vector3.zero;
      }

      // spawn fence
      if (!fenceInstance1) {
         fenceInstance1= Instantiate(fenceGO);
         fenceInstance1.transform.parent= transform;
         fenceInstance1.transform.localPosition= Vector3.zero;
      }
      if (!fenceInstance2) {
         fenceInstance2= Instantiate(fenceGO);
         fenceInstance2.transform.parent= transform;
         fenceInstance2.transform.localPosition= Vector3.zero;
      }

      //spawn repair box
      if (!attractionRepairBox) {
         attractionRepairBox = Instantiate(ScriptableSingleton<AssetManager>.Instance.attractionRepairBoxGO);
         attractionRepairBox.transform.parent= transform;
         attractionRepairBox.transform.localPosition= Vector3.zero;
      }

      Vector3 pathDirection = getPathDirection();
      // Used as the platform direction when no platform is connected.
      Vector3 platformDirection = -transform.forward;
      if (connectedAttractionPlatform) {
         platformDirection = connectedAttractionPlatform.centerPosition - centerPosition;
         platformDirection.y = 0;
         platformDirection.Normalize();
      }

      // set direction of gate to path
      attractionGate.transform.forward = -pathDirection;
      attractionGate.OnOpenOrClose += updateDoors;

      // A dot product of 0.1 or less means the platform lies within about 6 degrees of
      // perpendicular to the path. Otherwise all three props face sideways. For a platform
      // direction of (1,0,0), the cross product with up gives (0,0,1), and the two fences face
      // opposite ways.
      if (Mathf.Abs(Vector3.Dot(platformDirection, pathDirection)) <= 0.1f) {
         attractionRepairBox.transform.forward = platformDirection;
         fenceInstance1.transform.forward = platformDirection;
         fenceInstance2.transform.forward = pathDirection;
      }
      else {
         attractionRepairBox.transform.forward = Vector3.Cross(platformDirection, Vector3.up);
         fenceInstance1.transform.forward = Vector3.Cross(platformDirection, Vector3.up);
         fenceInstance2.transform.forward = -Vector3.Cross(platformDirection, Vector3.up);
      }
   }

   void updateDoors(bool open) {
      if (doors == null) {
         return;
      }

      foreach (Door door in doors) {
         // Each gate event restarts the close timer at 2.5 and sets the forced-open state to match
         // the gate.
         door.updateDoorCloseTimer(2.5f);
         door.setForceOpen(open);
      }
   }

   protected override void onKill() {
      base.onKill();

      // notify attraction
      if (attraction) {
         attraction.onRemoveExit(this);
         updateFlatRidePlatform();
      }
   }

   protected override void mirrorBlock(Block changedBlock) {
      base.mirrorBlock(changedBlock);

      // update connected flat ride platform
      updateFlatRidePlatform();
   }

   void updateFlatRidePlatform() {
      if (attraction && attraction is FlatRide) {
         (attraction as FlatRide).setPathTilesMaterial();
      }
   }

   public override bool canBeWanderedOn(Block fromBlock, Person byPerson) {
      // People may step onto the exit only from the platform.
      return (fromBlock is AttractionPlatform) && base.canBeWanderedOn(fromBlock, byPerson);
   }
}
