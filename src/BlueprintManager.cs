/*
 * Registry of blueprint files found on disk, reached through a lazily created singleton.
 * registerFile parses a PNG's header, caches the result by path and skips files whose size and
 * write time are unchanged, and an index from object type to blueprints is kept beside the main
 * list and rebuilt lazily once marked dirty. updateCache drives loadFilesAsync to completion and
 * then drops entries whose files are gone; OnBlueprintChanged fires on each registration and
 * removal.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using UnityEngine;

public class BlueprintManager {

    public delegate void OnBlueprintChangedHandler(BlueprintFile blueprintFile, bool deleted);
    public event OnBlueprintChangedHandler OnBlueprintChanged;

    /// <summary>
    /// The first accessor decides: if InstanceNotInitialized runs first, Instance later returns
    /// that same object without files having been loaded.
    /// </summary>
    public static BlueprintManager Instance {
        get {
            if(__instance == null) {
                __instance = new BlueprintManager(true);
            }
            return __instance;
        }
    }

    public static BlueprintManager InstanceNotInitialized {
        get {
            if(__instance == null) {
                __instance = new BlueprintManager(false);
            }
            return __instance;
        }
    }
    private static BlueprintManager __instance;


    private Dictionary<string, BlueprintFile> pathBlueprintFileAssoc = new Dictionary<string, BlueprintFile>();
    private Dictionary<string, List<BlueprintFile>> typeBlueprintFilesAssoc = new Dictionary<string, List<BlueprintFile>>();
    private List<BlueprintFile> blueprintFiles = new List<BlueprintFile>();
    /// <summary>
    /// Read-only view over blueprintFiles, created once, so it reflects later changes.
    /// </summary>
    private ReadOnlyCollection<BlueprintFile> blueprintFilesReadOnly;
    /// <summary>
    /// Shared empty result for getBlueprintsFor, so a miss allocates nothing.
    /// </summary>
    private readonly ReadOnlyCollection<BlueprintFile> emptyBlueprintsCollection = new ReadOnlyCollection<BlueprintFile>(new List<BlueprintFile>());
    public ContentProviderLinker contentProviderLinker;
    private bool loadedBuiltInFiles = false;
    /// <summary>
    /// Set by setTypeBlueprintFileAssocDirtyDirty; getBlueprintsFor rebuilds the type index when it
    /// sees it.
    /// </summary>
    private bool typeBlueprintFileAssocDirty = false;

    private BlueprintManager(bool loadFiles) {
        this.blueprintFilesReadOnly = blueprintFiles.AsReadOnly();
        if(loadFiles)
            updateCache();

        this.contentProviderLinker = new ContentProviderLinker(GameController.blueprintsPath);
    }

    public void updateCache() {
        float t = Time.realtimeSinceStartup;

        IEnumerator e = this.loadFilesAsync();
        // Runs the enumerator synchronously, registering every file in one go instead of one per
        // frame.
        while(e.MoveNext()) { }

        //Unregistering blueprints which do not exist anymore
        List<string> paths = pathBlueprintFileAssoc.Keys.ToList();
        // The keys were copied into a list because unregisterFile removes from the dictionary,
        // which would otherwise break enumeration with an InvalidOperationException.
        for(var i = 0; i < paths.Count; i++) {
            string path = paths[i];

            if(File.Exists(path))
                continue;

            unregisterFile(path);
        }

        Debug.Log("Updated blueprint cache in " + ((Time.realtimeSinceStartup - t) * 1000));
    }

    public IEnumerator loadFilesAsync() {
        // Built-in blueprints are scanned only until one pass over them completes; the user folder
        // is rescanned on every call. Files are matched by a name ending in png,
        // case-insensitively.
        if(!loadedBuiltInFiles) {
            var builtInBlueprintFiles = Directory.GetFiles(GameController.builtInBlueprintsPath, "*.*", SearchOption.AllDirectories).Where(file => file.ToLower().EndsWith("png"));
            foreach(string fileLocation in builtInBlueprintFiles) {
                registerFile(fileLocation, AbstractGameContent.ContentSource.BUILT_IN);
                // Yields after each file so a caller can spread loading over frames.
                yield return null;
            }
            loadedBuiltInFiles = true;
        }

        var files = Directory.GetFiles(GameController.blueprintsPath, "*.*", SearchOption.AllDirectories).Where(file => file.ToLower().EndsWith("png"));
        foreach(string fileLocation in files) {
            registerFile(fileLocation, AbstractGameContent.ContentSource.USER_CREATED);
            yield return null;
        }
    }

    public IList<BlueprintFile> getBlueprintsFor(string type) {
        // Rebuilds the whole type index from blueprintFiles before answering.
        if(typeBlueprintFileAssocDirty) {
            typeBlueprintFileAssocDirty = false;
            typeBlueprintFilesAssoc.Clear();
            foreach(BlueprintFile blueprintFile in blueprintFiles) {
                registerBlueprintTypes(blueprintFile);
            }
        }

        if(typeBlueprintFilesAssoc.ContainsKey(type)) {
            return typeBlueprintFilesAssoc[type].AsReadOnly();
        }
        else {
            return emptyBlueprintsCollection;
        }
    }

    public IList<BlueprintFile> getAllBlueprints() {
        return blueprintFilesReadOnly;
    }

    public BlueprintFile registerFile(string filePath, AbstractGameContent.ContentSource contentSource) {
        FileInfo fileInfo = new FileInfo(filePath);

        // The file seems to be kind of still locked and is empty for some reason.
        // I'm waiting for the file to be fully written to the disk.
        if(fileInfo.Length <= 0)
            return null;

        BlueprintFile blueprintFile = null;
        // A known path whose size and last write time match the stored values is not parsed again:
        // the cached file is returned, or null when it was not marked valid.
        if(pathBlueprintFileAssoc.TryGetValue(filePath, out blueprintFile)) {
            if(fileInfo.Length == blueprintFile.diskSize && fileInfo.LastWriteTime.CompareTo(blueprintFile.writeTime) == 0) {
                if(!blueprintFile.isValidFile)
                    return null;

                return blueprintFile;
            }
        }
        else {
            blueprintFile = new BlueprintFile();
            blueprintFile.path = filePath;
            blueprintFile.contentSource = contentSource;
            // New entries are keyed by path before parsing, so a file that fails to parse still
            // has an entry and is checked against its size and time on the next call.
            pathBlueprintFileAssoc.Add(filePath, blueprintFile);
        }

        blueprintFile.diskSize = fileInfo.Length;
        blueprintFile.writeTime = fileInfo.LastWriteTime;

        // The file is new or has changed, so any cached preview is released.
        blueprintFile.unloadPreviewImage();

        // The deserializer is disposed when the block ends, on the early returns as well.
        using(SavegameDeserializer savegameDeserializer = BlueprintHeader.tryDeserialize(filePath)) {
            if(savegameDeserializer == null)
                return null;

            BlueprintHeader header = savegameDeserializer.serializationContext.header as BlueprintHeader;
            if(header == null)
                return null;

            blueprintFile.setHeader(header);
        }

        blueprintFile.isValidFile = true;

        if(!blueprintFiles.Contains(blueprintFile)) {
            blueprintFiles.Add(blueprintFile);
        }

        // Adds the file under each of its types; lists already holding it are left as they are.
        registerBlueprintTypes(blueprintFile);

        if(OnBlueprintChanged != null)
            OnBlueprintChanged(blueprintFile, false);

        return blueprintFile;
    }

    /// <summary>
    /// Besides the type index, each file's cached category tags are dropped, since both are derived
    /// from header data and rebuilt on the next request.
    /// </summary>
    public void setTypeBlueprintFileAssocDirtyDirty() {
        typeBlueprintFilesAssoc.Clear();
        typeBlueprintFileAssocDirty = true;
        foreach(BlueprintFile blueprintFile in blueprintFiles) {
            blueprintFile.setCategoryTagsDirty();
        }
    }

    private void registerBlueprintTypes(BlueprintFile blueprintFile) {
        IList<string> types = blueprintFile.blueprintHeader.getAllTypes();
        for(var i = 0; i < types.Count; i++) {
            string type = types[i];

            List<BlueprintFile> list;
            if(!typeBlueprintFilesAssoc.TryGetValue(type, out list)) {
                list = new List<BlueprintFile>();
                typeBlueprintFilesAssoc.Add(type, list);
            }

            if(!list.Contains(blueprintFile)) {
                list.Add(blueprintFile);
            }
        }
    }

    public void unregisterFile(string filePath) {
        if(pathBlueprintFileAssoc.ContainsKey(filePath)) {
            unregisterFile(pathBlueprintFileAssoc[filePath]);
        }
    }

    public void unregisterFile(BlueprintFile blueprintFile) {
        blueprintFiles.Remove(blueprintFile);
        pathBlueprintFileAssoc.Remove(blueprintFile.path);

        // Listeners are notified before the file leaves the type lists, so during the callback
        // getBlueprintsFor may still return it.
        if(OnBlueprintChanged != null)
            OnBlueprintChanged(blueprintFile, true);

        foreach(var list in typeBlueprintFilesAssoc.Values) {
            // Walks backward so RemoveAt does not skip the next element; lists that become empty
            // stay in the dictionary.
            for(int i = list.Count - 1; i >= 0; i--) {
                if(list[i] == blueprintFile) {
                    list.RemoveAt(i);
                }
            }
        }
    }

    public BlueprintFile getBlueprintAtPath(string path) {
        if(pathBlueprintFileAssoc.ContainsKey(path))
            return pathBlueprintFileAssoc[path];

        return null;
    }
}
