/*
 * Base for a tab in an object info window that tracks whether the tab is visible and calls onShow
 * or onHide when that changes. setObject stores the object, hooks the enclosing window frame's
 * close event and the tab group's change event, and calls onShow at once if the tab is already
 * active. Closing the window counts as hiding.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Parkitect.UI
{
    public abstract class ObjectInfoTab<T> : MonoBehaviour
    {
        private UITabGroup tabGroup;
        private T t;
        protected UIWindowFrame windowFrame;

        private bool isVisible = false;
        
        public virtual void setObject(T t)
        {
            this.t = t;

            this.windowFrame = GetComponentInParent<UIWindowFrame>();
            windowFrame.OnClose += this.onWindowClose;

            this.tabGroup = GetComponentInParent<UITabGroup>();
            this.tabGroup.OnTabChanged += this.onTabChanged;

            // Recording the starting visibility means onTabChanged reacts only to a real change
            // and does not call onShow a second time.
            this.isVisible = gameObject.activeInHierarchy;
            
            if(isVisible)
                this.onShow();
        }

        private void onTabChanged()
        {
            // Visibility comes from activeInHierarchy after the tab group has switched tabs.
            var isVisible = gameObject.activeInHierarchy;
            if (isVisible != this.isVisible)
            {
                this.isVisible = isVisible;

                if(this.isVisible)
                    this.onShow();
                else
                    this.onHide();
            }
        }

        protected T getObject()
        {
            return this.t;
        }

        protected virtual void onShow()
        {
        }

        protected virtual void onHide()
        {
        }

        protected virtual void OnDestroy()
        {
        }
        
        protected virtual void onWindowClose(UIWindowFrame window)
        {
            // onHide runs only if the tab was visible, so a tab already hidden gets no second
            // onHide.
            if (this.isVisible)
            {
                this.isVisible = false;
                
                this.onHide();
            }
        }
    }
}
