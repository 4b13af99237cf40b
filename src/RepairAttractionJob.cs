/*
 * Repair job for an attraction that only mechanics with taskRepairRides set can take. In
 * Initialize, if the attraction is not broken with reason CRASHED, the job adds an ongoing
 * notification. It then subscribes so the notification text follows the job's state description
 * and the notification is cancelled when the job is removed. Initialize runs on creation and again
 * on load through onStartGame; isDeserialized is passed so a loaded job raises the notification at
 * once.
 */
using UnityEngine;

public class RepairAttractionJob : AttractionJob
{
    public RepairAttractionJob() : base(null)
    {
    }

    public RepairAttractionJob(Attraction attraction) : base(attraction)
    {
    }

    /// <summary>
    /// Stays null when no notification was created; both handlers check for null before using it.
    /// </summary>
    private Parkitect.UI.NotificationBarEntry notificationBarEntry = null;

    public override void Initialize()
    {
        base.Initialize();
        // there's a reason why it's broken, display a notification
        if (attraction != null && !attraction.isBroken(Attraction.BreakReason.CRASHED))
        {
            notificationBarEntry = Parkitect.UI.NotificationBar.Instance.addOngoingNotification(
                new Parkitect.UI.Notification(I18N.GetString("{0} is broken.", attraction.getCustomizedColorizedName()), 
                    attraction.getBreakReason(), 
                    Parkitect.UI.Notification.Type.BROKEN_RIDE,
                    attraction.getCameraFocusPoint()), 
                isDeserialized); // instantly raise event if deserialized to recreate the correct notifications

            // These subscriptions are made only when a notification exists, so the handlers never
            // run otherwise.
            OnStateChanged.mainThreadEvent += updateNotificationState;
            OnRemoved.mainThreadEvent += onJobRemoved;
        }
    }

    private void updateNotificationState()
    {
        if (notificationBarEntry != null)
        {
            notificationBarEntry.setAdditionalText(getStateDescription());
        }
    }

    private void onJobRemoved(bool finished)
    {
        if (notificationBarEntry != null)
        {
            notificationBarEntry.cancel();
            // Cleared after cancelling, so a later removal or state change does not touch the
            // cancelled entry.
            notificationBarEntry = null;
        }
    }

    public override bool canBeAssignedTo(Employee employee)
    {
        if (!(employee is Mechanic) || !(employee as Mechanic).taskRepairRides) return false;
        return base.canBeAssignedTo(employee);
    }

    protected override void onAssignTo(Employee employee)
    {
        var behaviour = employee.getBehaviour<RepairAttractionBehaviour>();
        behaviour.job = this;
        employee.changeBehaviour(behaviour);
    }

    public override string getDescription()
    {
        return I18N.GetString("Repair {0}", attraction.getCustomizedColorizedName());
    }

    public override Sprite getIcon()
    {
        return ScriptableSingleton<UIAssetManager>.Instance.jobIconMaintenance;
    }
}
