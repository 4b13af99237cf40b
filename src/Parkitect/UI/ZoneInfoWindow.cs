/*
 * Window for one zone. setZone pushes the zone to every ObjectInfoTab in the window's hierarchy,
 * titles the window with the zone name, adds a rename button and follows name changes and removal.
 * Renaming goes through a RenameWindow whose confirmation queues a command keyed by the zone's
 * list index.
 */
using UnityEngine;

namespace Parkitect.UI
{
	public class ZoneInfoWindow : UIWindow
	{
		private       Zone    zone;
		
		public void setZone(Zone zone)
		{
			// Setting the same zone again returns early, so the rename button and event
			// subscriptions are not added twice.
			if (this.zone == zone)
			{
				return;
			}

			this.zone = zone;

			ObjectInfoTab<Zone>[] tabs = GetComponentsInChildren<ObjectInfoTab<Zone>>(true);
			foreach (ObjectInfoTab<Zone> tab in tabs)
			{
				tab.setObject(zone);
			}

			updateWindowTitle();

			var renameButton = Instantiate(UIAssetManager.Instance.titlebarRenameButtonGO);
			renameButton.onClick.AddListener(rename);
			windowFrame.addTitlebarButtonLeft(renameButton.gameObject);

			zone.OnNameChanged += updateWindowTitle;
			zone.OnRemove      += onDoesntExistAnymore;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			zone.OnNameChanged -= updateWindowTitle;
			zone.OnRemove      -= onDoesntExistAnymore;
		}
		
		protected virtual void onDoesntExistAnymore()
		{
			// While the game is quitting, zone removal doesn't close the window.
			if (GameController.Instance.isQuittingGame)
			{
				return;
			}

			windowFrame.close();
		}
		
		void updateWindowTitle()
		{
			windowFrame.setTitle(zone.Name);
		}

		public void rename()
		{
			RenameWindow renameWindow = UIWindowsController.Instance.spawnWindowFromPrefab<RenameWindow>(UIAssetManager.Instance.renameWindowGO);
			renameWindow.setName(zone.Name);
			renameWindow.OnConfirmed += onNameChanged;
		}
		
		public void onNameChanged(string name)
		{
			int zoneIndex = GameController.Instance.park.getZones().IndexOf(zone);
			CommandController.Instance.addCommand(new ZoneChangeNameCommand(zoneIndex, name));
		}
	}
}
