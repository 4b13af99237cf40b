/*
 * Mirrors a shop's open or closed state onto a pair of toggles and turns toggle changes into
 * queued open or close commands. setShop drops the previous shop's handler before binding the new
 * one, and OnDestroy unbinds.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Parkitect.UI
{
	public class ShopStatusToggles : MonoBehaviour
	{
		[SerializeField]
		private Toggle openedToggle;

		[SerializeField]
		private Toggle closedToggle;

		private Shop shop = null;

		public void setShop(Shop shop)
		{
			unbind();

			this.shop = shop;

			updateStateUI();

			shop.OnStateChanged += onStateChanged;
		}

		void OnDestroy()
		{
			unbind();
		}

		void unbind()
		{
			if (shop != null)
			{
				shop.OnStateChanged -= onStateChanged;
			}
		}

		private void onStateChanged()
		{
			updateStateUI();
		}

		private void updateStateUI()
		{
			// Only the toggle for the current state is set on; nothing here switches the other one
			// off.
			if (shop.opened)
				openedToggle.isOn = true;
			else
				closedToggle.isOn = true;
		}

		public void onChangeOpened(bool opened)
		{
			// Only a switch to on is handled. When canOpen fails, the error is shown and the
			// closed toggle is switched back on.
			if (!opened) return;

			string error;
			if (!shop.canOpen(out error))
			{
				ErrorMessageController.showErrorMessage(error);
				closedToggle.isOn = true;

				return;
			}

			if (opened != shop.opened)
				CommandController.Instance.addCommand(new ShopOpenCloseCommand(shop, true));
		}

		public void onChangeClosed(bool closed)
		{
			// Returns when the toggle value already matches the shop's state; otherwise a close
			// command is queued.
			if (closed == !shop.opened) return;

			CommandController.Instance.addCommand(new ShopOpenCloseCommand(shop, false));
		}
	}
}
