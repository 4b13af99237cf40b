/*
 * Completes once every base-game attraction has been built at least once. A base-game attraction
 * is one without a DLC id and not supplied by a mod. initialize builds the required reference
 * names from the asset manager, and each build event adds the new attraction's name to a built
 * list and rechecks the whole requirement. Only the built names are saved; the required list is
 * rebuilt from assets.
 */
using System.Collections.Generic;
using System.Linq;

public class BuildEveryRideAchievement : AbstractAchievement
{
    /// <summary>
    /// Required reference names; not serialized and filled only on the first initialize.
    /// </summary>
    private List<string> availableAttractions = new List<string>();
    private List<string> builtAttractions = new List<string>();

    public BuildEveryRideAchievement(string name) : base(name)
    {
    }
    
    public override void initialize()
    {
        // Filling only when empty keeps repeated initialize calls from adding duplicate names.
        if (availableAttractions.Count == 0)
        {
            availableAttractions.Clear();
            foreach (Attraction attraction in ScriptableSingleton<AssetManager>.Instance.getAttractionObjects())
            {
                // Attractions tied to a DLC or to a mod are left out of the requirement.
                if (attraction.dlcID != DLC_ID.NONE || ScriptableSingleton<AssetManager>.Instance.getModForSerializedMonoBehaviour(attraction) != null) continue;
                availableAttractions.Add(attraction.getReferenceName());
            }
        }
        EventManager.Instance.OnBuildableObjectBuilt += onAttractionAdded;
    }

    /// <summary>
    /// Any buildable that is not an Attraction is ignored.
    /// </summary>
    private void onAttractionAdded(BuildableObject buildableObject)
    {
        if (buildableObject is Attraction attraction)
        {
            if (builtAttractions.Contains(attraction.getReferenceName()) == false)
            {
                builtAttractions.Add(attraction.getReferenceName());
            }

            // Example: required {A, B} and built {A} means B is missing, so unlocked becomes
            // false. If the required list is empty, unlocked stays true and any attraction build
            // completes.
            bool unlocked = true;
            foreach (string availableAttraction in availableAttractions)
            {
                if (builtAttractions.Contains(availableAttraction)) continue;
                unlocked = false;
                break;
            }

            if (unlocked) setCompleted();
        }
    }

    public override void deInitialize()
    {
        if (EventManager.Exists)
        {
            EventManager.Instance.OnBuildableObjectBuilt -= onAttractionAdded;
        }
    }

    public override void serialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.serialize(context, values);
        values["attractions"] = builtAttractions;
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);
        values.TryGetValue("attractions", out object attractions);
        if (attractions != null)
        {
            // The saved list comes back as List<object>. Each element is cast to string, and the
            // result replaces the built list entirely.
            builtAttractions = ((List<object>) attractions).Select(a => (string) a).ToList();
        }
    }
}
