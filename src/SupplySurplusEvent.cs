/*
 * Supply event that keeps a serialized multiplier named decrease, drawn between 0.5 and 0.9 on
 * trigger. Its ongoing notification names the base class's resource, gives the percentage, and
 * shows the base class's progress. After loading, init always re-adds the notification silently.
 */
using System;
using Parkitect.UI;
using UnityEngine;

public class SupplySurplusEvent : SupplyEvent {

    private string message = I18N.GetString("There is a supply surplus of {0}, decreasing prices by {1}%");

    [Serialized] public float decrease = 1.0f;

    public override void trigger() {
        base.trigger();
        // base.trigger runs first; a draw of 0.3 gives decrease 0.7, shown as 30%.
        this.decrease = 1.0f - RandomGenerator.Instance().Range(0.1f, 0.5f);
    }

    public override float triggerChance() {
        return 1.5f;
    }

    public override void notifyStart() {
        showNotification();
    }

    public override void init() {
        showNotification(true);
    }

    public override void stop() {
    }

    private void showNotification(bool silent = false) {
        // Without a resource, no notification is added.
        if (resource != null) {
            Notification notification = new Notification(
                I18N.GetString(message, resource.getColorizedName(),
                    TextUtility.formatNumber(decrease * -100 + 100)));
            notification.getCompletionPercent = getCompletionPercent;
            entry = NotificationBar.Instance.addOngoingNotification(notification, silent);
        }
    }

    public override void tick() {
    }
    
    public override string getDebugName() {
        return "Supply surplus";
    }
}
