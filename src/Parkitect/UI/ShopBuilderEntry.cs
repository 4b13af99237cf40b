/*
 * Shows one shop in the build menu, with a DLC badge for DLC objects and a full info tooltip in
 * place of a text one. setObject expects a BuildableObject prefab, and the tooltip treats the same
 * item as a Shop.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ShopBuilderEntry : UIItemEntry
    {
        public Image dlcIcon;

        public override void setObject(SerializedMonoBehaviour itemPrefab)
        {
            base.setObject(itemPrefab);

            var buildableObject = itemPrefab as BuildableObject;

            // The badge is shown only when the object belongs to a DLC, and only then is its
            // sprite looked up.
            dlcIcon.gameObject.SetActive(buildableObject.dlcID != DLC_ID.NONE);
            if (buildableObject.dlcID != DLC_ID.NONE)
            {
                dlcIcon.sprite = ScriptableSingleton<AssetManager>.Instance.getDLC(buildableObject.dlcID).objectIcon;
            }
        }

        protected override string getTooltip(SerializedMonoBehaviour item)
        {
            // A null text tooltip, together with hasComplexTooltip returning true, sends hover
            // handling to instantiateTooltipComplex.
            return null;
        }

        protected override bool hasComplexTooltip()
        {
            return true;
        }

        protected override Transform instantiateTooltipComplex()
        {
            var tooltip = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.shopInfoTooltipGO);
            tooltip.setShop(this.item as Shop);
            return tooltip.transform;
        }
    }
}
