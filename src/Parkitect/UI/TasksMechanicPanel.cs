/*
 * Mechanic tasks panel with three toggles: maintain rides, repair rides and repair vandalism.
 * onShow fills the toggles and hooks the mechanic's change events, and onHide unhooks them, so
 * updates only arrive while the panel is visible. Player changes become commands only when they
 * differ from the mechanic's setting.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class TasksMechanicPanel : ObjectInfoTab<Employee>
    {
        [SerializeField] private Toggle maintainRidesToggle;
        [SerializeField] private Toggle repairRidesToggle;
        [SerializeField] private Toggle repairVandalismToggle;

        protected override void onShow()
        {
            base.onShow();

            updateMaintainRidesUI();
            updateRepairRidesUI();
            updateRepairVandalismUI();

            // The as cast gives null for non-mechanics, so this panel relies on only being shown
            // for a Mechanic.
            var mechanic = getObject() as Mechanic;
            mechanic.OnTaskMaintainRidesChanged += updateMaintainRidesUI;
            mechanic.OnTaskRepairRidesChanged += updateRepairRidesUI;
            mechanic.OnTaskRepairVandalismChanged += updateRepairVandalismUI;
        }

        protected override void onHide()
        {
            base.onHide();

            var mechanic = getObject() as Mechanic;
            mechanic.OnTaskMaintainRidesChanged -= updateMaintainRidesUI;
            mechanic.OnTaskRepairRidesChanged -= updateRepairRidesUI;
            mechanic.OnTaskRepairVandalismChanged -= updateRepairVandalismUI;
        }
        
        public void onMaintainRidesChanged(bool enabled)
        {
            // Matching values are skipped, so refreshing a toggle from the mechanic does not queue
            // a redundant command.
            if ((getObject() as Mechanic).taskMaintainRides != enabled)
            {
                CommandController.Instance.addCommand(new MechanicChangeMaintainRidesCommand(getObject(), enabled), null,
                    true);
            }
        }

        public void onRepairRidesChanged(bool enabled)
        {
            if ((getObject() as Mechanic).taskRepairRides != enabled)
            {
                CommandController.Instance.addCommand(new MechanicChangeRepairRidesCommand(getObject(), enabled), null,
                    true);
            }
        }

        public void onRepairVandalismChanged(bool enabled)
        {
            if ((getObject() as Mechanic).taskRepairVandalism != enabled)
            {
                CommandController.Instance.addCommand(new MechanicChangeRepairVandalismCommand(getObject(), enabled),
                    null, true);
            }
        }

        private void updateMaintainRidesUI()
        {
            // Changing isOn raises the toggle's event, which the equality check in
            // onMaintainRidesChanged absorbs.
            maintainRidesToggle.isOn = (getObject() as Mechanic).taskMaintainRides;
        }

        private void updateRepairRidesUI()
        {
            repairRidesToggle.isOn = (getObject() as Mechanic).taskRepairRides;
        }

        private void updateRepairVandalismUI()
        {
            repairVandalismToggle.isOn = (getObject() as Mechanic).taskRepairVandalism;
        }
    }
}
