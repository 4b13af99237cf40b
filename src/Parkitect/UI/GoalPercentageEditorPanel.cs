/*
 * Edits one percentage value with a slider and a label that shows it as a whole-number percentage.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI {
    public class GoalPercentageEditorPanel : UIEntry<IEditable> {
        /// <summary>
        /// Re-cast on each access; it is null when the bound object is not an IEditablePercentage.
        /// </summary>
        private IEditablePercentage percentage => getObject() as IEditablePercentage;
        [SerializeField]
        private Slider slider;
        [SerializeField]
        private TextMeshProUGUI valueLabel;

        public override void setObject(IEditable editable) {
            base.setObject(editable);
            
            slider.value = percentage.value;
            valueLabel.text = TextUtility.formatPercentage(percentage.value, 0);
        }

        public void onValueChanged(float newValue) {
            percentage.value = newValue;
            valueLabel.text = TextUtility.formatPercentage(newValue, 0);
        }
    }
}
