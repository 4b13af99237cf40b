/*
 * Random event that flags a random group of guests as vandals and tracks them until few remain or
 * a time limit passes. Bans and departures reported by EventManager shrink the tracked list and
 * refresh the count in the ongoing notification. The list isn't serialized, so init rebuilds it
 * from guest flags when a saved event is active. init subscribes to the guest events and stop
 * unsubscribes. end unflags every tracked guest and posts a closing notice.
 */
using System;
using System.Collections.Generic;
using Parkitect.UI;
using UnityEngine;

public class VandalismWaveEvent : SerializedRawObject, IRandomEvent {
    /// <summary>
    /// Rebuilt by init after loading; only active, maxEndTime and stopAtVandalsLeft are saved.
    /// </summary>
    private List<Guest> vandals = new List<Guest>();
    [Serialized]
    private bool active;
    [Serialized]
    private int maxEndTime = int.MaxValue;
    private string message = I18N.GetString("A group of vandals is roaming the park");
    private string secondary = I18N.GetString("Consider hiring more Security staff");
    [Serialized]
    private int stopAtVandalsLeft;

    private NotificationBarEntry entry;

    public void init() {
        EventManager.Instance.OnVandalBanned += onGuestBanned;
        EventManager.Instance.OnGuestLeftPark += onGuestLeft;

        if (active) {
            // Rebuilds the list from guests still flagged as vandals and not banned.
            foreach (var guest in GameController.Instance.park.getGuests()) {
                if (guest.isVandal && !guest.isBanned) vandals.Add(guest);
            }
        }

        if (vandals.Count > 0) showNotification(true);
    }

    public void stop() {
        EventManager.Instance.OnVandalBanned -= onGuestBanned;
        EventManager.Instance.OnGuestLeftPark -= onGuestLeft;
    }

    private void onGuestBanned(Guest guest, bool manually) {
        // Remove returns false for untracked guests, so the text only changes when a tracked
        // vandal is banned or leaves.
        if (vandals.Remove(guest)) {
            updateVandalCountText();
        }
    }

    private void onGuestLeft(Guest guest) {
        if(vandals.Remove(guest)) {
            updateVandalCountText();
        }
    }

    public bool canTrigger() {
        // Needs guests to pick from and park time past 900.
        return !active && GameController.Instance.park.getGuestCount() > 0 && ParkInfo.ParkTime > 900;
    }

    public float triggerChance() {
        float securityAmount = 0;
        foreach (var employee in GameController.Instance.park.getEmployees()) {
            if(employee is Security) {
                securityAmount++;
            }
        }

        // With no Security staff the weight is at its cap of 2.
        if (securityAmount == 0) {
            return 2f;
        }

        // 80 * 2.75 = 220 guests per guard. With 220 guests and 2 guards: 0.5^1.3 ≈ 0.41, and at
        // rating 1 it is scaled by 0.9 to about 0.37.
        var overallChance = Mathf.Pow(GameController.Instance.park.getGuestCount() / (securityAmount * 80 * 2.75f), 1.3f);

        // less likely to trigger when the rating is higher
        overallChance *= Mathf.Lerp(1f, 0.9f, GameController.Instance.park.parkInfo.getOverallRating());
        return Mathf.Min(2f, overallChance);
    }

    public void trigger() {
        var guests = GameController.Instance.park.getGuests();
        int guestCount = guests.Count;

        // With 100 guests the count is drawn between 6 and 11; it is never below 2.
        int vandalCount = Mathf.Max(2, RandomGenerator.Instance().Range(Math.Min(Mathf.RoundToInt(guestCount * 0.05f + 1), 8), Math.Min(Mathf.RoundToInt(guestCount * 0.10f + 1), 15)));

        // Integer division: 10 vandals stop the wave once 2 or fewer remain.
        stopAtVandalsLeft = Mathf.Max(1, vandalCount / 5);

        for (int i = 0; i < vandalCount; i++) {
            var randomGuest = guests[RandomGenerator.Instance().Range(0, guestCount - 1)];
            randomGuest.setIsVandal(true);

            // The same guest can be drawn twice, so the tracked list may hold fewer guests than
            // vandalCount.
            if (!vandals.Contains(randomGuest)) vandals.Add(randomGuest);
        }

        Debug.Log("Created " + vandalCount + " vandals");
        active = true;

        // max duration of 20 minutes
        maxEndTime = ParkInfo.ParkTime + (3600 / 3);
    }

    public bool mayStop() {
        // Ends when enough vandals are gone or the time limit has passed, but only while active.
        return active && (vandals.Count <= stopAtVandalsLeft || ParkInfo.ParkTime > maxEndTime);
    }

    public void end() {
        active = false;
        
        if (entry != null) {
            entry.cancel();
            entry = null;
        }

        // Unflags the guests still tracked; guests already removed through a ban or departure are
        // not unflagged here.
        foreach (var guest in vandals) {
            guest.setIsVandal(false);
        }
        vandals.Clear();
        
        // no need to end this event anymore
        maxEndTime = int.MaxValue;

        NotificationBar.Instance.addNotification(new Notification(I18N.GetString("All the vandals have left the park")));
    }

    public void notifyStart() {
        showNotification();
    }

    private void showNotification(bool silent = false) {
        // entry is stored before the text update, which writes nothing while entry is null.
        entry = NotificationBar.Instance.addOngoingNotification(new Notification(message, secondary), silent);
        updateVandalCountText();
    }

    private void updateVandalCountText() {
        if (entry != null) {
            // Plural form picked by the current vandal count, followed by the hiring hint.
            entry.setAdditionalText($"{I18N.GetPluralString("There is one vandal remaining.", "There are {0} vandals remaining.", vandals.Count)}\n{secondary}");
        }
    }

    public void tick() {
    }

    public string getDebugName() {
        return "Vandalism wave";
    }
}
