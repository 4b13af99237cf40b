/*
 * Shows the current year and month name, refreshed on each month-change event and once in Start so
 * the label is filled before the first change; hovering the label shows or hides the linked clock
 * bar's tooltip.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Parkitect.UI
{
    public class DateVisualizer : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public ClockBar clockbar;

        private TextMeshProUGUI dateText;
        
        private void Awake()
        {
            dateText = GetComponent<TextMeshProUGUI>();
            
            EventManager.Instance.OnMonthChanged += onMonthChanged;
        }

        private void Start()
        {
            onMonthChanged();
        }

        private void onMonthChanged()
        {
            dateText.text = I18N.GetString("Year {0}, {1}", Calendar.getYear(), Calendar.getMonthName(Calendar.getMonth())); 
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            clockbar.showTooltip();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            clockbar.hideTooltip();
        }
    }
}
