/*
 * One row in a person's thought list, showing the time since the person entered the park, the
 * thought's text and an emotion icon. Pointer enter hands this row's tooltip to
 * WorldTooltipController, and exit clears it by passing null. A click pans the camera to where the
 * thought happened. The down and up handlers do nothing.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class PersonThoughtEntry : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField] private TextMeshProUGUI timestampText;

        [SerializeField] private TextMeshProUGUI thoughtText;

        [SerializeField] private Image emotionIcon;

        private PersonThoughtTooltip tooltip;

        private Thought thought;

        public void setThought(Person person, Thought thought)
        {
            this.thought = thought;
            // The time is relative to park entry: with timeStamp 500 and parkEnterTime 200,
            // formatTime receives 300.
            timestampText.text = TextUtility.formatTime(thought.timeStamp - person.parkEnterTime);
            thoughtText.text = thought.text;
            // The icon is looked up by the emotion's enum value, so the thoughtEmotionIcons array
            // must follow the enum's order.
            emotionIcon.sprite = UIAssetManager.Instance.thoughtEmotionIcons[(int)thought.visibleEmotion];
        }
        
        public void setPersonThoughtTooltip(PersonThoughtTooltip tooltip)
        {
            this.tooltip = tooltip;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            WorldTooltipController.Instance.setActive(tooltip);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            WorldTooltipController.Instance.setActive(null);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            GameController.Instance.cameraController.panTo(thought.location, false);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
        }

        public void OnPointerUp(PointerEventData eventData)
        {
        }
    }
}
