/*
 * Deadline goal whose value is a park time, with 300 units per month as its month arithmetic uses.
 * It counts as complete once every other non-optional goal, except other time goals, is complete,
 * until one month past the deadline. When mandatory it watches month changes and posts reminders
 * with 12, 6 and 2 months left, and the scenario editor edits it through a date panel.
 */
using Parkitect.UI;
using UnityEngine;

/// <summary>Acts as a deadline for when all non-optional goals should have been completed</summary>
public class TimeGoal : ScenarioGoal, IEditableDate
{
    public TimeGoal() : base(name: I18N.GetString("Time"))
    {
        value = 3300;
    }

    [Serialized]
    public int value { get; set; }


    public override void initialize()
    {
        base.initialize();

        // Only a mandatory deadline subscribes, so an optional one never posts reminders.
        if (!isOptional)
            EventManager.Instance.OnMonthChanged += onMonthChanged;
    }


    public override string description => I18N.GetString("Complete all non-optional goals by the end of {0}", TextUtility.formatDate(value));

    public override bool isCompleted
    {
        get
        {
            // don't check all goals once completed; bankruptcy would otherwise cause the player to receive rewards
            if (hasReceivedRewards)
                return true;

            // Once park time passes value + 300, the goal stays failed unless rewards were already
            // given.
            if (!canStillBeCompleted)
                return false;

            // check all non-optional goals
            bool completed = true;
            foreach (IScenarioGoal goal in GameController.Instance.park.scenario.goals.getGoals())
            {
                // Skipping TimeGoal keeps this getter from asking itself, or another deadline, for
                // completion.
                if (!goal.isOptional && !(goal is TimeGoal) && !goal.isCompleted)
                {
                    completed = false;
                    break;
                }
            }
            return completed;
        }
    }

    // complete until a month has passed since the time limit
    public override bool canStillBeCompleted => ParkInfo.ParkTime <= value + 300;

    public override float progress => isCompleted ? 1 : 0;
    public override string progressText => "";
    public override bool showNotificationForParkGoal => false;

    private void onMonthChanged()
    {
        // With value 3300: ParkTime 0 gives 11 + 1 = 12, ParkTime 1500 gives 6 + 1 = 7, and
        // ParkTime 3300 gives 1.
        int monthsLeft = Mathf.RoundToInt((value - ParkInfo.ParkTime) / 300f) + 1;

        if (monthsLeft == 12 || monthsLeft == 6 || monthsLeft == 2)
        {
            Notification notification = new Notification(
                I18N.GetString("You have {0} left to complete all non-optional goals.", TextUtility.formatTimespan(monthsLeft * 300, true))
            );
            // Clicking the reminder opens the park info window on its goals tab.
            notification.OnClick += () => UIWindowsController.Instance.spawnWindowFromPrefab<ParkInfoWindow>(
                ScriptableSingleton<UIAssetManager>.Instance.parkInfoWindowGO
            ).windowFrame.openTabByTag(UITabSettings.TabTag.GOALS);

            NotificationBar.Instance.addNotification(notification);
        }
    }

    public override void addEditorInstances(System.Collections.Generic.List<UIEntry<IEditable>> editorsList)
    {
        // The date editor panel is bound to this goal through its IEditableDate value.
        UIEntry<IEditable> editor = Object.Instantiate<GoalDateEditorPanel>(ScriptableSingleton<UIAssetManager>.Instance.dateEditorPanelGO);
        editor.setObject(this);
        editorsList.Add(editor);
    }
}
