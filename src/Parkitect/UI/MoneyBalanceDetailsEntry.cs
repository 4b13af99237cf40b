/*
 * Holds one money balance row's amount text, tooltip and arrow image for other code to fill in.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class MoneyBalanceDetailsEntry : MonoBehaviour
    {
        public TextMeshProUGUI moneyText;
        public UITooltip tooltip;
        public Image arrow;
    }
}
