using ProtoBuf;
using UnityEngine;
using UnityEngine.Playables;

/// <summary>
/// Interface for multi part track segments. Track segments of this type hold track in separate mesh parts. 
/// </summary>
public interface IMultiPartTrackSegment
{
	TrackSegment4.MeshExtrusionPart[] getTrackMeshParts();
	TrackSegment4.MeshExtrusionPart[] getBrakeMeshParts();
}
