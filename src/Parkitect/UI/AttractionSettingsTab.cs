/*
 * Reparents each settings panel the attraction supplies, group by group, under content, and hands
 * the attraction to every ObjectInfoTab inside them.
 */
using UnityEngine;

namespace Parkitect.UI
{
    public class AttractionSettingsTab : ObjectInfoTab<Attraction>
    {
        [SerializeField]
        private RectTransform content;

        public override void setObject(Attraction attraction)
        {
            base.setObject(attraction);

            var settingsUIPanels = getObject().getSettingsUIPanels();
            foreach (var panelGroup in settingsUIPanels.Keys)
            {
                foreach (var panel in settingsUIPanels[panelGroup] )
                {
                    var panelComponent = panel.GetComponent<Component>();

                    panelComponent.transform.SetParent(content, false);

                    // The true flag includes inactive children, so hidden tabs get their
                    // attraction before being shown.
                    var settingsTabs = panelComponent.GetComponentsInChildren<ObjectInfoTab<Attraction>>(true);
                    foreach (var settingsTab in settingsTabs)
                    {
                        settingsTab.setObject( getObject() );
                    }                    
                }
            }
        }
    }
}
