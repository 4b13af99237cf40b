/*
 * Keeps the ride music playlist: built-in songs serialized on the asset come first, and MP3 files
 * found under GameController.customMusicPath are appended as custom songs once loadCustomMusic or
 * its blocking wrapper has run. Songs are looked up by index or by reference name through a list
 * and a dictionary that share one lock. Custom music loading reads and rewrites a cache.json of
 * per-file metadata keyed by path, and reuses an entry only while the file size matches. A custom
 * song builds its playable sound on first play through a loader component. Each play spawns its
 * own instance object, which waits for that sound before starting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MiniJSON;
using Caldavo;
using UnityEngine;

public class Jukebox : ScriptableObject
{
    [SerializeField]
    private Song[] songs;
    /// <summary>
    /// Handed to every CustomSong, so custom tracks play through this group.
    /// </summary>
    [SerializeField]
    public MMixerGroup rideMusicMixerGroup;

    /// <summary>
    /// Rebuilt at runtime from songs plus loaded custom songs, with built-in songs first.
    /// </summary>
    [NonSerialized]
    private List<IPlayableSong> allSongs = new List<IPlayableSong>();

    /// <summary>
    /// Maps reference names to songs for getSong(string); guarded by musicLock together with
    /// allSongs.
    /// </summary>
    private readonly Dictionary<string, IPlayableSong> songReferenceNameSongAssoc = new Dictionary<string, IPlayableSong>();

    /// <summary>
    /// Set at the start of loadCustomMusic, so a second load request returns at once even if the
    /// first is still running.
    /// </summary>
    [NonSerialized]
    private bool isCustomMusicLoaded = false;
    private readonly object musicLock = new object();

    /// <summary>
    /// getReferenceName comes from NameReferenceableEntity; addCustomSong relies on it to key the
    /// dictionary.
    /// </summary>
    public interface IPlayableSong : NameReferenceableEntity
    {
        string songTitle { get;}
        ISongInstance play(Transform transform);
        float getDuration();
    }

    public void OnEnable()
    {
        lock (musicLock)
        {
            // Inserting at index 0 keeps built-in songs ahead of any custom songs already
            // appended.
            allSongs.InsertRange(0, songs);
            foreach (Song song in songs)
            {
                // Add throws if two built-in songs share a reference name.
                songReferenceNameSongAssoc.Add(song.getReferenceName(), song);
            }
        }
    }

    public IPlayableSong getSong(string referenceName)
    {
        lock (musicLock)
        {
            // A null or unknown name returns null rather than throwing.
            if (referenceName == null || !songReferenceNameSongAssoc.ContainsKey(referenceName))
            {
                return null;
            }
            return songReferenceNameSongAssoc[referenceName];
        }
    }

    public IPlayableSong getSong(int songIndex)
    {
        // Out-of-range indices fall back to the first song; for example, index 7 with 3 songs
        // returns song 0. The list must hold at least one song.
        if (songIndex < 0 || songIndex >= allSongs.Count)
        {
            songIndex = 0;
        }
        return allSongs[songIndex];
    }

    /// <summary>
    /// Returns a live read-only view, so custom songs added later appear in it.
    /// </summary>
    public System.Collections.ObjectModel.ReadOnlyCollection<IPlayableSong> getSongs() {
        return allSongs.AsReadOnly();
    }

    [Serializable]
    public class Song : IPlayableSong
    {
        public string title;
        [SerializeField]
        private string referenceName;
        public CaldavoEvent songEvent;

        public Song() { }

        public Song(string referenceName)
        {
            this.referenceName = referenceName;
        }

        public string getReferenceName()
        {
            return referenceName;
        }

        public string songTitle => title;

        public ISongInstance play(Transform transform)
        {
            return new SongInstance(songEvent, transform);
        }

        public float getDuration()
        {
            // Falls back to a duration of 1 when the event's object is not an MPlayable.
            MPlayable player = songEvent.mObject as MPlayable;
            if (player != null)
            {
                return player.Length;
            }
            return 1;
        }
    }

    public class SongInstance : ISongInstance
    {
        private MHandle handle;

        public SongInstance(CaldavoEvent caldavoEvent, Transform transform)
        {
            // Playback starts in the constructor, so the handle is already set when the setters
            // are called.
            this.handle = caldavoEvent.playFlat(transform, true);
        }

        public void stop()
        {
            handle.Stop(0f);
        }

        public void setPitch(float pitch)
        {
            handle?.SetPitch(pitch);
        }

        public void setVolume(float volume)
        {
            handle?.SetVolume(volume);
        }

        public void seekTo(float seekTime)
        {
            // Global sync is turned off on the handle before seeking, matching
            // CustomSongInstance.seekTo.
            handle?.SetDisableGlobalSync(true);
            handle?.SeekTo(seekTime);
        }
    }

    /// <summary>
    /// Drives the coroutine to the end on the calling thread by calling MoveNext. While metadata
    /// tasks are pending, each step yields null and returns at once, so this loop spins instead of
    /// waiting a frame.
    /// </summary>
    public void loadCustomMusicSync()
    {
        if (isCustomMusicLoaded) return;
        var loadingTask = loadCustomMusic();
        while (loadingTask.MoveNext()) ;
    }

    public IEnumerator loadCustomMusic()
    {
        if (isCustomMusicLoaded)
            yield break;
        // The flag is set before the directory check, so a missing folder still counts as loaded
        // and later calls skip scanning.
        isCustomMusicLoaded = true;
        
        if (!Directory.Exists(GameController.customMusicPath))
            yield break;

        List<Task> loadingTasks = new List<Task>();
        List<MP3AudioClip> clips = new List<MP3AudioClip>();
        Dictionary<string, MP3AudioClipData> cache = new Dictionary<string, MP3AudioClipData>();
        
        // Subfolders are searched too. Each full path serves as both the cache key and the clip
        // path.
        var musicPaths = Directory.GetFiles(GameController.customMusicPath, "*.mp3", SearchOption.AllDirectories);
        Debug.Log("Loading "+musicPaths.Length+" custom songs from "+ GameController.customMusicPath);
        
        // Load metadata cache, or create if it doesn't exist
        string cachePath = System.IO.Path.Combine(GameController.customMusicPath, "cache.json");
        if (File.Exists(cachePath)) {
            var data = File.ReadAllText(cachePath);
            // A file whose top level is not a JSON object leaves the cache empty, and the cache is
            // then rebuilt from scratch.
            var cacheData = Json.Deserialize(data) as Dictionary<string,object>;
            if(cacheData != null) {
                foreach(var entry in cacheData.Keys) {
                    cache[entry] = new MP3AudioClipData();
                    // Each key is a file path, and its object is deserialized into a fresh
                    // MP3AudioClipData.
                    Serializer.deserialize(null, cache[entry], cacheData[entry] as Dictionary<string,object>);
                }
            }
        }
        
        // Create MP3AudioClip objects, for each song within the folder,
        // Asynchronously load the metadata for each of the songs
        foreach (var musicPath in musicPaths)
        {
            MP3AudioClipData cachedData;
            
            // Retrieve metadata from cache if possible
            cache.TryGetValue(musicPath, out cachedData);
            
            // Check that the cache entry correctly matches the file size. If not, then refresh the cache for that track
            if(cachedData != null) {
                var fileInfo = new FileInfo(musicPath);
                // File size is the only staleness check. An entry recording 3,999,000 bytes for a
                // 4,000,000-byte file is dropped, so that clip reads fresh metadata; an edited
                // file of identical size keeps its old entry.
                if(cachedData.fileSize != fileInfo.Length) {
                    cachedData = null;
                }
            }
            
            var clip = new MP3AudioClip(musicPath, cachedData);
            clips.Add(clip);
            // A loadMetadata call that throws is logged, but its clip stays in clips and still
            // becomes a playable song.
            try
            {
                loadingTasks.Add(clip.loadMetadata());
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            // Stored now so every scanned path has an entry; the loop after the wait copies the
            // data again once loading has ended.
            cache[musicPath] = clip.data;
        }
        
        // Wait for all tracks to finish loading their metadata
        if (loadingTasks.Count > 0)
        {
            var loadingAllTask = Task.WhenAll(loadingTasks);
            // Yields one frame at a time until every task has ended. A faulted task also counts as
            // completed, so a failing track does not hold up the loop.
            while (!loadingAllTask.IsCompleted)
            {
                yield return null;
            }
        }
        
        // Create and export updated cache.
        // Remove entries for deleted tracks from the cache, then write the updated cache to file.
        foreach(var clip in clips) {
            if(clip.data != null) {
                cache[clip.path] = clip.data;
            }
        }
        // ToList copies the keys so entries can be removed while iterating. Any path not found in
        // this scan, such as a deleted track, is dropped.
        foreach(var entry in cache.Keys.ToList()) {
            if(!musicPaths.Contains(entry)) {
                cache.Remove(entry);
            }
        }
        var cacheOutput = new Dictionary<string, object>();
        foreach(var entry in cache.Keys) {
            cacheOutput[entry] = Serializer.serialize(null, cache[entry], null);
        }
        // Rewritten on every load inside the music folder; its .json extension keeps it out of the
        // *.mp3 scan.
        File.WriteAllText(cachePath, Json.Serialize(cacheOutput));

        // Create our own IPlayableSong implementation that plays our custom songs
        // This way we can simply add them to the playlist
        foreach (var clip in clips)
        {
            // Every scanned file becomes a song and is appended after the built-in songs.
            var customSong = new CustomSong(clip, rideMusicMixerGroup);
            addCustomSong(customSong);
        }
    }
    
    public class CustomSong : IPlayableSong
    {
        private readonly MP3AudioClip clip;
        private readonly MMixerGroup mixerGroup;
        /// <summary>
        /// Created on the first play only and reused by every later play.
        /// </summary>
        private CustomSongLoader customSongLoader;

        /// <summary>
        /// Stays null until the loader finishes; CustomSongInstance polls it to know when it may
        /// start.
        /// </summary>
        public CaldavoEvent caldavoEvent { get; private set; }

        public CustomSong(MP3AudioClip clip, MMixerGroup mixerGroup)
        {
            this.clip = clip;
            this.mixerGroup = mixerGroup;
        }

        public string songTitle => clip.name;

        public string getReferenceName()
        {
            // Strips the music folder prefix by length; for example, folder "/music" and path
            // "/music/rock/a.mp3" give "/rock/a.mp3".
            return clip.path.Substring(GameController.customMusicPath.Length);
        }

        public ISongInstance play(Transform transform)
        {
            // The clip is decoded once per song, however many instances are played.
            if (customSongLoader == null)
            {
                var loaderGo = new GameObject("SongLoader " + clip.name);
                customSongLoader = loaderGo.AddComponent<CustomSongLoader>();
                customSongLoader.load(this, clip, mixerGroup);
            }

            // In order to easily instance the same song multiple times simultaneously, 
            // we create a new gameobject with a custom songInstance.
            var songGo = new GameObject("SongInstance " + clip.name);
            // The instance is returned before the sound is ready. Settings applied to it meanwhile
            // are stored and replayed when playback begins.
            var songInstance = songGo.AddComponent<CustomSongInstance>();
            songInstance.play(this, transform);
            return songInstance;
        }

        public float getDuration()
        {
            // Read from metadata filled during loadCustomMusic, so it is known before the audio
            // itself is loaded.
            return clip.data.duration;
        }
        
        public void onFinishedLoading(CaldavoEvent caldavoEvent)
        {
            this.caldavoEvent = caldavoEvent;
        }
    }
    
    /// <summary>
    /// Loads a song into a CaldavoEvent
    /// </summary>
    private class CustomSongLoader : MonoBehaviour
    {
        public void load(CustomSong customSong, MP3AudioClip clip, MMixerGroup mixerGroup)
        {
            StartCoroutine(loadAsync(customSong, clip, mixerGroup));
        }

        /// <summary>
        /// Loads the MP3, wraps the Unity clip in a single-item MSound and hands it to the song as
        /// a CaldavoEvent. The whole build runs only when hasBeenLoaded reports false.
        /// </summary>
        public IEnumerator loadAsync(CustomSong customSong, MP3AudioClip clip, MMixerGroup mixerGroup)
        {
            if (!clip.hasBeenLoaded())
            {
                // Yielding the load routine suspends this coroutine, so getClip below runs only
                // after it has finished.
                yield return clip.load();
                var unityClip = clip.getClip();
                unityClip.LoadAudioData();

                MPlayableItem mPlayableItem = new MPlayableItem(unityClip, 0f, 1);

                MSound mSound = ScriptableObject.CreateInstance<MSound>();
                // The sound loops, allows at most one instance and has global sync on; the seek
                // paths turn global sync off on the handle first.
                mSound.Playmode = MPlayMode.SINGLE;

                mSound.AudioProp = new MAudioProp()
                {
                    Looping = true,
                    MixerGroup = mixerGroup.GetGroup(),
                    Volume = -12,
                    Pitch = 0,
                };
                mSound.SpatialProp = new MSpatialProp()
                {
                    spatialMode = MSpatialMode.Stereo,
                    RollOff = MAttenuation.Rolloff.None,
                    MinDistance = 1,
                    MaxDistance = 20
                };
                mSound.AdvancedProp = new MAdvancedProp()
                {
                    MaxInstances = 1,
                    Priority = 1,
                    FadeInTime = 0,
                    FadeOutTime = 4.9f,
                    VoiceLimitBehaviour = MUtil.VoiceLimitBehaviour.STEAL_FRONTMOST,
                    VirtualizationBehaviour = MUtil.VirtualizationBehaviour.CONTINUE_IN_VIRTUAL_VOICE,
                    GlobalSync = true,
                    MinimumVolume = -80
                };
                // Output goes to the same ride music group as the audio properties.
                mSound.OutputGroup = mixerGroup;
                mSound.PItems = new List<MPlayableItem> { mPlayableItem };

                // Publishing the event is what releases any instances waiting in playAsync.
                customSong.onFinishedLoading(new CaldavoEvent
                {
                    mObject = mSound,
                });
            }
        }
    }
    
    /// <summary>
    /// Handles a single song instance and seeking/stopping etc.
    /// </summary>
    private class CustomSongInstance : MonoBehaviour, ISongInstance
    {
        private CustomSong customSong;

        /// <summary>
        /// pitch, volume and seekTime keep the latest settings, so calls made before the handle
        /// exists still take effect; playing lets stop cancel a pending start.
        /// </summary>
        private bool playing = true;
        private float pitch = 1;
        private float volume = 1;
        private float seekTime;
        private MHandle handle;
        
        /// <param name="customSong"> To retrieve the loaded song clip</param>
        public void play(CustomSong customSong, Transform transform)
        {
            // Starts a coroutine so the call returns immediately, even while the song is still
            // loading.
            this.customSong = customSong;
            StartCoroutine(playAsync(transform));
        }

        private IEnumerator playAsync(Transform transform)
        {
            playing = true;

            // Polls once per frame until the loader publishes the event.
            while (customSong.caldavoEvent == null)
            {
                yield return null;
            }

            // If stop ran first, playing is false here; stop also destroys the object, which ends
            // this coroutine.
            if (playing)
            {
                handle = customSong.caldavoEvent.playFlat(transform, true);
                handle.SetPitch(pitch);
                handle.SetVolume(volume);
                // A seek time of zero means start from the beginning, so no seek is issued.
                if (seekTime > 0)
                {
                    handle.SetDisableGlobalSync(true);
                    handle.SeekTo(seekTime);
                }
            }
        }

        public void stop()
        {
            // Clearing the handle makes later setter calls only update the cached values, and
            // destroying the game object removes the instance.
            playing = false;
            handle?.Stop(0);
            handle = null;
            Destroy(gameObject);
        }

        public void setPitch(float pitch)
        {
            this.pitch = pitch;
            handle?.SetPitch(pitch);
        }

        public void setVolume(float volume)
        {
            this.volume = volume;
            handle?.SetVolume(volume);
        }

        public void seekTo(float seekTime)
        {
            // Cached so a seek requested before playback begins is applied once the handle exists.
            this.seekTime = seekTime;
            handle?.SetDisableGlobalSync(true);
            handle?.SeekTo(seekTime);
        }
    }
    
    /// <summary>
    /// Common control surface for built-in and custom song playback, returned by
    /// IPlayableSong.play.
    /// </summary>
    public interface ISongInstance
    {
        void stop();
        void setPitch(float pitch);
        void setVolume(float volume);
        /// Sets time to start playing
        void seekTo(float seekTime);
    }

    private void addCustomSong(IPlayableSong song)
    {
        lock (musicLock)
        {
            allSongs.Add(song);
            // The indexer overwrites an existing key, so a custom song whose name matches an
            // earlier one replaces it for name lookup while both stay in the list.
            songReferenceNameSongAssoc[song.getReferenceName()] = song;
        }
    }
}
