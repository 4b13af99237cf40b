/*
 * List entry for one water body type: assigning waterBodyType loads that type's texture and name
 * from AssetManager into the image and a tooltip added in Awake.
 */
using TMPro;
using Parkitect.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class WaterBodyTypeEntry : MonoBehaviour
    {
        public RawImage image;
        public Toggle toggle;

        UITooltip tooltip;

        int __waterBodyType;

        public int waterBodyType
        {
            get
            {
                return __waterBodyType;
            }
            // Needs Awake to have run, since tooltip is only created there; the value must index
            // AssetManager.Instance.waterBodyTypes.
            set
            {
                __waterBodyType = value;
                image.texture = (Texture)AssetManager.Instance.waterBodyTypes[__waterBodyType].bodyTexture;
                tooltip.text = AssetManager.Instance.waterBodyTypes[__waterBodyType].getName();
            }
        }

        void Awake()
        {
            tooltip = this.gameObject.AddComponent<UITooltip>();
        }
    }
}
