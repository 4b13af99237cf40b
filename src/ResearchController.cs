/*
 * Keeps the park's research state: a serialized list of unlock rules indexed by name, up to two
 * research teams, and a cached table of everything that can be researched. deserialize must run
 * before initialize so the saved version can drive migrations of older saves. initialize then
 * fills in rules for items that lack one, initializes each team, and builds the category table
 * that teams read durations and stage names from. Teams call back into handleResearchCompleted,
 * which unlocks the item through the rules and posts a notification. The item table is rebuilt
 * from the asset manager whenever the attraction, shop or deco counts change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using UnityEngine;
using Parkitect.UI;

/// <summary>
/// Unlock decisions read only rulesAssoc, so rules and rulesAssoc must change together through
/// addRule and removeRule.
/// </summary>
public class ResearchController : SerializedRawObject
{
    public const float TEAM_COST = 5000f;

    /// <summary>
    /// Cache key for __items, computed in getItems from asset counts and compared before the cached
    /// dictionary is reused.
    /// </summary>
    private int __itemsHash;
    private Dictionary<string, ResearchItem> __items;
    /// <summary>
    /// Both sorted name lists are filled lazily and cleared whenever getItems rebuilds __items, so
    /// they never outlive the dictionary they were built from.
    /// </summary>
    private List<string> __itemReferenceNames;
    private List<string> __itemNames;

    /// <summary>
    /// The serialized record of unlock state; rulesAssoc is rebuilt from it in initialize.
    /// </summary>
    [Serialized]
    private readonly List<ResearchRule> rules = new List<ResearchRule>();

    // needs to be readonly for deserialization
    [Serialized, DontInstantiateNewWhenDeserializing]
    private readonly List<ResearchTeam> teams = new List<ResearchTeam>();
    /// <summary>
    /// Read-only view over teams, created once in the constructor and returned by getTeams; it
    /// reflects later additions and removals.
    /// </summary>
    private readonly ReadOnlyCollection<ResearchTeam> teamsReadOnly;

    /// <summary>
    /// Name lookup for rules; when two rules share a name, the one added last wins here while rules
    /// keeps both.
    /// </summary>
    private readonly Dictionary<string, ResearchRule> rulesAssoc = new Dictionary<string, ResearchRule>();
    /// <summary>
    /// Filled by buildCategoriesDictionary during initialize, so getCategory has nothing to return
    /// before initialize runs.
    /// </summary>
    private readonly Dictionary<ResearchCategoryType, ResearchCategory> categoriesAssoc = new Dictionary<ResearchCategoryType, ResearchCategory>();
    private readonly List<ResearchCategory> categories = new List<ResearchCategory>();

    // flag will be set to true for all new and existing campaign saves. This allows us to disable the unlocking of 
    // new content by setting the flag to false for new assets added in the future
    [Serialized, DontSerializeIfValue(false)]
    public bool unlockNewContentInNewParks;
    /// <summary>
    /// Set by deserialize and read by initialize for the savegame version checks; it stays null for
    /// a controller that was never loaded, which skips those migrations.
    /// </summary>
    private SerializationContext deserializedFromContext;

    public ResearchController()
    {
        teamsReadOnly = teams.AsReadOnly();
    }

    public void initialize()
    {
        // Rebuilds the lookup from the deserialized list before anything below calls getRule.
        foreach(ResearchRule rule in rules)
            rulesAssoc[rule.name] = rule;

        // Migration for saves older than version 41 that still hold an "uncategorized" rule: each
        // Deco item without a rule gets one copying that rule's isUnlocked and canUnlock flags.
        if (deserializedFromContext?.header != null && deserializedFromContext.header.savegameVersion < 41 && rulesAssoc.ContainsKey("uncategorized"))
        {
            var uncategorizedRule = rulesAssoc["uncategorized"];

            foreach (KeyValuePair<string, ResearchItem> item in this.getItems())
            {
                if (item.Value.researchable is Deco && this.getRule(item.Key) == null)
                {
                    Debug.Log("adding rule for: " + item.Key);
                    this.addRule(new ResearchRule { isUnlocked = uncategorizedRule.isUnlocked, canUnlock = uncategorizedRule.canUnlock, name = item.Key });
                }
            }
        }

        // For saves older than version 45 that are sandbox parks of a campaign scenario, the flag
        // is switched on so the loop below adds rules for items the save has no rule for.
        if (deserializedFromContext?.header != null && deserializedFromContext.header.savegameVersion < 45 && GameController.Instance.park.settings.isSandboxMode && CampaignProgress.Instance.isCampaignScenario(GameController.Instance.park.scenario.guid))
        {
            unlockNewContentInNewParks = true;
        }

        var parkSettings = GameController.Instance.park.settings;
        // Items that already have a rule are left alone. For the rest, a modded asset gets a
        // locked but researchable rule; otherwise a rule is added only when
        // unlockNewContentInNewParks is set. Without either, no rule exists and isUnlocked stays
        // false unless research is disabled.
        foreach (KeyValuePair<string, ResearchItem> item in this.getItems())
        {
            if (getRule(item.Key) != null)
                continue;

            var prefab = ScriptableSingleton<AssetManager>.Instance.getPrefab(item.Key);
            if (ScriptableSingleton<AssetManager>.Instance.getModForSerializedMonoBehaviour(prefab) != null)
                this.addRule(new ResearchRule { isUnlocked = false, canUnlock = true, name = item.Key }); // this is a moded asset, we don't let moded assets be unlocked by default
            else if(unlockNewContentInNewParks)
            {
                Debug.Log("adding rule for: " + item.Key);
                // The rule follows the park's research setting. Example: researchEnabled true
                // gives locked with canUnlock true; researchEnabled false gives unlocked with
                // canUnlock false.
                this.addRule(new ResearchRule { isUnlocked = !parkSettings.researchEnabled, canUnlock = parkSettings.researchEnabled, name = item.Key });
            }
        }

        // Runs after the rules are complete; each team resolves its saved item names through
        // getItems and drops names that no longer match an item.
        foreach (ResearchTeam team in teams)
            team.initialize();

        // getCategory, and with it team status, stage index and durations, depends on this call
        // having run.
        this.buildCategoriesDictionary();
    }

    public void update()
    {
        // Advances every team by one frame; a team does nothing until its own initialize has set
        // its controller.
        foreach (ResearchTeam team in teams)
            team.update();
    }

    public bool isUnlocked(string referenceName)
    {
        ResearchRule rule;
        // True when the item's rule is unlocked, when research is disabled in the park settings
        // (every item then counts as unlocked), or for the "uncategorized" name. With no
        // GameController, only the rule and the name decide.
        return (this.rulesAssoc.TryGetValue(referenceName, out rule) && rule.isUnlocked) || (GameController.Instance != null && !GameController.Instance.park.settings.researchEnabled) || "uncategorized".Equals(referenceName);
    }

    public bool isResearchable(string referenceName)
    {
        ResearchRule rule;
        // Needs a rule that can unlock and is not yet unlocked, and research must be enabled, so
        // an item without a rule is never researchable. getResearchableItems uses this to offer
        // work to teams.
        return (this.rulesAssoc.TryGetValue(referenceName, out rule) && rule.canUnlock && !rule.isUnlocked) && (GameController.Instance == null || GameController.Instance.park.settings.researchEnabled);
    }

    /// <summary>
    /// Creates a rule with canUnlock false when none exists. The unlock event fires only on the
    /// change from locked to unlocked, so repeated calls for one name raise it once.
    /// </summary>
    public void unlock(string referenceName)
    {
        var rule = this.getRule(referenceName);
        if (rule == null)
        {
            rule = new ResearchRule() { isUnlocked = false, canUnlock = false, name = referenceName };
            this.addRule(rule);
        }
        
        bool wasNewUnlock = !rule.isUnlocked;
        rule.isUnlocked = true;
        
        if (wasNewUnlock)
            EventManager.Instance.RaiseOnResearchUnlock(referenceName);
    }

    /// <summary>
    /// Returns null when no rule has that name.
    /// </summary>
    public ResearchRule getRule(string name)
    {
        ResearchRule rule;
        this.rulesAssoc.TryGetValue(name, out rule);
        return rule;
    }

    /// <summary>
    /// Wraps the live rules list; rules added later show up through the returned view.
    /// </summary>
    public ReadOnlyCollection<ResearchRule> getRules()
    {
        return this.rules.AsReadOnly();
    }

    public void removeRule(ResearchRule rule)
    {
        // The lookup entry is removed by name, so it goes even if it held a different rule object
        // with the same name.
        this.rulesAssoc.Remove(rule.name);
        this.rules.Remove(rule);
    }

    /// <summary>
    /// Adding a name that is already present replaces the lookup entry but appends a second rule to
    /// the serialized list.
    /// </summary>
    public void addRule(ResearchRule rule)
    {
        this.rulesAssoc[rule.name] = rule;
        this.rules.Add(rule);
    }

    /// <summary>
    /// Fixed team limit that canAddNewTeam compares against.
    /// </summary>
    public int maxTeamCount => 2;

    public int teamCount => teams.Count;

    public bool canAddNewTeam => teams.Count < this.maxTeamCount;

    public delegate void OnTeamsChangedHandler();
    public event OnTeamsChangedHandler onTeamsChanged;

    /// <summary>
    /// Creates a team aimed at the given category with the lowest free number; canAddNewTeam is not
    /// checked here. A new team's state already defaults to PRE_RESEARCH, so initialize's setState
    /// changes nothing, and the timer reset in setBudget for a nonzero budget is what starts the
    /// preparation wait.
    /// </summary>
    public void addNewTeam(ResearchCategoryType categoryType, float budget)
    {
        ResearchTeam team = new ResearchTeam
        {
            categoryType = categoryType,
            teamNumber = this.getNextTeamNumber(),
            hiredTime = ParkInfo.ParkTime
        };

        team.setBudget(budget);
        team.initialize();
        teams.Add(team);

        if(onTeamsChanged != null)
            onTeamsChanged();
    }

    /// <summary>
    /// Ignores null. Otherwise removes the team, passes kill on to its payment processor through
    /// team.kill, and notifies listeners.
    /// </summary>
    public void removeTeam(ResearchTeam team)
    {
        if (team == null)
            return;
    
        teams.Remove(team);
        team.kill();

        if(onTeamsChanged != null)
            onTeamsChanged();
    }

    /// <summary>
    /// Called by a team when its progress reaches 1: unlocks the item, then posts a notification
    /// whose click opens the research window on its research tab.
    /// </summary>
    public void handleResearchCompleted(ResearchTeam team, ResearchItem researchItem)
    {
        this.unlock(researchItem.referenceName);

        Notification notification = new Notification(I18N.GetString("{0} has finished their research!", new object[] { team.getName() }), this.getUnlockMessage(researchItem), Notification.Type.RESEARCH);
        notification.OnClick += () =>
        {
            var researchWindow = UIWindowsController.Instance.spawnWindowFromPrefab<ResearchWindow>(ScriptableSingleton<UIAssetManager>.Instance.researchWindowGo);
            researchWindow.windowFrame.openTabByTag(Parkitect.UI.UITabSettings.TabTag.RESEARCH);
        };
        NotificationBar.Instance.addNotification(notification);
    }

    public ReadOnlyCollection<ResearchTeam> getTeams()
    {
        return teamsReadOnly;
    }

    /// <summary>
    /// Returns the smallest positive number no current team uses. Example: teams numbered 1 and 3
    /// give 2; a single team numbered 2 gives 1; no teams give 1.
    /// </summary>
    private int getNextTeamNumber()
    {
        List<int> teamNumbers = new List<int>();
        foreach (var researchTeam in teams)
        {
            teamNumbers.Add(researchTeam.teamNumber);
        }

        var index = 1;
        while (teamNumbers.Contains(index))
        {
            index++;
        }

        return index;
    }

    /// <summary>
    /// Adds one item per reference name for researchables that report being researchable in this
    /// park. The first researchable seen for a name wins and "uncategorized" is never added, so in
    /// getItems attractions take precedence over shops, deco, path attachments and statistics.
    /// </summary>
    private void addItemsToDictionary<T>(Dictionary<string, ResearchItem> items, IEnumerable<T> researchables)
        where T : IResearchable
    {
        foreach (var researchable in researchables)
        {
            if (researchable.isResearchableInPark())
            {
                string referenceName = researchable.getResearchReferenceName();
                if (!items.ContainsKey(referenceName) && !"uncategorized".Equals(referenceName))
                    items[referenceName] = new ResearchItem(researchable);
            }
        }
    }

    public ReadOnlyCollection<string> getItemNames()
    {
        // getItems runs first because a rebuild clears __itemNames, which forces the sorted list
        // to be rebuilt below.
        var items = this.getItems();
        if (__itemNames == null)
        {
            __itemNames = new List<string>();
            var list = new List<ResearchItem>(items.Values);
            list.Sort((ResearchItem l, ResearchItem r) => String.Compare(l.name, r.name, StringComparison.Ordinal));
            foreach (var item in list)
            {
                __itemNames.Add(item.name);
            }
        }

        return __itemNames.AsReadOnly();
    }

    /// <summary>
    /// Sorted by display name, not reference name, with the same ordinal comparison as
    /// getItemNames.
    /// </summary>
    public ReadOnlyCollection<string> getItemReferenceNames()
    {
        var items = this.getItems();
        if (__itemReferenceNames == null)
        {
            __itemReferenceNames = new List<string>();
            var list = new List<ResearchItem>(items.Values);
            list.Sort((ResearchItem l, ResearchItem r) => String.Compare(l.name, r.name, StringComparison.Ordinal));
            foreach (var item in list)
            {
                __itemReferenceNames.Add(item.referenceName);
            }
        }
        
        return __itemReferenceNames.AsReadOnly();
    }

    /// <summary>
    /// Returns the cached table itself, not a copy, rebuilding it when the key changes. The key is
    /// 487 plus 31 times each of the attraction, shop and deco counts. Example: 10 attractions, 5
    /// shops and 20 deco give 487 + 35 × 31 = 1572.
    /// </summary>
    public Dictionary<string, ResearchItem> getItems()
    {
        var itemsHash = 487;
        itemsHash += ScriptableSingleton<AssetManager>.Instance.getAttractionObjects().Count * 31;
        itemsHash += ScriptableSingleton<AssetManager>.Instance.getShopObjects().Count * 31;
        itemsHash += ScriptableSingleton<AssetManager>.Instance.getDecoObjects().Count * 31;
        if (__items != null && __itemsHash == itemsHash)
            return __items;

        // A rebuild drops both sorted name lists so they are rebuilt from the new items.
        __itemReferenceNames = null;
        __itemNames = null;
        __items = new Dictionary<string, ResearchItem>();
        this.addItemsToDictionary(__items, ScriptableSingleton<AssetManager>.Instance.getAttractionObjects());
        this.addItemsToDictionary(__items, ScriptableSingleton<AssetManager>.Instance.getShopObjects());
        this.addItemsToDictionary(__items, ScriptableSingleton<AssetManager>.Instance.getDecoObjects());
        this.addItemsToDictionary(__items, ScriptableSingleton<AssetManager>.Instance.getPathAttachmentObjects());
        // Statistics are added last; their display names are translated each time the cache is
        // rebuilt.
        this.addItemsToDictionary(__items, new[]
        {
            new ResearchableStatistic("statTotalGuests", I18N.GetString("Total guests")),
            new ResearchableStatistic("statsCustomersLastMonth", I18N.GetString("Customers last month")),
            new ResearchableStatistic("statMissedCustomersLastMonth", I18N.GetString("Missed customers last month")),
            new ResearchableStatistic("statTotalAttractionProfit", I18N.GetString("Total attraction profit")),
            new ResearchableStatistic("statTotalShopRevenue", I18N.GetString("Total shop revenue")),
            new ResearchableStatistic("statTotalShopProfit", I18N.GetString("Total shop profit")),
            new ResearchableStatistic("statAvgTimeInPark", I18N.GetString("Average time in park")),
            new ResearchableStatistic("statAvgMoneySpent", I18N.GetString("Average money spent")),
            new ResearchableStatistic("statVouchersRedeemed", I18N.GetString("Redeemed vouchers")),
            new ResearchableStatistic("statAvgAttractionsVisited", I18N.GetString("Average attractions visited")),
            new ResearchableStatistic("statAvgQueueTime", I18N.GetString("Average queue time")),
            new ResearchableStatistic("statAvgFoodConsumed", I18N.GetString("Average food consumed")),
            new ResearchableStatistic("statTotalFootpathsSwept", I18N.GetString("Total footpaths swept")),
            new ResearchableStatistic("statTotalTrashBinsEmptied", I18N.GetString("Total trash bins emptied")),
            new ResearchableStatistic("statTotalToiletsScrubbed", I18N.GetString("Total toilets scrubbed")),
            new ResearchableStatistic("statTotalCratesDelivered", I18N.GetString("Total crates delivered")),
            new ResearchableStatistic("statTotalAttractionsRepaired", I18N.GetString("Total attractions repaired")),
            new ResearchableStatistic("statTotalAttractionsMaintained", I18N.GetString("Total attractions maintained")),
            new ResearchableStatistic("statTotalPathAttachmentsRepaired", I18N.GetString("Total vandalized objects repaired")),
            new ResearchableStatistic("statTotalVandalsCaught", I18N.GetString("Total vandals caught")),
            new ResearchableStatistic("statTotalGuestsEntertained", I18N.GetString("Total guests entertained")),
            new ResearchableStatistic("statTotalAttractionRevenue", I18N.GetString("Total attraction revenue")),
            new ResearchableStatistic("statMostProfitableAttraction", I18N.GetString("Most profitable attraction")),
            new ResearchableStatistic("statTotalAttractionCustomers", I18N.GetString("Total attraction customers")),
            new ResearchableStatistic("statMostProfitableShop", I18N.GetString("Most profitable shop")),
            new ResearchableStatistic("statTotalAttractionBreakdowns", I18N.GetString("Total attraction breakdowns")),
            new ResearchableStatistic("statRidesValue", I18N.GetString("Rides remaining value")),
            new ResearchableStatistic("statRidesPrice", I18N.GetString("Rides construction costs")),
            new ResearchableStatistic("statShopsValue", I18N.GetString("Shops remaining value")),
            new ResearchableStatistic("statShopsPrice", I18N.GetString("Shops construction costs")),
            new ResearchableStatistic("statDecoValue", I18N.GetString("Deco remaining value")),
            new ResearchableStatistic("statDecoPrice", I18N.GetString("Deco construction costs")),
        });

        // Stored only after the build completes, so later calls reuse this dictionary until the
        // counts change.
        __itemsHash = itemsHash;
        return __items;
    }

    public ResearchItem getItem(string referenceName)
    {
        // A null or unknown reference name gives null; ResearchTeam uses this to resolve stored
        // names that may no longer exist.
        if (referenceName == null) return null;
        ResearchItem item;
        this.getItems().TryGetValue(referenceName, out item);
        return item;
    }

    /// <summary>
    /// Returns items in the category that isResearchable accepts, minus any item a team is
    /// researching, compared by reference to the researchable object. An empty result moves a team
    /// to NO_RESEARCH.
    /// </summary>
    public List<ResearchItem> getResearchableItems(ResearchCategoryType category)
    {
        var researchableItems = new List<ResearchItem>();
        foreach (var item in this.getItems().Values)
        {
            if (item.category == category && this.isResearchable(item.referenceName))
                if (!teams.Any(t => (object)t.researchItem?.researchable == (object)item.researchable))
                    researchableItems.Add(item);
        }
        
        return researchableItems;
    }

    private void addCategory(ResearchCategoryType categoryType, string categoryName, float duration, string[] stages)
    {
        var category = new ResearchCategory(categoryType, categoryName, duration, stages);
        categories.Add(category);
        categoriesAssoc[categoryType] = category;
    }

    public ResearchCategory getCategory(ResearchCategoryType categoryType)
    {
        // Throws KeyNotFoundException for a type that buildCategoriesDictionary did not add.
        return categoriesAssoc[categoryType];
    }

    private string getUnlockMessage(ResearchItem researchItem)
    {
        // Statistics get a message pointing to the Park Info window; every other category gets the
        // generic availability text.
        return researchItem.category == ResearchCategoryType.STATISTICS
            ? I18N.GetString("You can now view the \"{0}\" statistics in the Park Info window.", new object[] { researchItem.name })
            : I18N.GetString("\"{0}\" is available now.", new object[] { researchItem.name });
    }

    /// <summary>
    /// Registers each category with a base duration and four stage names. ResearchTeam scales the
    /// duration by budget and maps progress onto the stages. Example: Coasters at progress 0.6 are
    /// in stage 2 of 0 to 3, "Designing".
    /// </summary>
    private void buildCategoriesDictionary()
    {
        this.addCategory(ResearchCategoryType.CALM_RIDE, I18N.GetString("Calm Rides"), 825f, new[]
        {
            I18N.GetString("Researching"),
            I18N.GetString("Planning"),
            I18N.GetString("Designing"),
            I18N.GetString("Producing")
        });
        this.addCategory(ResearchCategoryType.THRILL_RIDE, I18N.GetString("Thrill Rides"), 975f, new[]
        {
            I18N.GetString("Researching"),
            I18N.GetString("Planning"),
            I18N.GetString("Designing"),
            I18N.GetString("Producing")
        });
        this.addCategory(ResearchCategoryType.COASTER, I18N.GetString("Coasters"), 1275f, new[]
        {
            I18N.GetString("Researching"),
            I18N.GetString("Planning"),
            I18N.GetString("Designing"),
            I18N.GetString("Producing")
        });
        this.addCategory(ResearchCategoryType.TRANSPORT_RIDE, I18N.GetString("Transport Rides"), 975f, new[]
        {
            I18N.GetString("Researching"),
            I18N.GetString("Planning"),
            I18N.GetString("Designing"),
            I18N.GetString("Producing")
        });
        this.addCategory(ResearchCategoryType.WATER_RIDE, I18N.GetString("Water Rides"), 975f, new[]
        {
            I18N.GetString("Researching"),
            I18N.GetString("Planning"),
            I18N.GetString("Designing"),
            I18N.GetString("Producing")
        });
        this.addCategory(ResearchCategoryType.SHOPS, I18N.GetString("Shops"), 675f, new[]
        {
            I18N.GetString("Researching"),
            I18N.GetString("Planning"),
            I18N.GetString("Designing"),
            I18N.GetString("Producing")
        });
        this.addCategory(ResearchCategoryType.DECO, I18N.GetString("Decorations"), 525f, new[]
        {
            I18N.GetString("Researching"),
            I18N.GetString("Planning"),
            I18N.GetString("Designing"),
            I18N.GetString("Producing")
        });
        this.addCategory(ResearchCategoryType.STATISTICS, I18N.GetString("Statistics"), 150f, new[]
        {
            I18N.GetString("Researching"),
            I18N.GetString("Planning"),
            I18N.GetString("Analysing data"),
            I18N.GetString("Producing initial statistics")
        });
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        // Base deserialization fills the serialized fields first; the context is then kept so
        // initialize can read the savegame version.
        base.deserialize(context, values);
        deserializedFromContext = context;
    }

    public ReadOnlyCollection<ResearchCategory> getCategories()
    {
        return this.categories.AsReadOnly();
    }

    /// <summary>
    /// Maps attraction tag paths to ride categories; only the five attraction tags listed have an
    /// entry.
    /// </summary>
    public static Dictionary<string, ResearchCategoryType> researchCategoryTagAssoc = new Dictionary<string, ResearchCategoryType>()
    {
        {"Attractions/Calm Rides", ResearchCategoryType.CALM_RIDE},
        {"Attractions/Thrill Rides", ResearchCategoryType.THRILL_RIDE},
        {"Attractions/Coasters", ResearchCategoryType.COASTER},
        {"Attractions/Transport Rides", ResearchCategoryType.TRANSPORT_RIDE},
        {"Attractions/Water Rides", ResearchCategoryType.WATER_RIDE}
    };
}
