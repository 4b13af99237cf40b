/// <summary>
/// Contract that supplies TrackOptions, judges whether a TrackSegment4 can be built, and receives
/// an onBuilt call.
/// </summary>
public interface TrackBuilderSegmentValidator
{
  TrackOptions getTrackOptions();

  BuildableObject.CanBuild canBuildSegment(TrackSegment4 segment);

  void onBuilt();
}
