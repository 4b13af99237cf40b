/*
 * Fills one list row for an achievement from its display data, which is looked up by name; when no
 * data is found the row keeps only what the base class set. A hidden achievement shows an empty
 * description until it is completed. The progress slider appears only for an incomplete
 * progressable achievement, and the icon switches between the achieved and unachieved sprites.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Parkitect.UI
{
    public class AchievementEntry : UIListPanelEntry<AbstractAchievement>
    {
        [SerializeField]
        private TextMeshProUGUI nameText;
        [SerializeField]
        private TextMeshProUGUI descriptionText;
        [SerializeField]
        private Image icon;
        [SerializeField]
        private Slider progressSlider;

        public override void setObject(AbstractAchievement achievement)
        {
            // The base call comes first so the entry stores the achievement even when the data
            // lookup fails and the method returns early.
            base.setObject(achievement);

            var achievementData = ScriptableSingleton<AchievementDataManager>.Instance.getAchievementData(achievement.name);
            if (achievementData == null)
                return;

            this.nameText.text = I18N.GetString(achievementData.displayName);

            if (!achievementData.isHidden || achievement.completed)
            {
                this.descriptionText.text = I18N.GetString(achievementData.description);
            }
            else
            {
                this.descriptionText.text = "";
            }

            if (achievement is AbstractProgressableAchievement && !achievement.completed) {
                this.progressSlider.gameObject.SetActive(true);
                // normalizedValue maps the 0..1 unlock progress onto the slider's own min and max
                // range.
                this.progressSlider.normalizedValue = (achievement as AbstractProgressableAchievement).getUnlockProgress();
            }
            else
            {
                this.progressSlider.gameObject.SetActive(false);
            }

            if (achievement.completed) {
                this.icon.sprite = achievementData.achievedIcon;
            } else {
                this.icon.sprite = achievementData.unachievedIcon;
            }
        }
    }
}
