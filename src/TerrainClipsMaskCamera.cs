/*
 * Sits on a camera and makes it mirror a target camera, normally Camera.main, every LateUpdate. It
 * renders into a colour texture and a separate depth texture of the target's pixel size. Both are
 * published as global shader textures: TerrainClipsMaskTexture for depth and
 * TerrainClipsMaskTextureColor for colour. The textures are rebuilt when the target's size changes
 * or they are lost, and are released on destroy.
 */
using UnityEngine;

public class TerrainClipsMaskCamera : MonoBehaviour {
    /// <summary>
    /// Set by the most recent Awake and cleared in OnDestroy.
    /// </summary>
    private static TerrainClipsMaskCamera __instance;
    public static TerrainClipsMaskCamera Instance => __instance;

    public Camera clipMaskCamera { get; private set; }
    private RenderTexture colorRenderTexture;
    private RenderTexture renderTexture;

    private void Awake() {
        __instance = this;
        clipMaskCamera = GetComponent<Camera>();
    }

    /// <summary>
    /// Binds the colour buffer of one texture and the depth buffer of another to the mask camera,
    /// then exposes both to every shader.
    /// </summary>
    private void createRenderTextures(Camera targetCamera) {
        colorRenderTexture =
            new RenderTexture(targetCamera.pixelWidth, targetCamera.pixelHeight, 0, RenderTextureFormat.Default);
        colorRenderTexture.Create();

        // Depth-only format with a 24-bit depth buffer.
        renderTexture = new RenderTexture(targetCamera.pixelWidth, targetCamera.pixelHeight, 24, RenderTextureFormat.Depth);
        renderTexture.Create();

        clipMaskCamera.SetTargetBuffers(colorRenderTexture.colorBuffer, renderTexture.depthBuffer);
        Shader.SetGlobalTexture("TerrainClipsMaskTexture", renderTexture);
        Shader.SetGlobalTexture("TerrainClipsMaskTextureColor", colorRenderTexture);
    }

    private void LateUpdate() {
        // Camera.main can be null, and updateForCamera returns early in that case.
        updateForCamera(Camera.main);
    }

    public void updateForCamera(Camera targetCamera) {
        if (targetCamera == null) return;

        // Rebuilds when there is no texture yet, when the target's resolution changed (such as a
        // window resize), or when the GPU texture is no longer created.
        if (colorRenderTexture == null || colorRenderTexture.width != targetCamera.pixelWidth || colorRenderTexture.height != targetCamera.pixelHeight || !colorRenderTexture.IsCreated()) {
            // Unbinds the camera before the old textures are released.
            clipMaskCamera.targetTexture = null;

            if (colorRenderTexture != null) colorRenderTexture.Release();
            if (renderTexture != null) renderTexture.Release();

            createRenderTextures(targetCamera);
        }

        // Copies the projection and, below, the pose so that the mask renders the same view as the
        // target camera pixel for pixel.
        clipMaskCamera.orthographic = targetCamera.orthographic;
        clipMaskCamera.orthographicSize = targetCamera.orthographicSize;
        clipMaskCamera.nearClipPlane = targetCamera.nearClipPlane;
        clipMaskCamera.farClipPlane = targetCamera.farClipPlane;
        clipMaskCamera.fieldOfView = targetCamera.fieldOfView;

        clipMaskCamera.transform.position = targetCamera.transform.position;
        clipMaskCamera.transform.rotation = targetCamera.transform.rotation;
    }

    private void OnDestroy() {
        // Unbinds and releases the GPU textures, then clears the static instance.
        clipMaskCamera.targetTexture = null;
        colorRenderTexture?.Release();
        renderTexture?.Release();
        
        __instance = null;
    }
}
