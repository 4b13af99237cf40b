/*
 * Image source flags, each a distinct bit from 1 to 16, so several sources can be combined.
 */
using System;

namespace UnityEngine.Recorder;

[Flags]
public enum EImageSource
{
  ActiveCameras = 1,
  SceneView = 2,
  MainCamera = 4,
  TaggedCamera = 8,
  RenderTexture = 16, // 0x00000010
}
