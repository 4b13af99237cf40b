/*
 * Random event during which shops get no new supplies for 300 park-time units per unit of months,
 * with months drawn between 1 and 2. endTime doubles as the active flag: int.MaxValue means not
 * running. trigger sets the time window, and mayStop reports once park time passes its end. end
 * then clears the window and has every product shop check its ingredient orders again. An ongoing
 * notification shows the duration and a progress bar from startTime to endTime.
 */
using System;
using Parkitect.UI;
using UnityEngine;

public class SupplyProblemsEvent : SerializedRawObject, IRandomEvent {
    [Serialized]
    private float months;
    private string message = I18N.GetString("There are problems with the supplier of shop goods");
    private string additionalText = I18N.GetString("Shops will not receive any new supplies. The problems will last for approximately {0}");

    private NotificationBarEntry entry;

    [Serialized]
    private int startTime = int.MaxValue;

    [Serialized]
    private int endTime = int.MaxValue;

    public bool isActive => this.endTime != Int32.MaxValue;

    public float triggerChance() {
        // No chance before ParkTime 900; after that the event has a fixed weight of 0.5.
        if (ParkInfo.ParkTime < 900)
            return 0;
        return 0.5f;
    }

    public void end() {
        if (entry != null) {
            entry.cancel();
        }

        // endTime is reset before the loop, so isActive is already false while shops check their
        // ingredient orders.
        this.endTime = int.MaxValue;
        for (int i = 0; i < GameController.Instance.park.shops.Count; i++) {
            ProductShop productShop = GameController.Instance.park.shops[i] as ProductShop;
            if (productShop != null) {
                productShop.checkOrderIngredients();
            }
        }
    }

    public void notifyStart() {
        showNotification(false);
    }

    public void init() {
        // After loading a running event, its notification is restored silently.
        if (this.endTime != Int32.MaxValue) {
            showNotification(true);
        }
    }

    public void stop() {
    }

    private void showNotification(bool silent = false) {
        Notification notification =
            new Notification(message,
                I18N.GetString(additionalText,
                    TextUtility.formatTimespan(Mathf.RoundToInt(300 * this.months)))); // 300 = 3600 / 12
        notification.getCompletionPercent = getCompletionPercent;
        entry = NotificationBar.Instance.addOngoingNotification(notification, silent);
    }

    public bool canTrigger() {
        // Also refused while the random event manager reports any supply event active.
        return endTime == Int32.MaxValue &&
               !GameController.Instance.park.randomEventManager.isSupplyEventActive();
    }

    public void trigger() {
        this.months = RandomGenerator.Instance().Range(1f, 2f);
        startTime = ParkInfo.ParkTime;
        // With months 1.5 the event lasts 450 park-time units.
        this.endTime = ParkInfo.ParkTime + (int) (300 * this.months);
    }

    public bool mayStop() {
        return ParkInfo.ParkTime > this.endTime;
    }

    private float getCompletionPercent() {
        // InverseLerp clamps to 0..1; halfway through the window it returns 0.5.
        return Mathf.InverseLerp(startTime, endTime, ParkInfo.ParkTime);
    }

    public void tick() {
    }

    public string getDebugName() {
        return "Supply problems";
    }
}
