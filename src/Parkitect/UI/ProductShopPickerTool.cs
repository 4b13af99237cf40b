/*
 * Mouse tool that reports the ProductShop under the cursor when the left button is pressed. It
 * does not poll on its own: the owner calls tick every frame, and tick ignores clicks while the
 * tool is inactive or the pointer is over UI. While enabled it shows the color-picking cursor and
 * disallows the game's Picking feature, and it can be left with escape.
 */
using UnityEngine;

namespace Parkitect.UI
{
    class ProductShopPickerTool : AbstractMouseTool
    {
        public delegate void OnShopPickedHandler(ProductShop pickedShop);
        public event OnShopPickedHandler OnShopPicked;

        public void tick()
        {
            if (!GameController.Instance.isActiveMouseTool(this) || UIUtility.isMouseOverUIElement())
            {
                return;
            }

            if (Input.GetMouseButtonDown(0))
            {
                ProductShop pickedShop = Utility.getObjectBelowMouse<ProductShop>().hitObject as ProductShop;
                if (pickedShop != null && OnShopPicked != null)
                {
                    OnShopPicked(pickedShop);
                }
            }
        }

        public override void onMouseToolEnable()
        {
            base.onMouseToolEnable();

            ScriptableSingleton<CursorManager>.Instance.setCursorType(CursorType.COLOR_PICKING);
        }

        public override void onMouseToolDisable()
        {
            base.onMouseToolDisable();

            // The cursor is reset only if it still shows the picking cursor, so a cursor set by
            // whatever replaced this tool is kept.
            if (ScriptableSingleton<CursorManager>.Instance.cursorType == CursorType.COLOR_PICKING)
            {
                ScriptableSingleton<CursorManager>.Instance.setCursorType(CursorType.DEFAULT);
            }
        }

        public override bool canEscapeMouseTool()
        {
            return true;
        }

        public override GameController.GameFeature getDisallowedFeatures()
        {
            return GameController.GameFeature.Picking;
        }
    }
}
