/*
 * Toggle for one emotion in a collected-thoughts list. It switches the list into emotion
 * filtering, shows whether its emotion is enabled, and writes player changes back while dimming
 * its icon.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    class EmotionEnabler : MonoBehaviour
    {
        [SerializeField] public Thought.Emotion emotion;
        [SerializeField] private CollectedThoughtsList collectedThoughtsList;
        [SerializeField] private Image icon;
        [SerializeField] private Toggle toggle;

        public void Awake()
        {
            // Each enabler turns emotion filtering on at Awake, so the list filters as soon as any
            // enabler exists.
            collectedThoughtsList.setFilterByEmotions(true);
            updateIcon(collectedThoughtsList.getEmotionEnabled(emotion));
            toggle.isOn = collectedThoughtsList.getEmotionEnabled(emotion);
        }

        public void enableEmotion(bool enabled)
        {
            collectedThoughtsList.setEmotionEnabled(emotion, enabled);
            updateIcon(enabled);
        }

        private void updateIcon(bool enabled)
        {
            // Disabled emotions keep their icon colour but drop to half opacity.
            icon.color = new Color(1.0f, 1.0f, 1.0f, enabled ? 1.0f : 0.5f);
        }
    }
}
