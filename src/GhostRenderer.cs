/*
 * Draws one renderer a second time with a given material on the main camera after the forward
 * transparent pass, using a command buffer that setData attaches and OnDestroy detaches.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class GhostRenderer : MonoBehaviour
{
    private CommandBuffer cb;

    void Awake()
    {
        // Creates a buffer even if setData is never called, so OnDestroy always has one to remove.
        this.cb = new CommandBuffer();
    }

    public void setData(Renderer renderer, Material material)
    {
        this.cb = new CommandBuffer();
        this.cb.DrawRenderer(renderer, material);
        Camera.main.AddCommandBuffer(CameraEvent.AfterForwardAlpha, this.cb);
    }

    void OnDestroy()
    {
        // Requires Camera.main to exist when the component is destroyed.
        Camera.main.RemoveCommandBuffer(CameraEvent.AfterForwardAlpha, this.cb);
    }
}
