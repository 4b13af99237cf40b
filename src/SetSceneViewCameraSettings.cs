/*
 * Also runs in edit mode: enables depth-normals on the main camera and binds one default texture
 * to two global shader properties.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SetSceneViewCameraSettings : MonoBehaviour
{
    public Texture2D terrainClipsDefaultTexture;

    void Start()
    {
        Camera.main.depthTextureMode |= DepthTextureMode.DepthNormals;
        Shader.SetGlobalTexture("TerrainClipsMaskTexture", terrainClipsDefaultTexture);
        Shader.SetGlobalTexture("TerrainClipsMaskTextureColor", terrainClipsDefaultTexture);
    }
}
