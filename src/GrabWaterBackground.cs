/*
 * Adds a command buffer to this GameObject's camera that copies the rendered opaque scene into a
 * temporary texture and publishes it globally as BackgroundTexture for later shaders; OnDisable
 * takes that buffer off again.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class GrabWaterBackground : MonoBehaviour
{
    private CommandBuffer commandBuffer;
    private Camera camera;


    public void OnEnable()
    {
        camera = GetComponent<Camera>();

        commandBuffer = new CommandBuffer();
        commandBuffer.name = "Grab screen";

        int BackgroundTextureId = Shader.PropertyToID("BackgroundTexture");
        // Width and height of -1 size the texture to the camera's pixel size, and no depth buffer
        // is requested.
        commandBuffer.GetTemporaryRT(BackgroundTextureId, -1, -1, 0, FilterMode.Bilinear);
        commandBuffer.Blit(BuiltinRenderTextureType.CurrentActive, BackgroundTextureId);
        commandBuffer.SetGlobalTexture("BackgroundTexture", BackgroundTextureId);

        camera.AddCommandBuffer(CameraEvent.AfterForwardOpaque, commandBuffer);
    }

    public void OnDisable()
    {
        camera.RemoveCommandBuffer(CameraEvent.AfterForwardOpaque, commandBuffer);
    }
}
