/*
 * Lets the player drag a rectangle over the terrain to buy the for-sale tiles inside it. When the
 * tool is enabled it creates two highlights: one tints every for-sale tile and one shows the
 * dragged rectangle. It also subscribes to the park's ownership-changed event, so the tint and the
 * info text are rebuilt after each purchase. Each frame, Update tracks the press and drag points
 * and redraws the rectangle with a price tag at the mouse. On release it counts the for-sale tiles
 * and queues a purchase command if the park can pay. Disabling the tool unsubscribes and destroys
 * both highlights.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class LandOwnershipTools : TabbedBuilderBase
    {
        [SerializeField]
        private GameObject text;

        [SerializeField]
        private TextMeshProUGUI additionalInfoText;

        public Material forSaleMaterial;
        /// <summary>
        /// Private copy of forSaleMaterial, created on enable, so its 0.2 alpha tint does not alter
        /// the shared material asset.
        /// </summary>
        private Material forSaleMaterialInstance;

        /// <summary>
        /// Price label for the current drag. drawSelectionHighlight creates it on demand, and it is
        /// released on mouse-up or escape, so null means no tag is showing.
        /// </summary>
        private MoneyLabel priceTag;

        /// <summary>
        /// Both highlights exist only between onMouseToolEnable and onMouseToolDisable, and Update
        /// and drawSelectionHighlight rely on them being there.
        /// </summary>
        private TerrainAreaHighlightRectangle landSelectionHighlight;
        private TerrainAreaHighlight availableLandHighlight;

        /// <summary>
        /// Drag end point. It is updated only on frames where the raycast hits, so a miss keeps the
        /// last valid point.
        /// </summary>
        private Vector3 currentMouseWorldPosition;

        protected override void Awake()
        {
            base.Awake();
            updateUIInfo();
        }

        /// <summary>
        /// With no land for sale, the price line is replaced by a notice and the text object is
        /// hidden. Otherwise the per-tile price is shown, formatted as money.
        /// </summary>
        private void updateUIInfo()
        {
            if (!GameController.Instance.park.isAnyLandAvailableForPurchase())
            {
                additionalInfoText.text = I18N.GetString("There is no land available for purchase.");
                text.gameObject.SetActive(false);
            }
            else
            {
                additionalInfoText.text = I18N.GetString("Land price per tile: {0}", TextUtility.formatMoney(gameController.park.parkInfo.landTilePrice));
            }
        }

        public override void onMouseToolEnable()
        {
            base.onMouseToolEnable();

            forSaleMaterialInstance = Instantiate(forSaleMaterial);
            forSaleMaterialInstance.color = new Color(1, 1, 1, 0.2f);

            landSelectionHighlight = Instantiate(ScriptableSingleton<AssetManager>.Instance.terrainAreaHighlightRectangleGO);
            landSelectionHighlight.setMaterial(ghostMaterial);

            availableLandHighlight = Instantiate(ScriptableSingleton<AssetManager>.Instance.terrainAreaHighlightGO);
            availableLandHighlight.setMaterial(forSaleMaterialInstance);

            // Removed again in onMouseToolDisable, so the for-sale tint and price text refresh
            // after each purchase only while the tool is active.
            GameController.Instance.park.OnLandPatchOwnershipsChanged += onLandPatchOwnershipsChanged;

            drawAvailableLand();
        }

        protected void Update()
        {
            // Input is ignored unless this builder is the game controller's active mouse tool.
            if (!gameController.isActiveMouseTool(this))
                return;

            // A press starts a drag only when the raycast hits and the mouse is not over UI.
            // Otherwise mouseDown stays false and the release below does nothing.
            if(Input.GetMouseButtonDown(0) && !UIUtility.isMouseOverUIElement())
            {
                BuilderMousePositionInfo hitInfo = getHitInfo();

                if (hitInfo.hitSomething)
                {
                    // nudge the position inside a tile
                    mouseDownWorldPosition = hitInfo.hitPosition + new Vector3(0.0001f, 0, 0.0001f);

                    setMouseDown(true);
                }
            }

            // While dragging, the end point follows the mouse. The rectangle is redrawn either
            // way, which clears it once the drag has ended.
            if (mouseDown)
            {
                BuilderMousePositionInfo hitInfo = getHitInfo();

                if (hitInfo.hitSomething)
                {
                    // nudge the position inside a tile
                    currentMouseWorldPosition = hitInfo.hitPosition + new Vector3(0.0001f, 0, 0.0001f);
                }

                drawSelectionHighlight();
            }
            else
            {
                drawSelectionHighlight();
            }

            if(Input.GetMouseButtonUp(0))
            {
                // A release without a drag started here, such as one that began over UI, is
                // ignored.
                if (!mouseDown)
                    return;

                setMouseDown(false);

                // Each corner is ordered and then floored to a tile index, so the range is
                // inclusive at both ends. Example: down at (3.2, 5.7) and current at (1.4, 6.1)
                // give x 1..3 and z 5..6, six tiles.
                int fromX = Mathf.FloorToInt(Mathf.Min(mouseDownWorldPosition.x, currentMouseWorldPosition.x));
                int toX = Mathf.FloorToInt(Mathf.Max(mouseDownWorldPosition.x, currentMouseWorldPosition.x));
                int fromZ = Mathf.FloorToInt(Mathf.Min(mouseDownWorldPosition.z, currentMouseWorldPosition.z));
                int toZ = Mathf.FloorToInt(Mathf.Max(mouseDownWorldPosition.z, currentMouseWorldPosition.z));

                // Only FOR_SALE tiles count, so owned or missing tiles inside the rectangle add
                // nothing to the price.
                int boughtTiles = calculateBoughtTiles(fromX, toX, fromZ, toZ);

                float tilePrice = gameController.park.parkInfo.landTilePrice;
                float totalPayment = boughtTiles * tilePrice;

                // The total is only checked for affordability here; the purchase itself is left to
                // the PurchaseLandCommand queued through the command controller.
                if (boughtTiles > 0 && gameController.park.parkInfo.mayDoPurchase(totalPayment))
                {
                    CommandController.Instance.addCommand(new PurchaseLandCommand(fromX, toX, fromZ, toZ));

                    // On success the tag floats away instead of being destroyed. The reference is
                    // dropped so the next drag creates a new tag.
                    if (priceTag != null)
                    {
                        priceTag.floatAwayFast();
                    }
                    priceTag = null;
                }
                else
                {
                    // An unaffordable or empty selection removes the tag. The not-enough-money
                    // error appears only when at least one tile was for sale, so an empty
                    // rectangle gives no message.
                    destroyPriceTag();

                    if(boughtTiles > 0)
                    {
                        ErrorMessageController.showErrorMessage(GlobalStrings.NOT_ENOUGH_MONEY);
                    }
                }
            }
        }

        private void onLandPatchOwnershipsChanged()
        {
            drawAvailableLand();
            updateUIInfo();
        }

        /// <summary>
        /// Counts FOR_SALE tiles in the inclusive rectangle fromX..toX by fromZ..toZ, skipping
        /// positions where getTerrain returns null. If a from value exceeds its to value, the loops
        /// do not run and the result is 0.
        /// </summary>
        public static int calculateBoughtTiles(int fromX, int toX, int fromZ, int toZ)
        {
            int boughtTiles = 0;

            for (int x = fromX; x <= toX; ++x)
            {
                for (int z = fromZ; z <= toZ; ++z)
                {
                    LandPatch terrain = GameController.Instance.park.getTerrain(x, z);

                    if (terrain == null)
                        continue;

                    if (terrain.Ownership == OwnershipState.FOR_SALE)
                    {
                        ++boughtTiles;
                    }
                }
            }

            return boughtTiles;
        }

        /// <summary>
        /// Escape runs the base handling and also removes any price tag left on screen.
        /// </summary>
        protected override void onEscapeBuilding()
        {
            base.onEscapeBuilding();

            destroyPriceTag();
        }

        private void destroyPriceTag()
        {
            if (priceTag != null)
            {
                Destroy(priceTag.gameObject);
                priceTag = null;
            }
        }

        public override void onMouseToolDisable()
        {
            base.onMouseToolDisable();

            // The escape handler is unregistered before the quit check, so this step runs even
            // while the game is quitting.
            EscapeHierarchy.Instance.remove(onEscapeBuilding);

            // When quitting, the park unsubscribe and the destruction of both highlights are
            // skipped.
            if (GameController.Instance.isQuittingGame)
                return;

            GameController.Instance.park.OnLandPatchOwnershipsChanged -= onLandPatchOwnershipsChanged;

            Destroy(availableLandHighlight.gameObject);
            Destroy(landSelectionHighlight.gameObject);
        }

        /// <summary>
        /// Casts a ray from the main camera through the mouse against layer mask 4096 only. On a
        /// miss it returns the default value, with hitSomething false.
        /// </summary>
        private BuilderMousePositionInfo getHitInfo()
        {
            BuilderMousePositionInfo mousePositionInfo;
            mousePositionInfo = default(BuilderMousePositionInfo);

            // this is the ray to test for a hit
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

            // this object will hold the hit data when a hit occurs
            RaycastHit hitInfo;

            if (Physics.Raycast(ray, out hitInfo, Mathf.Infinity, 4096))
            {
                // we use the point from the hit info structure
                mousePositionInfo.hitPosition = hitInfo.point;
                mousePositionInfo.hitSomething = true;
                mousePositionInfo.hitObject = hitInfo.collider.gameObject;
                mousePositionInfo.hitLayerMask = 1 << hitInfo.collider.gameObject.layer;
            }

            return mousePositionInfo;
        }

        /// <summary>
        /// Rebuilds the for-sale overlay from scratch: it clears it, adds each FOR_SALE patch
        /// across the whole park grid, and renders once. The work grows with xSize times zSize, and
        /// it runs on enable and after each ownership change.
        /// </summary>
        private void drawAvailableLand()
        {
            availableLandHighlight.clear();

            for (int x = 0; x < gameController.park.xSize; ++x)
            {
                for (int z = 0; z < gameController.park.zSize; ++z)
                {
                    LandPatch terrain = gameController.park.getTerrain(x, z);
                    if (terrain == null)
                        continue;

                    if (terrain.Ownership == OwnershipState.FOR_SALE)
                    {
                        availableLandHighlight.addLandPatch(terrain);
                    }
                }
            }
            availableLandHighlight.render();
        }

        private void drawSelectionHighlight()
        {
            // Outside a drag the rectangle is cleared. render still runs at the end, so the
            // cleared state reaches the screen.
            if (!mouseDown)
            {
                landSelectionHighlight.clear();
            }
            else
            {
                // Same ordering and flooring as the purchase in Update, so the shown rectangle and
                // price match what a release would buy.
                int fromX = Mathf.FloorToInt(Mathf.Min(mouseDownWorldPosition.x, currentMouseWorldPosition.x));
                int toX = Mathf.FloorToInt(Mathf.Max(mouseDownWorldPosition.x, currentMouseWorldPosition.x));
                int fromZ = Mathf.FloorToInt(Mathf.Min(mouseDownWorldPosition.z, currentMouseWorldPosition.z));
                int toZ = Mathf.FloorToInt(Mathf.Max(mouseDownWorldPosition.z, currentMouseWorldPosition.z));

                landSelectionHighlight.setRectangle(fromX, fromZ, toX, toZ);

                int boughtTiles = 0;

                for (int x = fromX; x <= toX; ++x)
                {
                    for (int z = fromZ; z <= toZ; ++z)
                    {
                        LandPatch terrain = GameController.Instance.park.getTerrain(x, z);

                        if (terrain == null)
                            continue;

                        if (terrain.Ownership == OwnershipState.FOR_SALE)
                        {
                            ++boughtTiles;
                        }
                    }
                }

                // Shown price is the for-sale tile count times the current tile price. Example: 6
                // tiles at 50 shows -300.
                float totalPrice = boughtTiles * GameController.Instance.park.parkInfo.landTilePrice;

                // No tag is created in the scenario editor, so there only the rectangle is shown.
                // Elsewhere the tag is placed in screen space and moved to the mouse every frame.
                if (priceTag == null && !GameController.Instance.isInScenarioEditor)
                {
                    priceTag = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.moneyLabelGO);
                    priceTag.screenOffset = new Vector3(50, -30);
                    priceTag.useWorldPosition = false;
                }

                if (priceTag != null)
                {
                    priceTag.setMoney(-totalPrice);
                    priceTag.screenPosition = Input.mousePosition;
                }
            }
            landSelectionHighlight.render();
        }
    }
}
