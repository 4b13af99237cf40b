/*
 * Makes a placed decoration launch fireworks as a timeline effect. Initialize registers the
 * launcher in the park's fireworks launcher registry on every tile within a 20-tile circle, and
 * onKill removes it. Each execution takes the next spawn transform in turn, builds a launch from
 * the entry's Fireworks.Settings, and wraps the fireworks coroutine in an ExecutionHandle. That
 * handle is mapped to its launch handle until it completes. Linked effect boxes are kept in a list
 * so that a playing one can be picked at random, and each is told when the launcher is killed.
 * Seeking and resizing are allowed only for fireworks that report canChangeDuration.
 */
using System.Collections.Generic;
using UnityEngine;

public class EffectFireworksLauncher : Deco, IEffect, IResizableEffect, ISeekableEffect
{
    public delegate void OnFireworksLaunchedHandler(EffectRunner.ExecutionHandle executionHandle, FireworksLaunch.LaunchHandle launchHandle);

    /// <summary>
    /// Raised for each launch, before the handle's callbacks are attached and before it is added to
    /// executionHandles.
    /// </summary>
    public OnFireworksLaunchedHandler OnFireworksLaunched;
    
    public Transform[] spawns;

    /// <summary>
    /// Radius in tiles, used for the circle of registry cells the launcher occupies.
    /// </summary>
    private const int visibilityRadius = 20;

    //the handles of linked effect boxes
    private List<EffectBoxHandle> effectBoxHandles;

    //the currently executing effect handles
    private Dictionary<EffectRunner.ExecutionHandle, FireworksLaunch.LaunchHandle> executionHandles;

    /// <summary>
    /// Index of the spawn used by the next execution. It wraps around spawns.Length.
    /// </summary>
    private int currentSpawnIndex;

    public IntVector3 tilePosition { get; private set; }
    
    public override void Initialize()
    {
        base.Initialize();
        
        updateLauncherRegistry(true);
    }

    protected override void onKill()
    {
        base.onKill();
        
        // Removal walks the same circle as registration, recomputed from the current transform
        // position.
        updateLauncherRegistry(false);
        
        if (effectBoxHandles != null)
        {
            foreach (EffectBoxHandle handle in effectBoxHandles)
            {
                handle.effectBox.onLinkedObjectDestroyed(this);
            }
        }
        
        if (executionHandles != null && executionHandles.Count > 0)
        {
            // Copies the keys first, so entries that completion removes from the dictionary during
            // forceAbort do not disturb the iteration.
            List<EffectRunner.ExecutionHandle> executionHandleList = new List<EffectRunner.ExecutionHandle>(executionHandles.Keys);
            
            foreach (EffectRunner.ExecutionHandle controller in executionHandleList)
            {
                controller.forceAbort();
            }
        }
    }

    private void updateLauncherRegistry(bool add)
    {
        // Preview instances never enter the registry.
        if (isPreview) return;
        
        tilePosition = new IntVector3(transform.position);

        // The square is clamped to the park bounds. For example, a launcher at x = 5 scans x from
        // 0 to 25.
        var minX = Mathf.Max(0, tilePosition.x - visibilityRadius);
        var maxX = Mathf.Min(gameController.park.xSize - 1, tilePosition.x + visibilityRadius);
        var minZ = Mathf.Max(0, tilePosition.z - visibilityRadius);
        var maxZ = Mathf.Min(gameController.park.zSize - 1, tilePosition.z + visibilityRadius);
        
        for (var x = minX; x <= maxX; ++x)
        {
            for (var z = minZ; z <= maxZ; ++z)
            {
                var xDiff = tilePosition.x - x;
                var zDiff = tilePosition.z - z;

                // Squared distance is compared with 400. An offset of (12, 16) is exactly 20 and
                // is included, while (15, 15) gives 450 and is left out.
                if (xDiff * xDiff + zDiff * zDiff <= visibilityRadius * visibilityRadius)
                {
                    if (add)
                    {
                        gameController.park.fireworkLauncherRegistry.addObject(this, x, z);   
                    }
                    else
                    {
                        gameController.park.fireworkLauncherRegistry.removeObject(this, x, z);
                    }
                }
            }
        }
    }

