/*
 * Holds a single registry of mods. loadMods scans the mods folder and each direct subfolder,
 * picking one dll per folder (preferring the one named after the folder) plus the first asset
 * project. registerMod turns these into ModEntry objects, indexed by folder path and by
 * identifier. A ModEntry tracks enabled state: enableMod checks settings and multiplayer rules
 * through isActive, calls onEnabled and raises an event. If that throws, it logs, deactivates the
 * mod and keeps the stack trace. triggerEnable enables entries in ascending orderPriority and
 * triggerDisable disables them in descending order. While a mod is enabled through these paths,
 * the AssetManager and InputManager modContext point at its entry and are cleared in finally
 * blocks. Custom asset loaders are also kept here, keyed by type string.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using UnityEngine;

public class ModManager
{
	public class ModEntry : AbstractGameContent
	{
		public AbstractMod mod { get; private set; }

		/// <summary>
		/// Higher means it will be loaded later (and therefore take priority over others)
		/// </summary>
		public int orderPriority { get; private set; }

		/// <summary>
		/// Preview image cache, loaded on first request.
		/// </summary>
		private Texture2D texture;

		/// <summary>
		/// Indicates whether this mod got loaded
		/// </summary>
		public bool isEnabled { get; private set; }

		/// <summary>
		/// Contains the Stacktrace of the exception during initialisation
		/// </summary>
		public string enableErrorStacktrace { get; private set; }

		public ModEntry(AbstractMod mod, string folderPath, ContentSource source, int orderPriority)
		{
			this.mod = mod;
			this.orderPriority = orderPriority;
			this.contentSource = source;
			this.path = folderPath;
		}

		public void setActive(bool active)
		{
			// Setting the context before the mod's callbacks run lets mod code reach its own asset
			// library. The finally block clears it even on an early return or an exception.
			ScriptableSingleton<AssetManager>.Instance.modContext = this;
			ScriptableSingleton<InputManager>.Instance.modContext = this;

			try
			{
				// The choice is saved even when mods are globally disabled or blocked; only the
				// actual enabling or disabling is skipped.
				Settings.Instance.setModActive(mod.getIdentifier(), active);

				if (Settings.Instance.disableAllMods || GameController.Instance == null || GameController.Instance.modsBlocked)
				{
					return;
				}

				if (active)
				{
					this.enableMod();
				}
				else
				{
					this.disableMod();
				}
			}
			finally
			{
				ScriptableSingleton<AssetManager>.Instance.modContext = null;
				ScriptableSingleton<InputManager>.Instance.modContext = null;
			}
		}

		public bool isActive()
		{
			// In multiplayer with park settings loaded, incompatible mods are inactive and
			// required mods follow the park's list. Compatible mods that are not required fall
			// back to the local setting below.
			if (CommandController.Instance.isInMultiplayerMode() &&
			    GameController.Instance?.park?.settings != null)
			{
				if (!mod.isMultiplayerModeCompatible())
				{
					return false;
				}

				if (mod.isRequiredByAllPlayersInMultiplayerMode())
				{
					return GameController.Instance.park.settings.isModEnabled(mod.getIdentifier());
				}
			}

			return Settings.Instance.isModActive(mod.getIdentifier());
		}

		public bool enableMod()
		{
			// Returns false without touching the mod when it is already enabled, not active, there
			// is no game controller, or mods are blocked.
			if ( this.isEnabled || !this.isActive() || GameController.Instance == null || GameController.Instance.modsBlocked )
				return false;

			// Set before onEnabled runs, so when the failure path calls setActive(false),
			// disableMod finds the entry enabled and calls onDisabled.
			this.isEnabled = true;

			try
			{
				mod.onEnabled();
				InternalEventManager.Instance.RaiseOnModEnable(this);

				return true;
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogError("Failed to enable mod \"" + this.mod.getName() + "\" - " + e);

				this.setActive(false);

				// The stack trace is recorded after deactivation, and the method then returns
				// false.
				this.enableErrorStacktrace = e.ToString();
			}

			return false;
		}

		public bool disableMod()
		{
			if (!this.isEnabled)
				return false;

			// Cleared before onDisabled, so a throwing onDisabled still leaves the entry disabled;
			// the exception is logged and false is returned.
			this.isEnabled = false;

			try
			{
				mod.onDisabled();
				InternalEventManager.Instance.RaiseOnModDisable(this);

				return true;
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogError("Failed to disable mod \"" + this.mod.getName() + "\" - " + e);
			}

			return false;
		}

		public override void onShare(IContentProvider contentProvider, ulong id)
		{
			// The id is stored in the mod folder as decimal text, in a file named after the
			// provider identifier followed by "-id". hasId checks that the file exists and getId
			// parses it back.
			File.WriteAllText(System.IO.Path.Combine(this.path, contentProvider.getProviderIdentifier()+"-id"), id.ToString());
		}

		public override ulong getId(IContentProvider contentProvider)
		{
			// Callers need hasId to be true first; a missing file or non-numeric text makes this
			// throw.
			return Convert.ToUInt64(File.ReadAllText(System.IO.Path.Combine(this.path, contentProvider.getProviderIdentifier()+"-id")));
		}

		public override bool hasId(IContentProvider contentProvider)
		{
			return File.Exists(System.IO.Path.Combine(this.path, contentProvider.getProviderIdentifier()+"-id"));
		}

		public override Texture2D getPreviewImage()
		{
			var previewPath = System.IO.Path.Combine(this.path, "preview.png");

			if (texture == null && File.Exists(previewPath))
			{
				var rawData = File.ReadAllBytes(previewPath);
				// The 2x2 size is only a starting size, since LoadImage resizes the texture to the
				// image. With no preview file the result is null and the file is checked again on
				// the next call.
				texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
				texture.LoadImage(rawData);
			}

			return texture;
		}

		public override string getName()
		{
			return mod.getName();
		}

		public override void delete(AbstractGameContent.OnDeleteResultHandler onDeleteResultHandler)
		{
			// The manager disables and unregisters the entry before the base deletion runs.
			ModManager.Instance.removeMod(this);

			base.delete(onDeleteResultHandler);
		}

		public override string getDescription()
		{
			return mod.getDescription();
		}

		public override bool canBeDeleted()
		{
			// Only EXTERNAL content can be deleted.
			return this.contentSource == AbstractGameContent.ContentSource.EXTERNAL;
		}
	}

	private static ModManager __instance;

	/// <summary>
	///   <para>Singleton <see cref="T:Instance" />. Manages usermodloading.</para>
	/// </summary>
	public static ModManager Instance
	{
		get
		{
			// The instance is created on first access and reused afterwards.
			if (ModManager.__instance == null)
			{
				ModManager.__instance = new ModManager();
			}
			return ModManager.__instance;
		}
	}

	private ModManager()
	{
		// The read-only view wraps the live list, so it reflects later adds and removes.
		this.modEntriesReadOnly = this.modEntries.AsReadOnly();
	}

	/// <summary>
	/// Keyed by mod folder path, which allows at most one entry per folder.
	/// </summary>
	private Dictionary<string, ModEntry> fileAssoc = new Dictionary<string, ModEntry>();
	/// <summary>
	/// A later mod with the same identifier overwrites this mapping through the indexer, while both
	/// stay in modEntries.
	/// </summary>
	private Dictionary<string, ModEntry> modIdentifierEntryAssoc = new Dictionary<string, ModEntry>();
	private Dictionary<string, ICustomAssetLoader> customAssetLoaders = new Dictionary<string, ICustomAssetLoader>();
	private List<ModEntry> modEntries = new List<ModEntry>();

	/// <summary>
	/// A chosen dll with one of these file names is registered as EXTERNAL rather than
	/// USER_CREATED.
	/// </summary>
	private List<string> externalDllFileNames = new List<string>() {
		"ParkitectNexus.Mod.ModLoader.dll"
	};

	private ReadOnlyCollection<ModEntry> modEntriesReadOnly;

	internal void loadMods()
	{
		List<string> list = new List<string>();
		// Scans the root mods folder and its direct subfolders, but nothing deeper.
		list.Add(GameController.modsPath);
		list.AddRange(Directory.GetDirectories(GameController.modsPath));

		foreach (string path in list)
		{
			string[] dllPaths = Directory.GetFiles(path, "*.dll", SearchOption.TopDirectoryOnly);
			if (dllPaths.Length > 0)
			{
				// pick the right one if there are multiple dlls
				string withPreference = new DirectoryInfo(path).Name;
				// Example: folder "Foo" holding "bar.dll" and "foo.dll" picks foo.dll through the
				// case-insensitive match. Without a match the first file listed is used.
				string path2 = dllPaths[0];

				foreach (string dllPath in dllPaths)
				{
					if (string.Equals(withPreference, System.IO.Path.GetFileNameWithoutExtension(dllPath), StringComparison.OrdinalIgnoreCase))
					{
						path2 = dllPath;
						break;
					}
				}

				AbstractGameContent.ContentSource contentSource = AbstractGameContent.ContentSource.USER_CREATED;

				if (externalDllFileNames.Contains(System.IO.Path.GetFileName(path2)))
				{
					contentSource = AbstractGameContent.ContentSource.EXTERNAL;
				}

				this.registerMod(path2, contentSource);
			}

			string[] bundlePaths = Directory.GetFiles(path, "*.assetProject", SearchOption.TopDirectoryOnly);
			if (bundlePaths.Length > 0)
			{
				// Only the first asset project is used. If a dll in the same folder already
				// produced an entry, registerMod skips this one because the folder is already
				// known.
				this.registerMod(bundlePaths[0], AbstractGameContent.ContentSource.USER_CREATED);
			}
		}
	}

	internal ModEntry registerMod(string filePath, AbstractGameContent.ContentSource contentSource)
	{
		ModEntry modEntry = null;

		string directoryPath = System.IO.Path.GetDirectoryName(filePath);
		// Mods are keyed by their containing directory, not by file.
		if (fileAssoc.ContainsKey(directoryPath))
		{
			UnityEngine.Debug.Log("Mod at " + filePath + " has already been loaded, skipping");
			return null;
		}

		if (filePath.EndsWith(".dll"))
		{
			try
			{
				// Every exported non-abstract mod type is instantiated. A second one in the same
				// dll reuses the folder path, which fileAssoc.Add rejects by throwing; the catch
				// below logs it and the first entry stays.
				foreach (Type type in Assembly.LoadFile(filePath).GetExportedTypes())
				{
					if (!type.IsAbstract)
					{
						// IMod is tested first, so such types are wrapped as LegacyCodeMod with
						// the default priority 0.
						if (typeof(IMod).IsAssignableFrom(type))
						{
							// CreateInstance needs a public parameterless constructor; otherwise
							// it throws into the catch below.
							IMod iMod = Activator.CreateInstance(type) as IMod;
							if (iMod != null)
							{
								// A null identifier skips the mod with an error; an empty one is
								// not checked here.
								if (iMod.Identifier == null)
								{
									Debug.LogError("The Identifier property for this mod is null - " + filePath);
								}
								else
								{
									UnityEngine.Debug.Log("Loaded mod " + iMod.Identifier);
									modEntry = this.addMod(new LegacyCodeMod(iMod), directoryPath, contentSource);
								}
							}
						}
						else if (typeof(AbstractMod).IsAssignableFrom(type))
						{
							AbstractMod mod = Activator.CreateInstance(type) as AbstractMod;
							if (mod != null)
							{
								if (mod.getIdentifier() == null)
								{
									Debug.LogError("The Identifier property for this mod is null - " + filePath);
								}
								else
								{
									UnityEngine.Debug.Log("Loaded mod " + mod.getIdentifier());
									modEntry = this.addMod(mod, directoryPath, contentSource, mod.getOrderPriority());
								}
							}
						}
					}
				}
			}
			catch (Exception exception)
			{
				UnityEngine.Debug.LogError("Couldn't load mod " + filePath + " - " + exception);
			}
		}
		else if (filePath.EndsWith(".assetProject"))
		{
			try
			{
				var mod = new Parkitect.Mods.AssetPacks.AssetPackMod(filePath);
				modEntry = this.addMod(mod, System.IO.Path.GetDirectoryName(filePath), contentSource, mod.OrderPriority);
			}
			catch (Exception exception)
			{
				UnityEngine.Debug.LogError("Couldn't load asset pack " + filePath + " - " + exception);
			}
		}

		return modEntry;
	}

	[Obsolete("Only used by old ParkitectNexus mods")]
	public void addMod(IMod mod, int orderPriority = 0)
	{
		// Registers under an empty folder path, so only one mod can be added this way before
		// fileAssoc.Add throws.
		this.addMod(new LegacyCodeMod(mod), "", AbstractGameContent.ContentSource.EXTERNAL, orderPriority);
	}

	public ModEntry addMod(AbstractMod mod, string folderPath, AbstractGameContent.ContentSource source, int orderPriority = 0)
	{
		var modEntry = new ModEntry(mod, folderPath, source, orderPriority);

		// fileAssoc.Add runs first, so a duplicate path throws before the list or identifier map
		// is changed.
		fileAssoc.Add(folderPath, modEntry);
		modEntries.Add(modEntry);
		this.modIdentifierEntryAssoc[mod.getIdentifier ()] = modEntry;

		return modEntry;
	}

	public void removeMod(string folderPath)
	{
		if (fileAssoc.ContainsKey(folderPath))
		{
			ModEntry mod = fileAssoc[folderPath];
			removeMod(mod);
		}
	}

	public void removeMod(ModEntry modEntry)
	{
		// The mod is disabled while still registered, so its onDisabled runs before removal.
		modEntry.disableMod();

		modEntries.Remove(modEntry);
		fileAssoc.Remove(modEntry.path);
		modIdentifierEntryAssoc.Remove(modEntry.mod.getIdentifier());
	}

	public void registerCustomAssetLoader(string customType, ICustomAssetLoader customAssetLoader)
	{
		if (customAssetLoaders.ContainsKey(customType))
		{
			// A type string can have only one loader; unregister it first to replace it.
			throw new Exception("There is already a custom asset loader registered for the custom asset type \"" + customType + "\"");
		}

		customAssetLoaders.Add(customType, customAssetLoader);
	}

	public void unregisterCustomAssetLoader(string customType)
	{
		customAssetLoaders.Remove(customType);
	}

	internal bool tryGetCustomAssetLoader(string customType, out ICustomAssetLoader loader)
	{
		return customAssetLoaders.TryGetValue(customType, out loader);
	}

	public ReadOnlyCollection<ModEntry> getModEntries()
	{
		return this.modEntriesReadOnly;
	}

	public ModEntry getMod(string identifier)
	{
		ModEntry mod;
		if (this.modIdentifierEntryAssoc.TryGetValue(identifier, out mod))
		{
			return mod;
		}

		return null;
	}

	public bool hasMod(string modIdentifier, string modVersionIdentifier)
	{
		var mod = this.getMod(modIdentifier);

		// An empty version identifier matches any installed version.
		return mod != null && (modVersionIdentifier == string.Empty || mod.mod.getVersionIdentifier() == modVersionIdentifier);
	}

	/// <summary>
	/// Enable all enabled mods. Has no effect if the mods got already enabled.
	/// </summary>
	public void triggerEnable()
	{
		// In single player, the global disable setting or the debug loadMods preference stops
		// everything. In multiplayer these two are ignored, but a missing game controller or
		// blocked mods still stop it. isActive then filters each mod.
		if ((!CommandController.Instance.isInMultiplayerMode() && (Settings.Instance.disableAllMods ||
		     !ScriptableSingleton<DebugPreferences>.Instance.loadMods)) ||
		    GameController.Instance == null || GameController.Instance.modsBlocked)
		{
			return;
		}

		int numberOfEnabledMods = 0;

		var orderedModEntries = new List<ModEntry>(this.modEntries);
		// Sorting a copy leaves modEntries in registration order. Example: priorities 5, -1, 0 are
		// enabled as -1, 0, 5.
		orderedModEntries.Sort((x, y) => x.orderPriority.CompareTo(y.orderPriority));

		try
		{
			for (int i = 0; i < orderedModEntries.Count; i++)
			{
				var currentMod = orderedModEntries[i];
				// these values are required to access the contextual asset library
				ScriptableSingleton<AssetManager>.Instance.modContext = currentMod;
				ScriptableSingleton<InputManager>.Instance.modContext = currentMod;

				try
				{
					// enableMod catches exceptions from the mod's own code. Anything else that
					// escapes is wrapped with the mod's name and identifier and ends the loop,
					// leaving the later mods not enabled.
					if (currentMod.enableMod())
					{
						UnityEngine.Debug.Log("Enabled mod " + currentMod.mod.getIdentifier());

						numberOfEnabledMods += 1;
					}
				}
				catch (Exception e)
				{
					throw new Exception("Error when trying to enable mod \"" + currentMod.mod.getName() + "\" (" + currentMod.mod.getIdentifier() + ")", innerException: e);
				}
			}
		}
		finally
		{
			ScriptableSingleton<AssetManager>.Instance.modContext = null;
			ScriptableSingleton<InputManager>.Instance.modContext = null;
		}
	}

	/// <summary>
	/// Disable all enabled mods.
	/// </summary>
	public void triggerDisable()
	{
		var orderedModEntries = new List<ModEntry>(this.modEntries);
		// The negated comparison gives descending order, the reverse of triggerEnable. Entries
		// that were never enabled are skipped by disableMod.
		orderedModEntries.Sort((x, y) => -x.orderPriority.CompareTo(y.orderPriority));

		foreach (var entry in orderedModEntries)
		{
			entry.disableMod();
		}
	}
}
