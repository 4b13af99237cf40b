/*
 * Derives display tags for content-browser items from the kind of game content they wrap:
 * blueprints, savegames or mods. getTags copies the item's own tags first. It then appends tags by
 * content type, and for savegames and blueprints it appends whether their header uses mods.
 * getKeyValueTags produces culture-invariant numeric pairs for blueprints and returns an empty
 * list for any other content.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Parkitect.Mods.AssetPacks;

namespace Parkitect.UI.ContentProvider
{
    public static class ContentProviderHelper
    {
        public static List<string> getTags(ContentProviderItem contentProviderItem)
        {
            var tags = new List<string>();
            // A null tags collection is skipped, so the result starts empty; copying into a new
            // list leaves the item's own collection untouched by the additions below.
            if (contentProviderItem.tags != null)
            {
                foreach (var tag in contentProviderItem.tags)
                {
                    tags.Add(tag);
                } 
            }

            // For example, a blueprint holding one transport ride plus deco and using no mods gets
            // "Includes Rides", the ride's unlocalized name, "Transport" and then "No Mods", after
            // any tags the item already had.
            if (contentProviderItem.gameContent is BlueprintFile)
            {
                BlueprintFile blueprintFile = contentProviderItem.gameContent as BlueprintFile;

                // Only blueprints with neither flat nor tracked rides are marked scenery-only; any
                // ride at all takes the else branch.
                if (!blueprintFile.blueprintHeader.containsFlatRides() &&
                    !blueprintFile.blueprintHeader.containsTrackedRides())
                {
                    tags.Add("Scenery Objects Only");
                }
                else
                {
                    if (blueprintFile.blueprintHeader.containsDeco())
                    {
                        tags.Add("Includes Rides");
                    }

                    foreach (string trackedRideType in blueprintFile.blueprintHeader.getTrackedRideTypes())
                    {
                        // Ride types whose prefab lookup returns null or something other than a
                        // TrackedRide add no tags.
                        var prefab = AssetManager.Instance.getPrefab(trackedRideType);
                        if (prefab != null && prefab is TrackedRide)
                        {
                            var trackedRide = prefab as TrackedRide;
                            tags.Add(trackedRide.getUnlocalizedName());

                            // TransportRide is checked first, so only non-transport tracked rides
                            // are tagged as roller coasters.
                            if (trackedRide is TransportRide)
                            {
                                tags.Add("Transport");
                            }
                            else
                            {
                                tags.Add("Roller Coaster");
                            }
                        }
                    }
                }
            }
            else if (contentProviderItem.gameContent is SavegameFile)
            {
                SavegameFile file = contentProviderItem.gameContent as SavegameFile;
                // Other savegame types add no type tag.
                if (file.type == SavegameFile.SavegameType.SAVEGAME)
                {
                    tags.Add("Park");
                }
                else if (file.type == SavegameFile.SavegameType.SCENARIO)
                {
                    tags.Add("Scenario");
                }
            }
            else if (contentProviderItem.gameContent is ModManager.ModEntry)
            {
                var modEntry = contentProviderItem.gameContent as ModManager.ModEntry;

                tags.Add("Mod");

                // The as-cast leaves assetPack null for mods that aren't asset packs, and those
                // get only the "Mod" tag.
                AssetPackMod assetPack = modEntry.mod as AssetPackMod;
                if (assetPack != null && !assetPack.isCodeMod())
                {
                    tags.Add("Asset Mod");
                }
            }

            // Both file kinds expose a FileHeader, so mod usage is read the same way for each;
            // exactly one of "Uses Mods" or "No Mods" is added when a header exists.
            if (contentProviderItem.gameContent is SavegameFile || contentProviderItem.gameContent is BlueprintFile)
            {
                FileHeader fileHeader = null;
                if (contentProviderItem.gameContent is SavegameFile)
                {
                    fileHeader = (contentProviderItem.gameContent as SavegameFile).savegameHeader;
                }
                else if (contentProviderItem.gameContent is BlueprintFile)
                {
                    fileHeader = (contentProviderItem.gameContent as BlueprintFile).blueprintHeader;
                }

                if (fileHeader != null)
                {
                    if (fileHeader.containsMods())
                    {
                        tags.Add("Uses Mods");
                    }
                    else
                    {
                        tags.Add("No Mods");
                    }  
                }
            }

            return tags;
        }

        /// <summary>
        /// Values are formatted with the invariant culture so decimal separators don't depend on
        /// the player's locale.
        /// </summary>
        public static List<(string key, string value)> getKeyValueTags(ContentProviderItem contentProviderItem)
        {
            var tags = new List<ValueTuple<string, string>>();

            if (contentProviderItem.gameContent is BlueprintFile)
            {
                BlueprintFile bf = contentProviderItem.gameContent as BlueprintFile;

                // All three ratings come from the single ride with the highest excitement, so
                // intensity and nausea belong to that ride and are not maxima over all rides.
                if (bf.blueprintHeader.containsFlatRides() || bf.blueprintHeader.containsTrackedRides())
                {
                    EIN highestEIN = bf.blueprintHeader.getEINWithHighestExcitement();
                    
                    tags.Add((
                        "excitement",
                        highestEIN.excitement.ToString(CultureInfo.InvariantCulture)
                    ));
                    
                    tags.Add((
                        "intensity",
                        highestEIN.intensity.ToString(CultureInfo.InvariantCulture)
                    ));
                    
                    tags.Add((
                        "nausea",
                        highestEIN.nausea.ToString(CultureInfo.InvariantCulture)
                    ));
                }
                
                // Cost pairs are added for every blueprint, including scenery-only ones that get
                // no rating pairs.
                tags.Add((
                    "cost",
                    bf.blueprintHeader.approximateCost.ToString(CultureInfo.InvariantCulture)
                ));
                
                tags.Add((
                    "costWithoutDeco",
                    bf.blueprintHeader.approximateCostWithoutDeco.ToString(CultureInfo.InvariantCulture)
                ));
            }

            return tags;
        }
    }
}
