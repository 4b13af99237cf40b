/*
 * Represents one blueprint image file as shareable game content. Its identity with a content
 * provider is kept in the manager's ContentProviderLinker under the file name, with ids stored in
 * per-provider data read first. The header, set by the manager after parsing, supplies the name,
 * category tags and description, while the preview texture and the tag list are built lazily and
 * cached until unloadPreviewImage or setCategoryTagsDirty clears them.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using Steamworks;
using UnityEngine;

public class BlueprintFile : AbstractGameContent {
    public BlueprintHeader blueprintHeader { get; private set; }

    private ReadOnlyCollection<string> categoryTags;
    private Texture2D texture;

    /// <summary>
    /// The id is recorded under the file name only, not the full path, and the link cache is
    /// written right after.
    /// </summary>
    public override void onShare(IContentProvider contentProvider, ulong id) {
        ContentProviderLinker cpl = BlueprintManager.Instance.contentProviderLinker;
        cpl.registerContentProviderId(contentProvider, System.IO.Path.GetFileName(path), id);
        cpl.writeCache();
    }

    public override ulong getId(IContentProvider contentProvider) {

        //Fixing old blueprints which did not register themselves in the content provider link!
        if(contentProvider is SteamWorkshopContentProvider) {
            PublishedFileId_t value;
            // A stored per-provider id is returned ahead of the linker entry whenever it is found,
            // whatever its value.
            if(getContentProviderData(contentProvider).tryGet("SteamWorkshopContentProvider_publishedFileID", out value))
                return (ulong)value;
        }
        else if(contentProvider is ModIOContentProvider) {
            int modId;
            if(getContentProviderData(contentProvider).tryGet("ModIOContentProvider_publishedFileID", out modId)) {
                return (ulong)modId;
            }
        }

        return BlueprintManager.Instance.contentProviderLinker.getContentProviderId(contentProvider, System.IO.Path.GetFileName(path));
    }

    /// <summary>
    /// A result of 0 from getId counts as not shared.
    /// </summary>
    public override bool hasId(IContentProvider contentProvider) {
        return getId(contentProvider) != 0;
    }

    /// <summary>
    /// Clears both sources getId consults, the linker entry and the stored per-provider id, so the
    /// content can be shared to the same provider as a new item.
    /// </summary>
    public override void onRecreate(IContentProvider contentProvider) {
        base.onRecreate(contentProvider);

        BlueprintManager.Instance.contentProviderLinker.removeContentProviderId(contentProvider, System.IO.Path.GetFileName(path));
        BlueprintManager.Instance.contentProviderLinker.writeCache();

        ContentProviderData data = getContentProviderData(contentProvider);

        //Assigning a new id in the case the user wants to share to the same content provider again!
        if(contentProvider is SteamWorkshopContentProvider) {
            data.set("SteamWorkshopContentProvider_publishedFileID", new PublishedFileId_t(0));
        }
        else if(contentProvider is ModIOContentProvider) {
            data.set("ModIOContentProvider_publishedFileID", 0);
        }
    }

    public override Texture2D getPreviewImage() {
        // The file is the image itself, so its whole content is decoded; LoadImage resizes the 2x2
        // texture to the image's real dimensions. If the file is missing, the current texture is
        // returned unchanged, null when none was loaded.
        if(texture == null && System.IO.File.Exists(path)) {
            byte[] fileBytes = System.IO.File.ReadAllBytes(path);
            texture = new Texture2D(2, 2, TextureFormat.ARGB32, false);
            texture.LoadImage(fileBytes);
        }

        return texture;
    }

    public override string getName() {
        return blueprintHeader.name;
    }

    public void unloadPreviewImage() {
        if(texture == null)
            return;

        // Textures are Unity objects, so their memory is freed only by destroying them explicitly.
        Object.Destroy(texture);
        texture = null;
    }

    public void setHeader(BlueprintHeader header) {
        blueprintHeader = header;
    }

    /// <summary>
    /// Drops the cached tags so the next getCategoryTags call rebuilds them from the header.
    /// </summary>
    public void setCategoryTagsDirty() {
        categoryTags = null;
    }

    public System.Collections.Generic.IList<string> getCategoryTags() {
        // Tags are computed once and cached. Ride types whose prefab cannot be found are skipped,
        // and if no tag results the blueprint is tagged Deco, so a blueprint with a single unknown
        // tracked ride ends up as Deco. A null header caches an empty list.
        if(categoryTags == null) {
            List<string> tags = new List<string>();

            if(blueprintHeader != null) {
                if(blueprintHeader.containsTrackedRides()) {
                    foreach(string trackedRideType in blueprintHeader.getTrackedRideTypes()) {
                        TrackedRide trackedRide = ScriptableSingleton<AssetManager>.Instance.getPrefab<TrackedRide>(trackedRideType);
                        if(trackedRide == null)
                            continue;

                        tags.Add("Tracked Rides/" + trackedRide.getUnlocalizedName());
                    }
                }

                if(blueprintHeader.containsFlatRides()) {
                    foreach(string flatRideType in blueprintHeader.getFlatRideTypes()) {
                        FlatRide flatRide = ScriptableSingleton<AssetManager>.Instance.getPrefab<FlatRide>(flatRideType);
                        if(flatRide == null)
                            continue;

                        tags.Add("Flat Rides/" + flatRide.getUnlocalizedName());
                    }
                }

                if(tags.Count <= 0)
                    tags.Add("Deco");
            }

            categoryTags = tags.AsReadOnly();
        }

        return categoryTags;
    }

    public override string getDescription() {
        StringBuilder sb = new StringBuilder();

        // For headers older than version 38, ratings are read from the file itself: the first raw
        // object with stats whose @type is one of the tracked ride types supplies excitement,
        // intensity and nausea, stored as doubles. hasReadEINs is set before the scan, so it runs
        // at most once per header even when nothing matches.
        if(blueprintHeader.savegameVersion < 38 && !blueprintHeader.hasReadEINs) {
            blueprintHeader.hasReadEINs = true;

            if(blueprintHeader.getTrackedRideTypes().Count > 0) {
                using(SavegameDeserializer deserializer = new SavegameDeserializer(path, new SerializationContext(SerializationContext.Context.Blueprint))) {
                    foreach(Dictionary<string, object> values in deserializer.loadNextObjectRaw()) {
                        if(values.ContainsKey("stats") && (blueprintHeader.getTrackedRideTypes()).Contains((string)values["@type"])) {
                            var stats = (Dictionary<string,object>) values["stats"];
                            blueprintHeader.eins.Add(new EIN() {
                                excitement = (float)(double)stats["ratingExcitement"],
                                intensity = (float)(double)stats["ratingIntensity"],
                                nausea = (float)(double)stats["ratingNausea"]
                            });
                            break;
                        }
                    }
                }
            }
        }

        EIN bestEIN = blueprintHeader.getEINWithHighestExcitement();
        if(bestEIN != null) {
            sb.Append(string.Format("{0}: {1}\n", I18N.GetString("Excitement"), TextUtility.formatExcitementRating(bestEIN.excitement)));
            sb.Append(string.Format("{0}: {1}\n", I18N.GetString("Intensity"), TextUtility.formatIntensityRating(bestEIN.intensity)));
            sb.Append(string.Format("{0}: {1}", I18N.GetString("Nausea"), TextUtility.formatNauseaRating(bestEIN.nausea)));
        }

        // Separates the ratings from the cost with a blank line; with no EIN the description
        // starts directly with the cost.
        if(sb.Length > 0)
            sb.Append("\n\n");

        sb.Append(I18N.GetString("Approximate Cost: ~{0}", TextUtility.formatMoney(blueprintHeader.approximateCost)));

        // The second cost line is left out when its value is exactly 0.
        if(blueprintHeader.approximateCostWithoutDeco != 0f)
            sb.Append('\n').Append(I18N.GetString("Approximate Cost (without decoration): ~{0}", TextUtility.formatMoney(blueprintHeader.approximateCostWithoutDeco)));

        return sb.ToString();
    }

    public override void delete(OnDeleteResultHandler onDeleteResultHandler) {
        // Unregistering first drops the file from the manager's lists and fires OnBlueprintChanged
        // before the base deletion runs.
        BlueprintManager.Instance.unregisterFile(path);
        base.delete(onDeleteResultHandler);
    }
}
