/*
 * On Awake, sets the entry template on the list panel and then adds one row per tracked
 * achievement. The template has to be set before any entry is added.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Parkitect.UI
{
    public class AchievementsTab : UIBehaviour
    {
        [SerializeField]
        protected UIListPanel listPanel;

        public AchievementEntry itemEntryGO;

        protected override void Awake()
        {
            this.listPanel.setEntryUIGO(this.itemEntryGO);

            var achievements = AchievementsTracker.Instance.achievements;

            foreach (var achievement in achievements)
            {
                this.listPanel.addEntry(achievement);
            }
        }
    }
}
