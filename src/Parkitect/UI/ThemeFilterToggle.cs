/*
 * Toggle for filtering by one theme: it shows the theme sprite and a localized tooltip with the
 * theme name. researched starts false, so until setResearched(true) is called, the tooltip carries
 * a red not-researched note. setResearched also sets whether the toggle can be clicked. Awake must
 * run before setTheme or setResearched, since it fetches the Toggle and UITooltip they use.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ThemeFilterToggle : MonoBehaviour
    {
        [SerializeField] private Image image;

        public Toggle toggle { get; private set; }
        public ThemeContainer theme { get; private set; }

        private UITooltip tooltip;
        private bool researched;
        

        private void Awake()
        {
            this.toggle = this.GetComponent<Toggle>();
            this.tooltip = this.GetComponent<UITooltip>();
        }


        public void setTheme(ThemeContainer theme)
        {
            this.theme = theme;

            this.image.sprite = theme.sprite;
            updateTooltip();
        }


        private void updateTooltip()
        {
            string tooltipText = I18N.GetString(theme.displayName);

            if (!researched)
            {
                tooltipText += "\n\n<color=\"red\">" + GlobalStrings.NOT_RESEARCHED + "</color>";
            }
            
            this.tooltip.text = tooltipText;
        }
        

        public void setResearched(bool researched)
        {
            this.researched = researched;
            toggle.interactable = researched;
            updateTooltip();
        }
    }
}
