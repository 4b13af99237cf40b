/*
 * Plays a song from the ride jukebox at the object's transform, in two separate ways. As a placed
 * deco it keeps one ambient instance in musicInstance, chosen by musicReferenceName and
 * musicVolume, which setMusic stops and restarts. As an effect target, seekToAndExecute starts a
 * fresh song instance from an EffectEntry's Settings and stores it under its execution handle in
 * playingInstances. onCompleteHandle stops and removes that instance when the handle finishes.
 * Linked effect boxes are kept as handles, and onKill notifies them, stops the ambient song and
 * aborts every running effect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using static Jukebox;
using Parkitect.UI;
using UnityEngine;

public class Speaker : Deco, IEffect, ISeekableEffect {
    [Serialized, HideInInspector]
    public float musicVolume = 1f;

    [Serialized, HideInInspector]
    public string musicReferenceName;
    
    /// <summary>
    /// The ambient song started by startMusic. It is null when no song is set or after stopMusic.
    /// </summary>
    private ISongInstance musicInstance = null;
    private List<EffectBoxHandle> effectBoxHandles;
    
    /// <summary>
    /// Effect-driven song instances keyed by the handle that owns them. The dictionary is created
    /// lazily on the first effect, so it is null until then.
    /// </summary>
    private Dictionary<EffectRunner.ExecutionHandle, ISongInstance> playingInstances;

    public IPlayableSong referencedSong {
        get {
            return ScriptableSingleton<SoundAssetManager>.Instance.rideJukebox.getSong(musicReferenceName);
        }
    }

    /// <summary>
    /// Per-effect song and volume, kept apart from the speaker's own ambient settings. Each setter
    /// raises its change event only when the value actually differs, so setting the same value
    /// twice fires nothing.
    /// </summary>
    public class Settings : EffectEntry.AbstractSettings {
        public delegate void OnMusicReferenceNameChangedHandler();
        public delegate void OnMusicVolumeChangedHandler();

        [Serialized]
        public string musicReferenceName { get; private set; }
        
        [Serialized]
        public float musicVolume { get; private set; } = 1f;

        public event OnMusicReferenceNameChangedHandler onMusicReferenceNameChanged;
        public event OnMusicVolumeChangedHandler onMusicVolumeChanged;
        
        public void setMusicReferenceName(string musicReferenceName) {
            if (this.musicReferenceName != musicReferenceName) {
                this.musicReferenceName = musicReferenceName;
                this.onMusicReferenceNameChanged?.Invoke();
            }
        }

        public void setMusicVolume(float musicVolume) {
            if (this.musicVolume != musicVolume) {
                this.musicVolume = musicVolume;
                this.onMusicVolumeChanged?.Invoke();
            }
        }

        /// <summary>
        /// copy duplicates only the song name and volume, not the event subscribers.
        /// </summary>
        public override EffectEntry.AbstractSettings copy() {
            return new Settings() {
                musicReferenceName = this.musicReferenceName,
                musicVolume = this.musicVolume
            };
        }
    }

    public override void Initialize() {
        base.Initialize();
        // Preview instances stay silent, so only placed speakers start their ambient song.
        if (!isPreview) {
            startMusic();
        }
    }

    /// <summary>
    /// Pitch tracking is subscribed only while the component is enabled, which keeps a disabled
    /// speaker from receiving speed changes.
    /// </summary>
    public void OnEnable() {
        EventManager.Instance.OnTimeSpeedChanged += this.onGameSpeedChanged;
    }

    public void OnDisable() {
        EventManager.Instance.OnTimeSpeedChanged -= this.onGameSpeedChanged;
    }

    protected override void onKill() {
        base.onKill();
        stopMusic();

        if (effectBoxHandles != null) {
            foreach (EffectBoxHandle eh in effectBoxHandles) {
                eh.effectBox.onLinkedObjectDestroyed(this);
            }
        }

        // The keys are copied into an array before aborting, so the loop never enumerates the
        // dictionary that onCompleteHandle removes entries from as handles finish.
        if (playingInstances != null && playingInstances.Count > 0) {
            EffectRunner.ExecutionHandle[] effectHandles = new EffectRunner.ExecutionHandle[playingInstances.Count];
            playingInstances.Keys.CopyTo(effectHandles, 0);
            foreach (var effectHandle in effectHandles) {
                effectHandle.forceAbort();
            }
        }
    }

    public override bool onOpenInfoWindow() {
        UIWindowsController.Instance.spawnWindowFromPrefab<SpeakerInfoWindow>(ScriptableSingleton<UIAssetManager>.Instance.speakerInfoWindowGO, this).setObject(this);
        return true;
    }

    public override void onBuild(AbstractCommand builtByCommand) {
        base.onBuild(builtByCommand);
        // The info window opens only for a freshly placed speaker built locally or without a
        // command, and not for one loaded from a save.
        if (!isDeserialized) {
            if (builtByCommand == null || builtByCommand.isOwnCommand) {
                this.onOpenInfoWindow();
            }
        }
    }

    public override void copyFrom(BuildableObject from) {
        base.copyFrom(from);

        if (from is Speaker speaker) {
            this.musicReferenceName = speaker.musicReferenceName;
            this.musicVolume = speaker.musicVolume;
        }
    }

    /// <summary>
    /// The old instance is stopped first, so only one ambient song plays at a time.
    /// </summary>
    public void setMusic(string musicReferenceName) {
        stopMusic();
        this.musicReferenceName = musicReferenceName;
        startMusic();
    }

    public void setMusicVolume(float musicVolume) {
        this.musicVolume = musicVolume;
        updateMusicVolume();
    }

    private void updateMusicVolume() {
        if (musicInstance != null) {
            musicInstance.setVolume(this.musicVolume);
        }
    }

    protected void startMusic() {
        IPlayableSong song = referencedSong;
        if (song == null) {
            // An unknown or missing song clears the stored name, so the speaker falls back to
            // having no music.
            this.musicReferenceName = null;
            return;
        }

        this.musicInstance = song.play(transform);
        updateMusicVolume();
    }

    protected void stopMusic() {
        if (musicInstance != null) {
            musicInstance.stop();
            musicInstance = null;
        }
    }

    /// <summary>
    /// Only effect instances follow game speed through pitch. The ambient musicInstance is left
    /// unchanged.
    /// </summary>
    private void onGameSpeedChanged(float oldTimeSpeed, float newTimeSpeed, bool triggeredByUser) {
        if (this.playingInstances == null) {
            return;
        }
        
        foreach (var e in this.playingInstances) {
            e.Value.setPitch(newTimeSpeed);
        }
    }

    /// <summary>
    /// The coroutine only waits out the part of the entry left after seekTime. If seekTime is at or
    /// past the duration, it ends immediately and completion stops the song.
    /// </summary>
    private IEnumerator playEffect(ISongInstance songInstance, EffectEntry effectEntry, float seekTime) {
        float remainingDuration = effectEntry.duration - seekTime;
        if (remainingDuration > 0) {
            yield return new WaitForSeconds(remainingDuration);
        }
    }

    /// <summary>
    /// Handles that are not in playingInstances, such as ones already removed, are ignored.
    /// </summary>
    private void onCompleteHandle(EffectRunner.ExecutionHandle handle, bool successful) {
        if (!playingInstances.TryGetValue(handle, out ISongInstance songInstance)) {
            return;
        }
        
        if (songInstance != null) {
            songInstance.stop();
            songInstance = null;
        }

        playingInstances.Remove(handle);
    }
    
    public SerializedMonoBehaviour getEffectBehaviour() {
        return this;
    }

    public bool canSeekTo(EffectEntry effectEntry, float time) {
        return true;
    }

    public EffectRunner.ExecutionHandle seekToAndExecute(EffectEntry effectEntry, float seekTime) {
        // Entries without Speaker settings, or naming a song the jukebox lacks, give no handle, so
        // nothing plays.
        Settings settings = effectEntry.settings as Settings;
        if (settings == null) {
            return null;
        }
        
        IPlayableSong song = ScriptableSingleton<SoundAssetManager>.Instance.rideJukebox.getSong(settings.musicReferenceName);
        if (song == null) {
            return null;
        }

        ISongInstance songInstance = song.play(transform);
        songInstance.setVolume(settings.musicVolume);
        songInstance.seekTo(seekTime);
        // The starting pitch matches the current time scale, and onGameSpeedChanged keeps it in
        // step afterwards.
        songInstance.setPitch(UnityEngine.Time.timeScale);
            
        EffectRunner.ExecutionHandle executionHandle =
            new EffectRunner.ExecutionHandle(this, playEffect(songInstance, effectEntry, seekTime), true);

        if (playingInstances == null) {
            playingInstances = new Dictionary<EffectRunner.ExecutionHandle, ISongInstance>();
        }
        
        // The instance is registered before onComplete is hooked, so the completion handler can
        // find and stop it.
        playingInstances[executionHandle] = songInstance;
        executionHandle.onComplete += this.onCompleteHandle;
        return executionHandle;
    }

    public EffectRunner.ExecutionHandle execute(EffectEntry effectEntry) {
        return seekToAndExecute(effectEntry, 0f);
    }
    

    /// <summary>
    /// Each call adds a new handle, even for the same box, and unlinkEffectBox removes one handle
    /// at a time.
    /// </summary>
    public EffectBoxHandle linkEffectBox(EffectBox effectBox) {
        if (effectBoxHandles == null) {
            effectBoxHandles = new List<EffectBoxHandle>();
        }
        
        EffectBoxHandle effectBoxHandle = new EffectBoxHandle(effectBox);
        effectBoxHandles.Add(effectBoxHandle);
        return effectBoxHandle;
    }

    public void unlinkEffectBox(EffectBoxHandle effectBoxHandle) {
        if (effectBoxHandles == null) {
            return;
        }

        effectBoxHandles.Remove(effectBoxHandle);
        // The list is dropped when it empties, which brings it back to the null state onKill
        // checks for.
        if (effectBoxHandles.Count == 0) {
            effectBoxHandles = null;
        }
    }

    public AbstractEditorPanel createEditorPanel(EffectEntry effectEntry, RectTransform parentRectTransform) {
        SpeakerEditorPanel editorPanel = UnityEngine.Object.Instantiate(
            ScriptableSingleton<UIAssetManager>.Instance.speakerEditorPanel, parentRectTransform);

        editorPanel.setEffectEntry(effectEntry);
        return editorPanel;
    }

    /// <summary>
    /// Seeds the settings with the speaker's current song and volume and sizes the entry to the
    /// song's length. Without a valid song the entry gets a 1 second duration.
    /// </summary>
    public void initializeOnFirstAssignment(EffectEntry effectEntry) {
        IPlayableSong song = referencedSong;
        if (song != null) {
            if (!(effectEntry.settings is Settings settings)) {
                settings = new Settings();
            }
            
            settings.setMusicReferenceName(musicReferenceName);
            settings.setMusicVolume(musicVolume);
            effectEntry.setDuration(song.getDuration());
        } else {
            effectEntry.setDuration(1f);
        }
    }

    /// <summary>
    /// Shows the song title when the entry's song resolves, and otherwise the speaker's own name.
    /// </summary>
    public string getName(EffectEntry effectEntry) {
        if (effectEntry.settings is Settings settings) {
            IPlayableSong song =
                ScriptableSingleton<SoundAssetManager>.Instance.rideJukebox.getSong(settings.musicReferenceName);

            if (song != null) {
                return song.songTitle;
            }
        }
        
        return this.getName();
    }

    public Sprite getSprite(EffectEntry effectEntry) {
        return ScriptableSingleton<UIAssetManager>.Instance.effectIconSpeaker;
    }
}
