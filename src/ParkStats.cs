/*
 * On each GUI pass, reads live figures from the park and its park info: time, time since the last
 * close and reopening, staff and guest counts, spawn rate and penalty, and ratings. It can also
 * show the returning-guests debug view.
 */
using UnityEngine;

public class ParkStats : DebugWindow
{
    private bool showReturningGuests = false;

    protected override void drawUI()
    {
        Park park = GameController.Instance.park;

        GUILayout.Label("Time: " + ParkInfo.ParkTime);
        // A value of -1 means the park has never closed. The reopening line shows only after a
        // close, and only if a reopening was recorded.
        if (park.parkInfo.LastCloseTime != -1)
        {
            GUILayout.Label("Time (Last Close): " + (ParkInfo.ParkTime - park.parkInfo.LastCloseTime));
            if (park.parkInfo.LastReopenedTime != -1)
            {
                GUILayout.Label("Time (Last Reopening): " + (ParkInfo.ParkTime - park.parkInfo.LastReopenedTime));
            }
        }

        GUILayout.Label("Staff: " + park.getEmployees().Count);

        GUILayout.Label("Guests (curr.): " + park.getGuests().Count);
        GUILayout.Label("Guests (left): " + park.parkInfo.guestsLeftCount);
        GUILayout.Label("Guests (max): " + park.calculateMaxGuestCount(true));

        // The penalty lines show only when the penalty is above zero, formatted to two decimals;
        // 0.4 shows as 0.40.
        if (park.calculateGuestSpawnRatePenalty() > 0)
        {
            GUILayout.Label("Guests spawn rate penalty: " + string.Format("{0:0.00}", park.calculateGuestSpawnRatePenalty()));
            GUILayout.Label("Guests spawn rate penalty since: " + ( ParkInfo.ParkTime -park.lastParkClosePenaltyTime));
        }
        GUILayout.Label("Guests Spawn-Rate: " +  park.calculateGuestSpawnRate());


        GUILayout.Label("Park Rating");
        // Ratings are scaled by 100 for display, so 0.85 shows as 85%.
        GUILayout.Label("Cleanliness: " + park.parkInfo.RatingCleanliness*100 + "%");
        GUILayout.Label("Overall: " + park.parkInfo.getOverallRating()*100 + "%");

        // The toggle state is kept in a field, so the choice persists across GUI passes.
        showReturningGuests = GUILayout.Toggle(showReturningGuests, "Show returning guests");
        if (showReturningGuests)
        {
            park.returningGuests.drawDebug();
        }
    }

    public override string getName()
    {
        return "Park Stats";
    }
}
