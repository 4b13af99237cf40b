/*
 * Plays a baked mesh animation by drawing one stored frame mesh with this object's transform and
 * material on every LateUpdate. The frame is picked from accumulated time scaled by both speed
 * values.
 */
using UnityEngine;

public class TestMeshAnimationPlayer : MonoBehaviour
{
    public MeshAnimation meshAnimation;

    public Material material;
    
    public float animationSpeed = 1;
    
    private float animationTime;

    void LateUpdate()
    {
        draw();
    }

    public void draw()
    {
        animationTime += Time.deltaTime * meshAnimation.animationSpeed * animationSpeed;
        // Integer division by frameReduction maps original frames onto stored ones, and the modulo
        // loops playback. Example: time 1.3, 30 original frames, reduction 2 and 15 stored frames
        // give 39 / 2 = 19, then 19 % 15 = 4.
        var frameIndex = Mathf.FloorToInt(animationTime * (float) meshAnimation.originalFrameCount) / meshAnimation.frameReduction % meshAnimation.frameData.Length;
        var frame = meshAnimation.frameData[frameIndex];
        var mesh = frame.mesh;
        // Draws on layer 0 for all cameras, receiving shadows but not casting them; the call lasts
        // one frame.
        Graphics.DrawMesh(mesh, this.transform.localToWorldMatrix, material, 0, null, 0, null, false, true);
    }
}
