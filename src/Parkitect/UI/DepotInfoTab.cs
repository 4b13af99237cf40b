/*
 * Shows and edits which product shops a depot supplies. Edits the player makes in the
 * connected-shops panel are queued as commands through the command controller. The panel's entries
 * are updated from the depot's own added/removed events, which are subscribed only while the tab
 * is shown. setObject must run before onShow, since onShow subscribes on the depot that setObject
 * stores.
 */
using UnityEngine;

namespace Parkitect.UI
{
	public class DepotInfoTab : ObjectInfoTab<UtilityBuilding>
	{
		[SerializeField] private ConnectedShopsPanel connectedShopsPanel;
		private                  Depot               depot;


		public override void setObject(UtilityBuilding utilityBuilding)
		{
			depot = utilityBuilding as Depot;
			base.setObject(utilityBuilding);

			connectedShopsPanel.OnShopAdded   += onConnectedShopAdded;
			connectedShopsPanel.OnShopRemoved += onConnectedShopRemoved;
			connectedShopsPanel.setShops(depot.entrance.centerPosition, depot.getConnectedShops());
		}

		protected override void onShow()
		{
			base.onShow();

			depot.OnConnectedShopAdded   += updateShopAddedUI;
			depot.OnConnectedShopRemoved += updateShopRemovedUI;
		}

		protected override void onHide()
		{
			base.onHide();

			depot.OnConnectedShopAdded   -= updateShopAddedUI;
			depot.OnConnectedShopRemoved -= updateShopRemovedUI;
		}

		void onConnectedShopAdded(ProductShop shop)
		{
			// The panel entry is updated by the depot's event handlers below, not here.
			CommandController.Instance.addCommand(new ProductShopAddConnectedDepotCommand(shop, depot));
		}

		void onConnectedShopRemoved(ProductShop shop)
		{
			CommandController.Instance.addCommand(new ProductShopRemoveConnectedDepotCommand(shop));
		}
		
		void updateShopAddedUI(ProductShop shop)
		{
			connectedShopsPanel.addShopEntryUI(shop);
		}

		void updateShopRemovedUI(ProductShop shop)
		{
			connectedShopsPanel.removeShopEntryUI(shop);
		}


	}
}
