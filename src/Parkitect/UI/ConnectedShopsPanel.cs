/*
 * Keeps a list of shops linked to one world position, with one ConnectedShopEntry row per shop
 * held in shopEntryAssoc, and redraws lines from that position to every listed shop whenever the
 * set changes. setShops fills the list from existing data without raising events. A shop picked in
 * the world with ProductShopPickerTool raises OnShopAdded, and a removal confirmed from a row
 * raises OnShopRemoved, each only when the set actually changed. The picker tool is created
 * lazily, toggled by onStartSelectingShop and ticked from Update while it is the active mouse
 * tool.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Parkitect.UI
{
    public class ConnectedShopsPanel : MonoBehaviour
    {
        /// <summary>
        /// Maps each shop to its row. A shop appears at most once; addShopEntryUI enforces this, so
        /// picking the same shop again changes nothing.
        /// </summary>
        private Dictionary<ProductShop, ConnectedShopEntry> shopEntryAssoc = new Dictionary<ProductShop, ConnectedShopEntry>();

        public Transform shopList;

        private Vector3 connectedToPosition;

        private ProductShopPickerTool shopPickerTool;

        private ConnectionsVisualization connectionsVisualization;

        public delegate void OnShopAddedHandler(ProductShop shop);
        public event OnShopAddedHandler OnShopAdded;

        public delegate void OnShopRemovedHandler(ProductShop shop);
        public event OnShopRemovedHandler OnShopRemoved;

        public void setShops(Vector3 connectedToPosition, IEnumerable<ProductShop> shops)
        {
            // Stored before the rows are added because each addShopEntryUI call redraws lines
            // starting from this position.
            this.connectedToPosition = connectedToPosition;

            foreach (ProductShop shop in shops)
            {
                addShopEntryUI(shop);
            }
        }

        public bool addShopEntryUI(ProductShop shop)
        {
            if (shopEntryAssoc.ContainsKey(shop))
            {
                return false;
            }

            ConnectedShopEntry shopEntry = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.connectedShopEntryGO);
            shopEntry.setShop(shop, this);
            shopEntry.transform.SetParent(shopList, false);

            shopEntryAssoc.Add(shop, shopEntry);

            // Rebuilds every line, not just the one for the new shop.
            updateConnectionsVisualization();

            return true;
        }

        public bool removeShopEntryUI(ProductShop shop)
        {
            ConnectedShopEntry shopEntry;

            if (shopEntryAssoc.TryGetValue(shop, out shopEntry))
            {
                Destroy(shopEntry.gameObject);

                shopEntryAssoc.Remove(shop);

                updateConnectionsVisualization();

                return true;
            }

            return false;
        }

        private void Update()
        {
            // Picking only happens while the tool is the game's active mouse tool, so an escaped
            // or replaced tool stops reacting to clicks.
            if (GameController.Instance.isActiveMouseTool(shopPickerTool))
            {
                shopPickerTool.tick();
            }
        }

        public void onStartSelectingShop()
        {
            if (shopPickerTool == null)
            {
                shopPickerTool = new ProductShopPickerTool();
                shopPickerTool.OnShopPicked += onShopSelected;
            }

            // A second press while picking turns the picker off again.
            if (!GameController.Instance.isActiveMouseTool(shopPickerTool))
            {
                GameController.Instance.enableMouseTool(shopPickerTool);
            } else
            {
                GameController.Instance.removeMouseTool(shopPickerTool);
            }
        }

        private void onShopSelected(ProductShop shop)
        {
            // False means the shop was already listed, so no event fires for a duplicate pick.
            if (!addShopEntryUI(shop))
            {
                return;
            }

            if (OnShopAdded != null)
            {
                OnShopAdded(shop);
            }
        }

        public void removeShop(ProductShop shop)
        {
            // The event is raised only when a row for the shop actually existed.
            if (removeShopEntryUI(shop))
            {
                OnShopRemoved?.Invoke(shop);
            }
        }

        private void updateConnectionsVisualization()
        {
            // Created on first use; on later calls it is cleared and redrawn, so removed shops
            // lose their lines.
            if (connectionsVisualization == null)
            {
                connectionsVisualization = Instantiate(ScriptableSingleton<UIAssetManager>.Instance.connectionsVisualizationGO);
            }
            else
            {
                connectionsVisualization.clear();
            }

            foreach (ProductShop shop in shopEntryAssoc.Keys)
            {
                connectionsVisualization.addConnection(connectedToPosition, shop.centerPosition);
            }
        }

        private void OnDisable()
        {
            GameController.Instance.removeMouseTool(shopPickerTool);

            // for some reason OnDestroy() isn't reliably called so using it doesn't work
            if (connectionsVisualization != null)
            {
                Destroy(connectionsVisualization.gameObject);
                connectionsVisualization = null;
            }
        }
    }
}
