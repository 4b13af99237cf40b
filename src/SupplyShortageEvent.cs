/*
 * Supply event that keeps a serialized multiplier named increase, drawn between 1.1 and 1.5 on
 * trigger. Its ongoing notification names the base class's resource, gives the percentage, and
 * shows the base class's progress. Timing and resource choice come from SupplyEvent.
 */
using System;
using Parkitect.UI;
using UnityEngine;

public class SupplyShortageEvent : SupplyEvent {

    private string message = I18N.GetString("There is a supply shortage of {0}, increasing prices by {1}%");

    [Serialized] public float increase = 1.0f;

    public override void trigger() {
        base.trigger();
        // base.trigger runs first; a draw of 0.25 gives increase 1.25, shown as 25%.
        this.increase = 1.0f + RandomGenerator.Instance().Range(0.1f, 0.5f);
    }

    public override float triggerChance() {
        // Fixed weight, independent of park time or state.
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
        // Without a resource, no notification is added and entry keeps its previous value.
        if (resource != null) {
            Notification notification = new Notification(
                I18N.GetString(message, resource.getColorizedName(),
                TextUtility.formatNumber(increase * 100 - 100)));
            notification.getCompletionPercent = getCompletionPercent;
            entry = NotificationBar.Instance.addOngoingNotification(notification, silent);
        }
    }

    public override void tick() {
    }

    public override string getDebugName() {
        return "Supply shortage";
    }
}
