/*
 * Reads savegame, scenario and blueprint files and builds game objects from them, and keeps a
 * cached list of such files on disk. SavegameDeserializer opens a file, byte array or stream,
 * unwraps gzip or the blueprint container, and yields one JSON object per text line, filtering and
 * instantiating each by its "@type". SavegameHeader.tryDeserialize reads only the first object to
 * check a file's header. SavegameManager scans the built-in and user folders, validates each file
 * that way and keeps it as a SavegameFile. Scenario drives research and goal checks during play,
 * and the remaining classes are small helpers for texture scaling and entrance placement.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Scaling;
using UnityEngine;
using UnityStandardAssets.ImageEffects;
using Array = System.Array;

/// <summary>
/// Turns a line-per-object text stream into dictionaries and then into deserialized objects. It
/// owns the StreamReader it was built with. Each instance supports a single pass, because finishing
/// or abandoning loadNextObjectRaw closes that reader.
/// </summary>
public class SavegameDeserializer : IDisposable {
    /// <summary>
    /// Null when the file did not exist or a blueprint container failed validation, in which case
    /// loading yields nothing.
    /// </summary>
    private StreamReader streamReader;
    private bool disposed;
    /// <summary>
    /// The stream underneath any decompression, used only to report progress. It stays null in the
    /// same failure cases as the reader.
    /// </summary>
    private Stream baseStream;
    public SerializationContext serializationContext { get; private set; }

    private string lineString;
    /// <summary>
    /// Counts accepted lines starting at 1. Because invalid lines do not advance it, it stays 1
    /// until the first valid object, which is what lets the first-line abort in loadNextObjectRaw
    /// fire.
    /// </summary>
    private int lineNumber;

    public SavegameDeserializer(string filePath, SerializationContext serializationContext) : this(getStreamReader(filePath, serializationContext), serializationContext) {
    }
    public SavegameDeserializer(byte[] rawFileData, SerializationContext serializationContext) : this(getStreamReader(rawFileData, serializationContext), serializationContext) {
    }
    /// <summary>
    /// A caller-supplied stream is always treated as compressed, so in the Savegame context it must
    /// hold gzip data.
    /// </summary>
    public SavegameDeserializer(Stream stream, SerializationContext serializationContext) : this(getStreamReader(stream, serializationContext, true), serializationContext) {
    }

    private SavegameDeserializer(StreamReaderInfo streamReaderInfo, SerializationContext serializationContext) : this(streamReaderInfo.streamReader, streamReaderInfo.baseStream, serializationContext) {
    }

    public SavegameDeserializer(StreamReader streamReader, Stream baseStream, SerializationContext serializationContext) {
        this.streamReader = streamReader;
        this.baseStream = baseStream;
        this.serializationContext = serializationContext;
    }
    
    private static StreamReaderInfo getStreamReader(byte[] bytes, SerializationContext serializationContext) {
        // Compares the first two bytes with the gzip signature, so the array needs at least two
        // bytes. Any exception here surfaces in the constructor, where tryDeserialize catches it.
        var compressed = bytes[0] == 0x1f && bytes[1] == 0x8b;
        return getStreamReader(new MemoryStream(bytes), serializationContext, compressed);
    }
    
    private static StreamReaderInfo getStreamReader(string filePath, SerializationContext serializationContext) {
        if (!File.Exists(filePath)) {
            // A default struct has both fields null, so a missing file gives a deserializer that
            // loads no objects and reports progress as 1.
            return default(StreamReaderInfo);
        }

        // The comparison is exact and case-sensitive, so only a ".txt" extension is read as plain
        // text. ".park", ".TXT" and every other extension are read as gzip.
        var compressed = !System.IO.Path.GetExtension(filePath).Equals(".txt");
        var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
        return getStreamReader(fileStream, serializationContext, compressed);
    }

    /// <summary>
    /// Chooses the decoding by context. Savegame uses gzip or plain text as requested. Blueprint
    /// extracts and verifies the embedded data and then always gunzips it. Any other context reads
    /// plain text. In the blueprint case baseStream remains the outer stream, so progress follows
    /// the container rather than the extracted copy.
    /// </summary>
    private static StreamReaderInfo getStreamReader(Stream stream, SerializationContext serializationContext, bool compressed) {
        StreamReaderInfo streamReaderInfo;
        streamReaderInfo.baseStream = stream;

        if (serializationContext.isContext(SerializationContext.Context.Savegame)) {
            if (compressed) {
                streamReaderInfo.streamReader = new StreamReader(new ICSharpCode.SharpZipLib.GZip.GZipInputStream(stream));
            } else {
                streamReaderInfo.streamReader = new StreamReader(stream);
            }
        }else if (serializationContext.isContext(SerializationContext.Context.Blueprint)) {
            var blueprintDataStream = getBlueprintDataStream(stream);
            if(blueprintDataStream != null) {
                streamReaderInfo.streamReader = getBlueprintStreamReader(blueprintDataStream);
            } else {
                streamReaderInfo.streamReader = null;
                streamReaderInfo.baseStream = null;
            }
        } else {
            streamReaderInfo.streamReader = new StreamReader(stream);
        }
            
        return streamReaderInfo;
    }

    public static StreamReader getBlueprintStreamReader(Stream stream) {
        return new StreamReader(new ICSharpCode.SharpZipLib.GZip.GZipInputStream(stream));
    }

    /// <summary>
    /// Extracts the data section of a blueprint container. The container is a 23-byte header ('S',
    /// 'M', a type byte, a little-endian uint32 data length and a 16-byte MD5) followed by the
    /// data. It returns a MemoryStream at position 0 that the caller owns, or null after logging a
    /// warning when the header is short, the ID differs, the data is short or the hash does not
    /// match.
    /// </summary>
    public static MemoryStream getBlueprintDataStream(Stream stream) {
        using(BlueprintReader br = new BlueprintReader(stream)) {

            // One enumerator is shared by the header and data loops, so the data loop resumes
            // exactly at the byte after the header.
            IEnumerator<byte> byteEnum = br.readNextByte().GetEnumerator();
            using(MemoryStream headerMemoryStream = new MemoryStream()) {
                while(byteEnum.MoveNext()) {
                    headerMemoryStream.WriteByte(byteEnum.Current);
                    // Header is 23 bytes: 2 + 1 + 4 + 16, the last 16 being the MD5 digest.
                    // Reading stops as soon as that many bytes are buffered, so the enumerator
                    // continues with the data section.
                    if(headerMemoryStream.Length >= 2 + 1 + 4 + 16) {
                        break;
                    }
                }

                // Fewer than 23 bytes means the stream ended before a full header, and null tells
                // the caller there is no blueprint data.
                if(headerMemoryStream.Length < 2 + 1 + 4 + 16) {
                    Debug.LogWarning("Couldn't read header, data too short.");
                    return null;
                }

                headerMemoryStream.Position = 0;
                using(BinaryReader binaryReader = new BinaryReader(headerMemoryStream)) {

                    var id0 = binaryReader.ReadByte();
                    var id1 = binaryReader.ReadByte();
                    if(id0 != 'S' || id1 != 'M') {
                        Debug.LogWarning("Header ID bytes don't match (" + id0 + ", " + id1 + ").");
                        return null;
                    }

                    // The type byte is read only to move past it, so the following fields stay
                    // aligned.
                    var typeByte = binaryReader.ReadByte();
                    var dataLength = binaryReader.ReadUInt32();
                    var md5Bytes = binaryReader.ReadBytes(16);

                    var mainSectionMemoryStream = new MemoryStream();
                    // Copies bytes until dataLength is reached. Any bytes after that are left
                    // unread.
                    while(byteEnum.MoveNext()) {
                        mainSectionMemoryStream.WriteByte(byteEnum.Current);
                        if(mainSectionMemoryStream.Length >= dataLength) {
                            break;
                        }
                    }

                    mainSectionMemoryStream.Position = 0;
                    if(mainSectionMemoryStream.Length < dataLength) {
                        Debug.LogWarning("Data is shorter than expected.");
                        mainSectionMemoryStream.Dispose();
                        return null;
                    }

                    byte[] mainSectionHash;
                    // ComputeHash reads from the current position to the end, which is why the
                    // position was reset to 0 before hashing. It is reset again afterwards because
                    // hashing leaves the stream at its end.
                    using(System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create()) {
                        mainSectionHash = md5.ComputeHash(mainSectionMemoryStream);
                    }

                    if(md5Bytes.Length != mainSectionHash.Length) {
                        Debug.LogWarning("Unexpected MD5 hash length.");
                        mainSectionMemoryStream.Dispose();
                        return null;
                    }

                    for(int i = 0; i < md5Bytes.Length; ++i) {
                        if(md5Bytes[i] != mainSectionHash[i]) {
                            Debug.LogWarning("MD5 hashs don't match.");
                            mainSectionMemoryStream.Dispose();
                            return null;
                        }
                    }

                    mainSectionMemoryStream.Position = 0;
                    return mainSectionMemoryStream;
                }
            }
        }
    }
    
    private struct StreamReaderInfo {
        public StreamReader streamReader;
        public Stream baseStream;
    }
    
    public IEnumerable<Dictionary<string, object>> loadNextObjectRaw(LoadOptions? loadOptions = null) {
        if (streamReader != null) {
            if (disposed) {
                yield break; //already closed
            }

            using (StreamReader reader = streamReader) {
                lineNumber = 1;
                while ((lineString = readLine(reader)) != null) {
                    Dictionary<string, object> objectData = (Dictionary<string, object>) MiniJSON.Json.Deserialize(lineString);
                    if (objectData == null || !objectData.ContainsKey("@type")) {
                        Debug.LogWarning("Not a valid JSON string! Skipping line number #" + lineNumber + ": " + lineString);
                        if (lineNumber == 1) {
                            Debug.LogWarning("First line of the file needs to be a valid JSON string. Might not be a savegame at all? Aborting.");
                            yield break; //abort
                        }
                        continue; //skip this line
                    }

                    lineNumber++;

                    // The prefab is looked up by type name only to decide whether the object
                    // should be filtered. The returned dictionary is not changed.
                    SerializedMonoBehaviour monoBehaviour =
                        ScriptableSingleton<AssetManager>.Instance.getPrefab((string) objectData["@type"]);

                    BuildableObject buildableObject = monoBehaviour as BuildableObject;
                    // Objects whose prefab is not a BuildableObject, including header and park
                    // entries, pass this check. Buildable objects must be owned and enabled in the
                    // current park.
                    if (buildableObject == null || buildableObject.isOwnedAndEnabledInCurrentPark()) {
                        if (loadOptions != null) {
                            // Each skip flag removes a whole category. For example, skipPaths
                            // drops both Path and PathAttachment entries, while other categories
                            // still load.
                            if ((loadOptions.Value.skipDeco && monoBehaviour is Deco) ||
                                (loadOptions.Value.skipPaths &&
                                 (monoBehaviour is Path || monoBehaviour is PathAttachment)) ||
                                (loadOptions.Value.skipShops && monoBehaviour is Shop) ||
                                (loadOptions.Value.skipRides && monoBehaviour is Attraction) ||
                                (loadOptions.Value.skipUtility && monoBehaviour is UtilityBuilding)) {
                                continue;
                            }
                            // Outside the scenario editor, researchable objects that the park's
                            // research has not unlocked are dropped. These research filters apply
                            // only when loadOptions is given.
                            if (!GameController.Instance.isInScenarioEditor) {
                                IResearchable researchable = monoBehaviour as IResearchable;
                                if (researchable != null && !GameController.Instance.park.scenario.research.isUnlocked(researchable.getResearchReferenceName())) {
                                    continue;
                                }
                            }
                        }

                        yield return objectData;
                    }
                }

                reader.Close();
            }
        }
    }
    
    /// <summary>
    /// Wraps loadNextObjectRaw and returns a live object for each entry. The fixed header types are
    /// newly created, "Park" fills in the running park instance in place, and everything else goes
    /// to Serializer.instantiateMonoBehaviour. A null result is still yielded, so callers must
    /// allow for nulls.
    /// </summary>
    public IEnumerable<ISerialized> loadNextObject(LoadOptions? loadOptions = null) {
        foreach (var objectData in loadNextObjectRaw(loadOptions)) {
            ISerialized serializable = null;

            switch ((string)objectData["@type"]) {
                case "SavegameHeader":
                    serializable = new SavegameHeader();
                    break;
                case "BlueprintHeader":
                    serializable = new BlueprintHeader();
                    break;
                case "ImageBannerTextures":
                    serializable = new ImageBannerTextures();
                    break;
                case "Park":
                    serializable = GameController.Instance.park;
                    break;
                default:
                    serializable = Serializer.instantiateMonoBehaviour(serializationContext, objectData);
                    break;
            }

            if (serializable != null) {
                Serializer.deserialize(serializationContext, serializable, objectData);
                
                SerializedMonoBehaviour serializedMonoBehaviour = serializable as SerializedMonoBehaviour;
                if (serializedMonoBehaviour != null) {
                    serializedMonoBehaviour.gameObject.SetActive(false); //initial state for deserialized object, will set active after positioning
                }else if (serializable is FileHeader) {
                    // Storing the header here is how callers such as SavegameManager.registerFile
                    // reach it after reading only the first object.
                    serializationContext.header = (FileHeader)serializable;
                }
            }
            
            yield return serializable;
        }
    }

    /// <summary>
    /// Any read error, for example corrupt gzip data, is logged and becomes null, which ends the
    /// loop in loadNextObjectRaw as if the file had ended.
    /// </summary>
    private string readLine(StreamReader reader) {
        string result = null;
        try {
            result = reader.ReadLine();
        } catch (Exception ex) {
            Debug.LogError("Exception when trying to read from file: " + ex);
        }

        return result;
    }
    
    private long getLength()
    {
        if (baseStream == null)
        {
            return 0;
        }

        return baseStream.Length;
    }
    
    private long getPosition()
    {
        if (baseStream == null)
        {
            return 0;
        }

        return baseStream.Position;
    }
    
    /// <summary>
    /// Returns the base stream's position divided by its length. For example, 512 of 2048 bytes
    /// gives 0.25. For gzip input this measures compressed bytes consumed, not decoded text. With
    /// no stream or zero length it returns 1.
    /// </summary>
    public float getProgress()
    {
        long length = getLength();
        if (length == 0)
        {
            return 1;
        }

        return (float) getPosition() / (float) length;
    }
    
    /// <summary>
    /// Idempotent. It disposes only the reader, and sets disposed so that a later loadNextObjectRaw
    /// stops immediately.
    /// </summary>
    public virtual void Dispose() {
        if (disposed) {
            return;
        }

        if (streamReader != null) {
            streamReader.Dispose();
        }

        disposed = true;
    }
}
 
/// <summary>
/// A cached entry for one savegame or scenario file. Its header comes from
/// SavegameManager.registerFile, and its provider IDs are kept either in provider data or in the
/// ContentProviderLinker of the manager that matches its type.
/// </summary>
public class SavegameFile : AbstractGameContent 
{
	public SavegameHeader savegameHeader;
	private Texture2D texture;

	/// <summary>
	/// Records the published ID under the bare file name and persists the linker cache at once.
	/// </summary>
	public override void onShare(IContentProvider contentProvider, ulong id) {
		var contentProviderLinker = getContentProviderLinker();
		contentProviderLinker.registerContentProviderId(contentProvider, System.IO.Path.GetFileName(path), id);
		contentProviderLinker.writeCache();
	}

	private ContentProviderLinker getContentProviderLinker() {
		// Any type other than SAVEGAME maps to the Scenarios manager, so files from
		// BuildChallenges or Campaign also use the Scenarios linker.
		return type == SavegameType.SAVEGAME ? SavegameManager.Savegames.contentProviderLinker : SavegameManager.Scenarios.contentProviderLinker;
	}
	
	/// <summary>
	/// Prefers the provider-specific published ID stored in content provider data. When that key is
	/// absent, or the provider is neither Steam Workshop nor mod.io, it falls back to the linker
	/// entry for the file name.
	/// </summary>
	public override ulong getId(IContentProvider contentProvider) {
		if(contentProvider is SteamWorkshopContentProvider) {
			Steamworks.PublishedFileId_t fileId;
			if(getContentProviderData(contentProvider).tryGet("SteamWorkshopContentProvider_publishedFileID", out fileId)) {
				return (ulong)fileId;
			}
		} else if(contentProvider is ModIOContentProvider) {
			int fileId;
			if(getContentProviderData(contentProvider).tryGet("ModIOContentProvider_publishedFileID", out fileId)) {
				return (ulong)fileId;
			}
		}

		return getContentProviderLinker().getContentProviderId(contentProvider, System.IO.Path.GetFileName(path));
	}

	public override bool hasId(IContentProvider contentProvider) {
		// An ID of 0 is taken to mean the content has not been published to that provider.
		return getId(contentProvider) != 0;
	}

	/// <summary>
	/// Clears both places an ID can come from, the linker entry and the provider data, so getId
	/// returns 0 afterwards and the content can be published again.
	/// </summary>
	public override void onRecreate(IContentProvider contentProvider) {
		base.onRecreate(contentProvider);
		var contentProviderLinker = getContentProviderLinker();
		contentProviderLinker.removeContentProviderId(contentProvider, System.IO.Path.GetFileName(path));
		contentProviderLinker.writeCache();

		var data = getContentProviderData(contentProvider);
		if(contentProvider is SteamWorkshopContentProvider) {
			data.set("SteamWorkshopContentProvider_publishedFileID", new Steamworks.PublishedFileId_t());
		} else if(contentProvider is ModIOContentProvider) {
			data.set("ModIOContentProvider_publishedFileID", 0);
		}
	}
	
	/// <summary>
	/// Decodes the header screenshot on first request and caches the texture until
	/// unloadPreviewImage destroys it. If decoding returns null, it is retried on the next call.
	/// </summary>
	public override UnityEngine.Texture2D getPreviewImage() {
		if (texture == null && savegameHeader!=null)
			texture = savegameHeader.decodeScreenshotToTexture();
		return texture;
	}

	public override string getName()
	{
		return savegameHeader.name;
	}

	public enum SavegameType {
		SAVEGAME = 0,
		SCENARIO = 1
	}

	/// <summary>
	/// Derived from the header on every read, so savegameHeader must be set before type, getName,
	/// getDescription or delete are used.
	/// </summary>
	public SavegameType type {
		get {
			if (!savegameHeader.isScenario)
				return SavegameType.SAVEGAME;
			return SavegameType.SCENARIO;
		}
	}

	public void unloadPreviewImage() {
		if (texture == null)
			return;

		UnityEngine.Object.Destroy(texture);
		texture = null;
	}
	
	/// <summary>
	/// Only scenarios with scenario data produce text: the localized description, then a blank line
	/// and a goals section when goals are enabled and at least one exists. It can return an empty
	/// string if both parts are missing, and returns null for savegames.
	/// </summary>
	public override string getDescription() {
		if(type == SavegameType.SCENARIO) {
			//show extra description for scenario
			if(savegameHeader.scenario != null) {
				StringBuilder description = new StringBuilder();
				if(!String.IsNullOrEmpty(savegameHeader.scenario.description)) {
					description.AppendLine(I18N.GetString(savegameHeader.scenario.description));
				}

				if(savegameHeader.parkSettings.goalsEnabled && savegameHeader.scenario.goals.getGoals().Count > 0) {
					if(description.Length > 0) {
						description.AppendLine();
					}
					description.AppendLine(I18N.GetString("Scenario:"));
					description.AppendLine(savegameHeader.scenario.goals.getGoalDescriptions());
				}
				return description.ToString();
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Removes the file from the manager's cache before the base deletion runs.
	/// </summary>
	public override void delete(OnDeleteResultHandler onDeleteResultHandler) {
		switch (type) {
			case SavegameType.SAVEGAME:
				SavegameManager.Savegames.unregisterFile(path);
				break;
			case SavegameType.SCENARIO:
				SavegameManager.Scenarios.unregisterFile(path);
				break;
		}
		base.delete(onDeleteResultHandler);
	}
}

/// <summary>
/// The first object in a savegame or scenario file. It carries park summary values plus a PNG
/// screenshot stored as base64 under "screenshot".
/// </summary>
public class SavegameHeader : FileHeader {
    [Serialized] public int parkDate;
    [Serialized] public double money;
    [Serialized] public int guestCount;
    [Serialized] public float parkRating;
	[Serialized, DontSerializeIn(SerializationContext.Context.Scenario)] public float timePlayed;
    [Serialized] public bool isScenario;
    [Serialized] public ParkSettings parkSettings;
    [Serialized] public Scenario scenario;
    public byte[] screenshot;

    /// <summary>
    /// Returns a deserializer whose first object has already been read into
    /// serializationContext.header, or null. Because readHeader disposes the enumerator, the
    /// returned instance cannot load the remaining objects.
    /// </summary>
    public static SavegameDeserializer tryDeserialize(string filePath) {
        SavegameDeserializer instance = null;
        try {
            instance = new SavegameDeserializer(filePath, new SerializationContext(SerializationContext.Context.Savegame));
        }
        catch (Exception ex) {
            Debug.LogWarning("Failed instantiating deserializer for " + filePath + ": " + ex);
            return null;
        }

        if (readHeader(instance) == null) {
            return null;
        }

        return instance;
    }
    
    public static SavegameDeserializer tryDeserialize(byte[] bytes) {
        SavegameDeserializer instance = null;
        try {
            instance = new SavegameDeserializer(bytes, new SerializationContext(SerializationContext.Context.Savegame));
        }
        catch (Exception ex) {
            Debug.LogWarning("Failed instantiating deserializer for given bytes " + ex);
            return null;
        }

        if (readHeader(instance) == null) {
            return null;
        }

        return instance;
    }
    
    /// <summary>
    /// Reads only the first object and accepts it only if it is a SavegameHeader with
    /// savegameVersion from 0 to 55 inclusive. For example, a header whose version field was 0 or
    /// missing gets gameVersion in deserialize first, and that value is what is checked here.
    /// </summary>
    private static SavegameHeader readHeader(SavegameDeserializer savegameDeserializer) {
        ISerialized header = null;
        using (IEnumerator<ISerialized> enumerator = savegameDeserializer.loadNextObject().GetEnumerator()) {
            if (enumerator.MoveNext()) {
                header = enumerator.Current;
            }
        }
            
        SavegameHeader savegameHeader = header as SavegameHeader;
        if (savegameHeader == null || savegameHeader.savegameVersion < 0 || savegameHeader.savegameVersion > 55) {
            //deprecated savegames or not a savegame at all
            return null;
        }

        return savegameHeader;
    }

    /// <summary>
    /// Renders the main camera into a 200x200 render texture, encodes the result as PNG and adds it
    /// to values before the base fields are serialized. The blur effect is switched off only for
    /// this one render and then restored to its earlier state.
    /// </summary>
    public override void serialize(SerializationContext context, Dictionary<string, object> values)
    {
        const int screenshotWidth = 200;
        const int screenshotHeight = 200;
        const int factor = 1;

        //render screenshot
        RenderTexture rt = new RenderTexture(screenshotWidth * factor, screenshotHeight * factor, 24);
        Camera.main.targetTexture = rt;
        Texture2D screenShot = new Texture2D(screenshotWidth * factor, screenshotHeight * factor, TextureFormat.RGB24, false);

        var blur = Camera.main.gameObject.GetComponent<BlurOptimized>();
        var blurEnabled = false;
        if(blur != null) {
			blurEnabled = blur.enabled;
			blur.enabled = false;
		}
        
        //fixes bug form main menu where mesh in quadtree chunks are missing or out of date
        MeshChunker.Instance.render(Camera.main, GameController.Instance.lightRig.keyLight);

        Camera.main.Render();
        if (blur != null) {
            blur.enabled = blurEnabled;
        }

        // ReadPixels copies from the active render texture, so rt must be active first. Afterwards
        // the camera target and the active texture are reset so normal rendering goes back to the
        // screen.
        RenderTexture.active = rt;
        screenShot.ReadPixels(new Rect(0, 0, screenshotWidth * factor, screenshotHeight * factor), 0, 0);
        Camera.main.targetTexture = null;
        RenderTexture.active = null;
        UnityEngine.Object.Destroy(rt);

        this.screenshot = screenShot.EncodeToPNG();
        UnityEngine.Object.Destroy(screenShot);

        values.Add("screenshot", Convert.ToBase64String(this.screenshot));

        base.serialize(context, values);
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values) {
        base.deserialize(context, values);

        if (values.ContainsKey("screenshot")) {
            screenshot = Convert.FromBase64String((string)values["screenshot"]);
        }
        
        // Headers with no positive savegameVersion fall back to gameVersion. This runs before
        // readHeader's range check, so the check sees the fallback value.
        if (this.savegameVersion <= 0) {
            this.savegameVersion = this.gameVersion;
        }

        if (parkSettings == null) {
            parkSettings = new ParkSettings();
        }
    }
    
    /// <summary>
    /// LoadImage resizes the 1x1 placeholder to the PNG's size. Images 8 pixels wide or less, and
    /// data that fails to decode, give null, and the texture is destroyed so it is not leaked. The
    /// caller owns any texture returned.
    /// </summary>
    public Texture2D decodeScreenshotToTexture() {
        if (screenshot != null && screenshot.Length > 0) {
            Texture2D result = new Texture2D(1, 1, TextureFormat.ARGB32, false);
            result.filterMode = FilterMode.Bilinear;
            if (result.LoadImage(screenshot))
            {
                
                if (result.width <= 8)
                {
                    //fix blurry low resolution screen shots
                    UnityEngine.Object.Destroy(result);
                    return null;
                }
                return result;
            }
            else {
                UnityEngine.Object.Destroy(result);
            }
        }

        return null;
    }
}
/// <summary>
/// Keeps one cache of files per content kind, keyed by full path, and raises events when entries
/// change. The four instances are created lazily. Only those with a user folder get a
/// ContentProviderLinker.
/// </summary>
public class SavegameManager
{
    public delegate void OnUpdateCacheHandler();

    public delegate void OnSavegameChangedHandler(SavegameFile savegameFile, bool deleted);

    public event OnSavegameChangedHandler OnSavegameChanged;
    public event OnUpdateCacheHandler OnUpdateCache;

    public SavegameFile.SavegameType type { get; private set; }

    public string[] acceptedExtensions { get; private set; }
    public string fileExtension {
        // The first accepted extension is the one used by default, so the order of the constructor
        // arguments matters.
        get { return acceptedExtensions[0]; }
    }

    /// <summary>
    /// Holds every file path seen, including files that failed validation. The files list holds
    /// only validated ones.
    /// </summary>
    private Dictionary<string, SavegameFile> fileAssoc = new Dictionary<string, SavegameFile>();
    private List<SavegameFile> files = new List<SavegameFile>();
    public ContentProviderLinker contentProviderLinker;

    //for singletons 
    private static SavegameManager __savegamesInstance;
    private static SavegameManager __scenariosInstance;
    private static SavegameManager __buildChallengesInstance;
    private static SavegameManager __campaignInstance;
    
    /// <summary>
    /// Built-in folders are scanned only once per manager, while user folders are rescanned on
    /// every load.
    /// </summary>
    private bool loadedBuiltInFiles;

    private readonly string userPath;
    private readonly string builtInPath;

    public static SavegameManager Savegames => __savegamesInstance ?? (__savegamesInstance = new SavegameManager(SavegameFile.SavegameType.SAVEGAME, GameController.savegamesPath, GameController.builtInSavegamesPath, ".park", ".txt"));

    public static SavegameManager Scenarios {
        get {
            if (__scenariosInstance == null) {
                __scenariosInstance = new SavegameManager(SavegameFile.SavegameType.SCENARIO, GameController.scenariosPath, GameController.builtInScenariosPath, ".scenario");
                // The Scenarios manager also lists campaign scenarios the player has completed,
                // added once after its first cache update.
                __scenariosInstance.OnUpdateCache += __scenariosInstance.addFinishedCampaignScenarios;
            }
            return __scenariosInstance;
        }
    }

    /// <summary>
    /// Build challenges and the campaign come only from built-in folders, so they have no user path
    /// and no linker.
    /// </summary>
    public static SavegameManager BuildChallenges => __buildChallengesInstance ?? (__buildChallengesInstance = new SavegameManager(SavegameFile.SavegameType.SCENARIO, null, GameController.builtInBuildChallengesPath, ".scenario"));
    public static SavegameManager Campaign => __campaignInstance ?? (__campaignInstance = new SavegameManager(SavegameFile.SavegameType.SCENARIO, null, GameController.builtInCampaignPath, ".scenario"));
    
    private bool addedFinishedCampaignScenarios;

    private SavegameManager(SavegameFile.SavegameType type, string userPath, string builtInPath, params string[] acceptedExtensions) {
        this.type = type;
        this.userPath = userPath;
        this.builtInPath = builtInPath;
        this.acceptedExtensions = acceptedExtensions;
        
        if (userPath != null) {
            contentProviderLinker = new ContentProviderLinker(userPath);
        }
    }

    /// <summary>
    /// Only two managers can be returned here, so any type other than SAVEGAME gives Scenarios.
    /// </summary>
    public static SavegameManager getManager(SavegameFile.SavegameType type) {
        return type == SavegameFile.SavegameType.SAVEGAME ? Savegames : Scenarios;
    }

    /// <summary>
    /// Runs loadFilesAsync to completion in one frame, then unregisters cached paths whose files no
    /// longer exist, and only then raises OnUpdateCache. The log shows the elapsed time in
    /// milliseconds.
    /// </summary>
    public void updateCache() {
        float start = Time.realtimeSinceStartup;
        IEnumerator enumerator = loadFilesAsync();
        do {
        } while (enumerator.MoveNext());

        //cleanup removed ones
        foreach (string path in fileAssoc.Keys.ToList()) {
            if (!File.Exists(path)) {
                unregisterFile(path);
            }
        }

        if (OnUpdateCache != null) {
            OnUpdateCache.Invoke();
        }

        Debug.Log("Updated savegame cache in " + ((Time.realtimeSinceStartup - start) * 1000.0f));
    }

    private void addFinishedCampaignScenarios() {
        if (!addedFinishedCampaignScenarios) {
            //this is required to let the game know that no matter if campaign maps are and have been downloaded, we want to show the user their last completed one
            //ensure campaign has been loaded
            Campaign.updateCache();
            foreach (var savegameFile in Campaign.getFiles()) {
                // The scenario header is dereferenced here, so every registered campaign file must
                // contain scenario data.
                if (CampaignProgress.Instance.isScenarioCompleted(savegameFile.savegameHeader.scenario.guid)) {
                    // Registered into this Scenarios manager as built-in content, so these entries
                    // survive later cleanups for as long as the campaign files exist.
                    registerFile(savegameFile.path, AbstractGameContent.ContentSource.BUILT_IN);
                }
            }
            addedFinishedCampaignScenarios = true;
        }
    }

    /// <summary>
    /// Yields once per registered file so callers can spread a scan over several frames.
    /// updateCache instead runs it to the end at once.
    /// </summary>
    public IEnumerator loadFilesAsync() {
        if (!loadedBuiltInFiles) {
            if (builtInPath != null) {
                // The file name is lowercased but the extensions are compared as given, so they
                // must be lowercase to match.
                var files = Directory.GetFiles(builtInPath, "*.*", SearchOption.AllDirectories).Where(file => acceptedExtensions.Any(ext => file.ToLower().EndsWith(ext)));
                foreach (string file in files) {
                    registerFile(file, AbstractGameContent.ContentSource.BUILT_IN);

                    yield return null;
                }
            }

            loadedBuiltInFiles = true;
        }

        if (userPath != null) {
            var files = Directory.GetFiles(userPath, "*.*", SearchOption.AllDirectories).Where(file => acceptedExtensions.Any(ext => file.ToLower().EndsWith(ext)));
            foreach (string file in files) {
                registerFile(file, AbstractGameContent.ContentSource.USER_CREATED);

                yield return null;
            }
        }
    }

    public IList<SavegameFile> getFiles() {
        return files.AsReadOnly();
    }

    /// <summary>
    /// Validates a file and adds or refreshes its cache entry, returning it or null. Empty files
    /// are ignored. A file whose size and write time match the cached values is not read again.
    /// Other files have their header read and must be a scenario owned by the player when this
    /// manager is for scenarios.
    /// </summary>
    public SavegameFile registerFile(string filePath, AbstractGameContent.ContentSource contentSource) {
        FileInfo fileInfo = new FileInfo(filePath);
        if (fileInfo.Length <= 0) {
            //don't handle empty files
            return null;
        }

        SavegameFile savegameFile = null;
        // Both size and last write time must match for the cached result to be reused. A file with
        // the same size but a newer time is parsed again.
        if (fileAssoc.TryGetValue(filePath, out savegameFile) && fileInfo.Length == savegameFile.diskSize
            && fileInfo.LastWriteTime.CompareTo(savegameFile.writeTime) == 0) {
            return savegameFile.isValidFile ? savegameFile : null; //fresh cache
        }

        //instantiate symbolic reference for cache
        if (savegameFile == null) {
            savegameFile = new SavegameFile {
                path = filePath,
                contentSource = contentSource
            };

            // The entry enters fileAssoc before validation, so later calls see it even if the
            // checks below reject the file.
            fileAssoc.Add(filePath, savegameFile);
        }

        savegameFile.diskSize = fileInfo.Length;
        savegameFile.writeTime = fileInfo.LastWriteTime;

        // Any cached preview belonged to the old file contents, so it is destroyed and the next
        // getPreviewImage decodes it again.
        savegameFile.unloadPreviewImage();

        using (var savegameDeserializer = SavegameHeader.tryDeserialize(filePath)) {
            if (savegameDeserializer == null) {
                //is not a valid savegame file or savegameVersion is too old
                return null;
            }

            SavegameHeader savegameHeader = savegameDeserializer.serializationContext.header as SavegameHeader;
            if (savegameHeader == null) {
                return null;
            }

            // A scenario manager rejects ordinary savegames even when their headers are valid.
            if (type == SavegameFile.SavegameType.SCENARIO && !savegameHeader.isScenario) {
                return null;
            }

            if (type == SavegameFile.SavegameType.SCENARIO && savegameHeader.scenario != null && !ScriptableSingleton<AssetManager>.Instance.isOwnedScenario(savegameHeader.scenario.guid)) {
                //don't show not owned scenarios, for builtin ones they are always owned, for workshop ones they are owned by the person who created them
                return null;
            }

            savegameFile.savegameHeader = savegameHeader;
        }

        // Reached only after all checks pass. The entry joins files at most once, however often it
        // is refreshed.
        savegameFile.isValidFile = true;

        if (!files.Contains(savegameFile)) {
            files.Add(savegameFile);
        }

        if (OnSavegameChanged != null) {
            OnSavegameChanged(savegameFile, false);
        }

        return savegameFile;
    }

    public void unregisterFile(string filePath) {
        if (fileAssoc.ContainsKey(filePath)) {
            unregisterFile(fileAssoc[filePath]);
        }
    }

    /// <summary>
    /// Removes the file from both collections and always raises OnSavegameChanged with deleted set
    /// to true, even if the file was not in the list.
    /// </summary>
    public void unregisterFile(SavegameFile savegameFile) {
        files.Remove(savegameFile);
        fileAssoc.Remove(savegameFile.path);

        if (OnSavegameChanged != null) {
            OnSavegameChanged(savegameFile, true);
        }
    }

    public SavegameFile getSavegameAtPath(string path) {
        return !fileAssoc.ContainsKey(path) ? null : fileAssoc[path];
    }
}
/// <summary>
/// Wraps the Scaling library's ScaleImage for Unity Color32 pixel arrays. It converts to float
/// colours, scales, and converts back. _width is the row length of the source pixels.
/// </summary>
public class ScaleUnityTexture {
    public static Color32[] ScaleLinear(Color32[] _bytes, int _width, int _targetWidth, int _targetHeight) {
        ScaleImage oScaleImage = new ScaleImage(GetColors(_bytes), _width);
        return GetColors(oScaleImage.ScaleLinear(_targetWidth, _targetHeight));
    }

    public static Color32[] ScaleLanczos(Color32[] _bytes, int _width, int _targetWidth, int _targetHeight) {
        ScaleImage oScaleImage = new ScaleImage(GetColors(_bytes), _width);
        return GetColors(oScaleImage.ScaleLanczos(_targetWidth, _targetHeight));
    }

    public static Color32[] ScalePoint(Color32[] _bytes, int _width, int _targetWidth, int _targetHeight) {
        ScaleImage oScaleImage = new ScaleImage(GetColors(_bytes), _width);
        return GetColors(oScaleImage.ScalePoint(_targetWidth, _targetHeight));
    }

    /// <summary>
    /// Scales each 0..1 channel to 0..255 and truncates it. For example, 1.0 becomes 255 and 0.5
    /// becomes 127.
    /// </summary>
    public static Color32[] GetColors(Scaling.SColor[] _colors) {
        Color32[] oColor = new Color32[_colors.Length];
        for (int i = 0; i < _colors.Length; i++) {
            oColor[i] = new Color32((byte) (_colors[i].r * 255f), (byte) (_colors[i].g * 255f), (byte) (_colors[i].b * 255f), (byte) (_colors[i].a * 255f));
        }

        return oColor;
    }

    /// <summary>
    /// Maps each byte channel to 0..1. For example, 255 becomes 1.0 and 0 becomes 0.0.
    /// </summary>
    public static Scaling.SColor[] GetColors(Color32[] _bytes) {
        Scaling.SColor[] oColors = new Scaling.SColor[_bytes.Length];
        for (int i = 0; i < _bytes.Length; i++) {
            oColors[i] = new Scaling.SColor(_bytes[i].r / 255f, _bytes[i].g / 255f, _bytes[i].b / 255f, _bytes[i].a / 255f);
        }

        return oColors;
    }
}
/// <summary>
/// Scenario-specific rules of a park: research, goals, description and an identifier. It ticks
/// research every frame and checks goals at a fixed interval.
/// </summary>
public class Scenario : SerializedRawObject
{
    [Serialized]
    public ResearchController research { get; private set; }

    [Serialized]
    public GoalsController goals { get; private set; }

    [Serialized]
    public string guid { get; private set; }
    
    [Serialized]
    public string description;

    /// <summary>
    /// Each new scenario gets a fresh guid. When a scenario is loaded, the serialized values
    /// replace these defaults.
    /// </summary>
    public Scenario()
    {
        this.research = new ResearchController();
        this.goals = new GoalsController();
        this.guid = Guid.NewGuid().ToString();
    }
    
    public void initialize()
    {
        // Treats the scenario as freshly created, so the goal timer is always reset.
        initialize(false, null);
    }

    
    /// <summary>
    /// Goals are checked only outside the scenario editor and only when goals exist. This is set in
    /// initialize, so a scenario that was never initialized with goals enabled never checks them.
    /// </summary>
    bool updateScenarioGoals;
    /// <summary>
    /// Saved only in the multiplayer context, so the goal timer survives there and is restarted in
    /// every other case.
    /// </summary>
    [Serialized, OnlySerializeIn(SerializationContext.Context.Multiplayer)]
    float nextGoalUpdate;

    public void initialize(bool isDeserialized, SerializationContext deserializedFromContext)
    {
        if (GameController.Instance.park.settings.researchEnabled)
        {
            this.research.initialize();
        }

        if (GameController.Instance.park.settings.goalsEnabled)
        {
            this.goals.initialize();

            updateScenarioGoals = !GameController.Instance.isInScenarioEditor && goals.hasGoals;

            // Short-circuit evaluation means deserializedFromContext is only read when
            // isDeserialized is true.
            if(!isDeserialized || !deserializedFromContext.isContext(SerializationContext.Context.Multiplayer)) {
                this.nextGoalUpdate = GoalsController.GOAL_CHECK_INTERVAL;
            }
        }

    }

    /// <summary>
    /// Research is updated each frame. The goal countdown uses frame time, and adding the interval
    /// rather than assigning it keeps any overshoot. For an interval I, a timer at -0.02 becomes I
    /// - 0.02.
    /// </summary>
    public void update()
    {
        this.research.update();

        if (updateScenarioGoals)
        {
            this.nextGoalUpdate -= Time.deltaTime;
            if (this.nextGoalUpdate <= 0f)
            {
                this.nextGoalUpdate += GoalsController.GOAL_CHECK_INTERVAL;
                this.goals.checkGoals();
            }

        }        

    }

    /// <summary>
    /// Allows every research rule to unlock and refreshes the teams so the change takes effect. It
    /// then grants the rewards of every goal and replaces the goals with a new, empty controller.
    /// </summary>
    public void convertToSandbox() {

		Debug.Log("Converting scenario to sandbox...");

        // Unlock all from the Scenario
        foreach (ResearchRule rule in research.getRules()) {
            rule.canUnlock = true;
        }

        foreach (ResearchTeam researchTeam in research.getTeams()) {
            researchTeam.updateResearchableState();
        }

        //Receive the rewards of all goals
        goals.receiveAllRewards();
        // Remove goals but don't start them
        goals=new GoalsController();
        goals.initialize();

        Debug.Log("Converted scenario to sandbox");
    }
}
/// <summary>
/// Builder for the park entrance.
/// </summary>
public class ParkEntranceBuilder : UtilityBuildingBuilder {
    /// <summary>
    /// Returns a zero vector, so the entrance gets no automatic rotation.
    /// </summary>
    protected override Vector3 getAutoRotation() {
        return Vector3.zero;
    }
}
