/*
 * Takes a framed screenshot of a group of objects with a child camera, and returns it as an RGBA32
 * texture. takeScreenshot first disables material replacement and chunked mesh components and
 * moves qualifying renderers onto layer 22. It then builds one bounding box, fits the camera to
 * the bounding sphere of that box, and overrides ambient light and shadow distance. It renders at
 * twice the requested size, scales down with a Lanczos filter, and then undoes every temporary
 * change in reverse. moveObjects and rotateObjects move or turn a set of objects while skipping
 * any that sits under another member of the set.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class BlueprintScreenshotCamera : MonoBehaviour {
    
    private Camera screenshotCamera;

    void Awake() {
        screenshotCamera = this.GetComponentInChildren<Camera>();
    }

    /**
     * Return a screenshot in format RGBA32
     */
    public Texture2D takeScreenshot(int width, int height, params GameObject[] gameObjects) {
        Vector3 centerOfMass = gameObjects[0].transform.position;

        // Keeps the exact arrays that were disabled, so only those meshes are enabled again
        // afterwards.
        List<ChunkedMesh[]> deactivatedChunkedMeshes = new List<ChunkedMesh[]>(gameObjects.Length);

        bool hasInitialized = false;
        Bounds bounds = new Bounds();
        foreach (GameObject gameObject in gameObjects) {
            foreach (var materialReplacement in gameObject.GetComponentsInChildren<MaterialReplacementManager>()) {
                materialReplacement.enabled = false;
            }

            // Inactive children are included here, unlike the renderer search below, so their
            // chunked meshes are disabled as well.
            var chunkedMeshes = gameObject.GetComponentsInChildren<ChunkedMesh>(true);
            
            if (chunkedMeshes.Length > 0) {
                deactivatedChunkedMeshes.Add(chunkedMeshes);
                foreach (var chunkedMesh in chunkedMeshes) {
                    chunkedMesh.enabled = false;
                }
            }

            Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();

            foreach (Renderer renderer in renderers) {
                if (renderer is MeshRenderer || renderer is SkinnedMeshRenderer) {
                    if (renderer.gameObject.activeInHierarchy) {
                        // A squared size under 0.00001 means a diagonal shorter than about 0.003
                        // units. Such renderers neither join the bounds nor change layer.
                        if (renderer.bounds.size.sqrMagnitude < 0.00001f) {
                            // skip empty objects
                            continue;
                        }

                        // Renderers already on layer 22 or 25, or already carrying a
                        // TemporaryLayerReplacement, are left alone. Every added replacement is
                        // killed at the end of the method.
                        if (renderer.gameObject.layer != 22 &&
                            renderer.gameObject.layer != 25 &&
                            renderer.gameObject.GetComponent<TemporaryLayerReplacement>() == null) {
                            renderer.gameObject.AddComponent<TemporaryLayerReplacement>().setLayer(22);
                        }

                        // The first qualifying renderer seeds the bounds, and later ones grow it.
                        // If none qualifies, bounds stays zero-sized at the origin, and the radius
                        // below is 0.
                        if (!hasInitialized) {
                            bounds = renderer.bounds;
                            hasInitialized = true;
                        }
                        else {
                            bounds.Encapsulate(renderer.bounds);
                        }
                    }
                }
            }
        }

        float orghinalShadowDistance = QualitySettings.shadowDistance;

        float boundingSphereRadius = bounds.size.magnitude / 2;
        // fieldOfView is the vertical angle, so this converts it to the horizontal angle for the
        // camera's aspect. Taking the smaller of the two fits the sphere in both directions. For
        // example, at 60 degrees vertical and an aspect of 0.5, horizontal is about 32.2 degrees,
        // and that value is used.
        float fovAutoCalculated = 2*Mathf.Atan(Mathf.Tan(screenshotCamera.fieldOfView * Mathf.PI / 180 / 2) * screenshotCamera.aspect) * 180 / Mathf.PI;
        float fov = Mathf.Min(screenshotCamera.fieldOfView, fovAutoCalculated);
        // Distance at which the sphere just touches the view cone. For example, a radius of 10 at
        // a fov of 60 gives 10 / sin 30 = 20.
        float distance = boundingSphereRadius / Mathf.Sin(fov * Mathf.PI / 180 / 2);

        screenshotCamera.transform.position = bounds.center;
        if (screenshotCamera.orthographic) {
            // Orthographic framing needs no distance. The camera backs off one unit past the
            // sphere, and orthographicSize equals the radius.
            screenshotCamera.transform.position -= (boundingSphereRadius + 1) * screenshotCamera.transform.forward;
            screenshotCamera.orthographicSize = boundingSphereRadius;
        }
        else {
            screenshotCamera.transform.position -= distance * screenshotCamera.transform.forward;
            // For example, a radius of 10 with distance 20 gives far = 20 + 20 + 10 = 50, and near
            // = min(ceil(7.5), 20 - 10) = 8.
            screenshotCamera.farClipPlane = distance + bounds.size.magnitude + 10;
            // The near plane is 15% of the far plane, rounded up, to keep depth precision across a
            // wide range of scene sizes, but never beyond the front of the bounding sphere.
            screenshotCamera.nearClipPlane = Mathf.Min(Mathf.CeilToInt(screenshotCamera.farClipPlane * 0.15f), distance - boundingSphereRadius);
        }

        // ambient with real light lighting interferes with the cubemap lighting
        Color previousAmbientLight = RenderSettings.ambientLight;
        RenderSettings.ambientLight = ScriptableSingleton<AssetManager>.Instance.defaultAmbientColor;

        // Ten times the far plane keeps shadows drawn across the whole framed object. The original
        // value is restored before returning.
        QualitySettings.shadowDistance = screenshotCamera.farClipPlane * 10;

        const int oversampling = 2;
        // The render is taken at twice each dimension and scaled down later. For example, a 512 by
        // 512 request renders at 1024 by 1024.
        RenderTexture renderTexture = new RenderTexture(width*oversampling, height*oversampling, 24);
        screenshotCamera.targetTexture = renderTexture;
        Texture2D screenshot = new Texture2D(width*oversampling, height*oversampling, TextureFormat.ARGB32, true);
        screenshotCamera.Render();
        // ReadPixels copies from the active render texture, so this texture must be made active
        // before the call and cleared after it.
        RenderTexture.active = renderTexture;
        screenshot.ReadPixels(new Rect(0, 0, width*oversampling, height*oversampling), 0, 0);
        screenshotCamera.targetTexture = null;
        RenderTexture.active = null;
        Destroy(renderTexture);

        Color32[] pixels = screenshot.GetPixels32();
        int screenshotWidth = screenshot.width;

        screenshot = null;

        // Takes the oversampled width as the source stride and returns a width by height array for
        // the final texture.
        pixels = ScaleUnityTexture.ScaleLanczos(pixels, screenshotWidth, width, height);
      
        screenshot = new Texture2D(width, height, TextureFormat.RGBA32, false);
        screenshot.SetPixels32(pixels);

        // Cleanup runs in the reverse order of setup: chunked meshes first, then material
        // replacements and temporary layers, then global render settings.
        foreach (ChunkedMesh[] foldedChunkedMeshes in deactivatedChunkedMeshes) {
            foreach (ChunkedMesh foldedChunkedMesh in foldedChunkedMeshes) {
                foldedChunkedMesh.enabled = true;
            }
        }

        foreach (GameObject gameObject in gameObjects) {
            foreach (var materialReplacement in gameObject.GetComponentsInChildren<MaterialReplacementManager>()) {
                materialReplacement.enabled = true;
            }
            
            foreach (TemporaryLayerReplacement temporaryLayerReplacement in gameObject.GetComponentsInChildren<TemporaryLayerReplacement>()) {
                temporaryLayerReplacement.Kill();
            }
        }
        
        QualitySettings.shadowDistance = orghinalShadowDistance;
        RenderSettings.ambientLight = previousAmbientLight;

        return screenshot;
    }

    // PARTIALLY NOT USED
    private void moveObjects(GameObject[] gameObjects, Vector3 translation) {
        foreach (GameObject gameObject in gameObjects) {
            // isChildContained stays true only when the object is not under any other member of
            // the array. This means a parent and its child are not both translated, which would
            // move the child twice.
            bool isChildContained = true;
            foreach (GameObject parent in gameObjects) {
                if (gameObject == parent) {
                    continue;
                }

                if (gameObject.transform.IsChildOf(parent.transform)) {
                    isChildContained = false;
                    break;
                }
            }

            if (isChildContained) {
                gameObject.transform.position += translation;
            }
        }
    }

    /// <summary>
    /// Uses the same parent filtering as moveObjects, so a child is rotated only through its listed
    /// ancestor.
    /// </summary>
    private void rotateObjects(GameObject[] gameObjects, Vector3 point, Vector3 axis, float angle) {
        foreach (GameObject gameObject in gameObjects) {
            bool isChildContained = true;
            foreach (GameObject parent in gameObjects) {
                if (gameObject == parent) {
                    continue;
                }

                if (gameObject.transform.IsChildOf(parent.transform)) {
                    isChildContained = false;
                    break;
                }
            }

            if (isChildContained) {
                gameObject.transform.RotateAround(point, axis, angle);
            }
        }
    }
}
