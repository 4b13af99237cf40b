/*
 * Base list row for a Person that shows its name and status. setObject binds the person, draws
 * both texts, and subscribes to name and favourite changes, both of which redraw the name. unbind
 * removes those handlers from the bound person. The status is polled every frame in Update instead
 * of being pushed by events.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public abstract class PersonEntry<T> : UIListPanelEntry<T> where T : Person
    {
        [SerializeField] protected TextMeshProUGUI nameText;

        [SerializeField] protected TextMeshProUGUI statusText;

        public override void setObject(T listObject)
        {
            base.setObject(listObject);
            updateNameUI(listObject);
            updateStatusUI();
            // Both events redraw the name; unbind must remove the same handlers, or a previously
            // bound person would keep updating this row.
            listObject.OnNameChanged += updateNameUI;
            listObject.OnIsFavoriteChanged += updateNameUI;
        }

        protected override void unbind()
        {
            base.unbind();
            entryObject.OnNameChanged -= updateNameUI;
            entryObject.OnIsFavoriteChanged -= updateNameUI;
        }

        protected virtual void Update()
        {
            // Update can run while nothing is bound, so the null check keeps the status text from
            // being read.
            if (entryObject != null)
            {
                updateStatusUI();
            }
        }

        private void updateStatusUI()
        {
            string status = entryObject.getStatus().text;
            // An empty status leaves the last shown text in place; statusText is optional, so a
            // prefab without it still works.
            if (status.Length > 0 && statusText != null)
            {
                statusText.text = status;
            }
        }
        
        protected virtual void updateNameUI(Person person)
        {
            nameText.text = person.getNameForUI();
        }

        public void onClicked()
        {
            entryObject.onOpenInfoWindow();
        }

        public void onFocusCameraClicked()
        {
            GameController.Instance.cameraController.lockOnto(entryObject.gameObject);
        }
        
        public void pickUp()
        {
            CommandController.Instance.addCommand(new PickUpPersonCommand(entryObject));
        }
    }
}
