/*
 * Info window for one attraction. It adds a rename button to the title bar, keeps the title in
 * sync with the attraction's customized name, and colours the highlight by the attraction's open,
 * testing or closed state. Every handler attached in onSetupWindow is detached again in
 * onWindowClose, and renaming goes through CommandController as a name-change command.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class AttractionInfoWindow : ObjectInfoWindow<Attraction>
	{
		[SerializeField]
		private GameObject trackedRideGraphsButton;

		public override void setObject(Attraction t)
		{
			base.setObject(t);

			// The graphs button is hidden for any attraction that is not a TrackedRide; otherwise
			// it is left as it is.
			if (!(t is TrackedRide))
			{
				trackedRideGraphsButton.SetActive(false);
			}
		}

		protected override Color? getHighlightFixedCustomColor()
		{
			// Closed maps to the bad status colour, testing to attention and opened to good; any
			// other state uses the base colour.
			switch (getObject().state)
			{
				case Attraction.State.CLOSED:
					return UIAssetManager.Instance.colorStatusBad;
				case Attraction.State.TESTING:
					return UIAssetManager.Instance.colorStatusAttention;
				case Attraction.State.OPENED:
					return UIAssetManager.Instance.colorStatusGood;
				default:
					return base.getHighlightFixedCustomColor();
			}
		}

		protected override void onSetupWindow()
		{
			base.onSetupWindow();

			updateWindowTitle();

			var renameButton = Instantiate(UIAssetManager.Instance.titlebarRenameButtonGO);
			renameButton.onClick.AddListener(rename);
			windowFrame.addTitlebarButtonLeft(renameButton.gameObject);

			getObject().OnCustomizedNameChanged += updateWindowTitle;

			var towerRide = getObject() as TowerRide;
			if (towerRide != null)
			{
				// Tower rides also refresh their highlight when their height changes.
				towerRide.OnHeightChanged += onTowerRideHeightChanged;
			}
			getObject().OnStateChanged.immediateEvent += onAttractionStateChanged;

			getObject().OnEntranceAdded += onAttractionEntranceAdded;
			getObject().OnExitAdded += onAttractionExitAdded;
		}

		protected override void onWindowClose(UIWindowFrame window)
		{
			base.onWindowClose(window);
			getObject().OnCustomizedNameChanged -= updateWindowTitle;

			var towerRide = getObject() as TowerRide;
			if (towerRide != null)
			{
				towerRide.OnHeightChanged -= onTowerRideHeightChanged;
			}
			getObject().OnStateChanged.immediateEvent -= onAttractionStateChanged;

			getObject().OnEntranceAdded -= onAttractionEntranceAdded;
			getObject().OnExitAdded -= onAttractionExitAdded;
		}

		private void onAttractionEntranceAdded(Entrance entrance)
		{
			// A newly added entrance or exit is followed by addHighlight.
			this.addHighlight();
		}

		private void onAttractionExitAdded(Exit exit)
		{
			this.addHighlight();
		}


		private void onTowerRideHeightChanged(float height)
		{
			refreshHighlight();
		}

		private void onAttractionStateChanged(Attraction.State state)
		{
			refreshHighlight();
		}

		private void updateWindowTitle()
		{
			this.windowFrame.setTitle(getObject().getCustomizedName());
		}

		protected override System.Collections.Generic.List<Renderer> getRenderersToHighlight()
		{
			// Returns null for every attraction except flat rides and boat rides; only those two
			// use the attraction's own renderer list.
			if (!(getObject() is FlatRide) && !(getObject() is BoatRide))
				return null;

			return getObject().getRenderersToHighlight();
		}

		private void rename()
		{
			var window = UIWindowsController.Instance.spawnWindowFromPrefab<RenameWindow>(UIAssetManager.Instance.renameWindowGO);

			window.setName(getObject().getCustomizedName());
			// The typed name is applied only when the rename window confirms.
			window.OnConfirmed += onNameChanged;
		}

		public void onNameChanged(string name)
		{
			CommandController.Instance.addCommand(new AttractionChangeNameCommand(this.getObject(), name));
		}	
	}
}
