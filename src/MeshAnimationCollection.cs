/*
 * A Unity ScriptableObject asset holding two materials and a MeshAnimation per posture and
 * hand-load case, with no logic of its own. Its public fields are serialized, so renaming one
 * drops the reference stored in the asset.
 */
using UnityEngine;

public class MeshAnimationCollection :ScriptableObject
{
    public Material material;
    public Material materialInstanced;
    /// <summary>
    /// Slots group by posture, then by hand load; unassigned slots stay null.
    /// </summary>
    public MeshAnimation standingAnimationMeshes;
    public MeshAnimation standingLeftHandAnimationMeshes;
    public MeshAnimation standingRightHandAnimationMeshes;
    public MeshAnimation standingBothHandsAnimationMeshes;
    public MeshAnimation standingToolAnimationMeshes;
    /// <summary>
    /// Sitting has no tool variant, unlike standing and walking.
    /// </summary>
    public MeshAnimation sittingAnimationMeshes;
    public MeshAnimation sittingLeftHandAnimationMeshes;
    public MeshAnimation sittingRightHandAnimationMeshes;
    public MeshAnimation sittingBothHandsAnimationMeshes;
    public MeshAnimation walkingAnimationMeshes;
    public MeshAnimation walkingLeftHandAnimationMeshes;
    public MeshAnimation walkingRightHandAnimationMeshes;
    public MeshAnimation walkingBothHandsAnimationMeshes;
    public MeshAnimation walkingToolAnimationMeshes;
    /// <summary>
    /// Only plain walking has a crate slot.
    /// </summary>
    public MeshAnimation walkingCrateAnimationMeshes;
    public MeshAnimation walkingTiredAnimationMeshes;
    public MeshAnimation walkingTiredLeftHandAnimationMeshes;
    public MeshAnimation walkingTiredRightHandAnimationMeshes;
    public MeshAnimation walkingTiredBothHandsAnimationMeshes;
    public MeshAnimation walkingTiredToolAnimationMeshes;
}
