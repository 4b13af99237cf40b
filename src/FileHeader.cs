
/// <summary>
/// Savegame header holding version numbers, a name, a date value and lists of the mods and DLC that
/// the saved objects come from. addSerializedObject is called for each saved object and records the
/// owning mod, or else the owning DLC, adding each one at most once. The lists are exposed only
/// through containment checks and read-only wrappers.
/// </summary>
public class FileHeader : SerializedRawObject
{
        [Serialized] public int savegameVersion;
        [Serialized] public int gameVersion;
        [Serialized] public string gameVersionName;
        [Serialized] public string name;
        [Serialized] public long date;

        /// <summary>
        /// Holds one entry per mod identifier; containsMod is used to keep identifiers unique.
        /// </summary>
        [Serialized] private System.Collections.Generic.List<ActiveModEntry> activeMods =
                new System.Collections.Generic.List<ActiveModEntry>();

        [Serialized] private System.Collections.Generic.List<ActiveDLCEntry> activeDLC =
                new System.Collections.Generic.List<ActiveDLCEntry>();

        /// <summary>
        /// The else branch runs both when no mod owns the object and when its mod is already
        /// recorded; in either case the DLC lookup follows.
        /// </summary>
        public virtual void addSerializedObject(SerializedMonoBehaviour smb)
        {
                ModManager.ModEntry mod = AssetManager.Instance.getModForSerializedMonoBehaviour(smb);
                if (mod != null && !containsMod(mod.mod.getIdentifier()))
                {
                        ActiveModEntry modEntry = new ActiveModEntry();
                        modEntry.identifier = mod.mod.getIdentifier();
                        modEntry.name = mod.mod.getName();
                        // Only providers that the mod has an id for are recorded, and only the
                        // first id seen for each provider identifier is kept.
                        foreach (IContentProvider provider in mod.getContentProviders())
                        {
                                if (!mod.hasId(provider))
                                {
                                        continue;
                                }

                                // Dictionary.Add throws on a duplicate key, so repeated provider
                                // identifiers are skipped before adding.
                                if (modEntry.contentProviderIds.ContainsKey(provider.getProviderIdentifier()))
                                {
                                        continue;
                                }

                                ulong id = mod.getId(provider);
                                modEntry.contentProviderIds.Add(provider.getProviderIdentifier(), id);
                        }

                        activeMods.Add(modEntry);
                }
                else
                {
                        DLC dlc = AssetManager.Instance.getDLCForSerializedMonoBehaviour(smb);
                        if (dlc != null)
                        {
                                if (!containsDLC(dlc.dlcID))
                                {
                                        ActiveDLCEntry dlcEntry = new ActiveDLCEntry();
                                        dlcEntry.dlcID = dlc.dlcID;
                                        activeDLC.Add(dlcEntry);
                                }
                        }
                }
        }

        /// <summary>
        /// Linear scan using ordinal string equality; a null identifier matches only an entry whose
        /// identifier is also null.
        /// </summary>
        public bool containsMod(string modIdentifier)
        {
                for (int i = 0; i < activeMods.Count; i++)
                {
                        if (activeMods[i].identifier == modIdentifier)
                        {
                                return true;
                        }
                }

                return false;
        }

        public bool containsMods()
        {
                return activeMods.Count > 0;
        }

        /// <summary>
        /// AsReadOnly wraps the live list, so mods added later still show through the returned
        /// collection.
        /// </summary>
        public System.Collections.ObjectModel.ReadOnlyCollection<ActiveModEntry> getContainedMods()
        {
                return activeMods.AsReadOnly();
        }

        public bool containsDLC(DLC_ID dlcID)
        {
                for (int i = 0; i < activeDLC.Count; i++)
                {
                        if (activeDLC[i].dlcID == dlcID)
                        {
                                return true;
                        }
                }

                return false;
        }

        public bool containsDLC()
        {
                return activeDLC.Count > 0;
        }

        public System.Collections.ObjectModel.ReadOnlyCollection<ActiveDLCEntry> getContainedDLC()
        {
                return activeDLC.AsReadOnly();
        }

        /// <summary>
        /// A container class which will store mod identifiers, names and their content provider ids.
        /// </summary>
        public class ActiveModEntry : SerializedRawObject
        {
                [Serialized] public string identifier;
                [Serialized] public string name;

                /// <summary>
                /// Maps each provider identifier to the id the mod reported for that provider.
                /// </summary>
                [Serialized]
                public System.Collections.Generic.Dictionary<string, ulong> contentProviderIds =
                        new System.Collections.Generic.Dictionary<string, ulong>();
        }

        /// <summary>
        /// A container class which will store DLC identifiers.
        /// </summary>
        public class ActiveDLCEntry : SerializedRawObject
        {
                [Serialized] public DLC_ID dlcID;
        }
}