    public bool canSeekTo(EffectEntry effectEntry, float time)
    {
        Fireworks.Settings settings = effectEntry.settings as Fireworks.Settings;
        return settings?.fireworks != null && settings.fireworks.canChangeDuration;
    }
    
    public EffectRunner.ExecutionHandle seekToAndExecute(EffectEntry effectEntry, float time)
    {
        //cycle through the spawns
        Transform currentSpawn = spawns[currentSpawnIndex];
        // The spawn advances even when the launch later fails for missing settings. spawns must
        // contain at least one transform for the modulo.
        currentSpawnIndex = (currentSpawnIndex + 1) % spawns.Length;
        
        if (executionHandles == null)
        {
            executionHandles = new Dictionary<EffectRunner.ExecutionHandle, FireworksLaunch.LaunchHandle>();
        }
        
        Fireworks.Settings settings = effectEntry.settings as Fireworks.Settings;

        FireworksLaunch.Settings launchSettings;
        
        if (settings != null)
        {
            //compute the corrected height scale for the fireworks so they won't explode in mid air
            float currentSpawnDifference = currentSpawn.position.y - transform.position.y;
            launchSettings = new FireworksLaunch.Settings()
            {
                verticalScale = (settings.launchHeight - currentSpawnDifference) / settings.launchHeight
            };
        }
        else
        {
            launchSettings = FireworksLaunch.Settings.Default;
        }

        if (settings?.fireworks != null)
        {
            FireworksLaunch.LaunchHandle launchHandle = settings.fireworks.createLaunchHandle(currentSpawn, settings, launchSettings);

            if (settings.fireworks.canChangeDuration)
            {
                // The entry's own settings object is written. Resizable fireworks take the entry
                // duration minus the seek time, with at least 0.1 s remaining: 3 s seeked to 2.95
                // gives 0.1. Non-resizable fireworks get 0.
                settings.duration = effectEntry.duration;
                
                if (time > 0f)
                {
                    settings.duration = Mathf.Max(0.1f, settings.duration - time);
                }
            }
            else
            {
                settings.duration = 0;
            }
            
            EffectRunner.ExecutionHandle handle = new EffectRunner.ExecutionHandle(this,
                settings.fireworks.executeByLaunchHandle(launchHandle, currentSpawn, settings, launchSettings, transform), settings.fireworks.canChangeDuration);

            OnFireworksLaunched?.Invoke(handle, launchHandle);
            
            handle.onComplete += onComplete;
            handle.onAbort += onAbort;

            executionHandles.Add(handle, launchHandle);
            return handle;
        }
        
        // With no fireworks selected, nothing is launched and the caller receives null.
        Debug.LogWarning($"Missing fireworks settings for effect entry on lane {effectEntry.lane} at time {effectEntry.time}");
        return null;
    }

    public EffectRunner.ExecutionHandle execute(EffectEntry effectEntry)
    {
        return seekToAndExecute(effectEntry, 0f);
    }

    private void onAbort(EffectRunner.ExecutionHandle handle)
    {
        FireworksLaunch.LaunchHandle launchHandle = executionHandles[handle];

        // Non-resizable fireworks are left to finish once launched. A launch whose spawn transform
        // is gone is also skipped.
        if (!launchHandle.fireworksSettings.fireworks.canChangeDuration)
        {
           return;
        }
        
        if (launchHandle.spawnTransform == null)
        {
            return;
        }
        
        launchHandle.abort();
    }

    private void onComplete(EffectRunner.ExecutionHandle handle, bool successful)
    {
        executionHandles.Remove(handle);
    }

