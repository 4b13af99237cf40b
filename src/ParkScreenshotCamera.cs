/*
 * Renders the whole park into a texture through a camera placed so that all buildable objects fit
 * in view, and saves the result as a PNG. The static takeScreenshot instantiates the camera
 * prefab, renders at 4096×4096, destroys the camera object, writes the file under Screenshots with
 * a timestamped name, shows a notification and opens the file. The instance method temporarily
 * changes global state (LOD bias, shadow distance, the culling target camera, material replacement
 * managers and people's transforms) and restores it after the render.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Parkitect.UI;
using UnityEngine;
using Random = UnityEngine.Random;

public class ParkScreenshotCamera : MonoBehaviour {
    private Camera screenshotCamera;

    /// <summary>
    /// Uses the first Camera found on this object or its children.
    /// </summary>
    void Awake() {
        this.screenshotCamera = GetComponentInChildren<Camera>();
    }

    public Texture2D takeScreenshot(int width, int height) {
        // The bounds start as the park's ground rectangle, but the first buildable mesh renderer
        // replaces them entirely, so the rectangle is kept only when no buildable renderer exists.
        bool init = false;
        Bounds bounds = new Bounds();
        bounds.Encapsulate(Vector3.zero);
        bounds.Encapsulate(new Vector3(0, 0, GameController.Instance.park.zSize));
        bounds.Encapsulate(new Vector3(GameController.Instance.park.xSize, 0, GameController.Instance.park.zSize));
        bounds.Encapsulate(new Vector3(GameController.Instance.park.xSize, 0, 0));

        foreach (SerializedMonoBehaviour serializedMonoBehaviour in GameController.Instance.getSerializedObjects()) {

            foreach (Renderer r in serializedMonoBehaviour.GetComponentsInChildren<Renderer>()) {
                // Counts only active mesh renderers whose nearest SerializedMonoBehaviour parent
                // is a BuildableObject.
                if (r is MeshRenderer && r.gameObject.activeInHierarchy && r.GetComponentInParent<SerializedMonoBehaviour>() is BuildableObject) {
                    if (!init) {
                        bounds = r.bounds;
                        init = true;
                    } else {
                        bounds.Encapsulate(r.bounds);
                    }
                }
            }

            // Material replacement managers stay disabled during the render and are re-enabled at
            // the end.
            foreach (MaterialReplacementManager materialReplacementManager in
                serializedMonoBehaviour.GetComponentsInChildren<MaterialReplacementManager>()) {
                materialReplacementManager.enabled = false;
            }
        }

        // put camera in a position to take a screenshot properly
        // reference: https://forum.unity.com/threads/calculating-distance-to-fit-object-to-view.206405/
        float radius = bounds.size.magnitude / 2f;
        // Converts the vertical field of view to a horizontal one through the aspect ratio and
        // uses the smaller, so the sphere fits in both directions. With 60° and an aspect of 1,
        // dist = 70.7 / sin 30° ≈ 141.4.
        var horizontalFov = 2f * Mathf.Atan(Mathf.Tan(screenshotCamera.fieldOfView * Mathf.Deg2Rad / 2f) *
                                            screenshotCamera.aspect) * Mathf.Rad2Deg;
        var fov = Mathf.Min(screenshotCamera.fieldOfView, horizontalFov);
        float dist = radius / (Mathf.Sin(fov * Mathf.Deg2Rad / 2f));

        screenshotCamera.transform.position = bounds.center;
        // An orthographic camera backs off by radius + 1 and sets its half-height to the radius,
        // so the view width depends on the aspect ratio.
        if (screenshotCamera.orthographic) {
            screenshotCamera.transform.position -= (radius + 1) * screenshotCamera.transform.forward;
            screenshotCamera.orthographicSize = radius;
        } else {
            screenshotCamera.transform.position -= (dist) * screenshotCamera.transform.forward;
            // Far plane = dist + diameter + 10, and the near plane is 15% of that rounded up: far
            // ≈ 292.8 gives near 44.
            screenshotCamera.farClipPlane = dist + bounds.size.magnitude + 10;
            screenshotCamera.nearClipPlane = Mathf.CeilToInt(screenshotCamera.farClipPlane * 0.15f);
        }

        Texture2D screenshotTexture;
        // A factor of 1 means the render size equals the requested size.
        int supersampleFactor = 1;
        float prevLodBias = QualitySettings.lodBias;
        float prevShadowDistance = QualitySettings.shadowDistance;
        {
            //force everything to the highest LOD
            QualitySettings.lodBias = float.PositiveInfinity;
            QualitySettings.shadowDistance = float.PositiveInfinity;

            CullingGroupManager.Instance.setTargetCamera(screenshotCamera);

            IList<Person> people = GameController.Instance.park.getPeople();
            var positions = new Vector3[people.Count];
            var rotations = new Quaternion[people.Count];
            // People without a parent are moved to their interpolated pose for drawing, and their
            // saved pose is restored right after the draw.
            for (int i = 0; i < people.Count; i++) {
                positions[i] = people[i].transform.position;
                rotations[i] = people[i].transform.rotation;
                if (people[i].transform.parent == null) {
                    people[i].transform.SetPositionAndRotation(people[i].interpolatedPosition, people[i].interpolatedRotation);
                }
            }
            //force all people to the LOD
            PersonLODManager personLODManager = new PersonLODManager();
            // Only people whose renderer is off are handed to the LOD manager.
            foreach (Person person in people)
            {
                if (!person.rendererEnabled)
                    personLODManager.add(person, true, true);
            }

            personLODManager.draw();

            for (int i = 0; i < people.Count; i++) {
                if (people[i].transform.parent == null) {
                    people[i].transform.SetPositionAndRotation(positions[i], rotations[i]);
                }
            }

            foreach (LightSequence lightSequence in GameController.Instance.park.getLightSequences())
                lightSequence.draw(screenshotCamera, forced: false);

            // The render target has a 24-bit depth buffer.
            RenderTexture renderTexture = new RenderTexture(width*supersampleFactor, height*supersampleFactor, 24);
            screenshotCamera.targetTexture = renderTexture;

            TerrainClipsMaskCamera terrainClipsMaskCamera = TerrainClipsMaskCamera.Instance;

            // The terrain clip mask is refreshed for this camera and rendered before the main
            // render, so it matches the screenshot view.
            if (terrainClipsMaskCamera != null) {
                terrainClipsMaskCamera.updateForCamera(screenshotCamera);
                terrainClipsMaskCamera.GetComponent<Camera>().Render();
            }

            screenshotTexture = new Texture2D(width*supersampleFactor, height*supersampleFactor, TextureFormat.RGB24, true);

            // The mesh chunks are submitted for this camera and the key light before the camera
            // renders.
            MeshChunker.Instance.render(screenshotCamera, GameController.Instance.lightRig.keyLight);
            screenshotCamera.Render();
            // ReadPixels copies from the active RenderTexture, so the target is made active just
            // for the read, and both the target and the active texture are cleared afterward.
            RenderTexture.active = renderTexture;
            screenshotTexture.ReadPixels(new Rect(0, 0, width*supersampleFactor, height*supersampleFactor), 0, 0);
            screenshotCamera.targetTexture = null;
            RenderTexture.active = null;

            Destroy(renderTexture);
        }
        // Restores the quality settings and points culling back at the main camera.
        QualitySettings.lodBias = prevLodBias;
        QualitySettings.shadowDistance = prevShadowDistance;
        CullingGroupManager.Instance.setTargetCamera(Camera.main);

        foreach (SerializedMonoBehaviour serializedMonoBehaviour in GameController.Instance.getSerializedObjects())
        {
            foreach (MaterialReplacementManager materialReplacementManager in
                serializedMonoBehaviour.GetComponentsInChildren<MaterialReplacementManager>())
            {
                materialReplacementManager.enabled = true;
            }
        }

        return screenshotTexture;
    }

    public static void takeScreenshot() {
        int width = 4096;
        int height = 4096;

        // The camera is a new instance of the prefab from AssetManager and is destroyed once the
        // texture has been read.
        ParkScreenshotCamera parkScreenshotCamera = Instantiate(ScriptableSingleton<AssetManager>.Instance.parkScreenshotCameraGO);

        Texture2D img = parkScreenshotCamera.takeScreenshot(width, height);

        Destroy(parkScreenshotCamera.gameObject);

        // The texture is encoded before being destroyed, so only the PNG bytes remain.
        byte[] bytes = img.EncodeToPNG();
        Destroy(img);

        string url = getScreenshotFilePath(width, height);
        // Creates the Screenshots folder if needed before writing.
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(url));
        File.WriteAllBytes(url, bytes);

        NotificationBar.Instance.addNotification(new Notification(I18N.GetString("Screenshot saved"),
            I18N.GetString("Saved as {0}", url)));
        // Opens the saved file with the system's default handler.
        Application.OpenURL(url);
    }

    /// <summary>
    /// Builds a name such as screen_4096x4096_ followed by the local time formatted as
    /// yyyy-MM-dd_HH-mm-ss, inside the Screenshots folder resolved by FilePaths.
    /// </summary>
    public static String getScreenshotFilePath(int width, int height) {
        return FilePaths.getFolderPath(
            "Screenshots/" + String.Format("screen_{0}x{1}_{2}.png", width, height, DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss")));
    }
}
