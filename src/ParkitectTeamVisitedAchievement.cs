/*
 * Completes once every staff id reported by UniquePersonManager has been seen entering the park as
 * a guest. Each entry of a staff guest adds their id to a saved list and rechecks the full id set,
 * so visits carry across save and load.
 */
using System.Collections.Generic;
using System.Linq;

public class ParkitectTeamVisitedAchievement : AbstractAchievement
{
    /// <summary>
    /// Ids of staff guests seen so far, kept without duplicates and saved under
    /// visitedParkitectStaff.
    /// </summary>
    private List<int> visitedParkitectStaff = new List<int>();

    public ParkitectTeamVisitedAchievement(string name) : base(name)
    {
    }
    
    public override void initialize()
    {
        EventManager.Instance.OnGuestEnteredPark += check;
    }

    private void check(Guest guest)
    {
        // A uniqueID of -1 skips the staff lookup entirely.
        if (guest.uniqueID != -1 && ScriptableSingleton<UniquePersonManager>.Instance.isParkitectStaff(guest.uniqueID))
        {
            if (visitedParkitectStaff.Contains(guest.uniqueID) == false)
            {
                visitedParkitectStaff.Add(guest.uniqueID);
            }

            // Completion is rechecked only when a staff guest enters. If the manager returns no
            // ids, the first staff entry completes.
            bool unlocked = true;
            foreach (int id in ScriptableSingleton<UniquePersonManager>.Instance.getParkitectStaffIDs())
            {
                if (visitedParkitectStaff.Contains(id) == false)
                {
                    unlocked = false;
                    break;
                }
            }

            if (unlocked) setCompleted();
        }
    }

    public override void deInitialize()
    {
        if (EventManager.Exists)
        {
            EventManager.Instance.OnGuestEnteredPark -= check;
        }
    }

    public override void serialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.serialize(context, values);
        values["visitedParkitectStaff"] = visitedParkitectStaff;
    }

    public override void deserialize(SerializationContext context, Dictionary<string, object> values)
    {
        base.deserialize(context, values);
        values.TryGetValue("visitedParkitectStaff", out object visited);
        if (visited != null)
        {
            // Saved numbers come back boxed as long, so each is unboxed as long and then narrowed
            // to int.
            visitedParkitectStaff = ((List<object>) visited).Select(a => (int) (long)a).ToList();
        }
    }
}
