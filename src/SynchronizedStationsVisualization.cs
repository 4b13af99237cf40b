/*
 * Shows how the stations of one attraction are synchronized, directly or through chains of other
 * stations. Each dependency becomes a line between the two station positions with a marker at both
 * ends, and every station of the attraction gets a name tooltip. Dependencies are gathered by a
 * recursive walk over synchronized stations and kept as unordered pairs without repeats. Lines
 * touching the attraction go into one extruder and the rest into another; the two are combined
 * into one mesh with a material each. Every rebuild first destroys the markers, tooltips and mesh
 * of the previous one.
 */
using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;

public class SynchronizedStationsVisualization : MonoBehaviour {

  public Material directlyDependantLineMaterial;
  public Material indirectlyDependantLineMaterial;
  public GameObject synchronizedStationMarkerGO;

  private const float lineWidth = 0.1f;
  /// <summary>
  /// Holds markers, tooltip objects and the combined mesh, all destroyed together by cleanup.
  /// </summary>
  private IList<Object> objectsNeedingCleanup = new List<Object>();
  private Attraction attraction;
  private MeshFilter meshFilter;
  private MeshRenderer meshRenderer;

  void Awake() {
    meshRenderer = gameObject.AddComponent<MeshRenderer>();
    meshFilter = gameObject.AddComponent<MeshFilter>();
  }

  void OnDestroy() {
    cleanup();
  }

  private void cleanup() {
    foreach (Object obj in objectsNeedingCleanup)
      Destroy(obj);

    objectsNeedingCleanup.Clear();
  }

  public void setAttraction(Attraction attraction) {
    this.attraction = attraction;
    updateVisualization();
  }

  /// <summary>
  /// setAttraction must be called first; with no attraction the station lookups throw.
  /// </summary>
  public void updateVisualization() {
    cleanup();

    PlaneExtruder lineExtruder1 = new PlaneExtruder(lineWidth, false);
    lineExtruder1.setUVRange(0, 1, 1, 1);
    PlaneExtruder lineExtruder2 = new PlaneExtruder(lineWidth, false);
    lineExtruder2.setUVRange(0, 1, 1, 1);
    foreach (StationDependency stationDependency in collectStationDependencies()) {
      var point0 = stationDependency.stationController1.getPosition();
      var point1 = stationDependency.stationController2.getPosition();

      var direction = (point0 - point1).normalized;
      var lineExtruder = lineExtruder1;
      // A pair with neither station on this attraction was reached only through another station,
      // so it uses the indirect extruder.
      if(!stationDependency.belongsTo(attraction))
        lineExtruder = lineExtruder2;
      lineExtruder.extrude(point0, direction, Vector3.up);
      lineExtruder.extrude(point1, direction, Vector3.up);
      lineExtruder.end();

      // Markers are made per pair end, so a station shared by several pairs gets one marker for
      // each pair.
      GameObject marker = Instantiate(synchronizedStationMarkerGO);
      marker.transform.position = point0;
      marker.transform.up = Vector3.up;
      objectsNeedingCleanup.Add(marker);
      
      marker = Instantiate(synchronizedStationMarkerGO);
      marker.transform.position = point1;
      marker.transform.up = Vector3.up;
      objectsNeedingCleanup.Add(marker);
    }

    IList<StationController> stationControllers = attraction.getStationControllers();
    for (int i = 0; i < stationControllers.Count; i++) {
      StationController stationController = stationControllers[i];
      
      WorldTooltip tooltip = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.worldTooltipGO);
      tooltip.setData(stationController.getPosition(), stationController.getName());
      tooltip.showInstantly();
      objectsNeedingCleanup.Add(tooltip.gameObject);
    }

    // The materials are listed in the same order as the extruders are added to the combiner below.
    meshRenderer.sharedMaterials = new Material[] {directlyDependantLineMaterial, indirectlyDependantLineMaterial};
    meshFilter.sharedMesh = MeshCombiner.start()
        .add(lineExtruder1)
        .add(lineExtruder2)
        .end(transform.worldToLocalMatrix);
    // Tracked so the next rebuild or OnDestroy destroys the mesh created here.
    objectsNeedingCleanup.Add(meshFilter.sharedMesh);
  }

  private class StationDependency {
    public StationController stationController1 { get; private set; }
    public StationController stationController2 { get; private set; }

    public StationDependency(StationController stationController1, StationController stationController2) {
      this.stationController1 = stationController1;
      this.stationController2 = stationController2;
    }
    public bool belongsTo(Attraction attraction) {
      return stationController1.getAttraction() == attraction || stationController2.getAttraction() == attraction; 
    }

    /// <summary>
    /// Order-insensitive: a stored (A,B) matches both (A,B) and (B,A), so a dependency seen from
    /// either station is recorded once.
    /// </summary>
    public bool isEqualTo(StationController stationController1, StationController stationController2) {
      return (this.stationController1 == stationController1 || this.stationController1 == stationController2) &&
          (this.stationController2 == stationController1 || this.stationController2 == stationController2);
    }
  }

  private IList<StationDependency> collectStationDependencies() {
    List<StationDependency> stationDependencies = new List<StationDependency>();
    IList<StationController> stationControllers = attraction.getStationControllers();
    for (int i = 0; i < stationControllers.Count; i++) {
      addDependentStations(stationControllers[i], stationDependencies);
    }

    return stationDependencies;
  }

  /// <summary>
  /// Depth-first: each new pair is added before recursing into its other station, so the existence
  /// check stops the walk on cycles. Example: A syncs with B and B syncs with C; starting from A,
  /// it records A-B, then from B it skips B-A and records B-C.
  /// </summary>
  private void addDependentStations(StationController stationController,
      IList<StationDependency> stationDependencies) {
    IList<StationController> dependentStations = stationController.getSynchronizedStations();
    for (int i = 0; i < dependentStations.Count; i++) {
      StationController dependentStation = dependentStations[i];
      if (stationDependencyExists(stationDependencies, stationController, dependentStation))
        continue;
      StationDependency stationDependency = new StationDependency(stationController, dependentStation);
      stationDependencies.Add(stationDependency);
      addDependentStations(dependentStation, stationDependencies);
    }
  }

  /// <summary>
  /// Linear scan, so collecting n pairs takes on the order of n squared comparisons.
  /// </summary>
  private bool stationDependencyExists(IList<StationDependency> stationDependencies, StationController stationController1,
      StationController stationController2) {
    for (int i = 0; i < stationDependencies.Count; i++) {
      if (stationDependencies[i].isEqualTo(stationController1, stationController2)) {
        return true;
      }
    }

    return false;
  }
}
