/*
 * Toggle for the weather controller's automatic day-night flag: a click flips the flag, and the
 * button recolors itself only when the change event comes back, orange when on and white when off.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class DayNightAutoToggleButton : MonoBehaviour, IPointerClickHandler, IStartEvent, IEventedObject
    {
        private Color selectedColor = new Color(1.0f, 0.65f, 0.0f);
        public Graphic targetGraphic;

        private void Awake()
        {
            EventManager.Instance.OnDayNightAutoChanged += onDayNightAutoChanged;
        }

        /// <summary>
        /// Sets the starting highlight from the current flag; it only turns the graphic orange and
        /// leaves the authored color when the flag is off.
        /// </summary>
        public void eventStart()
        {
            if (GameController.Instance.park.weatherController.IsDayNightAuto)
            {
                targetGraphic.color = selectedColor;
            }
        }
        
        private void OnDestroy()
        {
            if (EventManager.Exists)
            {
                EventManager.Instance.OnDayNightAutoChanged -= onDayNightAutoChanged;
            }
        }
 
        public void OnPointerClick(PointerEventData eventData)
        {
            GameController.Instance.park.weatherController.IsDayNightAuto = !GameController.Instance.park.weatherController.IsDayNightAuto;
        }
        
        private void onDayNightAutoChanged(bool auto)
        {
            if (auto)
            {
                targetGraphic.color = selectedColor;
            }
            else
            {
                targetGraphic.color = Color.white;
            }
        }
    }

    
}
