using System.Collections.Generic;
using System.IO;
using Parkitect.UI;
using UnityEngine;

/// <summary>
/// Knows the services content can be shared through (the workshop, mod.io) and adds the files they
/// install to the savegame, scenario, blueprint and mod lists, marked with the service they came
/// from. Made on first use and kept across scene loads.
/// </summary>
public class ContentProviderManager : MonoBehaviour
{
    public delegate void OnModIOBrowserClosedHandler();

    public event OnModIOBrowserClosedHandler OnModIOBrowserClosed;

    private static ContentProviderManager __instance;

    private readonly List<IContentProvider> contentProviders = new List<IContentProvider>();

    /// <summary>
    /// Content added for each provider, so it can be removed again by its id with that provider.
    /// </summary>
    private readonly Dictionary<IContentProvider, List<AbstractGameContent>> providerContentAssoc =
        new Dictionary<IContentProvider, List<AbstractGameContent>>();

    public static ContentProviderManager Instance
    {
        get
        {
            if (__instance == null)
            {
                GameObject go = new GameObject("ContentProviderManager");
                go.AddComponent<ContentProviderManager>();
                DontDestroyOnLoad(go);
            }

            return __instance;
        }
    }

    private void Awake()
    {
        // Set first: the providers made below already ask for the instance.
        __instance = this;

        if (SteamManager.Initialized)
        {
            addContentProvider(new SteamWorkshopContentProvider());
        }

        addContentProvider(new ModIOContentProvider());
    }

    private void addContentProvider(IContentProvider contentProvider)
    {
        contentProviders.Add(contentProvider);
        providerContentAssoc.Add(contentProvider, new List<AbstractGameContent>());
    }

    public IList<IContentProvider> getContentProviders()
    {
        return contentProviders.AsReadOnly();
    }

    public int getContentProvidersCount()
    {
        return contentProviders.Count;
    }

    public void RaiseOnModIOBrowserClosed()
    {
        OnModIOBrowserClosed?.Invoke();
    }

    /// <summary>
    /// Registers the file at path with the list its kind belongs to (by extension; a mod by its
    /// .dll or .assetProject file) and records that the provider has it. A file that is already
    /// listed, such as the player's own savegame just shared, keeps its entry. Null when the file
    /// is of no known kind or isn't valid.
    /// </summary>
    public AbstractGameContent addGameContent(IContentProvider contentProvider, string path, bool installNotifications = false)
    {
        AbstractGameContent gameContent = findGameContent(path) ?? registerGameContent(path);
        if (gameContent == null)
        {
            return null;
        }

        gameContent.addContentProvider(contentProvider);
        List<AbstractGameContent> providerContent = providerContentAssoc[contentProvider];
        if (!providerContent.Contains(gameContent))
        {
            providerContent.Add(gameContent);
        }

        if (installNotifications && NotificationBar.Instance != null)
        {
            NotificationBar.Instance.addNotification(new Notification(I18N.GetString("Installed {0}", gameContent.getName())));
        }

        return gameContent;
    }

    /// <summary>
    /// Forgets the content the provider knows by id; content installed from outside that no
    /// provider has any more leaves its list.
    /// </summary>
    public void removeGameContent(IContentProvider contentProvider, ulong id)
    {
        List<AbstractGameContent> providerContent = providerContentAssoc[contentProvider];
        foreach (AbstractGameContent gameContent in providerContent.ToArray())
        {
            if (gameContent.getId(contentProvider) != id)
            {
                continue;
            }

            providerContent.Remove(gameContent);
            gameContent.removeContentProvider(contentProvider);
            if (gameContent.contentSource == AbstractGameContent.ContentSource.EXTERNAL &&
                gameContent.getContentProviders().Count == 0)
            {
                unregisterGameContent(gameContent);
            }
        }
    }

    private static AbstractGameContent findGameContent(string path)
    {
        AbstractGameContent gameContent = SavegameManager.Savegames.getSavegameAtPath(path);
        if (gameContent == null)
        {
            gameContent = SavegameManager.Scenarios.getSavegameAtPath(path);
        }

        if (gameContent == null)
        {
            gameContent = BlueprintManager.Instance.getBlueprintAtPath(path);
        }

        if (gameContent == null)
        {
            string folderPath = Directory.Exists(path) ? path : System.IO.Path.GetDirectoryName(path);
            foreach (ModManager.ModEntry modEntry in ModManager.Instance.getModEntries())
            {
                if (modEntry.path == folderPath)
                {
                    gameContent = modEntry;
                }
            }
        }

        return gameContent;
    }

    private static AbstractGameContent registerGameContent(string path)
    {
        switch (System.IO.Path.GetExtension(path))
        {
            case ".park":
                return SavegameManager.Savegames.registerFile(path, AbstractGameContent.ContentSource.EXTERNAL);
            case ".scenario":
                return SavegameManager.Scenarios.registerFile(path, AbstractGameContent.ContentSource.EXTERNAL);
            case ".png":
                return BlueprintManager.Instance.registerFile(path, AbstractGameContent.ContentSource.EXTERNAL);
            case ".dll":
            case ".assetProject":
                return ModManager.Instance.registerMod(path, AbstractGameContent.ContentSource.EXTERNAL);
            default:
                return null;
        }
    }

    private static void unregisterGameContent(AbstractGameContent gameContent)
    {
        if (gameContent is SavegameFile savegameFile)
        {
            (savegameFile.type == SavegameFile.SavegameType.SCENARIO ? SavegameManager.Scenarios : SavegameManager.Savegames)
                .unregisterFile(savegameFile);
        }
        else if (gameContent is BlueprintFile blueprintFile)
        {
            BlueprintManager.Instance.unregisterFile(blueprintFile);
        }
        else if (gameContent is ModManager.ModEntry modEntry)
        {
            ModManager.Instance.removeMod(modEntry);
        }
    }
}
