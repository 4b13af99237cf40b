/*
 * Shows one terrain type in a picker. Assigning terrainType looks up that index in AssetManager's
 * terrainTypes and copies its preview texture, texture rect and name into the image and tooltip.
 * The tooltip is added in Awake, so the index must be set after Awake has run.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class TerrainTypeEntry : MonoBehaviour
    {
        public RawImage image;

        public Toggle toggle;

        private UITooltip tooltip;

        private int __terrainType;
        public int terrainType
        {
            get
            {
                return __terrainType;
            }
            set
            {
                __terrainType = value;
                image.texture = ScriptableSingleton<AssetManager>.Instance.terrainTypes[__terrainType].previewTexture;
                image.uvRect = ScriptableSingleton<AssetManager>.Instance.terrainTypes[__terrainType].previewTextureRect;
                tooltip.text = ScriptableSingleton<AssetManager>.Instance.terrainTypes[__terrainType].getName();
            }
        }

        private void Awake()
        {
            tooltip = gameObject.AddComponent<UITooltip>();
        }
    }
}
