/*
 * Stores an animation as one mesh per frame, plus the local position and rotation of the head,
 * both hands and a crate attachment point for each frame. The speed, original frame count and
 * frame reduction are kept alongside the frames.
 */
using System;
using UnityEngine;

public class MeshAnimation : ScriptableObject
{
    public float animationSpeed = 1f;
    public int originalFrameCount;
    public int frameReduction;
    public MeshAnimationFrameData[] frameData;


    [Serializable]
    public class MeshAnimationFrameData
    {
        public Mesh mesh;
        public TransformData headTransform;
        public TransformData rightHandTransform;
        public TransformData leftHandTransform;
        public TransformData crateAttachmentTransform;

        [Serializable]
        public class TransformData
        {
            public Vector3 localPosition;
            public Quaternion localRotation;
        }
    }
}
