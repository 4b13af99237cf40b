/*
 * Fills one statistics row with a label, the park's own value and a global value, in integer or
 * two-decimal form.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class StatEntry : MonoBehaviour
    {
        
        [SerializeField]
        private TextMeshProUGUI key;
        [SerializeField]
        private TextMeshProUGUI yours;
        [SerializeField]
        private TextMeshProUGUI global;

        public void setValues(string key, int value, long globalValue)
        {
            this.key.text = key;
            yours.text = TextUtility.formatNumber(value);
            // A global value of zero leaves the global text untouched, so it keeps whatever the
            // row showed before.
            if (globalValue != 0)
            {
                global.text = TextUtility.formatNumber(globalValue);
            }
        }

        public void setValues(string key, float value, double globalValue, bool formatMoney = false)
        {
            this.key.text = key;
            // Money formatting, when requested, applies to both columns; otherwise both use two
            // decimals.
            yours.text = formatMoney ? TextUtility.formatMoney(value) : TextUtility.formatNumber(value, 2);
            if (globalValue != 0d)
            {
                global.text = formatMoney ? TextUtility.formatMoney(globalValue) : TextUtility.formatNumber(globalValue, 2);
            }
        }
    }
}