    /// <summary>
    /// Register a new effect box that controls this effect
    /// </summary>
    /// <param name="effectBox">the effect box to register</param>
    public EffectBoxHandle linkEffectBox(EffectBox effectBox)
    {
        if (effectBoxHandles == null)
        {
            effectBoxHandles = new List<EffectBoxHandle>();
        }

        EffectBoxHandle handle = new EffectBoxHandle(effectBox);
        
        effectBoxHandles.Add(handle);

        return handle;
    }

    /// <summary>
    /// Unregister an effect box that no longer controls this effect
    /// </summary>
    /// <param name="effectBoxHandle">the handle of the effect box</param>
    public void unlinkEffectBox(EffectBoxHandle effectBoxHandle)
    {
        if (effectBoxHandles == null) return;
        
        effectBoxHandles.Remove(effectBoxHandle);

        // The list is dropped when empty, so getRandomActiveEffectBox returns null once every box
        // is unlinked.
        if (effectBoxHandles.Count == 0)
        {
            effectBoxHandles = null;
        }
    }

    public EffectBox getRandomActiveEffectBox()
    {
        if (effectBoxHandles == null)
        {
            return null;
        }
        
        // Starting at a random index spreads the choice across boxes. For example, with 3 handles
        // and a start of 2, boxes 2, 0 and 1 are checked, and the first that is PLAYING is
        // returned.
        int startIndex = UnityEngine.Random.Range(0, effectBoxHandles.Count);

        for (int i = 0; i < effectBoxHandles.Count; i++)
        {
            int index = (i+startIndex) % effectBoxHandles.Count;

            if (effectBoxHandles[index].effectBox.effectRunner.state == EffectRunner.State.PLAYING)
            {
                return effectBoxHandles[index].effectBox;
            }
        }

        return null;
    }

    public AbstractEditorPanel createEditorPanel(EffectEntry effectEntry, RectTransform parentRectTransform)
    {
        FireworksEditorPanel panel = Instantiate(UIAssetManager.Instance.fireworksEditorPanel, parentRectTransform);
        panel.setEffectEntry(effectEntry);
        return panel;
    }

    public SerializedMonoBehaviour getEffectBehaviour()
    {
        return GetComponent<SerializedMonoBehaviour>();
    }

    public void initializeOnFirstAssignment(EffectEntry effectEntry)
    {
    }

    /// <summary>
    /// Prefers the selected fireworks' name and falls back to the decoration's own name.
    /// </summary>
    public string getName(EffectEntry effectEntry)
    {
        if (effectEntry.settings is Fireworks.Settings)
        {
            Fireworks.Settings settings = (Fireworks.Settings)effectEntry.settings;

            if (settings.fireworks != null)
            {
                return settings.fireworks.getName();
            }
        }
        
        return getName();
    }

    public Sprite getSprite(EffectEntry effectEntry)
    {
        return UIAssetManager.Instance.effectIconFireworks;
    }

    /// <summary>
    /// Resizing needs Fireworks.Settings holding fireworks that can change duration; anything else
    /// returns false.
    /// </summary>
    public bool canResizeEffect(EffectEntry effectEntry)
    {
        if (effectEntry != null)
        {
            Fireworks.Settings settings = effectEntry.settings as Fireworks.Settings;

            if (settings != null)
            {
                return settings.fireworks != null && settings.fireworks.canChangeDuration;
            }
        }

        return false;
    }

    /// <summary>
    /// Durations are clamped to the fireworks' own range only when they can be resized. Otherwise
    /// the value passes through unchanged.
    /// </summary>
    public float clampDuration(EffectEntry effectEntry, float duration)
    {
        if (effectEntry != null)
        {
            Fireworks.Settings settings = effectEntry.settings as Fireworks.Settings;

            // Like canResizeEffect, this checks for null fireworks first; settings must
            // hold fireworks to reach the clamp.
            if (settings?.fireworks != null && settings.fireworks.canChangeDuration)
            {
                return Mathf.Clamp(duration, settings.fireworks.durationMin, settings.fireworks.durationMax);
            }
        }

        return duration;
    }
}
