/*
 * Swaps the image of the Toggle on this object between enabledSprite and disabledSprite according
 * to isOn. The Toggle is cached in Awake, and the sprite changes only when updateToggleSprite is
 * called.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class SmoothenToggle : MonoBehaviour
    {
        private Toggle toggle;

        public Sprite disabledSprite;
        public Sprite enabledSprite;

        private void Awake()
        {
            toggle = GetComponent<Toggle>();
        }

        public void updateToggleSprite()
        {
            if (toggle.isOn)
            {
                toggle.image.sprite = enabledSprite;
            }
            else
            {
                toggle.image.sprite = disabledSprite;
            }
        }
    }
}
