using UnityEngine;

namespace Parkitect.UI
{
    /// <summary>
    /// A row of a UIListPanel. Rows are pooled, so one row is bound to many objects in turn.
    /// </summary>
    public class UIListPanelEntry<T> : UIEntry<T>, IUIListPanelEntry
    {
        protected UIListPanel listPanel;

        private RectTransform __rectTransform;

        public RectTransform rectTransform
        {
            get
            {
                if (__rectTransform == null)
                    __rectTransform = GetComponent<RectTransform>();
                return __rectTransform;
            }
        }

        void IUIListPanelEntry.setObject(object listObject)
        {
            setObject((T)listObject);
        }

        public void setListPanel(UIListPanel listPanel)
        {
            this.listPanel = listPanel;
        }
    }
}
