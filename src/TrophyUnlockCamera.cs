/*
 * Drives the scenario-completion sequence on the campaign map from this camera. On a scenario's
 * first token, animateTrophy detaches the marker's trophy and has renderTrophyUnlock frame it and
 * start the sparkles. It then fades in blur, overlays and music, waits for a click, raises the
 * trophy, restores it and drops it back onto the marker. On later tokens it only waits. Both paths
 * then play token effects, update the marker and deactivate this object. Meanwhile Update orbits
 * the camera around the pivot that renderTrophyUnlock sets.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.Timeline;
using UnityStandardAssets.ImageEffects;

public class TrophyUnlockCamera : MonoBehaviour
{
    public Canvas scenarioCompleteCanvas;
    public Canvas lensFlareCanvas;
    public PostProcessVolume postProcessVolume;
    public TMPro.TextMeshProUGUI completedScenarioMessage;
    public ScreenWipeImageEffect screenWipeImageEffect;
    public AnimationCurve wipeAnimationCurve;
    public ParticleSystem sparkleParticles;

    private Camera trophyCamera;
    private GameObject trophy;
    private Vector3 pivot;
    /// <summary>
    /// Also reused as a 10-unit margin for the far clip plane and the lens flare canvas distance.
    /// </summary>
    private const float defaultRotationSpeed = 10f;
    private float rotationSpeed;

    private void Awake()
    {
        trophyCamera = GetComponent<Camera>();
    }

    /// <summary>
    /// Frames the trophy by fitting a bounding sphere to its active meshes and backing the camera
    /// off along its forward axis until that sphere fits the narrower field of view. It then sets
    /// the orbit pivot and the sparkle emitter.
    /// </summary>
    private void renderTrophyUnlock(ScenarioMarker completedScenarioMarker)
    {
        rotationSpeed = defaultRotationSpeed;

        trophy.gameObject.SetActive(true);
        trophy.transform.position = new Vector3(-100, -100, -100);
        trophy.transform.up = Vector3.up;

        // calculate the bounds of the trophy
        var isSet = false;
        var completeTrophyBounds = new Bounds();

        foreach (var childRenderer in trophy.GetComponentsInChildren<Renderer>())
        {
            if (!(childRenderer is MeshRenderer || childRenderer is SkinnedMeshRenderer))
                continue;

            if (!childRenderer.gameObject.activeInHierarchy)
                continue;

            // The first renderer seeds the bounds, because encapsulating into a default Bounds
            // would also take in the world origin. With no qualifying renderer the bounds stay
            // empty at the origin and the radius is 0.
            if (!isSet)
            {
                completeTrophyBounds = childRenderer.bounds;
                isSet = true;
            }
            else
            {
                completeTrophyBounds.Encapsulate(childRenderer.bounds);
            }
        }

        var boundsEstimate = completeTrophyBounds;
        var boundsEstimateSize = boundsEstimate.size;

        // calculate the radius of a sphere around trophy
        var radius = boundsEstimateSize.magnitude / 2;

        // calculate the actual hfov in degrees:
        float vFOVInRad = Mathf.Deg2Rad * trophyCamera.fieldOfView / 2f;
        // fieldOfView is vertical, and this converts it to horizontal: a vertical 60° at 16:9
        // gives tan 30° × 1.778 ≈ 1.026, so about 91.5°, and fFov keeps 60°.
        float hFOVInRad = 2f * Mathf.Atan(Mathf.Tan(vFOVInRad) * trophyCamera.aspect);
        var hFOV = Mathf.Rad2Deg * hFOVInRad;
        var fFov = Mathf.Min(trophyCamera.fieldOfView, hFOV);

        //-----------------------
        // see https://answers.unity.com/questions/819587/optimal-rendering-distance-with-fog.html
        var distance = radius / Mathf.Sin(Mathf.Deg2Rad * fFov / 2); // a + b

        // set cam position at the center of the bounds, and pull it away until it has enough room to see the whole object
        trophyCamera.transform.position = boundsEstimate.center;

        // be sure you know what's your cam orthographic state
        if (trophyCamera.orthographic)
        {
            // Orthographic: steps back just past the sphere and sizes the view to its radius.
            trophyCamera.transform.position -= (radius + 1) * trophyCamera.transform.forward;
            trophyCamera.orthographicSize = radius;
        }
        else
        {
            // A sphere of radius r fits a view angle f at distance r / sin(f/2). A 2×4×4 box has
            // magnitude 6, so the radius is 3 and the distance at 60° is 6.
            trophyCamera.transform.position -= distance * trophyCamera.transform.forward;
            // The far plane reaches past the whole sphere plus a 10-unit margin, and the lens
            // flare canvas sits 10 units in front of it.
            trophyCamera.farClipPlane = distance + boundsEstimateSize.magnitude + defaultRotationSpeed;
            lensFlareCanvas.planeDistance = trophyCamera.farClipPlane - defaultRotationSpeed;
            trophyCamera.nearClipPlane = 0.5f;
        }

        // adjust the vertical position of trophy
        trophy.transform.position += Vector3.up * completedScenarioMarker.trophyAnimationYOffset;

        // set the pivot point to the center of the trophy
        pivot = trophy.transform.position;

        // setup sparkles particles
        var sparkleTrophyMeshFilter = trophy.GetComponentInChildren<MeshFilter>();
        // The pivot is taken after the vertical offset, so the orbit centres on the raised trophy.
        // Without a MeshFilter the sparkles are hidden and the method ends here.
        if (sparkleTrophyMeshFilter == null)
        {
            sparkleParticles.gameObject.SetActive(false);
            return;
        }

        sparkleParticles.gameObject.SetActive(true);
        // Unparented so the copied position, rotation and scale apply directly; the shape emits
        // from the first MeshFilter's shared mesh.
        sparkleParticles.transform.parent = null;
        sparkleParticles.transform.position = trophy.transform.position;
        sparkleParticles.transform.rotation = trophy.transform.rotation;
        sparkleParticles.transform.localScale = trophy.transform.localScale;
        var sparkleShape = sparkleParticles.shape;
        sparkleShape.mesh = sparkleTrophyMeshFilter.sharedMesh;

        sparkleParticles.Play();
    }

    /// <summary>
    /// Runs as a coroutine; unscaled time and realtime waits are used so the sequence plays
    /// regardless of Time.timeScale.
    /// </summary>
    public IEnumerator animateTrophy(ScenarioMarker completedScenarioMarker)
    {
        var previousTokenCount =
            CampaignProgress.Instance.getPreviousTokenCount(completedScenarioMarker.scenarioGUID);
        var tokenCount = CampaignProgress.Instance.getTokenCount(completedScenarioMarker.scenarioGUID);

        // The marker is set to the old token count first and switched to the new one only after
        // the token effects.
        completedScenarioMarker.setUnlockState(previousTokenCount);

        var scenarioCompleteCanvasGroup = scenarioCompleteCanvas.GetComponent<CanvasGroup>();
        var lensFlareCanvasGroup = lensFlareCanvas.GetComponent<CanvasGroup>();

        // The full trophy sequence runs only when the scenario had no token before; otherwise the
        // overlays are cleared and a 2-second wait takes its place.
        if (previousTokenCount == 0)
        {
            trophy = completedScenarioMarker.trophy;

            // save original trophy rotation for animation
            Vector3 finalTrophyPosition = trophy.transform.localPosition;
            // Local position, world rotation and parent are saved so the trophy can be put back
            // after it is detached.
            Quaternion finalTrophyRotation = trophy.transform.rotation;
            Transform finalTrophyParent = trophy.transform.parent;

            trophy.transform.parent = null;

            // Rotators stay paused while the trophy is framed and resume when it is raised.
            foreach (DecoRotatorMap t in trophy.GetComponentsInChildren<DecoRotatorMap>())
            {
                t.pauseRotation = true;
            }

            renderTrophyUnlock(completedScenarioMarker);

            var blur = Camera.main.gameObject.GetComponent<BlurOptimized>();
            blur.enabled = true;
            blur.blurSize = 3.0f;

            scenarioCompleteCanvas.gameObject.SetActive(true);
            scenarioCompleteCanvasGroup.alpha = 1.0f;
            lensFlareCanvasGroup.alpha = 1.0f;
            postProcessVolume.weight = 1.0f;
            screenWipeImageEffect.weight = 1.0f;

            completedScenarioMessage.text = I18N.GetString("You finished {0}!",
                completedScenarioMarker.scenarioFile.getName());
            SoundAssetManager.Instance.worldSoundEffectsMixerGroup.RuntimeVolume = 0.0f;
            CampaignMapController.Instance.splashMenu.backgroundMusicMapInstance.SetVolume(0.0f);
            CampaignMapController.Instance.splashMenu.ambianceMapInstance?.SetVolume(0.0f);

            yield return new WaitForSecondsRealtime(0.75f);

            SoundAssetManager.Instance.introMusicTrophyUnlock.play2D();
            SoundAssetManager.Instance.backgroundMusicTrophyUnlock.play2D();

            // animate wipe
            {
                var t = 0.0f;
                // Dividing by 1.5 makes the wipe last 1.5 seconds, shaped by wipeAnimationCurve.
                while (t < 1.0f)
                {
                    // progress
                    t = Mathf.Clamp01(t + Time.unscaledDeltaTime / 1.5f);
                    screenWipeImageEffect.weight = wipeAnimationCurve.Evaluate(t);

                    yield return null;
                }
            }

            // Waits, frame by frame, until the left mouse button is down.
            while (true)
            {
                if (Input.GetMouseButton(0))
                    break;

                yield return null;
            }

            // raise up trophy
            Vector3 trophyRaiseStartPosition = trophy.transform.position;
            Vector3 trophyRaiseEndPosition = trophyRaiseStartPosition + Vector3.up * 10f;

            foreach (DecoRotatorMap t in trophy.GetComponentsInChildren<DecoRotatorMap>())
            {
                t.pauseRotation = false;
            }

            sparkleParticles.Stop();
            SoundAssetManager.Instance.campaignTrophyAway.play2D();
            SoundAssetManager.Instance.backgroundMusicTrophyUnlock.stop();

            // animate pan back
            {
                var t = 0.0f;
                while (t < 1.0f)
                {
                    // Multiplying by 3 gives about a third of a second. Over that time the trophy
                    // rises 10 units eased by Mathfx.Coserp, rotationSpeed grows from 10 to 210,
                    // sounds return to full volume and the overlays fade. The lens flare fades
                    // twice as fast and is gone by t = 0.5.
                    t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 3);
                    trophy.transform.position = Vector3.Lerp(
                        trophyRaiseStartPosition, trophyRaiseEndPosition,
                        Mathfx.Coserp(0, 1f, t)
                    );

                    rotationSpeed = defaultRotationSpeed + t * 200f;

                    scenarioCompleteCanvasGroup.alpha = 1.0f - t;
                    lensFlareCanvasGroup.alpha = Mathf.Clamp01(1.0f - t * 2.0f);
                    postProcessVolume.weight = 1.0f - t;
                    SoundAssetManager.Instance.worldSoundEffectsMixerGroup.RuntimeVolume = t;
                    CampaignMapController.Instance.splashMenu.backgroundMusicMapInstance.SetVolume(t);
                    CampaignMapController.Instance.splashMenu.ambianceMapInstance?.SetVolume(t);

                    yield return null;
                }
            }

            {
                var t = 0.0f;
                while (t < 1.0f)
                {
                    // Blur eases out over 0.2 seconds and is then switched off.
                    t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 5);
                    blur.blurSize = 3.0f - 3.0f * t;
                    yield return null;
                }
            }

            blur.enabled = false;

            // reset trophy to final location
            trophy.transform.rotation = finalTrophyRotation;
            // Rotation and parent are restored before the fall, so the fall runs in the marker's
            // local space.
            trophy.transform.parent = finalTrophyParent;
            // The fall starts 10 units along the restored up direction from the saved local
            // position and lasts half a second.
            Vector3 trophyFallStartPosition = finalTrophyPosition +
                                              finalTrophyRotation * Vector3.up * 10f;

            // animate trophy fall
            {
                var t = 0.0f;
                while (t < 1.0f)
                {
                    t = Mathf.Clamp01(t + Time.unscaledDeltaTime * 2);
                    trophy.transform.localPosition = Vector3.Lerp(
                        trophyFallStartPosition, finalTrophyPosition, t
                    );

                    yield return null;
                }
            }

            scenarioCompleteCanvas.gameObject.SetActive(false);
            SoundAssetManager.Instance.campaignTrophyLand.play2D();

            // Landing triggers a shockwave at the trophy and a short camera shake on the map.
            ShockwaveController.Instance.addShockwave(trophy.transform.position, 0.901f, true);
            CampaignMapController.Instance.campaignMap.cameraController.shake(0.25f, 0.05f);
        }
        else
        {
            scenarioCompleteCanvas.gameObject.SetActive(false);
            scenarioCompleteCanvasGroup.alpha = 0.0f;
            lensFlareCanvasGroup.alpha = 0.0f;
            postProcessVolume.weight = 0.0f;
            screenWipeImageEffect.weight = 0.0f;

            yield return new WaitForSecondsRealtime(2.0f);
        }

        // Instantiate additional token
        GameObject tokenGetGO = Instantiate(AssetManager.Instance.tokenGetGO);
        tokenGetGO.transform.position = completedScenarioMarker.transform.position;
        tokenGetGO.transform.up = completedScenarioMarker.transform.up;

        PlayableDirector director = tokenGetGO.GetComponentInChildren<PlayableDirector>();
        TimelineAsset timelineAsset = director.playableAsset as TimelineAsset;
        TrackAsset track = timelineAsset.GetOutputTrack(1);
        // Output track 1 stays muted unless the count rose by at least 2, and the graph is rebuilt
        // so the mute setting takes effect.
        track.muted = tokenCount - previousTokenCount < 2;
        director.RebuildGraph();

        Destroy(tokenGetGO, 5.0f);

        // Waits until the timeline reaches 1.66 seconds before the flash; both effect objects are
        // destroyed after 5 seconds.
        while (director.time < 1.66f)
        {
            yield return null;
        }

        GameObject tokenFlashGO = Instantiate(AssetManager.Instance.tokenFlashGO);
        tokenFlashGO.transform.position = completedScenarioMarker.transform.position;
        tokenFlashGO.transform.up = completedScenarioMarker.transform.up;
        Destroy(tokenFlashGO, 5.0f);

        yield return new WaitForSecondsRealtime(0.2f);
        // Shows the new count, then deactivates this camera object, which also stops Update.
        completedScenarioMarker.setUnlockState(tokenCount);
        gameObject.SetActive(false);
    }

    private void Update()
    {
        // Orbits around the world up axis through the pivot at rotationSpeed degrees per second of
        // unscaled time.
        trophyCamera.transform.RotateAround(pivot, Vector3.up, Time.unscaledDeltaTime * rotationSpeed);
    }
}
