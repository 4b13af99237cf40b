/*
 * Janitor tasks panel with three toggles: sweep paths, empty trash bins and clean shops. onShow
 * syncs the toggles from the janitor and subscribes to its change events, and onHide unsubscribes.
 * Player changes are sent as commands only when they differ from the janitor's current setting.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class TasksJanitorPanel : ObjectInfoTab<Employee>
    {
        [SerializeField] private Toggle sweepPathsToggle;
        [SerializeField] private Toggle emptyTrashBinsToggle;
        [SerializeField] private Toggle cleanShopsToggle;

        protected override void onShow()
        {
            base.onShow();

            updateSweepPathsUI();
            updateEmptyTrashBinsUI();
            updateCleanShopsUI();

            // The as cast gives null for an employee that is not a Janitor, so this panel must
            // only be shown for janitors.
            var janitor = getObject() as Janitor;
            janitor.OnTaskSweepPathsChanged += updateSweepPathsUI;
            janitor.OnTaskEmptyTrashBinsChanged += updateEmptyTrashBinsUI;
            janitor.OnTaskCleanShopsChanged += updateCleanShopsUI;
        }

        protected override void onHide()
        {
            base.onHide();

            var janitor = getObject() as Janitor;
            janitor.OnTaskSweepPathsChanged -= updateSweepPathsUI;
            janitor.OnTaskEmptyTrashBinsChanged -= updateEmptyTrashBinsUI;
            janitor.OnTaskCleanShopsChanged -= updateCleanShopsUI;
        }

        public void onSweepPathsChanged(bool enabled)
        {
            // A value that already matches the janitor, such as one reported after
            // updateSweepPathsUI copies the model into the toggle, queues no command.
            if ((getObject() as Janitor).taskSweepPaths != enabled)
            {
                CommandController.Instance.addCommand(new JanitorChangeSweepPathsCommand(getObject(), enabled), null,
                    true);
            }
        }

        public void onEmptyTrashBinsChanged(bool enabled)
        {
            if ((getObject() as Janitor).taskEmptyTrashBins != enabled)
            {
                CommandController.Instance.addCommand(new JanitorChangeEmptyTrashBinsCommand(getObject(), enabled), null,
                    true);
            }
        }

        public void onCleanShopsChanged(bool enabled)
        {
            if ((getObject() as Janitor).taskCleanShops != enabled)
            {
                CommandController.Instance.addCommand(new JanitorChangeCleanShopsCommand(getObject(), enabled), null,
                    true);
            }
        }

        private void updateSweepPathsUI()
        {
            // Setting isOn raises the toggle's change event when the value differs, which ends in
            // the equality check of the matching on...Changed handler.
            sweepPathsToggle.isOn = (getObject() as Janitor).taskSweepPaths;
        }

        private void updateEmptyTrashBinsUI()
        {
            emptyTrashBinsToggle.isOn = (getObject() as Janitor).taskEmptyTrashBins;
        }

        private void updateCleanShopsUI()
        {
            cleanShopsToggle.isOn = (getObject() as Janitor).taskCleanShops;
        }
    }
}
