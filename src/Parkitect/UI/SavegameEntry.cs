/*
 * One row in a savegame list, showing the header's park name and in-park date, the file name, the
 * file date and a preview image. A pointer click with a click count of exactly 2 raises
 * OnDoubleClicked, and clearOnDoubleClicked drops all its subscribers. The delete button is bound
 * to the file in setObject, and after a deletion the manager for that file's type refreshes its
 * cache.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public class SavegameEntry : UIListPanelEntry<SavegameFile>, IPointerClickHandler
    {
        [SerializeField] private TMPro.TextMeshProUGUI parkNameText;
        [SerializeField] private TMPro.TextMeshProUGUI parkDateText;
        [SerializeField] private TMPro.TextMeshProUGUI fileNameText;
        [SerializeField] private TMPro.TextMeshProUGUI fileDateText;
        [SerializeField] private RawImage parkIcon;
        [SerializeField] private DeleteGameContentButton deleteButton;

        public SavegameFile savegameFile => getObject();

        public Toggle toggle { get; private set; }

        public event OnDoubleClickedHandler OnDoubleClicked;

        private void Awake()
        {
            // The Toggle is looked up on the same GameObject, so the prefab must carry one.
            this.toggle = this.GetComponent<Toggle>();
            this.deleteButton.OnDeleted += this.onDeleted;
        }

        public override void setObject(SavegameFile listObject)
        {
            base.setObject(listObject);

            deleteButton.setGameContent(listObject);
            this.parkNameText.text = listObject.savegameHeader.name;
            this.parkDateText.text = TextUtility.formatDate(listObject.savegameHeader.parkDate);
            this.fileNameText.text = System.IO.Path.GetFileName(listObject.path);
            // The header date is treated as DateTime ticks and formatted with the current culture.
            this.fileDateText.text = new DateTime(listObject.savegameHeader.date).ToString();

            Texture2D previewImage = listObject.getPreviewImage();
            // Without a preview the icon keeps whatever texture it already had.
            if (previewImage != null)
            {
                this.parkIcon.texture = previewImage;
            }
        }

        public void clearOnDoubleClicked()
        {
            // Setting the event to null from inside the class removes every handler at once.
            this.OnDoubleClicked = null;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Single clicks, triple clicks and clicks with no subscribers are ignored.
            if (eventData.clickCount != 2 || this.OnDoubleClicked == null)
                return;
            this.OnDoubleClicked();
        }
        
        public void onDeleted()
        {
            // Refreshes the cache of the manager matching the file's type, so lists built from it
            // no longer show the deleted file.
            SavegameManager.getManager(savegameFile.type).updateCache();
        }

        public delegate void OnDoubleClickedHandler();
    }
}
