/*
 * Plain holder pairing an index with a mesh renderer and a transform.
 */
using UnityEngine;

public class LightSequenceParent
{
    public int index;
    public MeshRenderer meshRenderer;
    public Transform transform;
}
