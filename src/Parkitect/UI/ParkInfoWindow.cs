/*
 * Shows the current park in a window frame, titled with the park name and with a rename button in
 * the titlebar. A confirmed RenameWindow queues a ParkChangeNameCommand unless the name is
 * unchanged. The park's OnNameChanged event, subscribed during setup and removed on close, keeps
 * the title current.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class ParkInfoWindow : ObjectInfoWindow<Park>
    {
        public override void onAttachedToWindowFrame(UIWindowFrame windowFrame)
        {
            base.onAttachedToWindowFrame(windowFrame);

            // The window is always bound to the current park rather than to an object supplied by
            // the caller.
            setObject(GameController.Instance.park);
        }

        protected override void onSetupWindow()
        {
            base.onSetupWindow();

            this.updateWindowTitle();

            var renameButton = UnityEngine.Object.Instantiate(ScriptableSingleton<UIAssetManager>.Instance.titlebarRenameButtonGO);
            renameButton.onClick.AddListener(rename);
            windowFrame.addTitlebarButtonLeft(renameButton.gameObject);

            // Paired with the unsubscription in onWindowClose.
            getObject().OnNameChanged += onParkNameChanged;
        }

        protected override void onWindowClose(UIWindowFrame window)
        {
            getObject().OnNameChanged -= onParkNameChanged;
        }

        private void updateWindowTitle()
        {
            windowFrame.setTitle(getObject().parkName);
        }

        private void rename()
        {
            var renameWindow = UIWindowsController.Instance.spawnWindowFromPrefab<RenameWindow>(ScriptableSingleton<UIAssetManager>.Instance.renameWindowGO);
            renameWindow.setName(getObject().parkName);
            renameWindow.OnConfirmed += onNameChanged;
        }

        public void onNameChanged(string name)
        {
            // An unchanged name issues no command.
            if (GameController.Instance.park.parkName == name)
                return;

            CommandController.Instance.addCommand<ParkChangeNameCommand>(new ParkChangeNameCommand(name));
        }

        public void onParkNameChanged(string oldName, string newName)
        {
            updateWindowTitle();
        }
    }
}
