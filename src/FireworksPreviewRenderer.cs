/*
 * Renders a looping preview of a fireworks effect into a render texture. loadFireworks stores a
 * prepared copy of the settings, activates the object and computes the bounds the effect will
 * fill. While settings are loaded, Update frames those bounds with the camera each frame and
 * restarts the firework coroutine whenever it finishes. When new settings arrive, Update first
 * stops the running effect and clears its spawned objects. unloadFireworks tears everything down
 * and deactivates the object, and the single instance is created lazily from a prefab.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.VFX;

public class FireworksPreviewRenderer : MonoBehaviour
{
        public Camera previewRendererCamera;

        private static FireworksPreviewRenderer __instance;

        /// <summary>
        /// The render texture is 768×573 pixels with a 24-bit depth buffer.
        /// </summary>
        private const int textureWidth = 768;
        private const int textureHeight = 573;

        private Fireworks.Settings fireworksSettings;
        /// <summary>
        /// Set by loadFireworks and cleared in Update after the previous effect's objects have been
        /// stopped and scheduled for destruction.
        /// </summary>
        private bool fireworkSettingsDirty;
        private Bounds fireworksBounds;
        private GameObject spawnObject;
        private Transform spawn;
        private Coroutine fireworksCoroutine;
        /// <summary>
        /// True while startFirework is running; Update starts a new run as soon as it is false,
        /// which makes the preview loop.
        /// </summary>
        private bool fireworkIsRunning;

        /// <summary>
        /// Computed in updateCameraBounds and read every frame by applyCameraPosition.
        /// </summary>
        private Vector3 maxBoundsSize;
        private float maxBoundsRadius;
        private float cameraDistance;
        private Vector3 originalCameraForward;

        public static FireworksPreviewRenderer Instance
        {
                get
                {
                        if (__instance == null)
                        {
                                // Awake runs during Instantiate, so the new instance is already
                                // moved aside and deactivated before it is returned.
                                __instance = Instantiate(AssetManager.Instance.fireworksPreviewRendererGO);
                        }

                        return __instance;
                }
        }

        public static void cleanup()
        {
                if (__instance != null)
                {
                        // This destroys the component, and its OnDestroy releases the texture and
                        // clears __instance.
                        Destroy(Instance);
                        __instance = null;
                }
        }

        public RenderTexture renderTexture { get; private set; }

        /// <summary>
        /// The renderer is parked at (-100, -100, -100) and stays inactive until loadFireworks
        /// turns it on.
        /// </summary>
        private void Awake()
        {
                transform.position = new Vector3(-100f, -100f, -100f);
                gameObject.SetActive(false);

                // The texture is taken from Unity's temporary pool and must be returned with
                // ReleaseTemporary, which OnDestroy does.
                renderTexture = RenderTexture.GetTemporary(textureWidth, textureHeight, 24);
                renderTexture.name = "FireworksPreviewRenderer";
                previewRendererCamera.targetTexture = renderTexture;
                previewRendererCamera.enabled = true;

                // Captured once and used as the base orientation for every later camera placement.
                originalCameraForward = previewRendererCamera.transform.forward;

                spawnObject = new GameObject("Preview spawn");
                spawnObject.layer = 22;
                spawn = spawnObject.transform;
                spawn.SetParent(transform);
                spawn.localPosition = Vector3.zero;
        }

        private void OnDestroy()
        {
                __instance = null;

                RenderTexture.ReleaseTemporary(renderTexture);

                unloadFireworks();
                if (spawnObject)
                {
                        Destroy(spawnObject);
                }
        }

        private void Update()
        {
                if (fireworksSettings != null)
                {
                        applyCameraPosition();

                        // Children are destroyed with a 0.1 s delay, after their VisualEffects
                        // have been stopped and disabled.
                        if (fireworkSettingsDirty)
                        {
                                if (fireworkIsRunning)
                                {
                                        if (fireworksCoroutine != null)
                                        {
                                                StopCoroutine(fireworksCoroutine);
                                        }

                                        fireworksCoroutine = null;
                                        fireworkIsRunning = false;
                                }

                                VisualEffect[] vfxs = spawn.GetComponentsInChildren<VisualEffect>();
                                foreach (VisualEffect vfx in vfxs)
                                {
                                        vfx.Stop();
                                        vfx.enabled = false;
                                }

                                foreach (Transform child in spawn)
                                {
                                        Destroy(child.gameObject, 0.1f);
                                }

                                fireworkSettingsDirty = false;
                        }

                        if (!fireworkIsRunning)
                        {
                                fireworksCoroutine = StartCoroutine(startFirework());
                        }
                }
        }

        /// <summary>
        /// The vertical component of the original camera forward is kept and combined with the main
        /// camera's horizontal heading, scaled by 1 minus that component's length. Example: an
        /// original forward of (0, -0.5, 0.866) and a heading of (1, 0, 0) give (0.5, -0.5, 0),
        /// normalised to about (0.707, -0.707, 0).
        /// </summary>
        private void applyCameraPosition()
        {
                Vector3 playerForward = Camera.main.transform.forward;
                Vector3 flatForward = Vector3.ProjectOnPlane(playerForward, Vector3.up);

                Vector3 cameraForward = originalCameraForward;

                // only rotate if the view has a horizontal direction
                if (flatForward.sqrMagnitude > 0.01f)
                {
                        Vector3 originalFlatForward = originalCameraForward - Vector3.ProjectOnPlane(originalCameraForward,
                                Vector3.up);
                        Vector3 flatRequired = flatForward.normalized * (1f - originalFlatForward.magnitude);
                        cameraForward = (originalFlatForward + flatRequired).normalized;
                }

                previewRendererCamera.transform.rotation = Quaternion.LookRotation(cameraForward, Vector3.up);
                previewRendererCamera.transform.position = fireworksBounds.center;
                if (previewRendererCamera.orthographic)
                {
                        previewRendererCamera.transform.position -= (maxBoundsRadius + 1) *
                                                                     previewRendererCamera.transform
                                                                             .forward; // put camera behind firework
                        // An orthographic size equal to the radius spans the bounding sphere's
                        // diameter vertically, and the camera is backed off by the radius plus 1.
                        previewRendererCamera.orthographicSize = maxBoundsRadius;
                }
                else
                {
                        previewRendererCamera.transform.position -= cameraDistance *
                                                                     previewRendererCamera.transform
                                                                             .forward; // put camera behind firework

                        // The far plane covers the whole bounding sphere plus 10 units of margin,
                        // and the near plane sits at 0.2 times the distance. Example: a distance
                        // of 6 and a radius of 3 give a far plane of 22 and a near plane of 1.2.
                        previewRendererCamera.farClipPlane = cameraDistance + maxBoundsRadius * 2f + 10;
                        previewRendererCamera.nearClipPlane = cameraDistance / 2 * 0.4f;
                }
        }

        private IEnumerator startFirework()
        {
                fireworkIsRunning = true;

                // When the fireworks allow a changeable duration, the duration is set to the fixed
                // value 312478; otherwise it is set to 0.
                if (fireworksSettings.fireworks.canChangeDuration)
                {
                        fireworksSettings.duration = 312478f;
                }
                else
                {
                        fireworksSettings.duration = 0f;
                }

                // Stepping the enumerator by hand forwards its yields, and lets fireworkIsRunning
                // be cleared once it ends so Update can restart it.
                IEnumerator fireworksEnumerator = fireworksSettings.fireworks.execute(spawn.transform,
                        fireworksSettings, FireworksLaunch.Settings.Default, spawn.transform);
                while (fireworksEnumerator.MoveNext())
                {
                        yield return fireworksEnumerator.Current;
                }

                fireworkIsRunning = false;
        }

        public void loadFireworks(Fireworks.Settings settings)
        {
                // All of the changes below apply to the result of settings.copy(). Colors 1 and 2
                // are multiplied by 1.3 in all four channels, so (0.5, 0.2, 0.1, 1) becomes (0.65,
                // 0.26, 0.13, 1.3).
                fireworksSettings = (Fireworks.Settings) settings.copy();
                fireworkSettingsDirty = true;
                fireworksSettings.ignoreSmoke = true;
                fireworksSettings.setColor(1, fireworksSettings.getColor(1) * 1.3f);
                fireworksSettings.setColor(2, fireworksSettings.getColor(2) * 1.3f);

                // Activating the object lets Update run; fireworksSettings must already be set,
                // because updateCameraBounds reads it.
                gameObject.SetActive(true);

                updateCameraBounds();
        }

        private void updateCameraBounds()
        {
                // The bounds start as a zero-size box at the renderer's origin, so the spawn point
                // is always included.
                fireworksBounds = new Bounds(transform.TransformPoint(Vector3.zero), Vector3.zero);

                // LAUNCH
                FireworksLaunch launch = fireworksSettings.fireworks.getLaunch();
                Vector3 launchPosition = spawn.position;
                if (launch != null)
                {
                        launchPosition = launch.createLaunchHandle(spawn, fireworksSettings,
                                FireworksLaunch.Settings.Default).calculateEndPosition();
                        fireworksBounds.Encapsulate(launchPosition);
                }

                // EXPLOSION
                FireworksExplosion explosion = fireworksSettings.fireworks.getExplosion();
                if (explosion != null)
                {
                        Parkitect.UI.PreviewBounds[] previewBounds =
                                explosion.GetComponentsInChildren<Parkitect.UI.PreviewBounds>();

                        foreach (Parkitect.UI.PreviewBounds itPreviewBounds in previewBounds)
                        {
                                // Each PreviewBounds box is moved by its transformed centre plus
                                // the launch end position and scaled by sizeScale before it is
                                // merged into the bounds.
                                var transformedBounds = itPreviewBounds.bounds;
                                transformedBounds.center =
                                        itPreviewBounds.transform.TransformPoint(transformedBounds.center) +
                                        launchPosition;
                                transformedBounds.size = transformedBounds.size * fireworksSettings.sizeScale;

                                fireworksBounds.Encapsulate(transformedBounds);
                        }
                }

                maxBoundsSize = fireworksBounds.size;
                // The radius is half the box diagonal; for example, a size of (2, 4, 4) has a
                // diagonal of 6 and a radius of 3.
                maxBoundsRadius = maxBoundsSize.magnitude / 2;

                // The angle is converted through tan and the aspect ratio into the angle across
                // the width, and the narrower of the two angles is used. Example: 60° at 768/573
                // gives about 75.5°, so 60° is kept, and the distance becomes radius / sin 30°,
                // which is twice the radius.
                float fovVertical = 2 * Mathf.Atan(Mathf.Tan(
                        previewRendererCamera.fieldOfView * Mathf.Deg2Rad / 2) * previewRendererCamera.aspect) *
                                    Mathf.Rad2Deg;
                float fov = Mathf.Min(previewRendererCamera.fieldOfView, fovVertical);
                cameraDistance = maxBoundsRadius / Mathf.Sin(fov * Mathf.Deg2Rad / 2);
        }

        /// <summary>
        /// Unlike Update, this destroys the children immediately, and deactivating the object stops
        /// Update from restarting the preview; it is also called from OnDestroy.
        /// </summary>
        public void unloadFireworks()
        {
                if (fireworkIsRunning)
                {
                        if (fireworksCoroutine != null)
                        {
                                StopCoroutine(fireworksCoroutine);
                        }

                        fireworksCoroutine = null;
                        fireworkIsRunning = false;
                }

                VisualEffect[] vfxs = spawn.GetComponentsInChildren<VisualEffect>();
                foreach (VisualEffect vfx in vfxs)
                {
                        vfx.Stop();
                        vfx.enabled = false;
                }

                foreach (Transform child in spawn)
                {
                        Destroy(child.gameObject);
                }

                fireworksSettings = null;
                gameObject.SetActive(false);
        }

        public delegate void OnRendered(GameObject gameObject, Texture preview);
}
