/*
 * Edits a speaker effect entry's song and volume through a MusicSettingsPanel. Changes made in
 * that panel are submitted as EffectBox commands, and the settings' change events are mirrored
 * back into it. The initialized flag marks that initialize has run. It is also cleared briefly
 * while settings values are written into the panel, so those writes do not issue commands.
 * setEffectEntry must be called first.
 */
using Parkitect.UI;
using UnityEngine;
using Object = UnityEngine.Object;

public class SpeakerEditorPanel : AbstractEditorPanel
{
    [SerializeField] private MusicSettingsPanel musicSettingsPanel;

    private EffectEntry effectEntry;
    private Speaker.Settings settings;

    /// <summary>
    /// False until initialize completes, and false again during programmatic updates. While it is
    /// false, the song and volume handlers do nothing.
    /// </summary>
    private bool initialized;
	  
    /// <summary>
    /// Needs to be called before Initialize(). Generally immediately after GameObject instantiation.
    /// </summary>
    public void setEffectEntry(EffectEntry effectEntry)
    {
        if (effectEntry != null)
        {
            effectEntry.onSettingsChanged -= onEffectEntrySettingsChanged;
        }

        this.effectEntry = effectEntry;
        
        effectEntry.onSettingsChanged += onEffectEntrySettingsChanged;
    }

    private void unregisterSettingsEvents()
    {
        if (settings != null)
        {
            settings.onMusicReferenceNameChanged -= onSettingsMusicReferenceNameChanged;
            settings.onMusicVolumeChanged -= onSettingsMusicVolumeChanged;
        }
    }

    private void registerSettingsEvents()
    {
        if (settings != null)
        {
            settings.onMusicReferenceNameChanged += onSettingsMusicReferenceNameChanged;
            settings.onMusicVolumeChanged += onSettingsMusicVolumeChanged;
        }
    }
    
    public override void initialize()
    {
        base.initialize();

        // Unsubscribes before replacing settings. A new Settings object is used when the entry
        // holds none or holds another kind.
        unregisterSettingsEvents();
        settings = effectEntry.settings as Speaker.Settings;
        if (settings == null)
        {
            settings = new Speaker.Settings();
        }
        registerSettingsEvents();

        musicSettingsPanel.setSelectedSong(settings.musicReferenceName);
        
        musicSettingsPanel.setVolume(settings.musicVolume);

        // Attached after the initial song and volume are set, and initialized is still false here,
        // so setup issues no commands.
        musicSettingsPanel.OnSelectedSongChanged += onSongChanged;
        musicSettingsPanel.OnSongVolumeChanged += onSongVolumeChanged;

        initialized = true;
    }

    private void OnDestroy()
    {
       unregisterSettingsEvents();
    
       musicSettingsPanel.OnSelectedSongChanged -= onSongChanged;
       musicSettingsPanel.OnSongVolumeChanged -= onSongVolumeChanged;
       
       if (effectEntry != null)
       {
           effectEntry.onSettingsChanged -= onEffectEntrySettingsChanged;
       }
    }

    /// <summary>
    /// Moves the subscriptions to the entry's new settings object, with the same fallback as
    /// initialize.
    /// </summary>
    private void onEffectEntrySettingsChanged()
    {
        unregisterSettingsEvents();
        settings = effectEntry.settings as Speaker.Settings;
        if (settings == null)
        {
            settings = new Speaker.Settings();
        }
        registerSettingsEvents();
    }

    private void onSongChanged(Jukebox.IPlayableSong song)
    {
        if (!initialized)
        {
            return;
        }
			
        CommandController.Instance.addCommand(
            new EffectBoxChangeSpeakerSongCommand(effectTimelineEditor.effectBox, effectEntry, song)
        );
    }
    
    private void onSettingsMusicReferenceNameChanged()
    {
        // The flag is cleared around the write so the resulting song change is not resubmitted as
        // a command.
        initialized = false;
        musicSettingsPanel.setSelectedSong(settings.musicReferenceName);
        initialized = true;
    }

    private void onSongVolumeChanged(float volume)
    {
        if (!initialized)
        {
            return;
        }
			
        CommandController.Instance.addCommand(
            new EffectBoxChangeSpeakerVolumeCommand(effectTimelineEditor.effectBox, effectEntry, volume)
        );
    }

    private void onSettingsMusicVolumeChanged()
    {
        // Same guard for volume: the panel is updated without issuing a volume command.
        initialized = false;
        musicSettingsPanel.setVolume(settings.musicVolume);
        initialized = true;
    }
}
