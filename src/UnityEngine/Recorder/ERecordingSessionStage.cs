/*
 * Six recording session stages numbered 0 to 5; SessionCreated comes after EndRecording, so its
 * value is 5.
 */
namespace UnityEngine.Recorder;

public enum ERecordingSessionStage
{
  BeginRecording,
  NewFrameStarting,
  NewFrameReady,
  FrameDone,
  EndRecording,
  SessionCreated,
}
