/*
 * Holds the image and toggle for one banner choice, and adds a tooltip component to itself on
 * Awake.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ImageBannerEntry : MonoBehaviour
    {
        public Image image;
        public Toggle toggle;
        
        private UITooltip tooltip;

        private void Awake()
        {
            tooltip = gameObject.AddComponent<UITooltip>();
        }
    }
}
