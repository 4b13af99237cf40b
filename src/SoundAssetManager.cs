/*
 * Holds the game's audio setup: the master mixer, snapshots, mixer groups, the ride jukebox, and
 * serialized CaldavoEvent fields for world, ride, UI, ambient and campaign sounds. OnEnable builds
 * a read-only view over a runtime list of mixers, registers the master mixer in it, and turns the
 * serialized spawnSounds array into a dictionary keyed by SpawnSound. onStartGame creates pools
 * for the two one-shot audio sources. Other code adds mixers with registerAudioMixer, looks up mod
 * spawn sounds with tryGetSpawnSoundEvent, and collects ride music titles through extractString.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Caldavo;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using MiniJSON;
using Parkitect.Mods.AssetPacks;

public class SoundAssetManager : ScriptableSingleton<SoundAssetManager>, IExtractString
{
    //RIDE SOUNDTRACK
    public Jukebox rideJukebox;

    // MIXER
    [SerializeField]
    public AudioMixer masterMixer;

    /// <summary>
    /// Filled at runtime through registerAudioMixer and never serialized; callers see it only
    /// through the read-only wrapper.
    /// </summary>
    [NonSerialized]
    private readonly List<AudioMixer> audioMixers = new List<AudioMixer>();
    
    public AudioMixerSnapshot defaultMixSnapshot;
    public AudioMixerSnapshot undergroundMixSnapshot;

    /// <summary>
    /// Separate from Jukebox.rideMusicMixerGroup; custom songs use the jukebox's own field, not
    /// this one.
    /// </summary>
    public MMixerGroup rideMusicMixerGroup;
    public MMixerGroup voicesMixerGroup;
    public MMixerGroup backgroundMusicMixerGroup;
    public MMixerGroup worldSoundEffectsMixerGroup;
    public MMixerGroup uiSoundsMixerGroup;
    public MMixerGroup ambianceMixerGroup;

    //WORLD
    public AudioSource footstepOneShotSoundGO;

    /// <summary>
    /// This source and the footstep source above are both pooled by onStartGame.
    /// </summary>
    public AudioSource worldSfxOneShotSoundGO;

    public CaldavoEvent buildError;
    public CaldavoEvent mapTurn;
    public CaldavoEvent backgroundMusic;
    public CaldavoEvent backgroundMusicSplashScreen;
    public CaldavoEvent backgroundMusicTrophyUnlock;
    public CaldavoEvent introMusicTrophyUnlock;

    public CaldavoEvent buildTerraform;
    public CaldavoEvent buildTerraformLast;
    public CaldavoEvent buildTrackBankingAngleChange;
    public CaldavoEvent addZoneStart;
    public CaldavoEvent removeZoneStart;
    public CaldavoEvent addZoneEnd;
    public CaldavoEvent removeZoneEnd;
    public CaldavoEvent buildWater;
    public CaldavoEvent buildPathTunnel;
    public CaldavoEvent buildBuilding;
    public CaldavoEvent buildBlueprint;
    public CaldavoEvent buildRide;
    public CaldavoEvent personFootstep;
    public CaldavoEvent personFootstepPuke;
    public CaldavoEvent personVomit;
    public CaldavoEvent personRideScream;
    public CaldavoEvent personRideScreamGroup;
    public CaldavoEvent personGhost;
    public CaldavoEvent personWaterDrown;
    public CaldavoEvent personWaterSplashEnter;
    public CaldavoEvent personWaterSplashEmerge;
    public CaldavoEvent personWaterSplashTread;
    public CaldavoEvent guestSpendMoney;
    public CaldavoEvent guestTakePhoto;
    public CaldavoEvent securityHeyMale;
    public CaldavoEvent securityHeyFemale;
    public CaldavoEvent securityWhistle;
    public CaldavoEvent entertainerWave;
    public CaldavoEvent haulerDeliverCrate;
    public CaldavoEvent janitorSweeping;

    public CaldavoEvent rideImpactLight;
    public CaldavoEvent rideImpactMed;
    public CaldavoEvent rideImpactHard;
    public CaldavoEvent rideGateOpen;
    public CaldavoEvent rideGateClose;
    public CaldavoEvent rideHydraulicLaunch;
    public CaldavoEvent rideLSMLaunch;
    public CaldavoEvent vandalismRepairSound;

    public CaldavoEvent lightning;
    public CaldavoEvent thunder;


    public CaldavoEvent cancelSound;
    public CaldavoEvent confirmSound;
    public CaldavoEvent uiClick;
    public CaldavoEvent recolorObject;

    public CaldavoEvent uiWindowAppear;
    public CaldavoEvent uiWindowDisappear;
    public CaldavoEvent uiWindowCollapse;
    public CaldavoEvent uiWindowExpand;
    public CaldavoEvent uiSpinnerLower;
    public CaldavoEvent uiSpinnerRaise;
    public CaldavoEvent uiTab;
    public CaldavoEvent uiSpeed1;
    public CaldavoEvent uiSpeed2;
    public CaldavoEvent uiSpeed3;
    public CaldavoEvent uiSpeedPause;
    public CaldavoEvent uiRideClose;
    public CaldavoEvent uiRideTest;
    public CaldavoEvent uiRideOpen;
    public CaldavoEvent uiWorkerIconsIn;
    public CaldavoEvent uiWorkerIconsOut;
    public CaldavoEvent uiHire;
    public CaldavoEvent uiMenuButtonHover;
    public CaldavoEvent uiSelect;
    public CaldavoEvent uiDeselect;
    public CaldavoEvent uiMultiplayerMessage;
    public CaldavoEvent uiMultiplayerPing;
    public CaldavoEvent ambientRain;
    public CaldavoEvent ambientSun;
    public CaldavoEvent ambientCrowd;
    
    public CaldavoEvent campaignTrophyAway;
    public CaldavoEvent campaignTrophyLand;
    public CaldavoEvent campaignCloudMovement;
    public CaldavoEvent campaignMapHover;
    public CaldavoEvent campaignScenarioCompleteFanfare;
    
    /// <summary>
    /// Groups the default ride and tower events under one heading in the inspector.
    /// </summary>
    [UnityEngine.Header("Default sounds")]
    public CaldavoEvent rideLapbarUp;
    public CaldavoEvent rideLapbarDown;
    public CaldavoEvent rideStart;
    public CaldavoEvent rideStop;
    public CaldavoEvent rideDestroy;
    public CaldavoEvent towerBuildSection;
    public CaldavoEvent towerDestroySection;
    public CaldavoEvent trackedRideBrakeRelease;
    public CaldavoEvent trackedRideAir;
    
    [UnityEngine.Header("Mod sounds")]
    public SpawnSoundData[] spawnSounds;
    
    /// <summary>
    /// Rebuilt from spawnSounds in each OnEnable and not serialized.
    /// </summary>
    [NonSerialized]
    private readonly Dictionary<SpawnSound, SpawnSoundData> spawnSoundToSoundData = new Dictionary<SpawnSound, SpawnSoundData>();
    
    /// <summary>
    /// Created in OnEnable around audioMixers, so it reflects later registrations; it is null until
    /// OnEnable has run.
    /// </summary>
    private System.Collections.ObjectModel.ReadOnlyCollection<AudioMixer> audioMixersReadOnly;

    /// <summary>
    /// Pairs a mod spawn sound key with the event to play for it.
    /// </summary>
    [Serializable]
    public struct SpawnSoundData
    {
        public SpawnSound spawnSound;
        public CaldavoEvent caldavoEvent;
    }

    public void OnEnable()
    {
        audioMixersReadOnly = audioMixers.AsReadOnly();
        // A null master mixer is skipped by registerAudioMixer.
        registerAudioMixer(masterMixer);
        
        
        // Cleared first so a repeated OnEnable rebuilds the map; Add still throws if two entries
        // share a SpawnSound.
        spawnSoundToSoundData.Clear();
        foreach (SpawnSoundData data in spawnSounds)
        {
            spawnSoundToSoundData.Add(data.spawnSound, data);
        }
    }

    /// <summary>
    /// Pre-instantiation must be called after AudioSource.minDistance set due to it running on awake()
    /// </summary>
    public void onStartGame()
    {
        // Each of the two sources gets its own pool.
        footstepOneShotSoundGO.CreatePool();
        worldSfxOneShotSoundGO.CreatePool();
    }
    
    public IEnumerable<object> extractString()
    {
        // Each song yields a two-element array holding the category "Music" and its title. Because
        // the method is lazy, custom songs appear only if they were loaded before enumeration.
        foreach (Jukebox.IPlayableSong rideMusic in rideJukebox.getSongs()) {
            yield return new[] { "Music", rideMusic.songTitle };
        }
    }

    public void registerAudioMixer(AudioMixer audioMixer)
    {
        // Null is ignored; the same mixer passed twice is stored twice.
        if(audioMixer != null)
            audioMixers.Add(audioMixer);
    }

    public System.Collections.ObjectModel.ReadOnlyCollection<AudioMixer> getAudioMixers()
    {
        return audioMixersReadOnly;
    }

    public bool tryGetSpawnSoundEvent(SpawnSound spawnSound, out CaldavoEvent caldavoEvent)
    {
        // On a miss the out value stays null and false is returned; on a hit it returns true even
        // if the stored event is null.
        caldavoEvent = null;
        
        if (spawnSoundToSoundData.TryGetValue(spawnSound, out SpawnSoundData data))
        {
            caldavoEvent = data.caldavoEvent;
            return true;
        }

        return false;
    }
}
